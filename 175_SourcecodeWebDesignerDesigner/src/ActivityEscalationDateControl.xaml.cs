/*
 * Wraps a DatePicker in a user control that starts on the current date and re-raises each
 * selection change as DateChanged. A separate button opens the calendar. While the calendar is
 * open, a transparent canvas the size of the main page is placed in the parent container's layout
 * root, so a click anywhere outside the calendar closes it. The canvas is removed when the
 * calendar closes. SetParent must be called before the button is clicked, because the overlay is
 * positioned against that parent and added into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ActivityEscalationDateControl : UserControl
    {
        public event EventHandler DateChanged;

        private EscalationWizardContainer _parent;

        public ActivityEscalationDateControl()
        {
            InitializeComponent();
            // Starting with a date means the SelectedDate getter, which reads Value on the
            // nullable selection, has a date to return until the picker is cleared.
            DatePicker.SelectedDate = DateTime.Now;
            DatePicker.SelectedDateFormat = DatePickerFormat.Short;
            DatePicker.CalendarStyle = (Style)Application.Current.Resources["BlackPointCalender"];
        }

        public DateTime SelectedDate
        {
            get
            {
                return DatePicker.SelectedDate.Value;
            }
            set
            {
                DatePicker.SelectedDate = value;
            }
        }

        internal void SetParent(EscalationWizardContainer parent)
        {
            _parent = parent;
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DateChanged != null) DateChanged(this, EventArgs.Empty);
        }

        private void DateButton_Click(object sender, RoutedEventArgs e)
        {
            Canvas c = new Canvas();
            c.Width = Page.MainPage.ActualWidth;
            c.Height = Page.MainPage.ActualHeight;
            c.Background = new SolidColorBrush(Colors.Transparent);

            // TransformToVisual gives the parent's offset inside the main page. For example, a
            // parent at (200, 150) gives a margin of (-200, -150), which puts the canvas's
            // top-left corner on the page's top-left corner.
            MatrixTransform m = _parent.TransformToVisual(Page.MainPage) as MatrixTransform;
            //The margin of the canvas is used to compensate for the x-,y values of a MatrixTransform since it is drawn from 0, 0.
            c.Margin = new Thickness(-m.Matrix.OffsetX, -m.Matrix.OffsetY, 0, 0);

            _parent.LayoutRoot.Children.Add(c);

            // The handler variable is declared as null first so the anonymous delegate can refer
            // to itself and unsubscribe after its first use.
            MouseButtonEventHandler del = null;
            del = new MouseButtonEventHandler(delegate(object a, MouseButtonEventArgs b)
            {
                // Closing the dropdown raises CalendarClosed, so an overlay click also runs the
                // removal handler below.
                DatePicker.IsDropDownOpen = false;
                c.MouseLeftButtonDown -= del;
            });
            c.MouseLeftButtonDown += del;

            RoutedEventHandler del2 = null;
            // The overlay is removed on CalendarClosed, whether the calendar closed through a date
            // pick or an overlay click. Unsubscribing stops repeated button clicks from stacking
            // handlers on the picker.
            del2 = new RoutedEventHandler(delegate
            {
                // Remove overlay 
                _parent.LayoutRoot.Children.Remove(c);
                DatePicker.CalendarClosed -= del2;
            });
            DatePicker.CalendarClosed += del2;

            // Both handlers are attached before the dropdown opens, so its closing is always
            // caught.
            DatePicker.IsDropDownOpen = true;
        }
    }
}
