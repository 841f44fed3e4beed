/*
 * Builds a user control whose XAML grid and canvas InitializeComponent loads once.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class InsertIcon14 : UserControl
    {
        public InsertIcon14()
        {
            InitializeComponent();
        }
    }
}
