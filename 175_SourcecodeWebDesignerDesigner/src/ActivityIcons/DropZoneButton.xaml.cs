/*
 * Clickable user control that shows a supplied icon, plays the mouse-over animation on enter and
 * the leave animation on exit, and raises Clicked on left button down. While FixHighlight is true,
 * both Highlight and UnHighlight do nothing, so the current highlight look is frozen until the
 * flag is cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.ActivityIcons
{
    public partial class DropZoneButton : UserControl
    {
        public bool _fixHighlight = false;

        public DropZoneButton()
        {
            InitializeComponent();
        }

        public void SetIcon(UserControl icon)
        {
            // Replaces whatever icon was shown before; passing null empties the slot.
            Icon.Content = icon;
        }

        public bool FixHighlight 
        {
            get { return _fixHighlight; }
            set { _fixHighlight = value; }
        }

        internal void Highlight()
        {
            if (!_fixHighlight)
            {
                this.MouseOverAnim.Begin();
            }
        }

        internal void UnHighlight()
        {
            if (!_fixHighlight)
            {
                this.MouseLeaveAnim.Begin();
            }
        }

        public event EventHandler Clicked;

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Highlight();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            UnHighlight();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscribers the press is ignored.
            if (Clicked != null)
                Clicked(this, EventArgs.Empty);
        }

    }
}
