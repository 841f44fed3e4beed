/*
 * A date or date-and-time input with two modes: a constant, picked with a date picker plus hour,
 * minute and AM/PM lists (all hidden when date-only), or an expression held in txtDate. Each list
 * starts with a "---" entry whose data is null, and null data is treated as "not chosen"
 * throughout. Dragging over the control, turning the toggle on, or loading non-constant XML
 * switches to expression mode; leaving an empty box unforced restores the pickers. GetXml runs
 * EnsureValue, which writes the picked values into txtDate as date text before serialising, and
 * Load parses a single Text element back into the pickers. Picker, list and box changes raise
 * DateChangedEvent.
 */
using System;
using System.Windows.Controls;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Windows.Input;
using System.Windows;
using System.Xml.Linq;
using System.Linq;
namespace SourceCode.WebDesigner.DesignerPlugin.General.ExpressionControls
{
    public partial class ExpressionDateTimePickerControl : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// When true, the time lists are hidden and SelectedDate and DateChanged consider only the
        /// date.
        /// </summary>
        private bool _dateOnly;
        /// <summary>
        /// One-shot flag that suppresses DateChangedEvent for the next SelectedDateChanged and is
        /// then reset.
        /// </summary>
        private bool _dontSetDefaultOnload;
        private bool _isDisposed = false;
        private UserControl _oldDragDropIcon;
        /// <summary>
        /// Set when the toggle forces expression mode, so txtDate_LostFocus will not revert while
        /// the box is empty.
        /// </summary>
        private bool forceExpression = false;

        public event EventHandler DateChangedEvent;

        public ExpressionDateTimePickerControl(bool DateOnly)
        {
           
            InitializeComponent();
            _dateOnly = DateOnly;

            this.Hour.AddItem("---", null);
            // Hours run 01 to 12 and minutes 00 to 59, zero-padded (i = 7 gives "07") so the
            // entries match the "hh" and "mm" text written by SetCurrentDate and the SelectedDate
            // setter.
            for (int i = 1; i < 13; i++)
                if (i.ToString().Length == 1)
                    this.Hour.AddItem("0" + i.ToString(), "0" + i.ToString());
                else
                    this.Hour.AddItem(i.ToString(), i.ToString());
            this.Hour.SelectedItemText = "---";

            this.Minute.AddItem("---", null);
            for (int i = 0; i < 60; i++)
                if (i.ToString().Length == 1)
                    this.Minute.AddItem("0" + i.ToString(), "0" + i.ToString());
                else
                    this.Minute.AddItem(i.ToString(), i.ToString());
            this.Minute.SelectedItemText = "---";

            this.AMPM.AddItem("---", null);
            this.AMPM.AddItem("AM", "AM");
            this.AMPM.AddItem("PM", "PM");
            this.AMPM.SelectedItemText = "---";

            if (DateOnly)
            {
                this.Seperator1.Visibility = Visibility.Collapsed;
                this.Seperator2.Visibility = Visibility.Collapsed;
                this.Hour.Visibility = Visibility.Collapsed;
                this.Minute.Visibility = Visibility.Collapsed;
                this.AMPM.Visibility = Visibility.Collapsed;

                // With the time controls collapsed, the date picker spans seven columns to take
                // their space.
                DatePicker.SetValue(Grid.ColumnSpanProperty, 7);
            }

            this.Hour.Selected += new EventHandler(Hour_Selected);
            this.Minute.Selected += new EventHandler(Minute_Selected);
            this.AMPM.Selected += new EventHandler(AMPM_Selected);

            DatePicker.CalendarStyle = (System.Windows.Style)Application.Current.Resources["BlackPointCalender"];
            DatePicker.KeyDown += DatePicker_KeyDown;
            btnToggle.ShowExpression = false;

            txtDate.Visibility = Visibility.Collapsed;

            this.txtDate.DragDropped += txtDate_DragDropped;
            this.txtDate.TextChanged += new EventHandler<C1TextChangedEventArgs>(txtDate_TextChanged);
            this.txtDate.SetType("System.DateTime");
            
        }

        /// <summary>
        /// Marks every key press on the date picker as handled.
        /// </summary>
        void DatePicker_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        void AMPM_Selected(object sender, EventArgs e)
        {
            if (DateChangedEvent != null)
            {
                DateChangedEvent(this, new RoutedEventArgs());
            }
        }

        void Minute_Selected(object sender, EventArgs e)
        {
            if (DateChangedEvent != null)
            {
                DateChangedEvent(this, new RoutedEventArgs());
            }
        }

        void Hour_Selected(object sender, EventArgs e)
        {
            if (DateChangedEvent != null)
            {
                DateChangedEvent(this, new RoutedEventArgs());
            }
        }

