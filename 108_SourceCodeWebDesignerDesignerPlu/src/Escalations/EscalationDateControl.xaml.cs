/*
 * Provides a date input that switches between a date picker and an expression text box, with the
 * toggle button's ShowExpression flag recording which view is active. Picking a date raises
 * DateChanged and copies the date into the expression box as short date text. Edits in the
 * expression box are re-raised as TextChanged with this control as sender. SetParent must be
 * called before the picker's drop-down button is used, because that handler adds a click-catching
 * canvas to the parent's layout. Dragging over the picker switches the control to expression mode
 * and passes the drag to the expression box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;
using C1.Silverlight.RichTextBox;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Escalations
{
    public partial class EscalationDateControl : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// Owner set by SetParent; DateButton_Click uses it without a null check, so it must be
        /// assigned first.
        /// </summary>
        private EscalateTime _parent;
        private bool _isDisposed;

        /// <summary>
        /// when setting visibility of the datetimepicker and the expressiontextbox, the UI needs to have been rendered
        /// </summary>
        private bool _dontSetDefaultOnload;

        /// <summary>
        /// After expression/expression mode has been entered, prevent leaving it - even if expression is empty
        /// </summary>
        private bool forceExpression;

        public event EventHandler DateChanged;
        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        public EscalationDateControl()
        {
            InitializeComponent();
            // Starts on the current date and time, so the SelectedDate getter has a value until
            // the picker is cleared.
            DatePicker.SelectedDate = DateTime.Now;
            DatePicker.SelectedDateFormat = DatePickerFormat.Short;
            DatePicker.CalendarStyle = (Style)Application.Current.Resources["BlackPointCalender"];

            // The control starts in date mode: the expression box is collapsed and the toggle
            // shows the date state.
            btnToggle.ShowExpression = false;
            txtDate.Visibility = Visibility.Collapsed;
            txtDate.ExpressionType = "system.datetime";
            txtDate.TextChanged += Expression_TextChanged;
        }

        private void Expression_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(this, e);
            }
        }

        public DateTime SelectedDate
        {
            get
            {
                // Nullable.Value throws InvalidOperationException when the picker has no selected
                // date.
                return DatePicker.SelectedDate.Value;
            }
            set
            {
                DatePicker.SelectedDate = value;
            }
        }

        internal void SetParent(EscalateTime parent)
        {
            _parent = parent;
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // When DontSetDefaultOnLoad was called, this change neither raises DateChanged nor
            // overwrites the expression text. The flag is cleared afterwards in either case, so
            // only one change is skipped.
            if (!_dontSetDefaultOnload)
            {
                if (DateChanged != null)
                {
                    DateChanged(this, EventArgs.Empty);
                }
                if (this.DatePicker.SelectedDate.HasValue)
                {
                    this.txtDate.SetValue(this.DatePicker.SelectedDate.Value.ToShortDateString());
                }
            }
            _dontSetDefaultOnload = false;
        }

        private void DateButton_Click(object sender, RoutedEventArgs e)
        {
            // The transparent canvas is sized to the main page, so a click anywhere outside the
            // calendar lands on it and closes the drop-down.
            Canvas canvas = new Canvas();
            //set the size to main page
            canvas.Width = Sourcecode.WebDesigner.Designer.Page.MainPage.ActualWidth;
            canvas.Height = Sourcecode.WebDesigner.Designer.Page.MainPage.ActualHeight;
            canvas.Background = new SolidColorBrush(Colors.Transparent);
            MatrixTransform t = (MatrixTransform)this._parent.TransformToVisual(Sourcecode.WebDesigner.Designer.Page.MainPage);
            // The canvas is a child of the parent's layout, so it is shifted back by the parent's
            // offset to align with the main page. For example, a parent at (200, 150) gives a
            // margin of (-200, -150, 0, 0).
            canvas.Margin = new Thickness(-t.Matrix.OffsetX, -t.Matrix.OffsetY, 0, 0);
            this._parent.LayoutRoot.Children.Add(canvas);

            // Declared as null first so the lambda can refer to itself and unsubscribe after one
            // click.
            MouseButtonEventHandler mouseDel = null;
            mouseDel = (_, __) =>
            {
                this.DatePicker.IsDropDownOpen = false;
                canvas.MouseLeftButtonDown -= mouseDel;
            };
            canvas.MouseLeftButtonDown += mouseDel;

            RoutedEventHandler dropDownDel = null;
            // The canvas is removed however the calendar closes, and the handler detaches itself
            // so repeated openings do not pile up handlers.
            dropDownDel = (_, __) =>
            {
                this._parent.LayoutRoot.Children.Remove(canvas);
                this.DatePicker.CalendarClosed -= dropDownDel;
            };
            this.DatePicker.CalendarClosed += dropDownDel;
            this.DatePicker.IsDropDownOpen = true;
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop returnDrop = null;
            Point p = e.GetPosition(DatePicker);
            // Checks whether the pointer is inside the picker. The left, top and right edges are
            // exclusive and the bottom edge is inclusive. Outside the picker nothing changes and
            // null is returned.
            if (p.X > 0 && p.X < DatePicker.ActualWidth && p.Y > 0 && p.Y <= DatePicker.ActualHeight)
            {
                DatePicker.Visibility = Visibility.Collapsed;
                txtDate.Visibility = Visibility.Visible;
                btnToggle.ShowExpression = true;
                returnDrop = txtDate.OnDragOver(dragData, e);
                txtDate.Clear();
            }

            return returnDrop;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }

        }

        public void Dispose()
        {
            _isDisposed = true;
            // Marks the control disposed and disposes only the expression box; the event
            // subscriptions made in the constructor stay attached.
            this.txtDate.Dispose();
        }

        #endregion


        /// <summary>
        /// Returns the Text, pureText decides if the string containing ExpressionElement property should be returned instead of SerializationInfo
        /// </summary>
        internal string GetText(bool pureText)
        {
            return this.txtDate.GetText(pureText);
        }

        /// <summary>
        /// Returns the xml-string of the contents of the control
        /// </summary>
        internal string GetXml()
        {
            return this.txtDate.GetXml();
        }

        /// <summary>
        /// Sets the value of the datepicker
        /// </summary>
        internal void SetValue(string text)
        {
            // DateTime.Parse uses the current culture and throws FormatException for text it
            // cannot parse, before any visibility is changed.
            DatePicker.SelectedDate = DateTime.Parse(text);
            DatePicker.Visibility = Visibility.Visible;
            txtDate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the expression
        /// </summary>
        internal void SetValue(XElement element)
        {
            this.txtDate.SetValue(element);
            DatePicker.Visibility = Visibility.Collapsed;
            txtDate.Visibility = Visibility.Visible;
            this.btnToggle.ShowExpression = true;
            // Loading an expression forces expression mode, so txtDate_LostFocus will not fall
            // back to the picker even if the text becomes empty.
            this.forceExpression = true;
        }

        internal void DontSetDefaultOnLoad()
        {
            this._dontSetDefaultOnload = true;
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's ShowExpression value decides the view. Switching to expression mode
            // clears the text, and switching back to date mode copies the picked date into the
            // box.
            if (this.btnToggle.ShowExpression)
            {
                this.txtDate.Clear();
                this.txtDate.Visibility = Visibility.Visible;
                this.DatePicker.Visibility = Visibility.Collapsed;
                this.forceExpression = true;
            }
            else
            {
                if (this.DatePicker.SelectedDate.HasValue)
                {
                    txtDate.SetValue(this.DatePicker.SelectedDate.Value.ToShortDateString());
                }
                this.txtDate.Visibility = Visibility.Collapsed;
                this.DatePicker.Visibility = Visibility.Visible;
                this.forceExpression = false;
            }
        }

        /// <summary>
        /// Indicates whether the expression is visible - This means the expression textbox and not the date
        /// </summary>
        public bool IsExpressionVisibile
        {
            get
            {
                return this.btnToggle.ShowExpression;
            }
        }

        private void txtDate_LostFocus(object sender, RoutedEventArgs e)
        {
            // Falls back to the date view only when the box is empty and expression mode was not
            // forced by the toggle or by SetValue(XElement).
            if (this.txtDate.IsEmpty() && !this.forceExpression)
            {
                this.DatePicker.Visibility = Visibility.Visible;
                this.txtDate.Visibility = Visibility.Collapsed;
                this.btnToggle.ShowExpression = false;
            }
        }
    }
}
