/*
 * WPF user control with no code-behind logic; its visuals come from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class LevelBackIcon : UserControl
    {
        /// <summary>
        /// Attaches the elements declared in the markup to this instance.
        /// </summary>
        public LevelBackIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
