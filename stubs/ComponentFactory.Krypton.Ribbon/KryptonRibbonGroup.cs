// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Ribbon
{
    public class KryptonRibbonGroup : Component
    {
        public string TextLine1 { get; set; }
        public string TextLine2 { get; set; }
        public bool Visible { get; set; } = true;
        public List<KryptonRibbonGroupContainer> Items { get; } = new List<KryptonRibbonGroupContainer>();
    }
}
