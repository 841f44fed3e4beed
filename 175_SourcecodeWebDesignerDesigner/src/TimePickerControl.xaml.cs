/*
 * Lets the user pick a time of day from three drop-down pickers: hour (01–12), minute (00–59) and
 * AM/PM. Each picker starts on a "---" entry whose data is null. SelectedTime turns the three
 * parts into a 24-hour time string, and setting it spreads a parsed time back across the pickers.
 * A change in any picker is re-raised as TimeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class TimePickerControl : UserControl, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop, IDisposable
    {
        private bool _isDisposed;
        public TimePickerControl()
        {
            this.InitializeComponent();

            Hour.AddItem("---", null);
            // Hours run 1 to 12 and single digits get a leading zero, so 1 becomes "01" and 10
            // stays "10", which matches the "hh" part of the parse format below.
            for (int x = 1; x < 13; x++)
            {
                // Hour
                if (x.ToString().Length == 1) 
					Hour.AddItem("0" + x.ToString(), "0" + x.ToString());

                else
					Hour.AddItem(x.ToString(), x.ToString()); 
            }
            Hour.SelectedItemText = "---";

            Minute.AddItem("---", null);
            for (int x = 0; x < 60; x++)
            {
                // Minuite
                if (x.ToString().Length == 1)
					Minute.AddItem("0" + x.ToString(), "0" + x.ToString());
                else
					Minute.AddItem(x.ToString(), x.ToString()); 
            }

            Minute.SelectedItemText = "---";
            AMPM.AddItem("---", null);
            AMPM.AddItem("AM","AM");
            AMPM.AddItem("PM","PM"); 
            AMPM.SelectedItemText = "---";

            Hour.Selected += new EventHandler(Picker_TimeChanged);
			Minute.Selected += new EventHandler(Picker_TimeChanged);
			AMPM.Selected += new EventHandler(Picker_TimeChanged);
        }

        public string SelectedTime
        {
			get
			{
				DateTime time = DateTime.MinValue;
				// With any picker still on "---" the getter formats DateTime.MinValue, which is
				// midnight; otherwise, for example, "01", "05" and "PM" parse to 13:05.
				if (IsValid)
					time = DateTime.ParseExact(Hour.SelectedItemText + ":" + Minute.SelectedItemText + " " + AMPM.SelectedItemText, "hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
				return time.ToString("HH:mm: ss.fffffff");
			}
			set
			{
				// Parsing uses the current culture, then the 12-hour "hh" and "tt" forms set both
				// the text and the data of each picker, so IsValid becomes true.
				DateTime time = DateTime.Parse(value);
				Hour.SelectedItemText = time.ToString("hh"); 
				Hour.SelectedItemData = time.ToString("hh");
				Minute.SelectedItemText = time.ToString("mm");
				Minute.SelectedItemData = time.ToString("mm");
				AMPM.SelectedItemText = time.ToString("tt");
				AMPM.SelectedItemData = time.ToString("tt");
			}
        }
      
        public bool IsValid
        {
            get
            {
				// Only the "---" entries carry null data, so the time is valid once a real hour,
				// minute and AM/PM have all been chosen.
				return Hour.SelectedItemData != null &&
					   Minute.SelectedItemData != null &&
					   AMPM.SelectedItemData != null;
            }
        }

        public event EventHandler TimeChanged;

        private void Picker_TimeChanged(object sender, EventArgs e)
        {
			if (TimeChanged != null)
                TimeChanged(sender, e);
        }

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        #region IDragDrop Members

        System.Windows.Controls.UserControl _oldDragDropIcon = null;
        public DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            var pos = e.GetPosition(this);
            // The left and top edges are excluded and the bottom edge is included; a position
            // outside these bounds returns null, so this control is not the drop target.
            if (pos.X > 0.0 && pos.X < this.ActualWidth && pos.Y > 0.0 && pos.Y <= this.ActualHeight )
            {
                // The current drag icon is dimmed to half opacity only on the first hover, and the
                // icon is kept in _oldDragDropIcon.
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
        {}

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {}
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Marks the control disposed and then disposes each of the three pickers.
            _isDisposed = true;

            Hour.Dispose();
            Minute.Dispose();
            AMPM.Dispose();
        }

        #endregion

    }
}
