/*
 * Builds a user control; InitializeComponent loads its XAML and looks up three paths.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class MoveUpIcon14 : UserControl
    {
        public MoveUpIcon14()
        {
            InitializeComponent();
        }
    }
}
