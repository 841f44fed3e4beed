// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonHeaderGroup : Control
    {
        /// <summary>
        /// No header is drawn: the Panel fills the whole control whatever the header settings say,
        /// whereas Krypton shows the headers around it.
        /// </summary>
        public KryptonHeaderGroup() { Panel = new KryptonPanel { Dock = DockStyle.Fill }; Controls.Add(Panel); ValuesPrimary = new HeaderGroupValues(); ValuesSecondary = new HeaderGroupValues(); ButtonSpecs = new List<ButtonSpecHeaderGroup>(); }
        public KryptonPanel Panel { get; private set; }
        public HeaderGroupValues ValuesPrimary { get; private set; }
        public HeaderGroupValues ValuesSecondary { get; private set; }
        public List<ButtonSpecHeaderGroup> ButtonSpecs { get; private set; }
        public PaletteMode PaletteMode { get; set; }
        public bool HeaderVisibleSecondary { get; set; }
        public bool HeaderVisiblePrimary { get; set; } = true;
        public HeaderStyle HeaderStylePrimary { get; set; }
    }
}
