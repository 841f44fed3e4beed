/*
 * XAML-only WPF user control; this code-behind adds no logic or state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class AccDecInfIcon : UserControl
    {
        /// <summary>
        /// Parses the companion markup and attaches its elements to this control.
        /// </summary>
        public AccDecInfIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
