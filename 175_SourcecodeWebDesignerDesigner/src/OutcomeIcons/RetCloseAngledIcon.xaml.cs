/*
 * XAML-backed WPF user control holding no state or behavior here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class RetCloseAngledIcon : UserControl
    {
        public RetCloseAngledIcon()
        {
            // Instantiates the elements from the companion markup.
            InitializeComponent();
        }
    }
}
