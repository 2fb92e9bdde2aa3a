// Stand-in for the outside library NJFLib (CollapsibleSplitter), written from what the program
// calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NJFLib.Controls
{
    public enum VisualStyles
    {
        Mozilla
    }

    /// <summary>
    /// A splitter that hides or shows ControlToHide when clicked (pressed and released without
    /// moving); dragging still resizes while the control is shown. No animation.
    /// </summary>
    public class CollapsibleSplitter : Splitter
    {
        private Point _downAt;
        private Border3DStyle _borderStyle3D = Border3DStyle.Flat;

        public int AnimationDelay { get; set; }
        public int AnimationStep { get; set; }
        public bool ExpandParentForm { get; set; }
        public bool UseAnimations { get; set; }
        public VisualStyles VisualStyle { get; set; }
        public Control ControlToHide { get; set; }

        public Border3DStyle BorderStyle3D
        {
            get { return _borderStyle3D; }
            set { _borderStyle3D = value; Invalidate(); }
        }

        protected override Size DefaultSize
        {
            get { return new Size(8, 8); }
        }

        private bool IsCollapsed
        {
            get { return ControlToHide != null && !ControlToHide.Visible; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _downAt = e.Location;
            if (!IsCollapsed)
                base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (ControlToHide != null && e.Button == MouseButtons.Left
                && Math.Abs(e.X - _downAt.X) < 3 && Math.Abs(e.Y - _downAt.Y) < 3)
            {
                ControlToHide.Visible = !ControlToHide.Visible;
                Invalidate();
            }
        }

        /// <summary>Draws the border and, in the middle, an arrow pointing where a click moves the edge.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle r = ClientRectangle;
            ControlPaint.DrawBorder3D(e.Graphics, r, _borderStyle3D);
            int cx = r.Width / 2, cy = r.Height / 2;
            int d = !IsCollapsed ^ (Dock == DockStyle.Bottom || Dock == DockStyle.Right) ? -2 : 2;
            Point[] arrow = Dock == DockStyle.Top || Dock == DockStyle.Bottom
                ? new[] { new Point(cx - 4, cy - d), new Point(cx + 4, cy - d), new Point(cx, cy + d) }
                : new[] { new Point(cx - d, cy - 4), new Point(cx - d, cy + 4), new Point(cx + d, cy) };
            e.Graphics.FillPolygon(SystemBrushes.ControlDarkDark, arrow);
        }
    }
}
