/*
 * A list entry that shows an icon and a destination's display name, and optionally its type; it
 * highlights while the mouse is over it and starts a drag of its destination when pressed. The
 * constructor stores the drag icon, destination and background panel, then fills in the visuals.
 * On a left-button press it hands itself, those stored values and the OnDragDropCompleted callback
 * to Page.MainPage.PrepareForDragDrop. SetDragPanel swaps the background panel used by later
 * drags.
 */
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ActivityWhoResultControl : UserControl
    {
        private DestinationTemplate _destination;
        private UserControl _dragIcon;
        private Panel _dragBackground;

        /// <summary>
        /// Passes showType as false, so only the name is shown and TypeText stays as the markup
        /// leaves it.
        /// </summary>
        public ActivityWhoResultControl(UserControl icon, UserControl dragIcon, DestinationTemplate destination, Panel dragBackground)
            : this(icon, dragIcon, destination, dragBackground, false)
        {
        }

        public ActivityWhoResultControl(UserControl icon, UserControl dragIcon, DestinationTemplate destination, Panel dragBackground, bool showType)
        {
            _dragBackground = dragBackground;
            _dragIcon = dragIcon;
            _destination = destination;

            // Icon, NameText and TypeText come from the markup and only exist after this call, so
            // the lines below must follow it.
            InitializeComponent();

            Icon.Content = icon;
            NameText.Text = _destination.DisplayName;
            if(showType)
            {
                // Narrows NameText to one grid column to leave room for TypeText, which is filled
                // and shown only in this case.
                Grid.SetColumnSpan(NameText, 1);
                TypeText.Text = destination.DisplayType;
                TypeText.Visibility = Visibility.Visible;
            }
        }

        public DestinationTemplate DestinationTemplate { get { return _destination; } }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            SelectionRectangle.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // This also hides a highlight turned on by SetAlwaysSelected.
            SelectionRectangle.Visibility = Visibility.Collapsed;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Page.MainPage.PrepareForDragDrop(this, _dragIcon, _destination, e, OnDragDropCompleted, _dragBackground);
        }

        internal void OnDragDropCompleted(MouseEventArgs e)
        {
        }

        internal void SetAlwaysSelected()
        {
            SelectionRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The new panel is only picked up by the next press, when it is passed to
        /// PrepareForDragDrop.
        /// </summary>
        internal void SetDragPanel(Panel dragPanel)
        {
            _dragBackground = dragPanel;
        }
    }
}
