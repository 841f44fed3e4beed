/*
 * Builds a user control whose grid and canvas InitializeComponent finds by name after loading.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class UngroupIcon14 : UserControl
    {
        public UngroupIcon14()
        {
            InitializeComponent();
        }
    }
}
