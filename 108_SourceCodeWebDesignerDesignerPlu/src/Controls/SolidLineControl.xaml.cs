/*
 * Code-behind for a user control with no logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class SolidLineControl : UserControl
    {
        public SolidLineControl()
        {
            this.InitializeComponent();
        }
    }
}
