// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>A label sized to its text, which is its values' text.</summary>
    public class KryptonLabel : Label
    {
        public KryptonLabel() { Values = new LabelValues(); AutoSize = true; }
        public LabelStyle LabelStyle { get; set; }
        public PaletteMode PaletteMode { get; set; }
        public LabelValues Values { get; private set; }
        public override string Text
        {
            get { return Values.Text ?? string.Empty; }
            set { Values.Text = value; base.Text = value; }
        }
        public PaletteContent StateCommon { get; } = new PaletteContent();
        public PaletteContent StateNormal { get; } = new PaletteContent();
    }
}
