using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using EmicroWin;
using Front.utils;

namespace Front.db
{
    /// <summary>
    /// The paged list query behind an EmiDataGrid: GetTableName's rows matching the finds (and
    /// the grid filter's column LIKE keyword once a filter search was made), ordered by the given
    /// column descending, GetPageSize per page.
    /// </summary>
    public class QueryAdapter
    {
        public delegate void BeforeSetDataSorceHandler(DataSet ds);

        /// <summary>
        /// Raised with the page in the table "RETURNLIST" before it is shown.
        /// </summary>
        public event BeforeSetDataSorceHandler BeforeSetDataSorce;

        public int GetPageSize { get; set; } = 100;

        /// <summary>
        /// Set by MainForm, always false: no total count is asked for.
        /// </summary>
        public bool GetIsTotal { get; set; }

        public string GetKeyName { get; set; }

        public string GetTableName { get; set; }

        public string Columns { get; set; } = "*";

        private IQueryHandler _queryHandler;

        /// <summary>
        /// Runs the SQL; the local store (UserConfig.globalSqlite) unless set.
        /// </summary>
        public IQueryHandler QueryHandler
        {
            get { return _queryHandler ?? UserConfig.globalSqlite; }
            set { _queryHandler = value; }
        }

        private readonly List<QueryFind> _finds = new List<QueryFind>();

        // The current query, which paging and LoadFilter run again.
        private int _pageIndex = 1;
        private string _orderBy;
        private string _filterColumn = "";
        private string _filterKeyWord = "";

        // The columns the last query returned, before BeforeSetDataSorce added any.
        private HashSet<string> _queryColumns;

        /// <summary>
        /// Adds a fixed condition. Its KeyWord is read each time a query runs.
        /// </summary>
        public void AddFind(QueryFind find)
        {
            _finds.Add(find);
        }

        public void DoSearch(EmiDataGrid grid, int pageIndex, bool refilter, string orderBy, bool isFirst)
        {
            DoSearch(grid, pageIndex, refilter, orderBy, isFirst, true);
        }

        /// <summary>
        /// Loads page pageIndex (1-based) into grid. isFirst starts a fresh query: the pager is
        /// reset and any earlier filter search is dropped. refilter takes the grid filter's column
        /// and keyword; otherwise the last filter search stays. showLoading shows the loading text
        /// in the counter while the query runs. On an error the counter shows it and the grid
        /// keeps its rows.
        /// </summary>
        public void DoSearch(EmiDataGrid grid, int pageIndex, bool refilter, string orderBy, bool isFirst, bool showLoading)
        {
            if (isFirst)
            {
                _filterColumn = "";
                _filterKeyWord = "";
                grid.ThePager.PageCount = 0;
            }
            if (refilter)
            {
                _filterColumn = grid.TheFilter.SearchColumn ?? "";
                _filterKeyWord = grid.TheFilter.KeyWord ?? "";
            }
            _pageIndex = pageIndex < 1 ? 1 : pageIndex;
            _orderBy = orderBy;
            if (showLoading)
            {
                grid.TheCounter.Text = UserConfig.langRes.GetString("QueryAdapter_Loading_Form_Text");
                grid.TheCounter.Refresh();
            }
            try
            {
                List<object> values = new List<object>();
                string where = buildWhere(values);
                int offset = (_pageIndex - 1) * GetPageSize;
                string sql = "SELECT " + Columns + " FROM " + quote(GetTableName) + where
                    + (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + quote(orderBy) + " DESC")
                    + " LIMIT " + (GetPageSize + 1) + " OFFSET " + offset;
                DataTable table = QueryHandler.Query(sql, values.ToArray());

                // One row more than a page is asked for, to know whether a next page exists.
                bool hasNext = table.Rows.Count > GetPageSize;
                if (hasNext)
                {
                    table.Rows.RemoveAt(table.Rows.Count - 1);
                }
                _queryColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataColumn dc in table.Columns)
                {
                    _queryColumns.Add(dc.ColumnName);
                }
                if (table.DataSet != null)
                {
                    table.DataSet.Tables.Remove(table);
                }
                table.TableName = "RETURNLIST";
                DataSet ds = new DataSet();
                ds.Tables.Add(table);
                if (BeforeSetDataSorce != null)
                {
                    BeforeSetDataSorce(ds);
                }
                grid.DataSource = ds.Tables["RETURNLIST"];

                grid.ThePager.PageIndex = _pageIndex;
                grid.ThePager.PageCount = hasNext ? 0 : _pageIndex;
                grid.ThePager.HasNextPage = hasNext;

                int rows = table.Rows.Count;
                grid.TheCounter.Text = UserConfig.langRes.GetString("QuerAdapter_List_Page_Total_Header_Text") + _pageIndex
                    + "  " + UserConfig.langRes.GetString("QueryAdapter_List_Index_Header_Text") + ":"
                    + (rows == 0 ? "0-0" : (offset + 1) + "-" + (offset + rows));
            }
            catch (Exception ex)
            {
                grid.TheCounter.Text = UserConfig.langRes.GetString("QueryAdapter_List_Query_Error") + ":" + ex.Message;
            }
        }

        /// <summary>
        /// Fills the grid's filter with its columns, leaving out those the query does not return
        /// (columns made by BeforeSetDataSorce cannot be searched).
        /// </summary>
        public void AutoLoadFilter(EmiDataGrid grid)
        {
            grid.TheFilter.ClearColumns();
            foreach (DataGridColumnStyle cs in grid.TheTableStyle.GridColumnStyles)
            {
                if (_queryColumns == null || _queryColumns.Contains(cs.MappingName))
                {
                    grid.TheFilter.AddColumn(cs.MappingName, cs.HeaderText);
                }
            }
        }

        /// <summary>
        /// Runs the current query again (same page, filter and order) without the loading text.
        /// </summary>
        public void LoadFilter(EmiDataGrid grid)
        {
            DoSearch(grid, _pageIndex, false, _orderBy ?? GetKeyName, false, false);
        }

        /// <summary>
        /// " WHERE (finds) AND filter", or "" when there is no condition; adds the values.
        /// </summary>
        private string buildWhere(List<object> values)
        {
            StringBuilder finds = new StringBuilder();
            foreach (QueryFind f in _finds)
            {
                if (finds.Length > 0)
                {
                    finds.Append(" ").Append(string.IsNullOrEmpty(f.LJFF1) ? "AND" : f.LJFF1).Append(" ");
                }
                string op = string.IsNullOrEmpty(f.Operation) ? "=" : f.Operation;
                finds.Append(quote(f.ColumnName)).Append(" ").Append(op).Append(" @p").Append(values.Count);
                values.Add(f.KeyWord);
            }
            List<string> parts = new List<string>();
            if (finds.Length > 0)
            {
                parts.Add("(" + finds + ")");
            }
            if (_filterColumn.Length > 0 && _filterKeyWord.Length > 0)
            {
                parts.Add(quote(_filterColumn) + " LIKE @p" + values.Count);
                values.Add("%" + _filterKeyWord + "%");
            }
            return parts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
        }

        private static string quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}
