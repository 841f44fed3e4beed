/*
 * WPF user control whose drawing comes entirely from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class AccDecIcon : UserControl
    {
        /// <summary>
        /// Builds the element tree from that markup when the control is created.
        /// </summary>
        public AccDecIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
