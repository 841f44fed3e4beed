// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class ButtonSpec : Component
    {
        public event EventHandler Click;
        public string Text { get; set; }
        public string ExtraText { get; set; }
        public string ToolTipTitle { get; set; }
        public string UniqueName { get; set; }
        public Image Image { get; set; }
        public bool Visible { get; set; } = true;
        public PaletteRelativeEdgeAlign Edge { get; set; }
        public void PerformClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }
}
