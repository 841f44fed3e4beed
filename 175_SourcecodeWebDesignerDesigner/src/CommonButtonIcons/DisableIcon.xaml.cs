/*
 * Code-behind for the DisableIcon user control; the constructor only loads its XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons
{
    public partial class DisableIcon : UserControl
    {
        public DisableIcon()
        {
            InitializeComponent();
        }
    }
}