        void txtDate_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            if (DateChangedEvent != null)
            {
                DateChangedEvent(this, new RoutedEventArgs());
            }
        }

        void txtDate_DragDropped(object sender, EventArgs e)
        {
            if (DateChangedEvent != null)
            {
                DateChangedEvent(this, new RoutedEventArgs());
            }
        }

        public void SetCurrentDate()
        {
            this.DatePicker.SelectedDate = DateTime.Now;
            // Fills the lists in 12-hour form: at 14:05 the hour is "02", the minute "05" and the
            // AM/PM list "PM".
            this.Hour.SelectedItemText = DateTime.Now.ToString("hh");
            this.Hour.SelectedItemData = DateTime.Now.ToString("hh");

            this.Minute.SelectedItemText = DateTime.Now.ToString("mm");
            this.Minute.SelectedItemData = DateTime.Now.ToString("mm");

            this.AMPM.SelectedItemText = DateTime.Now.ToString("tt");
            this.AMPM.SelectedItemData = DateTime.Now.ToString("tt");
        }

        /// <summary>
        /// In full mode, true if any one of date, hour, minute or AM/PM has been picked; in
        /// date-only mode, true only if a date is picked. "---" entries have null data and count as
        /// not picked.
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

        public DateTime SelectedDate
        {
            get
            {
                if (!_dateOnly)
                {
                    // All four parts must be picked, otherwise MinValue is returned. The long date
                    // string plus, for example, "02:05 PM" is parsed with the current culture,
                    // giving a time of 14:05.
                    if (DatePicker.SelectedDate.HasValue && Hour.SelectedItemData != null && Minute.SelectedItemData != null && AMPM.SelectedItemData != null)
                        return DateTime.Parse(DatePicker.SelectedDate.Value.ToLongDateString() + " " + Hour.SelectedItemText + ":" + Minute.SelectedItemText + " " + AMPM.SelectedItemText);
                    else
                        return DateTime.MinValue;
                }
                else
                {
                    if (DatePicker.SelectedDate.HasValue)
                        return DateTime.Parse(DatePicker.SelectedDate.Value.ToLongDateString());
                    else
                        return DateTime.MinValue;
                }
            }
            set
            {
                // Writes all parts regardless of _dateOnly, so the hidden lists still pick up the
                // time.
                DatePicker.SelectedDate = value;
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
            // Both the flag and a subscriber are needed to raise the event; the flag is cleared
            // even when nothing was raised.
            if (!_dontSetDefaultOnload && DateChangedEvent != null)
                DateChangedEvent(this, EventArgs.Empty);
            _dontSetDefaultOnload = false;
        }

        /// <summary>
        /// Call this before putting a value into the picker so that the change is not reported as a
        /// user edit.
        /// </summary>
        internal void DontSetDefaultOnLoad()
        {
            _dontSetDefaultOnload = true;
        }


        #region IDisposable
        public bool IsDisposed
        {
            get { return _isDisposed; }

        }

        #endregion

        #region IDragDrop Members

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            Point point = e.GetPosition(this);
            // Uses the same bounds rule as the Boolean control: the left and top edges are
            // exclusive and the bottom edge inclusive.
            if (point.X > 0 && point.X < this.ActualWidth && point.Y > 0 && point.Y <= this.ActualHeight)
            {
                btnToggle.ShowExpression = true;
                txtDate.Visibility = Visibility.Visible;
                IDragDrop data = txtDate.OnDragOver(dragData, e);
                if (DateChangedEvent != null)
                {
                    DateChangedEvent(this, new RoutedEventArgs());
                }
                return data;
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
          // Nothing to do
        }
        #endregion

        /// <summary>
        /// Detaches each handler subscribed in the constructor and disposes the three lists.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            this.DatePicker.KeyDown -= DatePicker_KeyDown;
            this.Hour.Selected -= Hour_Selected;
            this.Minute.Selected -= Minute_Selected;
            this.AMPM.Selected -= AMPM_Selected;
            this.txtDate.DragDropped -= txtDate_DragDropped;
            this.txtDate.TextChanged -= txtDate_TextChanged;
            // Dispose combobox allocations
            this.Hour.Dispose();
            this.Minute.Dispose();
            this.AMPM.Dispose();
        }

        /// <summary>
        /// Turning expression mode on hides the date grid, sets forceExpression and empties the
        /// box; turning it off restores the grid. Both branches clear txtDate, and neither raises
        /// DateChangedEvent.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (btnToggle.ShowExpression)
            {
                txtDate.Visibility = Visibility.Visible;
                DateGrid.Visibility = Visibility.Collapsed;
                forceExpression = true;
                txtDate.Clear();
            }
            else
            {
                txtDate.Visibility = Visibility.Collapsed;
                DateGrid.Visibility = Visibility.Visible;
                forceExpression = false;
                txtDate.Clear();
            }
        }

        private void txtDate_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box that was not forced falls back to the picker; no change event is raised
            // here.
            if (txtDate.IsEmpty() && !forceExpression)
            {
                DatePicker.Visibility = Visibility.Visible;
                txtDate.Visibility = Visibility.Collapsed;
                btnToggle.ShowExpression = false;
            }
        }

        /// <summary>
        /// In constant mode, writes "short date hh:mm:00 tt" into txtDate, using 12, 00 and AM for
        /// any list left unpicked. For example, hour "03", no minute and "PM" give "&lt;date&gt;
        /// 03:00:00 PM". Because the hidden lists still count in date-only mode, untouched lists
        /// yield 12:00:00 AM. With no date picked the box is cleared. The event is raised in
        /// constant mode either way.
        /// </summary>
        private void EnsureValue()
        {
            if (txtDate.Visibility == Visibility.Collapsed)
            {
                if (DatePicker.SelectedDate != null)
                {
                    string date = DatePicker.SelectedDate.Value.ToShortDateString() + " " + FixComboSelection(this.Hour.SelectedItemData, "12") + ":" + FixComboSelection(this.Minute.SelectedItemData, "00") + ":00 " + FixComboSelection(this.AMPM.SelectedItemData, "AM");
                    txtDate.SetValue(date);
                }
                else
                {
                    txtDate.Clear();
                }
                if (DateChangedEvent != null)
                {
                    DateChangedEvent(this, new RoutedEventArgs());
                }
            }
        }

        private void CheckConstantValue(XElement data)
        {
            bool constantValue = false;
            
            if (data != null)
            {
                XElement content = data.Element("Text");
                // The data counts as a constant only if it has exactly one child, Text, that
                // parses as a DateTime; otherwise it goes into the expression box.
                if (content != null && data.Elements().Count() == 1)
                {
                    DateTime date = DateTime.MinValue;
                    bool validDate = DateTime.TryParse(content.Value, out date);
                    if (validDate)
                    {
                        constantValue = true;
                        DatePicker.SelectedDate = date;
                        Minute.SelectedItemText = FixComboSelection(date.Minute.ToString(), "00");
                        Minute.SelectedItemData = FixComboSelection(date.Minute.ToString(), "00");
                        // Hours from 12 to 23 map to PM, so 12:30 is PM.
                        AMPM.SelectedItemText = date.Hour > 11 ? "PM" : "AM";
                        AMPM.SelectedItemData = date.Hour > 11 ? "PM" : "AM" ;
                        // Converts 24-hour to 12-hour: hour 0 becomes "12" AM, 15 becomes "03" PM,
                        // 9 becomes "09" AM and 12 stays "12" PM.
                        if (date.Hour == 0) // 12 AM in 12 Hour format
                        {
                            Hour.SelectedItemText = 12.ToString();
                            Hour.SelectedItemData = 12.ToString();
                        }
                        else
                        {   
                            int hour = date.Hour > 12 ? date.Hour - 12 : date.Hour;
                            Hour.SelectedItemText = FixComboSelection(hour.ToString(), "00");
                            Hour.SelectedItemData = FixComboSelection(hour.ToString(), "00");
                        }
                    }
                    else
                        constantValue = false;
                }
            }

            if (!constantValue)
            {
                btnToggle.ShowExpression = true;
                txtDate.Visibility = Visibility.Visible;
                txtDate.SetValue(data);
            }
            else
            {
                btnToggle.ShowExpression = false;
                txtDate.Visibility = Visibility.Collapsed;
            }
          
        }

        #region Methods
        internal void Load(XElement xElement)
        {
            CheckConstantValue(xElement);
        }

        /// <summary>
        /// Return IXML
        /// </summary>
        /// <returns></returns>
        internal string GetXml()
        {
            // Must run before serialising so that a picked constant is copied into txtDate first.
            EnsureValue();
            return txtDate.GetXml();
        }

        /// <summary>
        /// Pads one-character strings to two digits ("7" gives "07") and passes longer strings such
        /// as "AM" through unchanged. Null or non-string input returns the given default.
        /// </summary>
        private string FixComboSelection(object selection, string @default)
        {
          if (selection != null && selection is string)
          {
            string value = (string)selection;
            if (value.Length == 1)
              return "0" + value;
            else
              return value;
          }
          else
            return @default;
        }

        /// <summary>
        /// Builds the same text as EnsureValue but without seconds, for example "&lt;date&gt; 12:00
        /// AM" when no list is picked; returns an empty string when no date is picked.
        /// </summary>
        private string GetSelectedDateText()
        {
            if (DatePicker.SelectedDate.HasValue)
            {
                return DatePicker.SelectedDate.Value.ToShortDateString() + " " + FixComboSelection(Hour.SelectedItemData, "12") + ":" + FixComboSelection(Minute.SelectedItemData, "00") + " " + FixComboSelection(AMPM.SelectedItemData, "AM");
            }
            else
            {
                return string.Empty;
            }
        }

        internal string GetText()
        {
            // Takes the text from whichever side is showing: the expression box, or the picked
            // values.
            if (txtDate.Visibility == Visibility.Visible)
            {
                return txtDate.GetText(true);
            }
            else
            {
                return GetSelectedDateText();
            }  
        }

        internal bool IsValid()
        {
            // Constant mode needs only a date, even when the time lists are visible; expression
            // mode needs a non-empty box.
            if (txtDate.Visibility == Visibility.Collapsed)
            {
                return DatePicker.SelectedDate != null;
            }
            else
            {
                return !txtDate.IsEmpty();
            }
        }
        #endregion
    }
}
