// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonPanel : Panel, ISupportInitialize
    {
        public PaletteBack StateCommon { get; } = new PaletteBack();
        public PaletteBack StateNormal { get; } = new PaletteBack();
        public PaletteBack StateDisabled { get; } = new PaletteBack();
        public void BeginInit() { }
        public void EndInit() { }
        public PaletteMode PaletteMode { get; set; }
        public PaletteBackStyle PanelBackStyle { get; set; }
    }
}
