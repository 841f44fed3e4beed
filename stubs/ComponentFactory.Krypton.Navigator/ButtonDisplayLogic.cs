// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Navigator
{
    public enum ButtonDisplayLogic { None, Context, NextPrevious, ContextNextPrevious }
}
