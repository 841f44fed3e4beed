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

        /// <summary>Scales the user controls it holds with itself: when a form's font scales the panel, Mono moves such a
        /// control but keeps its size, although the control has already scaled its own controls.</summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            foreach (Control control in Controls)
                if (control is ContainerControl && ((ContainerControl)control).AutoScaleMode != AutoScaleMode.Inherit)
                    control.Size = new Size((int)Math.Round(control.Width * factor.Width), (int)Math.Round(control.Height * factor.Height));
        }
    }
}
