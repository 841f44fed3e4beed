/*
 * XAML-defined WPF user control; the class only wires up its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class AccDecRewIcon : UserControl
    {
        public AccDecRewIcon()
        {
            // Creates the visual content declared in the paired XAML.
            InitializeComponent();
        }
    }
}
