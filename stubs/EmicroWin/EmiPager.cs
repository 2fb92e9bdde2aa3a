// Stand-in for the outside library EmicroWin (the pager of EmiDataGrid), written from what the
// program calls.
using System;
using System.Windows.Forms;

namespace EmicroWin
{
    /// <summary>
    /// Previous / next buttons around the current page number. A button press only asks for the
    /// page (PageRequested); whoever loads it sets PageIndex afterwards.
    /// </summary>
    public class EmiPager : UserControl
    {
        private readonly Button _prev = new Button();
        private readonly Button _next = new Button();
        private readonly Label _page = new Label();
        private int _pageIndex = 1;
        private int _pageCount;
        private bool _hasNextPage;
        private bool _hideNoPage;

        internal event Action<int> PageRequested;

        public EmiPager()
        {
            _prev.Text = "<";
            _prev.Width = 26;
            _prev.Dock = DockStyle.Left;
            _prev.Click += (s, e) => Request(_pageIndex - 1);
            _next.Text = ">";
            _next.Width = 26;
            _next.Dock = DockStyle.Right;
            _next.Click += (s, e) => Request(_pageIndex + 1);
            _page.Dock = DockStyle.Fill;
            _page.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Controls.Add(_page);
            Controls.Add(_prev);
            Controls.Add(_next);
            Width = 110;
            UpdateView();
        }

        /// <summary>Current page, 1-based.</summary>
        public int PageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; UpdateView(); }
        }

        /// <summary>Number of pages; 0 when unknown.</summary>
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; UpdateView(); }
        }

        public bool HasNextPage
        {
            get { return _hasNextPage; }
            set { _hasNextPage = value; UpdateView(); }
        }

        /// <summary>Hides the pager while there is only one page.</summary>
        public bool HideNoPage
        {
            get { return _hideNoPage; }
            set { _hideNoPage = value; UpdateView(); }
        }

        private bool CanGoNext
        {
            get { return _hasNextPage || _pageIndex < _pageCount; }
        }

        private void Request(int page)
        {
            if (PageRequested != null)
                PageRequested(page);
        }

        private void UpdateView()
        {
            _page.Text = _pageCount > 0 ? _pageIndex + " / " + _pageCount : _pageIndex.ToString();
            _prev.Enabled = _pageIndex > 1;
            _next.Enabled = CanGoNext;
            Visible = !(_hideNoPage && _pageIndex <= 1 && !CanGoNext);
        }
    }
}
