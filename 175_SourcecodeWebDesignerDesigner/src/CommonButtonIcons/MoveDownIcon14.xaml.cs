/*
 * Builds a user control whose three named XAML paths InitializeComponent binds to fields.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class MoveDownIcon14 : UserControl
    {
        public MoveDownIcon14()
        {
            InitializeComponent();
        }
    }
}
