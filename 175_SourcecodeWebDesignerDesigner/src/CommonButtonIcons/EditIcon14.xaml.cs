/*
 * Builds a user control; InitializeComponent loads its XAML paths, skipping repeat calls.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class EditIcon14 : UserControl
    {
        public EditIcon14()
        {
            InitializeComponent();
        }
    }
}
