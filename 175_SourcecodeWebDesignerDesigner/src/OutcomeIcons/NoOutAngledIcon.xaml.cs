/*
 * WPF user control whose shapes are all declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class NoOutAngledIcon : UserControl
    {
        public NoOutAngledIcon()
        {
            // Builds those shapes when the control is constructed.
            InitializeComponent();
        }
    }
}
