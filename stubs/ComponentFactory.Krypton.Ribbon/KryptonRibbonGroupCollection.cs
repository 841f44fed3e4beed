// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Ribbon
{
    /// <summary>The groups of a tab, found by index or by their first text line.</summary>
    public class KryptonRibbonGroupCollection : System.Collections.ObjectModel.Collection<KryptonRibbonGroup>
    {
        public KryptonRibbonGroup this[string name]
        {
            get
            {
                foreach (KryptonRibbonGroup group in this)
                if (string.Equals(group.TextLine1, name, StringComparison.OrdinalIgnoreCase)) return group;
                return null;
            }
        }
    }
}
