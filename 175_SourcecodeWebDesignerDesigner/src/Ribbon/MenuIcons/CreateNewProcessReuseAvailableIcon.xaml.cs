/*
 * Code-behind for a XAML-defined icon user control; the constructor only loads the markup, with no
 * further setup or state.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.Ribbon.MenuIcons
{
    public partial class CreateNewProcessReuseAvailableIcon : UserControl
    {
        public CreateNewProcessReuseAvailableIcon()
        {
            InitializeComponent();
        }
    }
}
