// Stand-in for the Krypton Toolkit, an outside Windows Forms UI library that no registry serves: called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonComboBox : ComboBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}
