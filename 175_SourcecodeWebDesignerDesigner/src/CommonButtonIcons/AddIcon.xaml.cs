/*
 * Constructs a user control whose paths and rectangles InitializeComponent loads from XAML.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class AddIcon : UserControl
    {
        public AddIcon()
        {
            InitializeComponent();
        }
    }
}
