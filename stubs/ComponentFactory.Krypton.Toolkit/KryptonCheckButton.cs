// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonCheckButton : KryptonButton
    {
        private bool _checked;
        public PaletteTriple StateCheckedNormal { get; } = new PaletteTriple();
        public PaletteTriple StateCheckedTracking { get; } = new PaletteTriple();
        public PaletteTriple StateCheckedPressed { get; } = new PaletteTriple();
        public event EventHandler CheckedChanged;
        public bool Checked
        {
            get { return _checked; }
            set { if (_checked != value) { _checked = value; if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty); } }
        }
    }
}
