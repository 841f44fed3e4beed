/*
 * Code-behind for the destinations popup icon, whose visuals come from XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ActivityPopupIcons
{
    public partial class DestinationsIcon : UserControl
    {
        public DestinationsIcon()
        {
            InitializeComponent();
        }
    }
}
