/*
 * InitializeComponent loads this control's XAML, binding only a grid and one canvas.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class GroupIcon14 : UserControl
    {
        public GroupIcon14()
        {
            InitializeComponent();
        }
    }
}
