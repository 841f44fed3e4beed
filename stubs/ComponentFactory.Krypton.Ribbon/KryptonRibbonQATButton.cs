// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Ribbon
{
    public class KryptonRibbonQATButton : Component
    {
        public event EventHandler Click;
        public Image Image { get; set; }
        public string Text { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipBody { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public void PerformClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }
}
