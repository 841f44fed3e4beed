// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonLinkLabel : LinkLabel
    {
        public KryptonLinkLabel() { Values = new LabelValues(); }
        public LabelStyle LabelStyle { get; set; }
        public PaletteMode PaletteMode { get; set; }
        public KryptonLinkBehavior LinkBehavior { get; set; }
        public LabelValues Values { get; private set; }
        /// <summary>
        /// These palette states are stored only, and the label draws as a plain LinkLabel.
        /// </summary>
        public PaletteContent StateCommon { get; } = new PaletteContent();
        public PaletteContent OverrideFocus { get; } = new PaletteContent();
        public PaletteContent OverrideNotVisited { get; } = new PaletteContent();
        public PaletteContent OverrideVisited { get; } = new PaletteContent();
        public PaletteContent OverridePressed { get; } = new PaletteContent();
    }
}
