/*
 * Code-behind for the users icon; InitializeComponent loads its visuals from the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ActivityIcons
{
    public partial class UsersIcon : UserControl
    {
        public UsersIcon()
        {
            InitializeComponent();
        }
    }
}
