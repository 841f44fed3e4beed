// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Ribbon
{
    /// <summary>The ribbon bar: its tabs, quick access buttons and application button, docked at the top.</summary>
    public class KryptonRibbon : Control
    {
        private KryptonRibbonTab _selectedTab;
        public KryptonRibbon() { Dock = DockStyle.Top; }
        public event EventHandler SelectedTabChanged;
        public event CancelEventHandler AppButtonMenuOpening;
        public event EventHandler<ContextMenuArgs> ShowRibbonContextMenu;
        public bool ShowMinimizeButton { get; set; }
        public bool AllowButtonSpecToolTips { get; set; }
        public bool MinimizedMode { get; set; }
        public QATLocation QATLocation { get; set; }
        public RibbonAppButton RibbonAppButton { get; } = new RibbonAppButton();
        public List<ButtonSpecAny> ButtonSpecs { get; } = new List<ButtonSpecAny>();
        public List<KryptonRibbonQATButton> QATButtons { get; } = new List<KryptonRibbonQATButton>();
        public KryptonRibbonTabCollection RibbonTabs { get; } = new KryptonRibbonTabCollection();
        public KryptonRibbonTab SelectedTab
        {
            get { return _selectedTab; }
            set { if (_selectedTab != value) { _selectedTab = value; if (SelectedTabChanged != null) SelectedTabChanged(this, EventArgs.Empty); } }
        }
    }
}
