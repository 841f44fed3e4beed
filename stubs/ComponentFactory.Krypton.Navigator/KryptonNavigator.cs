// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    /// <summary>Shows one of its pages at a time; the selected page fills the control.</summary>
    public class KryptonNavigator : Control
    {
        private KryptonPage _selectedPage;
        public KryptonNavigator()
        {
            Pages = new KryptonPageCollection();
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
                if (value != null) { value.Dock = DockStyle.Fill; Controls.Add(value); }
                if (SelectedPageChanged != null) SelectedPageChanged(this, EventArgs.Empty);
            }
        }
        public int SelectedIndex
        {
            get { return SelectedPage == null ? -1 : Pages.IndexOf(SelectedPage); }
            set { SelectedPage = value >= 0 && value < Pages.Count ? Pages[value] : null; }
        }
    }
}
