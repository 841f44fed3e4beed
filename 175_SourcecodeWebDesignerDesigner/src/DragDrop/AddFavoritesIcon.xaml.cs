/*
 * Code-behind for the AddFavoritesIcon user control; the constructor only loads its XAML markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.DragDrop
{
    public partial class AddFavoritesIcon : UserControl
    {
        public AddFavoritesIcon()
        {
            InitializeComponent();
        }
    }
}
