/*
 * Code-behind for the SettingsIcon user control; the constructor only loads its XAML markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.MenuIcons
{
    public partial class SettingsIcon : UserControl
    {
        public SettingsIcon()
        {
            InitializeComponent();
        }
    }
}
