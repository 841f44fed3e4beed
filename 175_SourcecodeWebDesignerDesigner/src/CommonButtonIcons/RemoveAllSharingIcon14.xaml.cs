/*
 * Builds a user control; InitializeComponent loads its XAML once, and later calls return early.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class RemoveAllSharingIcon14 : UserControl
    {
        public RemoveAllSharingIcon14()
        {
            InitializeComponent();
        }
    }
}
