/*
 * Builds a user control whose three XAML paths InitializeComponent binds to fields.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class DeleteIcon14 : UserControl
    {
        public DeleteIcon14()
        {
            InitializeComponent();
        }
    }
}
