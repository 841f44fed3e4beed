// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonContextMenuItem : KryptonContextMenuItemBase
    {
        public KryptonContextMenuItem() { }
        public KryptonContextMenuItem(string text) { Text = text; }
        public KryptonContextMenuItem(string text, EventHandler click) { Text = text; Click += click; }
        public event EventHandler Click;
        public TypedCollection<KryptonContextMenuItemBase> Items { get; } = new TypedCollection<KryptonContextMenuItemBase>();
        public string Text { get; set; }
        public Image Image { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public object Tag { get; set; }
        public void PerformClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }
}
