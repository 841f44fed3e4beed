/*
 * Implements a date and time entry made of a date picker and three combos: hour (01–12), minute
 * (00–59) and AM/PM. Each combo starts with a "---" entry whose data is null, and null data marks
 * that part as unset. IsValid, DateChanged and the SelectedDate getter all test that marker, and
 * picking a date fills unset time parts with 12:00 AM. The SelectedDate getter joins the parts
 * into text and parses it, while its setter splits a DateTime back into 12-hour parts. DateOnly
 * hides the time combos and makes these checks ignore them; the control also answers drag-over by
 * dimming the current drag icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class DateTimePickerControl : UserControl, DragDrop.IDragDrop, IDisposable
    {
        bool _dateOnly = false;
        bool _isDisposed = false;
        /// <summary>
        /// Holds the drag icon that was dimmed. While it is non-null, further drag-overs leave the
        /// icon's opacity alone.
        /// </summary>
        private UserControl _oldDragDropIcon;

        public DateTimePickerControl()
        {
            InitializeComponent();
            _dateOnly = this.DateOnly;
            
            // The "---" entry carries null data, which the validity checks treat as "no hour
            // chosen"; Minute and AMPM follow the same pattern.
            this.Hour.AddItem("---", null);
            for (int i = 1; i < 13; i++)
            {
                // Pads single digits so the text matches the "hh" format used by the SelectedDate
                // setter; for example, 7 becomes "07".
                if (i.ToString().Length == 1)
                {
                    this.Hour.AddItem("0" + i.ToString(), "0" + i.ToString());
                }
                else
                {
                    this.Hour.AddItem(i.ToString(), i.ToString());
                }
            }
            this.Hour.SelectedItemText = "---";

            this.Minute.AddItem("---", null);
            for (int i = 0; i < 60; i++)
            {
                if (i.ToString().Length == 1)
                {
                    this.Minute.AddItem("0" + i.ToString(), "0" + i.ToString());
                }
                else
                {
                    this.Minute.AddItem(i.ToString(), i.ToString());
                }
            }
            this.Minute.SelectedItemText = "---";
            
            this.AMPM.AddItem("---", null);
            this.AMPM.AddItem("AM", "AM");
            this.AMPM.AddItem("PM", "PM");
            this.AMPM.SelectedItemText = "---";

            this.DatePicker.CalendarStyle = (Style)(App.Current.Resources["BlackPointCalender"]);
        }

        /// <summary>
        /// The setter shows or hides both separators and all three time combos together; hidden
        /// combos keep their selections.
        /// </summary>
        public bool DateOnly
        {
            get { return _dateOnly; }
            set
            {
                _dateOnly = value;

                if (this.DateOnly)
                {
                    this.Seperator1.Visibility = Visibility.Collapsed;
                    this.Seperator2.Visibility = Visibility.Collapsed;
                    this.Hour.Visibility = Visibility.Collapsed;
                    this.Minute.Visibility = Visibility.Collapsed;
                    this.AMPM.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Seperator1.Visibility = Visibility.Visible;
                    this.Seperator2.Visibility = Visibility.Visible;
                    this.Hour.Visibility = Visibility.Visible;
                    this.Minute.Visibility = Visibility.Visible;
                    this.AMPM.Visibility = Visibility.Visible;
                }

            }
        }

        

        

        /// <summary>
        /// In date-only mode, a chosen date is enough. Otherwise, the date and all three time parts
        /// must have non-null data.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (_dateOnly)
                {
                    return DatePicker.SelectedDate != null ? true: false;
                }
                else
                {
                    return DatePicker.SelectedDate != null && Hour.SelectedItemData != null && Minute.SelectedItemData != null && AMPM.SelectedItemData != null;
                }
                
            }
            
        }

        /// <summary>
        /// Selects today's date and the current time. For example, 14:05 gives "02", "05" and the
        /// afternoon designator, which is "PM" in a culture that uses AM/PM.
        /// </summary>
        public void SetCurrentDate()
        {
            this.DatePicker.SelectedDate = DateTime.Now;

            this.Hour.SelectedItemText = DateTime.Now.ToString("hh");
            this.Hour.SelectedItemData = DateTime.Now.ToString("hh");
            this.Minute.SelectedItemText = DateTime.Now.ToString("mm");
            this.Minute.SelectedItemData = DateTime.Now.ToString("mm");
            this.AMPM.SelectedItemText = DateTime.Now.ToString("tt");
            this.AMPM.SelectedItemData = DateTime.Now.ToString("tt");
        }

        /// <summary>
        /// Setting the data back to null makes IsValid false and SelectedDate return
        /// DateTime.MinValue until new values are picked.
        /// </summary>
        public void ClearDate()
        {
            this.DatePicker.SelectedDate = null;

            this.Hour.SelectedItemText = "--";
            this.Hour.SelectedItemData = null;
            this.Minute.SelectedItemText = "--";
            this.Minute.SelectedItemData = null;
            this.AMPM.SelectedItemText = "--";
            this.AMPM.SelectedItemData = null;
        }

        /// <summary>
        /// Returns true if any single part has a value, not only when all are filled. In date-only
        /// mode, only the date counts.
        /// </summary>
        public bool DateChanged()
        {
            if (!_dateOnly)
            {
                if (DatePicker.SelectedDate != null || Hour.SelectedItemData != null || Minute.SelectedItemData != null || AMPM.SelectedItemData != null)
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
                if (DatePicker.SelectedDate != null)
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
            get
            {
                if (!_dateOnly)
                {
                    if (DatePicker.SelectedDate != null && Hour.SelectedItemData != null && Minute.SelectedItemData != null && AMPM.SelectedItemData != null)
                    {
                        // Joins the parts into text such as the long date followed by " 02:05 PM",
                        // using the item text rather than the data, and parses it in the current
                        // culture.
                        return DateTime.Parse(DatePicker.SelectedDate.Value.ToLongDateString() + " " + Hour.SelectedItemText + ":" + Minute.SelectedItemText + " " + AMPM.SelectedItemText);
                    }
                    else
                    {
                        // DateTime.MinValue stands for an incomplete entry; callers check IsValid
                        // to tell it apart from a real date.
                        return DateTime.MinValue;
                    }
                }
                else
                {
                    if (DatePicker.SelectedDate != null)
                    {
                        return DateTime.Parse(DatePicker.SelectedDate.Value.ToLongDateString());
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }
            }
            // Fills every part in either mode; in date-only mode, the time combos are simply
            // hidden.
            set 
            {
                this.DatePicker.SelectedDate = value;
                
                this.Hour.SelectedItemText = value.ToString("hh");
                this.Hour.SelectedItemData = value.ToString("hh");
                this.Minute.SelectedItemText = value.ToString("mm");
                this.Minute.SelectedItemData = value.ToString("mm");
                this.AMPM.SelectedItemText = value.ToString("tt");
                this.AMPM.SelectedItemData = value.ToString("tt");         
            }
        }

        

        /// <summary>
        /// If any time part is unset when a date is picked, all three are overwritten with 12:00 AM
        /// (midnight). For example, an hour of 03 with no minute becomes 12:00 AM.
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

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion



        #region IDragDrop Members

        /// <summary>
        /// Claims the drag when the pointer is inside this control's bounds; the left and top edges
        /// count as outside, and the bottom edge counts as inside. Otherwise it returns null.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            // determine if mouse was ON the host
            Point p = e.GetPosition(this);
            if (p.X > 0 && p.X < this.ActualWidth && p.Y > 0 && p.Y <= this.ActualHeight)
            {
                if (_oldDragDropIcon == null)
                {
                    // Takes the main page's current drag icon and halves its opacity.
                    _oldDragDropIcon = Page.MainPage.CurrentDragIcon;
                    _oldDragDropIcon.Opacity = 0.5;
                }
                return this;
            }

            return null;
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        #endregion

    
        /// <summary>
        /// Disposes the three time combos; the date picker is not disposed here.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            this.Hour.Dispose();
            this.Minute.Dispose();
            this.AMPM.Dispose();
        }


    }
}
