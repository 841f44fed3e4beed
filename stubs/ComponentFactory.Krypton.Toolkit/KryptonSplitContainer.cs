// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonSplitContainer : SplitContainer
    {
        public PaletteMode PaletteMode { get; set; }
        public PaletteTriple StateCommon { get; } = new PaletteTriple();
        public PaletteTriple StateNormal { get; } = new PaletteTriple();

        /// <summary>
        /// A width of 0, which the Windows Forms container refuses, leaves the narrowest splitter it takes.
        /// </summary>
        public new int SplitterWidth
        {
            get { return base.SplitterWidth; }
            set { base.SplitterWidth = Math.Max(1, value); }
        }
    }
}
