// Stand-in for the outside library Lostinet (Lostinet.EnterQuery_Default), written from what the
// program calls.
namespace Lostinet
{
    /// <summary>
    /// The isolation level a query scope sets when it is entered; Default leaves the session's own.
    /// </summary>
    public enum EnterQuery_Default
    {
        Default,
        ReadUncommitted,
        ReadCommitted,
        RepeatableRead,
        Serializable
    }
}
