// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>A button whose text is its values' text, drawn in its common state's short text font where one is given.</summary>
    public class KryptonButton : Button
    {
        public ButtonStyle ButtonStyle { get; set; }
        public PaletteMode PaletteMode { get; set; }
        public ButtonValues Values { get; } = new ButtonValues();
        public override string Text
        {
            get { return Values.Text ?? string.Empty; }
            set { Values.Text = value; base.Text = value; }
        }
        public override Font Font
        {
            get { return StateCommon.Content.ShortText.Font ?? base.Font; }
            set { base.Font = value; }
        }
        public PaletteTriple StateCommon { get; } = new PaletteTriple();
        public PaletteTriple StateNormal { get; } = new PaletteTriple();
        public PaletteTriple StateTracking { get; } = new PaletteTriple();
        public PaletteTriple StatePressed { get; } = new PaletteTriple();
    }
}
