/*
 * WPF user control whose visual tree comes solely from its paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class RetCloseIcon : UserControl
    {
        /// <summary>
        /// Loads that markup each time a new instance is created.
        /// </summary>
        public RetCloseIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
