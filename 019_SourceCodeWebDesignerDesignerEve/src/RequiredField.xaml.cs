/*
 * Code-behind for a user control that only loads its layout from XAML.
 */
using System.Windows.Controls;


namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class RequiredField : UserControl
    {
        public RequiredField()
        {
            InitializeComponent();

        }
    }
}
