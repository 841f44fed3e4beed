/*
 * Code-behind for the settings popup icon; its visuals are built from XAML by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ActivityPopupIcons
{
    public partial class SettingsIcon : UserControl
    {
        public SettingsIcon()
        {
            InitializeComponent();
        }
    }
}
