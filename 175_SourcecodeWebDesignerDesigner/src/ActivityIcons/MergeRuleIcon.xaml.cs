/*
 * Code-behind for the merge rule icon, whose visuals come from XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ActivityIcons
{
    public partial class MergeRuleIcon : UserControl
    {
        public MergeRuleIcon()
        {
            InitializeComponent();
        }
    }
}
