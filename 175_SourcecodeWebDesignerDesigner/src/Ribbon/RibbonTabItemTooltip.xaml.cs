/*
 * Hover tooltip owned by a RibbonTabItem that shows a heading, a description and an optional
 * delete button. Its mouse events call back into the parent tab to keep the tooltip open, start
 * hiding it, forward a press, or delete the tab.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonTabItemTooltip : UserControl
    {
        private RibbonTabItem _parent;

        public RibbonTabItemTooltip(RibbonTabItem parent, string heading, string description, bool allowDelete)
        {
            _parent = parent;
            InitializeComponent();
            Heading.Text = heading;
            Description.Text = description;
            if (!allowDelete)
            {
                // When deletion is not allowed, the button is collapsed, not disabled.
                DeleteButton.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the tooltip cancels the hide that the tab's MouseLeave may have scheduled.
            _parent.KeepTooltipOpen();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            _parent.StartHidingTooltip();
        }

        internal void Update(string heading, string description)
        {
            Heading.Text = heading;
            Description.Text = description;
        }

        /// <summary>
        /// The cut-out works in reverse: entering it starts hiding, and leaving it back into the
        /// tooltip keeps it open.
        /// </summary>
        private void MouseLeaveCutOut_MouseEnter(object sender, MouseEventArgs e)
        {
            _parent.StartHidingTooltip();
        }

        private void MouseLeaveCutOut_MouseLeave(object sender, MouseEventArgs e)
        {
            _parent.KeepTooltipOpen();
        }

        /// <summary>
        /// A press on the tooltip's highlight acts like a press on the tab itself.
        /// </summary>
        private void MouseOverRectangles_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _parent.DoMouseDownEvent(e);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The tooltip is closed first, so it is already gone when DeleteClicked handlers run.
            _parent.HideTooltipImmediately();
            _parent.OnDeleteClicked();
        }
    }
}
