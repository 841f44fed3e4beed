// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Ribbon
{
    /// <summary>The ribbon bar: its tabs, quick access buttons and application button, docked at the top. It draws the
    /// quick access buttons' texts, the visible tabs' texts and the selected (else first visible) tab's groups, each
    /// with its buttons' texts above its own.</summary>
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
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int line = Font.Height + 2, x = 4;
            e.Graphics.DrawString(string.Join("   ", QATButtons.FindAll(b => b.Visible).ConvertAll(b => b.Text)), Font, SystemBrushes.ControlText, 4, 2);
            List<string> tabs = new List<string>();
            foreach (KryptonRibbonTab tab in RibbonTabs) if (tab.Visible) tabs.Add(tab.Text);
            e.Graphics.DrawString(string.Join("   ", tabs), Font, SystemBrushes.ControlText, 4, 2 + line);
            KryptonRibbonTab shown = _selectedTab ?? (tabs.Count > 0 ? RibbonTabs[tabs[0]] : null);
            if (shown == null) return;
            foreach (KryptonRibbonGroup group in shown.Groups)
            {
                int left = x;
                foreach (KryptonRibbonGroupContainer container in group.Items)
                {
                    int y = 2 + 2 * line, width = 0;
                    foreach (KryptonRibbonGroupItem item in container.Items)
                    {
                        if (!(item is KryptonRibbonGroupButton)) continue;
                        string text = ((KryptonRibbonGroupButton)item).TextLine1;
                        e.Graphics.DrawString(text, Font, item.Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, x, y);
                        width = Math.Max(width, (int)e.Graphics.MeasureString(text, Font).Width);
                        y += line;
                    }
                    x += width + 8;
                }
                e.Graphics.DrawString(group.TextLine1, Font, SystemBrushes.GrayText, left, Height - line);
                x = Math.Max(x, left + (int)e.Graphics.MeasureString(group.TextLine1, Font).Width) + 8;
                e.Graphics.DrawLine(SystemPens.ControlDark, x - 6, 2 * line, x - 6, Height - 2);
            }
        }
        public KryptonRibbonTab SelectedTab
        {
            get { return _selectedTab; }
            set { if (_selectedTab != value) { _selectedTab = value; if (SelectedTabChanged != null) SelectedTabChanged(this, EventArgs.Empty); } }
        }
    }
}
