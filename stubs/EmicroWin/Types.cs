// Stand-in for the outside library EmicroWin (enums, delegates and event data), written from
// what the program calls.
using System;

namespace EmicroWin
{
    public enum TotalType
    {
        None
    }

    public enum AdvanceShowType
    {
        Default
    }

    /// <summary>What started a query: the pager or the filter (Default), or the caller's own search (Custom).</summary>
    public enum SearchType
    {
        Default,
        Custom
    }

    public delegate void EmiDataGridQueryHeader(object sender, EmiDataGridQueryEventArgs e);

    public delegate void DataGridRowSelected(object sender, RowSelectedargs e);

    public class EmiDataGridQueryEventArgs : EventArgs
    {
        public EmiDataGridQueryEventArgs(int pageIndex, bool refilter, SearchType type)
        {
            PageIndex = pageIndex;
            Refilter = refilter;
            S_Type = type;
        }

        /// <summary>1-based page to load.</summary>
        public int PageIndex { get; }

        /// <summary>True when the filter's search button asked for the query.</summary>
        public bool Refilter { get; }

        public SearchType S_Type { get; }
    }

    public class RowSelectedargs : EventArgs
    {
    }
}
