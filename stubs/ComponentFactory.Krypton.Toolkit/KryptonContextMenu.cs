// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonContextMenu : Component
    {
        public TypedCollection<KryptonContextMenuItemBase> Items { get; } = new TypedCollection<KryptonContextMenuItemBase>();
        /// <summary>Shows the menu's items as a context menu strip at the screen point.</summary>
        public void Show(Point screenPoint)
        {
            ContextMenuStrip strip = new ContextMenuStrip();
            KryptonContextMenuItems.AddTo(strip.Items, Items);
            strip.Show(screenPoint);
        }
    }
}
