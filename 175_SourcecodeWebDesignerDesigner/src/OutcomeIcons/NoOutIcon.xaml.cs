/*
 * WPF user control defined almost entirely by its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class NoOutIcon : UserControl
    {
        public NoOutIcon()
        {
            // Without this call the control would render nothing.
            InitializeComponent();
        }
    }
}
