/*
 * WPF user control whose appearance lives entirely in its XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.OutcomeIcons
{
    public partial class BackIcon : UserControl
    {
        /// <summary>
        /// Loads the markup so the icon has content to render.
        /// </summary>
        public BackIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
