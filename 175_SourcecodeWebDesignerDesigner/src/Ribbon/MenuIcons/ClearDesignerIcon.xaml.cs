/*
 * Code-behind for a XAML-defined icon user control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
    public partial class ClearDesignerIcon : UserControl
    {
        public ClearDesignerIcon()
        {
            InitializeComponent();
        }
    }
}
