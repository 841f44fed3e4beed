// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    public class NavigatorOutlook
    {
        public NavigatorOutlook() { Mini = new NavigatorOutlookMini(); }
        public NavigatorOutlookMini Mini { get; private set; }
        public bool ShowDropDownButton { get; set; }
    }
}
