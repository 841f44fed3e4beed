// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Ribbon
{
    /// <summary>The tabs of a ribbon, found by index or by their text.</summary>
    public class KryptonRibbonTabCollection : System.Collections.ObjectModel.Collection<KryptonRibbonTab>
    {
        public KryptonRibbonTab this[string name]
        {
            get
            {
                foreach (KryptonRibbonTab tab in this)
                if (string.Equals(tab.Text, name, StringComparison.OrdinalIgnoreCase)) return tab;
                return null;
            }
        }
    }
}
