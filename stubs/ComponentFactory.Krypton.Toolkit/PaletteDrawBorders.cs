// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    [Flags]
    public enum PaletteDrawBorders { Inherit = -1, None = 0, Top = 1, Bottom = 2, Left = 4, Right = 8, TopBottom = Top | Bottom, LeftRight = Left | Right, All = Top | Bottom | Left | Right }
}
