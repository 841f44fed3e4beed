/*
 * XAML-only WPF user control; the constructor just loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class LevelForwardIcon : UserControl
    {
        public LevelForwardIcon()
        {
            // Must run before any named element is touched.
            InitializeComponent();
        }
    }
}
