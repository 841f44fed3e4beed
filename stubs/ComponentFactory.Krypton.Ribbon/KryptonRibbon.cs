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
    /// visible quick access buttons' texts, the application button (a round button left of the tabs), the visible tabs'
    /// texts and the selected (else, unless minimized, first visible) tab's groups, each with its buttons' texts above
    /// its own; a left click on a drawn quick access or group button that is enabled raises its Click, one on the
    /// application button raises AppButtonMenuOpening, and one on a tab's text selects the tab.</summary>
    public class KryptonRibbon : Control
    {
        private KryptonRibbonTab _selectedTab;
        private bool _minimizedMode;
        public KryptonRibbon() { Dock = DockStyle.Top; }
        public event EventHandler SelectedTabChanged;
        public event CancelEventHandler AppButtonMenuOpening;
        public event EventHandler<ContextMenuArgs> ShowRibbonContextMenu;
        public bool ShowMinimizeButton { get; set; }
        public bool AllowButtonSpecToolTips { get; set; }
        public bool MinimizedMode
        {
            get { return _minimizedMode; }
            set { if (_minimizedMode != value) { _minimizedMode = value; Invalidate(); } }
        }
        public QATLocation QATLocation { get; set; }
        public RibbonAppButton RibbonAppButton { get; } = new RibbonAppButton();
        public List<ButtonSpecAny> ButtonSpecs { get; } = new List<ButtonSpecAny>();
        public List<KryptonRibbonQATButton> QATButtons { get; } = new List<KryptonRibbonQATButton>();
        public KryptonRibbonTabCollection RibbonTabs { get; } = new KryptonRibbonTabCollection();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            KryptonRibbonTab shown = ShownTab();
            foreach (KeyValuePair<Rectangle, object> part in Parts())
            {
                KryptonRibbonGroup group = part.Value as KryptonRibbonGroup;
                if (group != null)
                {
                    TextRenderer.DrawText(e.Graphics, group.TextLine1, Font, new Point(part.Key.Left, part.Key.Bottom - Font.Height), SystemColors.GrayText);
                    e.Graphics.DrawLine(SystemPens.ControlDark, part.Key.Right, part.Key.Top, part.Key.Right, part.Key.Bottom);
                    continue;
                }
                if (part.Value == RibbonAppButton)
                {
                    e.Graphics.FillEllipse(SystemBrushes.Highlight, part.Key);
                    continue;
                }
                TextRenderer.DrawText(e.Graphics, TextOf(part.Value), Font, part.Key.Location, IsEnabled(part.Value) ? SystemColors.ControlText : SystemColors.GrayText);
                if (part.Value == shown) e.Graphics.DrawRectangle(SystemPens.ControlDark, part.Key);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            KeyValuePair<Rectangle, object> part = Parts().Find(p => p.Key.Contains(e.Location));
            if (part.Value == RibbonAppButton)
            {
                // Not cancelled, the ribbon would open its own application menu, to which these callers add no items.
                if (AppButtonMenuOpening != null) AppButtonMenuOpening(this, new CancelEventArgs());
            }
            else if (part.Value is KryptonRibbonTab) SelectedTab = (KryptonRibbonTab)part.Value;
            else if (part.Value is KryptonRibbonQATButton && IsEnabled(part.Value)) ((KryptonRibbonQATButton)part.Value).PerformClick();
            else if (part.Value is KryptonRibbonGroupButton && IsEnabled(part.Value)) ((KryptonRibbonGroupButton)part.Value).PerformClick();
        }

        /// <summary>Where each part is drawn, for painting and clicks alike: the quick access buttons on the first line,
        /// the application button and the tabs on the second, then the shown tab's groups side by side, each container's
        /// buttons in a column, and after its buttons each group, spanning them down to its caption at the ribbon's
        /// foot.</summary>
        private List<KeyValuePair<Rectangle, object>> Parts()
        {
            List<KeyValuePair<Rectangle, object>> parts = new List<KeyValuePair<Rectangle, object>>();
            int line = Font.Height + 2, space = TextRenderer.MeasureText("   ", Font).Width, x = 4;
            foreach (KryptonRibbonQATButton button in QATButtons)
                if (button.Visible) x = Add(parts, button, button.Text, x, 2).Right + space;
            parts.Add(new KeyValuePair<Rectangle, object>(new Rectangle(4, 2 + line, line, line), RibbonAppButton));
            x = 4 + line + space;
            foreach (KryptonRibbonTab tab in RibbonTabs)
                if (tab.Visible) x = Add(parts, tab, tab.Text, x, 2 + line).Right + space;
            KryptonRibbonTab shown = ShownTab();
            if (shown == null) return parts;
            x = 4;
            foreach (KryptonRibbonGroup group in shown.Groups)
            {
                int left = x;
                foreach (KryptonRibbonGroupContainer container in group.Items)
                {
                    int y = 2 + 2 * line, right = x;
                    foreach (KryptonRibbonGroupItem item in container.Items)
                    {
                        if (!(item is KryptonRibbonGroupButton)) continue;
                        right = Math.Max(right, Add(parts, item, ((KryptonRibbonGroupButton)item).TextLine1, x, y).Right);
                        y += line;
                    }
                    x = right + 8;
                }
                x = Math.Max(x, left + TextRenderer.MeasureText(group.TextLine1 ?? string.Empty, Font).Width + 8);
                parts.Add(new KeyValuePair<Rectangle, object>(Rectangle.FromLTRB(left, 2 * line, x - 6, Height - 2), group));
            }
            return parts;
        }

        private Rectangle Add(List<KeyValuePair<Rectangle, object>> parts, object item, string text, int x, int y)
        {
            Rectangle bounds = new Rectangle(new Point(x, y), TextRenderer.MeasureText(text ?? string.Empty, Font));
            parts.Add(new KeyValuePair<Rectangle, object>(bounds, item));
            return bounds;
        }

        private KryptonRibbonTab ShownTab()
        {
            if (_selectedTab != null || _minimizedMode) return _selectedTab;
            foreach (KryptonRibbonTab tab in RibbonTabs) if (tab.Visible) return tab;
            return null;
        }

        private static string TextOf(object item)
        {
            if (item is KryptonRibbonQATButton) return ((KryptonRibbonQATButton)item).Text;
            if (item is KryptonRibbonTab) return ((KryptonRibbonTab)item).Text;
            return ((KryptonRibbonGroupButton)item).TextLine1;
        }

        private static bool IsEnabled(object item)
        {
            if (item is KryptonRibbonQATButton) return ((KryptonRibbonQATButton)item).Enabled;
            return !(item is KryptonRibbonGroupButton) || ((KryptonRibbonGroupButton)item).Enabled;
        }

        public KryptonRibbonTab SelectedTab
        {
            get { return _selectedTab; }
            set { if (_selectedTab != value) { _selectedTab = value; Invalidate(); if (SelectedTabChanged != null) SelectedTabChanged(this, EventArgs.Empty); } }
        }
    }
}
