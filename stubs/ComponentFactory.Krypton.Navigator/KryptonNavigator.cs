// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    /// <summary>Shows one of its pages at a time, the first until another is selected, below a strip with a button for
    /// each page that selects it; the selected page fills the control.</summary>
    public class KryptonNavigator : Control
    {
        private KryptonPage _selectedPage;
        private readonly ToolStrip _headers = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        public KryptonNavigator()
        {
            Controls.Add(_headers);
            Pages = new KryptonPageCollection();
            Pages.Changed += (sender, e) => ShowPages();
            Button = new NavigatorButton();
            Header = new NavigatorHeader();
            Outlook = new NavigatorOutlook();
            ToolTips = new NavigatorToolTips();
            PopupPages = new NavigatorPopupPages();
        }
        public event EventHandler SelectedPageChanged;
        public KryptonPageCollection Pages { get; private set; }
        public NavigatorButton Button { get; private set; }
        public NavigatorHeader Header { get; private set; }
        public NavigatorOutlook Outlook { get; private set; }
        public NavigatorToolTips ToolTips { get; private set; }
        public NavigatorPopupPages PopupPages { get; private set; }
        /// <summary>
        /// The mode and palette are stored only, and the pages always show below the same strip of
        /// buttons; in Krypton these settings choose how the pages and their headers are drawn.
        /// </summary>
        public NavigatorMode NavigatorMode { get; set; }
        public PaletteMode PaletteMode { get; set; }
        public new AutoSizeMode AutoSizeMode { get; set; }
        public KryptonPage SelectedPage
        {
            get { return _selectedPage ?? (Pages.Count > 0 ? Pages[0] : null); }
            set
            {
                if (_selectedPage == value) return;
                if (_selectedPage != null) Controls.Remove(_selectedPage);
                _selectedPage = value;
                if (value != null) { value.Dock = DockStyle.Fill; Controls.Add(value); value.BringToFront(); }
                foreach (ToolStripButton header in _headers.Items) header.Checked = header.Tag == value;
                if (SelectedPageChanged != null) SelectedPageChanged(this, EventArgs.Empty);
            }
        }
        private void ShowPages()
        {
            _headers.Items.Clear();
            foreach (KryptonPage page in Pages)
            {
                KryptonPage shown = page;
                _headers.Items.Add(new ToolStripButton(page.Text, page.ImageSmall, (sender, e) => SelectedPage = shown) { Tag = page, Checked = page == _selectedPage });
            }
            if (_selectedPage == null || !Pages.Contains(_selectedPage)) SelectedPage = Pages.Count > 0 ? Pages[0] : null;
        }
        public int SelectedIndex
        {
            get { return SelectedPage == null ? -1 : Pages.IndexOf(SelectedPage); }
            set { SelectedPage = value >= 0 && value < Pages.Count ? Pages[value] : null; }
        }
    }
}
