// Stand-in for the Krypton Navigator, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    public class NavigatorHeader
    {
        public NavigatorHeader() { HeaderValuesPrimary = new HeaderGroupValues(); HeaderValuesSecondary = new HeaderGroupValues(); }
        public HeaderGroupValues HeaderValuesPrimary { get; private set; }
        public HeaderGroupValues HeaderValuesSecondary { get; private set; }
        public VisualOrientation HeaderPositionBar { get; set; }
        public HeaderStyle HeaderStylePrimary { get; set; }
    }
}
