/*
 * A user control that holds a date picker and 12-hour hour, minute and AM/PM dropdowns, or the
 * date alone when built for date-only use. The constructor fills each dropdown with zero-padded
 * values after a "---" placeholder whose data is null, and null data means a part has no value.
 * SelectedDate builds a date from these parts when reading and writes every part when set.
 * SetCurrentDate also writes every part. Picking a date while any time part is unset fills all
 * three with 12:00 AM. During a drag, the control reports itself as the target while the pointer
 * is over it, and Dispose releases the three dropdowns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class DateTimePickerControl : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// Fixed at construction; decides whether the time parts count in DateChanged and in
        /// SelectedDate.
        /// </summary>
        private bool _dateOnly = false;
        private bool _isDisposed = false;
        /// <summary>
        /// Holds the drag icon captured on the first hover, so it is dimmed only once; nothing in
        /// this class resets it.
        /// </summary>
        private UserControl _oldDragDropIcon;

        /// <summary>
        /// With DateOnly true the time dropdowns and separators are collapsed, but they are still
        /// filled below.
        /// </summary>
        public DateTimePickerControl(bool DateOnly)
        {
            
            InitializeComponent();

            _dateOnly = DateOnly;

            // The placeholder's null data is what the other members test to mean "no hour chosen".
            Hour.AddItem("---", null);
            // Hours 1 to 12 get the same two-digit text and data, e.g. 7 gives "07" and 12 gives
            // "12".
            for (int x = 1; x < 13; x++)
            {
                if (x.ToString().Length == 1)
                    Hour.AddItem("0" + x.ToString(), "0" + x.ToString());
                else
                   Hour.AddItem(x.ToString(), x.ToString());
            }

            Hour.SelectedItemText = "---";

            Minute.AddItem("---", null);
            // Minutes 0 to 59 are padded the same way, e.g. 5 gives "05", so they match the "mm"
            // format used when setting values.
            for (int x = 0; x < 60 ; x++)
            {
                if (x.ToString().Length == 1)
                    Minute.AddItem("0" + x.ToString(), "0" + x.ToString());
                else
                    Minute.AddItem(x.ToString(), x.ToString());
            }

            Minute.SelectedItemText = "---";

            AMPM.AddItem("---", null);
            AMPM.AddItem("AM", "AM");
            AMPM.AddItem("PM", "PM");
            
            AMPM.SelectedItemText = "---";

            if (DateOnly)
            {
                Seperator1.Visibility = System.Windows.Visibility.Collapsed;
                Seperator2.Visibility = System.Windows.Visibility.Collapsed;
                Hour.Visibility = System.Windows.Visibility.Collapsed;
                Minute.Visibility = System.Windows.Visibility.Collapsed;
                AMPM.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The calendar style comes from the application-wide resources under this key.
            DatePicker.CalendarStyle = (Style)Application.Current.Resources["BlackPointCalender"];
        }

        public bool IsDateOnly
        {
            get
            {
                return _dateOnly;        
            }
        }

        /// <summary>
        /// The "hh", "mm" and "tt" formats give the 12-hour, two-digit text that the dropdown items
        /// use; e.g. 14:05 gives "02", "05" and, in an English culture, "PM".
        /// </summary>
        public void SetCurrentDate()
        {
            DatePicker.SelectedDate = DateTime.Now;
            Hour.SelectedItemText = DateTime.Now.ToString("hh");
            Hour.SelectedItemData = DateTime.Now.ToString("hh");

            Minute.SelectedItemText = DateTime.Now.ToString("mm");
            Minute.SelectedItemData = DateTime.Now.ToString("mm");

            AMPM.SelectedItemText = DateTime.Now.ToString("tt");
            AMPM.SelectedItemData = DateTime.Now.ToString("tt");
        }

        /// <summary>
        /// Setting the date and all part data to null makes DateChanged return false and
        /// SelectedDate return DateTime.MinValue.
        /// </summary>
        public void ClearDate()
        {
            DatePicker.SelectedDate = null;
            Hour.SelectedItemText = "--";
            Hour.SelectedItemData = null;

            Minute.SelectedItemText = "--";
            Minute.SelectedItemData = null;

            AMPM.SelectedItemText = "--";
            AMPM.SelectedItemData = null;
        }

        /// <summary>
        /// This reports whether anything has been entered, not whether the value differs from an
        /// earlier one; any single part having a value is enough, and date-only mode looks at the
        /// date alone.
        /// </summary>
        public bool DateChanged()
        {
            if (!_dateOnly)
            {
                if (DatePicker.SelectedDate.HasValue || Hour.SelectedItemData != null || Minute.SelectedItemData != null || AMPM.SelectedItemData != null)
                    return true;
                else
                    return false;
            }
            else
            {
                if (DatePicker.SelectedDate.HasValue)
                    return true;
                else
                    return false;

            }
        }

        public System.DateTime SelectedDate
        {
            get
            {
                if (!_dateOnly)
                {
                    // All four parts must be set; the long date text plus e.g. " 09:30 PM" is
                    // parsed in the current culture to 21:30 on that day, and a missing part gives
                    // MinValue instead of a partial date.
                    if (DatePicker.SelectedDate.HasValue && Hour.SelectedItemData != null && Minute.SelectedItemData != null && AMPM.SelectedItemData != null)
                        return DateTime.Parse(DatePicker.SelectedDate.Value.ToLongDateString() + " " + Hour.SelectedItemText + ":" + Minute.SelectedItemText + " " + AMPM.SelectedItemText);
                    else
                        return DateTime.MinValue;
                }
                else
                {
                    // Round-tripping through the long date string leaves the time of day at
                    // midnight.
                    if (DatePicker.SelectedDate.HasValue)
                        return DateTime.Parse(DatePicker.SelectedDate.Value.ToLongDateString());
                    else
                        return DateTime.MinValue;
                }
            }
            // All parts are written even in date-only mode, so the hidden dropdowns still hold the
            // time.
            set
            {
                this.DatePicker.SelectedDate = value;

                Hour.SelectedItemText = value.ToString("hh");
                Hour.SelectedItemData = value.ToString("hh");

                Minute.SelectedItemText = value.ToString("mm");
                Minute.SelectedItemData = value.ToString("mm");

                AMPM.SelectedItemText = value.ToString("tt");
                AMPM.SelectedItemData = value.ToString("tt");
            }
        }

        /// <summary>
        /// Without this default, a date picked alone would leave SelectedDate returning MinValue;
        /// all three parts are reset together, so an hour already chosen is replaced if the minute
        /// is still unset.
        /// </summary>
        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Hour.SelectedItemData == null || Minute.SelectedItemData == null || AMPM.SelectedItemData == null)
            {
                Hour.SelectedItemData = "12";
                Hour.SelectedItemText = "12";
                Minute.SelectedItemData = "00";
                Minute.SelectedItemText = "00";
                AMPM.SelectedItemData = "AM";
                AMPM.SelectedItemText = "AM";
            }
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #region IDragDrop Members
        /// <summary>
        /// The pointer must be strictly inside the left and top edges but may touch the bottom
        /// edge; inside, the control returns itself, and outside it returns null.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            var Position = e.GetPosition(this);

            if (Position.X > 0 && Position.X < this.ActualWidth && Position.Y > 0 && Position.Y <= this.ActualHeight)
            {
                if (_oldDragDropIcon == null)
                {
                    _oldDragDropIcon = Sourcecode.WebDesigner.Designer.Page.MainPage.CurrentDragIcon;
                    _oldDragDropIcon.Opacity = 0.5;
                }

                return this;
            }

            return null;
        }
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e) { }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The flag is set before the dropdowns are released, so IsDisposed is already true while
        /// they dispose.
        /// </summary>
        public void Dispose()
        {

            _isDisposed = true;
            Hour.Dispose();
            Minute.Dispose();
           AMPM.Dispose();
        }

        #endregion
    }
}
