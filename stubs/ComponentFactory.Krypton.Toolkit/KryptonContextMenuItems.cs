// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonContextMenuItems : KryptonContextMenuItemBase
    {
        public KryptonContextMenuItems() { }
        public KryptonContextMenuItems(KryptonContextMenuItemBase[] children) { foreach (KryptonContextMenuItemBase child in children) Items.Add(child); }
        public TypedCollection<KryptonContextMenuItemBase> Items { get; } = new TypedCollection<KryptonContextMenuItemBase>();
        /// <summary>
        /// Krypton draws its context menus itself, but here they become standard ToolStrip items. A
        /// group's children are flattened into the surrounding list, hidden items are dropped, and
        /// separators become ToolStripSeparators.
        /// </summary>
        internal static void AddTo(ToolStripItemCollection target, IEnumerable<KryptonContextMenuItemBase> items)
        {
            foreach (KryptonContextMenuItemBase item in items)
            {
                if (!item.Visible) continue;
                KryptonContextMenuItems group = item as KryptonContextMenuItems;
                KryptonContextMenuItem menuItem = item as KryptonContextMenuItem;
                if (group != null) AddTo(target, group.Items);
                else if (item is KryptonContextMenuSeparator) target.Add(new ToolStripSeparator());
                else if (menuItem != null)
                {
                    ToolStripMenuItem stripItem = new ToolStripMenuItem(menuItem.Text, menuItem.Image, (sender, e) => menuItem.PerformClick());
                    stripItem.Enabled = menuItem.Enabled;
                    stripItem.Checked = menuItem.Checked;
                    AddTo(stripItem.DropDownItems, menuItem.Items);
                    target.Add(stripItem);
                }
            }
        }
    }
}
