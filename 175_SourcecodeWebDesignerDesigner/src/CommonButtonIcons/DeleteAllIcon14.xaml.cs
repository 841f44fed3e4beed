/*
 * InitializeComponent loads this control's XAML once, then binds its named canvases and shapes.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class DeleteAllIcon14 : UserControl
    {
        public DeleteAllIcon14()
        {
            InitializeComponent();
        }
    }
}
