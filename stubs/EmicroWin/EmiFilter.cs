// Stand-in for the outside library EmicroWin (the filter of EmiDataGrid), written from what the
// program calls.
using System;
using System.Windows.Forms;

namespace EmicroWin
{
    /// <summary>
    /// One column choice, a keyword box and a search button. The other settable properties are
    /// kept for the designer code; combo1 is the column picked when columns are added.
    /// </summary>
    public class EmiFilter : UserControl
    {
        private readonly ComboBox _column = new ComboBox();
        private readonly TextBox _keyWord = new TextBox();
        private readonly Button _search = new Button();
        private string _keptColumn;

        internal event EventHandler SearchPressed;

        public EmiFilter()
        {
            _column.DropDownStyle = ComboBoxStyle.DropDownList;
            _column.Width = 100;
            _column.Dock = DockStyle.Left;
            _keyWord.Dock = DockStyle.Fill;
            _search.Dock = DockStyle.Right;
            _search.Width = 50;
            _search.Click += (s, e) =>
            {
                if (SearchPressed != null)
                    SearchPressed(this, EventArgs.Empty);
            };
            Controls.Add(_keyWord);
            Controls.Add(_column);
            Controls.Add(_search);
            Width = 280;
        }

        public bool AllowAdvancedSearch { get; set; }
        public bool ANDORX { get; set; }
        public int combo1 { get; set; }
        public int comboop { get; set; }
        public int comboop2 { get; set; }
        public bool LJFFCX { get; set; }
        public bool myRefilter { get; set; }
        public AdvanceShowType ShowAdvanceType { get; set; }
        public int SearchKeyWordDropWidth { get; set; }

        public string SearchButtonText
        {
            get { return _search.Text; }
            set { _search.Text = value; }
        }

        /// <summary>Width of the column list when it is open.</summary>
        public int SearchColumnDropWidth
        {
            get { return _column.DropDownWidth; }
            set { _column.DropDownWidth = value; }
        }

        /// <summary>Empties the column list; the chosen column is chosen again if it is added back.</summary>
        public void ClearColumns()
        {
            if (_column.SelectedIndex >= 0)
                _keptColumn = SearchColumn;
            _column.Items.Clear();
        }

        public void AddColumn(string field, string header)
        {
            int index = _column.Items.Add(new Column { Field = field, Header = header });
            if (field == _keptColumn || (_column.SelectedIndex < 0 && index == combo1))
                _column.SelectedIndex = index;
        }

        /// <summary>Field of the chosen column, "" when none is chosen.</summary>
        public string SearchColumn
        {
            get
            {
                Column c = _column.SelectedItem as Column;
                return c == null ? "" : c.Field;
            }
        }

        public string KeyWord
        {
            get { return _keyWord.Text; }
        }

        private class Column
        {
            public string Field;
            public string Header;

            public override string ToString()
            {
                return Header;
            }
        }
    }
}
