// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Ribbon
{
    public class KryptonRibbonTab : Component
    {
        public string Text { get; set; }
        public string ContextName { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public KryptonRibbonGroupCollection Groups { get; } = new KryptonRibbonGroupCollection();
    }
}
