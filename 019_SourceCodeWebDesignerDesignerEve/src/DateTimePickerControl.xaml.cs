/*
 * Combines a date picker with hour, minute and AM/PM drop-downs into one date-time input, or a
 * date-only input when the bool constructor is given true. The bool constructor fills each
 * drop-down with a leading "---" item whose data is null, and that null data is how DateChanged
 * and the SelectedDate getter tell an unset part from a set one. The SelectedDate setter and
 * SetCurrentDate write both text and data into every part, and the getter rebuilds a DateTime by
 * parsing those texts. OnDragOver returns the control itself for date-typed ContextRuleTemplate
 * drag data while the pointer is over it, and Dispose disposes the three drop-downs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Input;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class DateTimePickerControl : UserControl, IDragDrop, IDisposable
    {
        public DateTimePickerControl()
        {}

        /// <summary>
        /// Exposes the inner DatePicker defined in XAML so callers can reach it directly.
        /// </summary>
        public DatePicker datePicker
        {
            get { return this.DatePicker; }
        }

        /// <summary>
        /// Set once by the bool constructor; when true, the time parts are hidden and ignored by
        /// DateChanged and the SelectedDate getter.
        /// </summary>
        private bool _dateOnly;
        public DateTimePickerControl(bool DateOnly)
        {
            InitializeComponent();
            _dateOnly = DateOnly;

            this.Hour.AddItem("---", null);
            // Hours run 1 to 12 for the AM/PM scheme, and single digits get a leading zero, so 7
            // becomes "07" to match what the "hh" format writes in the setter.
            for (int i = 1; i < 13; i++)
            {
                if (i.ToString().Length == 1)
                    this.Hour.AddItem("0" + i.ToString(), "0" + i.ToString());
                else
                    this.Hour.AddItem(i.ToString(), i.ToString());
            }
            this.Hour.SelectedItemText = "---";
            
            this.Minute.AddItem("---", null);
            // Minutes run 0 to 59 and are padded the same way, so 5 becomes "05" to match the "mm"
            // format.
            for (int i = 0; i < 60; i++)
            {
                if (i.ToString().Length == 1)
                    this.Minute.AddItem("0" + i.ToString(), "0" + i.ToString());
                else
                    this.Minute.AddItem(i.ToString(), i.ToString());
            }
            this.Minute.SelectedItemText = "---";


            this.AMPM.AddItem("---", null);
            this.AMPM.AddItem("AM", "AM");
            this.AMPM.AddItem("PM", "PM");
            this.AMPM.SelectedItemText = "---";

            // Date-only mode only collapses the time parts; they still hold their items and stay
            // at "---".
            if (DateOnly)
            {
                this.Seperator1.Visibility = Visibility.Collapsed;
                this.Seperator2.Visibility = Visibility.Collapsed;
                this.Hour.Visibility = Visibility.Collapsed;
                this.Minute.Visibility = Visibility.Collapsed;
                this.AMPM.Visibility = Visibility.Collapsed;
            }

            this.DatePicker.CalendarStyle = (Style)Application.Current.Resources["BlackPointCalender"];
        }

        public void SetCurrentDate()
        {
            // Writes the 12-hour "hh", the "mm" and the "tt" designator so the texts line up with
            // the items added in the constructor; at 15:07 that is "03", "07" and the culture's PM
            // designator.
            this.DatePicker.SelectedDate = DateTime.Now;
            this.Hour.SelectedItemText = DateTime.Now.ToString("hh");
            this.Hour.SelectedItemData = DateTime.Now.ToString("hh");
            this.Minute.SelectedItemText = DateTime.Now.ToString("mm");
            this.Minute.SelectedItemData = DateTime.Now.ToString("mm");
            this.AMPM.SelectedItemText = DateTime.Now.ToString("tt");
            this.AMPM.SelectedItemData = DateTime.Now.ToString("tt");
        }

        public bool DateChanged()
        {
            // In full mode any set part, even a lone hour, counts as a change; in date-only mode
            // only the date counts.
            if (!_dateOnly)
            {
                if (this.DatePicker.SelectedDate.HasValue || this.Hour.SelectedItemData != null || this.Minute.SelectedItemData != null || this.AMPM.SelectedItemData != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (this.DatePicker.SelectedDate.HasValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public DateTime SelectedDate
        {
            get {
                if (!_dateOnly)
                {
                    // A value comes back only when all four parts are set: a picked day with Hour
                    // "03", Minute "07" and "PM" parses as that day at 15:07, while any part still
                    // at "---" gives DateTime.MinValue.
                    if (this.DatePicker.SelectedDate.HasValue && this.Hour.SelectedItemData != null && this.Minute.SelectedItemData != null && this.AMPM.SelectedItemData != null)
                    {
                        DateTime dt = DateTime.Parse(this.DatePicker.SelectedDate.Value.ToLongDateString() + " " + this.Hour.SelectedItemText + ":" + this.Minute.SelectedItemText + " " + this.AMPM.SelectedItemText);
                        return dt;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }
                else
                {

                    if (this.DatePicker.SelectedDate.HasValue)
                    {
                        // Going through the long date string drops any time of day, so the result
                        // falls at midnight.
                        DateTime dt = DateTime.Parse(this.DatePicker.SelectedDate.Value.ToLongDateString());
                        return dt;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                } 
            }
            set
            {
                // Every part is written even in date-only mode, where the hidden time parts just
                // keep the values.
                this.DatePicker.SelectedDate = value;
                this.Hour.SelectedItemText = value.ToString("hh");
                this.Hour.SelectedItemData = value.ToString("hh");
                this.Minute.SelectedItemText = value.ToString("mm");
                this.Minute.SelectedItemData = value.ToString("mm");
                this.AMPM.SelectedItemText = value.ToString("tt");
                this.AMPM.SelectedItemData = value.ToString("tt");
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #region IDisposable Members

        /// <summary>
        /// Set only by Dispose and read through IsDisposed.
        /// </summary>
        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion

        #region IDragDrop Members

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            // The position is taken relative to this control, so the bounds test below checks that
            // the pointer is over it.
            Point location = e.GetPosition(this);

            if ((location.X > 0) && (location.X < this.ActualWidth) && (location.Y > 0) && (location.Y <= this.ActualHeight))
            {
                if (dragData is ContextRuleTemplate)
                {
                    // Type is lower-cased first, so "System.DateTime", "System.Date" and an empty
                    // type are all accepted; any other type leaves result null.
                    if ((dragData as ContextRuleTemplate).Type.ToLower() == "system.datetime" || (dragData as ContextRuleTemplate).Type.ToLower() == "" || (dragData as ContextRuleTemplate).Type.ToLower() == "system.date")
                        result = this;
                }
                return result;
            }
            else
            {
                return null;
            }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }

        public void Dispose()
        {
            // Marks the control as disposed and then disposes the three time drop-downs, in
            // date-only mode as well.
            this._isDisposed = true;
            this.Hour.Dispose();
            this.Minute.Dispose();
            this.AMPM.Dispose();

        }

        #endregion
    }
}
