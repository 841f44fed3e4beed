/*
 * Code-behind for the escalations popup icon; InitializeComponent builds its visuals from the XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ActivityPopupIcons
{
    public partial class EscalationsIcon : UserControl
    {
        public EscalationsIcon()
        {
            InitializeComponent();
        }
    }
}
