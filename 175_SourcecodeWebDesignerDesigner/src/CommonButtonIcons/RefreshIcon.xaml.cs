/*
 * Builds a user control whose nested canvases and paths InitializeComponent loads from XAML.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class RefreshIcon : UserControl
    {
        public RefreshIcon()
        {
            InitializeComponent();
        }
    }
}
