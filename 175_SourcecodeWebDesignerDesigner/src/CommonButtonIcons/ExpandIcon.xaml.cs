/*
 * Builds a user control whose four XAML rectangles InitializeComponent binds to fields.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class ExpandIcon : UserControl
    {
        public ExpandIcon()
        {
            InitializeComponent();
        }
    }
}
