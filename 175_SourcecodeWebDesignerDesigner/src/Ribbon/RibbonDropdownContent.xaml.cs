/*
 * Shows a heading next to an icon as a dropdown entry; the parameterless constructor leaves both
 * at their XAML defaults.
 */
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonDropdownContent : UserControl
    {
        public RibbonDropdownContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The markup must be loaded before Heading and Icon exist, so InitializeComponent comes
        /// first.
        /// </summary>
        public RibbonDropdownContent(string heading, UserControl icon)
        {
            InitializeComponent();
            Heading.Text = heading;
            Icon.Content = icon;
        }
    }
}
