// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Ribbon
{
    public class KryptonRibbonGroupButton : KryptonRibbonGroupItem
    {
        public event EventHandler Click;
        public string TextLine1 { get; set; }
        public string TextLine2 { get; set; }
        public Image ImageSmall { get; set; }
        public Image ImageLarge { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipBody { get; set; }
        public void PerformClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }
}
