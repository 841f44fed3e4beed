/*
 * A WPF user control that holds no state or handlers; its constructor builds the visual content
 * defined in the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Icons
{
    public partial class MethodIconLoad : UserControl
    {
        public MethodIconLoad()
        {
            InitializeComponent();
        }
    }
}
