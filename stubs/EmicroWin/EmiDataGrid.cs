// Stand-in for the outside library EmicroWin (EmiDataGrid), written from what the program calls.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace EmicroWin
{
    /// <summary>
    /// A DataGrid (thedataGrid, drawn with TheTableStyle) under a tool bar and a top panel that
    /// holds the counter, the pager and the filter. The caller loads the rows in its Query
    /// handler and puts them in through DataSource.
    /// </summary>
    public class EmiDataGrid : UserControl
    {
        private readonly Panel _topPanel = new Panel();
        private DataTable _dataSource;
        private bool _canEdit;
        private bool _selectionKnown;
        private DataRow _lastRow;
        private DateTime _gridMouseDownAt;

        public event EmiDataGridQueryHeader Query;

        public event DataGridRowSelected RowSelectChanged;

        public EmiDataGrid()
        {
            TheToolBar = new ToolBar();
            ThePager = new EmiPager();
            TheFilter = new EmiFilter();
            TheCounter = new Label();
            thedataGrid = new Grid();
            TheTableStyle = new DataGridTableStyle();

            TheToolBar.Dock = DockStyle.Top;
            TheCounter.AutoSize = true;
            TheCounter.TextAlign = ContentAlignment.MiddleLeft;
            TheCounter.Dock = DockStyle.Left;
            ThePager.Dock = DockStyle.Left;
            TheFilter.Dock = DockStyle.Right;
            _topPanel.Dock = DockStyle.Top;
            _topPanel.Height = 26;
            _topPanel.Controls.Add(TheFilter);
            _topPanel.Controls.Add(ThePager);
            _topPanel.Controls.Add(TheCounter);

            thedataGrid.Dock = DockStyle.Fill;
            thedataGrid.ReadOnly = true;
            thedataGrid.CurrentCellChanged += (s, e) => CheckSelection();
            thedataGrid.MouseDown += (s, e) => _gridMouseDownAt = DateTime.Now;

            // Added first so it is docked last and fills what the tool bar and top panel leave.
            Controls.Add(thedataGrid);
            Controls.Add(_topPanel);
            Controls.Add(TheToolBar);

            ThePager.PageRequested += page => OnQuery(new EmiDataGridQueryEventArgs(page, false, SearchType.Default));
            TheFilter.SearchPressed += (s, e) => OnQuery(new EmiDataGridQueryEventArgs(1, true, SearchType.Default));
        }

        public ToolBar TheToolBar { get; }
        public EmiPager ThePager { get; }
        public EmiFilter TheFilter { get; }
        public Label TheCounter { get; }
        public DataGrid thedataGrid { get; }
        public DataGridTableStyle TheTableStyle { get; }

        public bool CanAdd { get; set; }
        public bool CanDelete { get; set; }
        public bool IsCanMoreSelect { get; set; }
        public string OtherFindsxml { get; set; }
        public bool SearchFileVisable { get; set; }

        public bool CanEdit
        {
            get { return _canEdit; }
            set { _canEdit = value; thedataGrid.ReadOnly = !value; }
        }

        /// <summary>Title shown in the grid's caption.</summary>
        public string GridText
        {
            get { return thedataGrid.CaptionText; }
            set { thedataGrid.CaptionText = value; }
        }

        public bool GridTextVisable
        {
            get { return thedataGrid.CaptionVisible; }
            set { thedataGrid.CaptionVisible = value; }
        }

        public bool ToolBarVisable
        {
            get { return TheToolBar.Visible; }
            set { TheToolBar.Visible = value; }
        }

        public bool TopVisable
        {
            get { return _topPanel.Visible; }
            set { _topPanel.Visible = value; }
        }

        public Size ThePanelSize
        {
            get { return _topPanel.Size; }
            set { _topPanel.Size = value; }
        }

        public Color TopBackColor
        {
            get { return _topPanel.BackColor; }
            set { _topPanel.BackColor = value; }
        }

        public Font TopPanelFont
        {
            get { return _topPanel.Font; }
            set { _topPanel.Font = value; }
        }

        /// <summary>
        /// The rows shown. The table is renamed to TheTableStyle.MappingName so the style's
        /// columns apply; CanAdd, CanEdit and CanDelete go to its default view.
        /// </summary>
        public DataTable DataSource
        {
            get { return _dataSource; }
            set
            {
                if (!thedataGrid.TableStyles.Contains(TheTableStyle))
                    thedataGrid.TableStyles.Add(TheTableStyle);
                _dataSource = value;
                if (value != null)
                {
                    if (!string.IsNullOrEmpty(TheTableStyle.MappingName))
                        value.TableName = TheTableStyle.MappingName;
                    value.DefaultView.AllowNew = CanAdd;
                    value.DefaultView.AllowEdit = CanEdit;
                    value.DefaultView.AllowDelete = CanDelete;
                }
                thedataGrid.DataSource = value;
                foreach (DataGridColumnStyle column in TheTableStyle.GridColumnStyles)
                {
                    DataGridTextBoxColumn textColumn = column as DataGridTextBoxColumn;
                    if (textColumn == null)
                        continue;
                    textColumn.TextBox.MouseDown -= CellMouseDown;
                    textColumn.TextBox.MouseDown += CellMouseDown;
                }
                CheckSelection();
            }
        }

        /// <summary>The row under the grid's cursor, or null when there is none.</summary>
        public DataRow SelectRow
        {
            get
            {
                int i = thedataGrid.CurrentRowIndex;
                if (_dataSource == null || i < 0 || i >= _dataSource.DefaultView.Count)
                    return null;
                return _dataSource.DefaultView[i].Row;
            }
        }

        protected virtual void OnQuery(EmiDataGridQueryEventArgs e)
        {
            if (Query != null)
                Query(this, e);
        }

        /// <summary>
        /// The first click on a cell opens the cell's text box, which takes the second click; two
        /// such clicks in quick succession count as a double click on the grid.
        /// </summary>
        private void CellMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Clicks > 1 || (DateTime.Now - _gridMouseDownAt).TotalMilliseconds < SystemInformation.DoubleClickTime)
                ((Grid)thedataGrid).RaiseDoubleClick();
        }

        /// <summary>Raises RowSelectChanged when SelectRow differs from last time (always the first time).</summary>
        private void CheckSelection()
        {
            DataRow row = SelectRow;
            if (_selectionKnown && row == _lastRow)
                return;
            _selectionKnown = true;
            _lastRow = row;
            if (RowSelectChanged != null)
                RowSelectChanged(this, new RowSelectedargs());
        }

        private class Grid : DataGrid
        {
            public void RaiseDoubleClick()
            {
                OnDoubleClick(EventArgs.Empty);
            }
        }
    }
}
