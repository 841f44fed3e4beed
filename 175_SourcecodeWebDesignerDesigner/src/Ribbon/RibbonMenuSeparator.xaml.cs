/*
 * Code-behind for a XAML-defined separator control with no behaviour of its own.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonMenuSeparator : UserControl
    {
        public RibbonMenuSeparator()
        {
            InitializeComponent();
        }
    }
}
