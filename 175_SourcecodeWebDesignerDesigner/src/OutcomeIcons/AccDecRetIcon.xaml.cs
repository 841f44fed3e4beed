/*
 * WPF user control drawn wholly by its XAML, with no extra code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class AccDecRetIcon : UserControl
    {
        public AccDecRetIcon()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
