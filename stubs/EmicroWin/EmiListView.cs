// Stand-in for the outside library EmicroWin (EmiListView and EmiColumnHeader), written from what
// the program calls.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace EmicroWin
{
    /// <summary>A column bound to the DataField of the rows given to EmiListView.DataSource.</summary>
    public class EmiColumnHeader : ColumnHeader
    {
        public string DataField { get; set; }
        public string ColumnFormat { get; set; }
        public string DataFormatColumns { get; set; }
        public TotalType TotalType { get; set; }
    }

    /// <summary>
    /// A details ListView filled from a DataView: one item per row, one sub-item per column's
    /// DataField. The drawing properties are kept for the designer code; nothing is owner-drawn.
    /// </summary>
    public class EmiListView : ListView
    {
        private DataView _dataSource;

        public EmiListView()
        {
            View = View.Details;
            FullRowSelect = true;
        }

        /// <summary>The columns; add EmiColumnHeader items.</summary>
        public ColumnHeaderCollection TheColumns
        {
            get { return Columns; }
        }

        public int AddHeight { get; set; }
        public bool IsDefaultDrawTitle { get; set; }
        public bool IsOwerDrawItem { get; set; }
        public bool IsOwerDrawTitle { get; set; }
        public bool IsUseNewEvent { get; set; }
        public Color TitleColor1 { get; set; }
        public Color TitleColor2 { get; set; }

        public DataView DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                BeginUpdate();
                Items.Clear();
                if (value != null)
                {
                    foreach (DataRowView row in value)
                    {
                        ListViewItem item = null;
                        foreach (ColumnHeader column in Columns)
                        {
                            EmiColumnHeader c = column as EmiColumnHeader;
                            string text = c == null || string.IsNullOrEmpty(c.DataField) ? "" : Convert.ToString(row[c.DataField]);
                            if (item == null)
                                item = new ListViewItem(text);
                            else
                                item.SubItems.Add(text);
                        }
                        if (item != null)
                            Items.Add(item);
                    }
                }
                EndUpdate();
            }
        }
    }
}
