// Stand-in for the outside library EmicroBobForm (Tip), written from what the program calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EmicroBobForm
{
    /// <summary>A small top-most window that shows a message and closes by itself.</summary>
    public class Tip : Form
    {
        public enum ShowDock
        {
            BottomRight,
            Center
        }

        private readonly Timer _timer = new Timer();

        private Tip(string text, string title, ShowDock dock, int seconds)
        {
            Text = title ?? "";
            FormBorderStyle = string.IsNullOrEmpty(title) ? FormBorderStyle.None : FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.LightYellow;
            Size = new Size(300, 120);
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = text;
            Controls.Add(label);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = dock == ShowDock.Center
                ? new Point(area.Left + (area.Width - Width) / 2, area.Top + (area.Height - Height) / 2)
                : new Point(area.Right - Width - 10, area.Bottom - Height - 10);
            _timer.Interval = Math.Max(1, seconds) * 1000;
            _timer.Tick += (s, e) => Close();
            _timer.Start();
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Show never waits: the tip is shown modeless, and a call from a thread other than the
        /// UI thread is handed to the first open form.
        /// </summary>
        public static class Alter
        {
            private const int DefaultSeconds = 3;

            public static void Show(string text)
            {
                Open(text, null, ShowDock.BottomRight, DefaultSeconds);
            }

            public static void Show(string text, ShowDock dock)
            {
                Open(text, null, dock, DefaultSeconds);
            }

            public static void Show(string text, string title, ShowDock dock)
            {
                Open(text, title, dock, DefaultSeconds);
            }

            public static void Show(string text, int seconds)
            {
                Open(text, null, ShowDock.BottomRight, seconds);
            }

            private static void Open(string text, string title, ShowDock dock, int seconds)
            {
                Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                if (owner != null && owner.InvokeRequired)
                {
                    owner.BeginInvoke(new Action(() => Open(text, title, dock, seconds)));
                    return;
                }
                new Tip(text, title, dock, seconds).Show();
            }
        }
    }
}
