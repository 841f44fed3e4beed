// Stand-in for the Krypton Ribbon, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Ribbon
{
    /// <summary>A container of ribbon group items: a triple, lines or a cluster.</summary>
    public abstract class KryptonRibbonGroupContainer : KryptonRibbonGroupItem
    {
        public List<KryptonRibbonGroupItem> Items { get; } = new List<KryptonRibbonGroupItem>();
    }
}
