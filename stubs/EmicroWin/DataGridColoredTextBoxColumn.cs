// Stand-in for the outside library EmicroWin (DataGridColoredTextBoxColumn), written from what
// the program calls.
using System.Drawing;
using System.Windows.Forms;

namespace EmicroWin
{
    /// <summary>
    /// A text column that paints rows that are not selected in the table style's BackColor and
    /// AlternatingBackColor. The other properties are only kept for the designer code.
    /// </summary>
    public class DataGridColoredTextBoxColumn : DataGridTextBoxColumn
    {
        public bool CanMerage { get; set; }

        public StringAlignment DrawLineType { get; set; }

        public TotalType TotalType { get; set; }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            DataGridTableStyle style = DataGridTableStyle;
            if (style == null || style.DataGrid == null || style.DataGrid.IsSelected(rowNum))
            {
                base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
                return;
            }
            using (Brush back = new SolidBrush(rowNum % 2 == 0 ? style.BackColor : style.AlternatingBackColor))
                base.Paint(g, bounds, source, rowNum, back, foreBrush, alignToRight);
        }
    }
}
