/*
 * One entry in a ribbon dropdown list, showing a heading, a description and an icon. Hovering
 * shows a selection rectangle, and releasing the left button asks the owning ribbon control to
 * select this entry's category. The ribbon control, category id and type are stored before
 * InitializeComponent and never change.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonDropdownMenuItem : UserControl
    {
        private string _categoryId;
        private RibbonControl _ribbonControl;
        private RibbonControl.CategoryTypes _type;

        public RibbonDropdownMenuItem()
        {
            InitializeComponent();
        }

        internal RibbonDropdownMenuItem(RibbonControl ribbonControl, string categoryId, string heading, string description, UserControl icon, RibbonControl.CategoryTypes type)
        {
            _type = type;
            _ribbonControl = ribbonControl;
            _categoryId = categoryId;

            InitializeComponent();
            Heading.Text = heading;
            Description.Text = description;
            Icon.Content = icon;
        }

        /// <summary>
        /// The selection rectangle is purely a hover cue; leaving the entry collapses it again.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            SelectionRectangle.Visibility = System.Windows.Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            SelectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selection goes through the ribbon control, passing the stored id and type; this
            // entry keeps no selected state.
            _ribbonControl.SelectCategory(_categoryId, _type);
        }
    }
}
