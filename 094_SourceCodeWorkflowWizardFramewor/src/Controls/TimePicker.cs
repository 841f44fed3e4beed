/*
 * Provides a control for entering a time of day in three two-digit template text boxes,
 * PART_Hours, PART_Minutes and PART_Seconds. A preview key handler lets only top-row digits and
 * editing keys through, limits each box to two characters, and on Tab or Return clamps and
 * zero-pads the box before moving focus on in a loop. The same clamping runs when the control
 * loses focus. Values set before the template is applied are held in pending fields and written
 * once OnApplyTemplate finds the boxes. Hours, Minutes, Seconds, Time and Span read the boxes'
 * text back as numbers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class TimePicker : Control, IDisposable
    {
        #region Fields

        private TextBox PART_Hours;
        private TextBox PART_Minutes;
        private TextBox PART_Seconds;

        /// <summary>
        /// Only the top-row digit keys; numeric keypad digits are not listed and are therefore
        /// rejected.
        /// </summary>
        private Key[] _numberKeys = { Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9 };
        /// <summary>
        /// Editing and navigation keys that may pass. Tab is not in this list.
        /// </summary>
        private Key[] _systemKeys = { Key.Back, Key.Return, Key.Left, Key.Right, Key.LeftAlt, Key.LeftCtrl, 
                                        Key.LeftShift, Key.RightAlt, Key.RightCtrl, Key.RightShift, Key.Next, 
                                        Key.Prior, Key.Home, Key.End, Key.Delete};

        // pending values for setting after applying template
        private int _pendingHours;
        /// <summary>
        /// These fields start at 0, not -1. OnApplyTemplate therefore writes "00" into any box
        /// whose value was never set, and then sets the field to -1 so that later property sets go
        /// straight to the box.
        /// </summary>
        private int _pendingMinutes;
        private int _pendingSeconds;
        private bool _isDisposed;

        #endregion

        #region Constructor
        
        static TimePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker),
                new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        public TimePicker()
        {
            
        }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The cast and the handler wiring below require the control template to contain all
            // three named TextBoxes.
            PART_Hours = (TextBox)GetTemplateChild("PART_Hours");
            PART_Minutes = (TextBox)GetTemplateChild("PART_Minutes");
            PART_Seconds = (TextBox)GetTemplateChild("PART_Seconds");

            // All three boxes share one key handler and one focus handler. The handler tells the
            // boxes apart by the sender's Name.
            PART_Hours.PreviewKeyDown += PART_Hours_PreviewKeyDown;
            PART_Minutes.PreviewKeyDown += PART_Hours_PreviewKeyDown;

            PART_Seconds.PreviewKeyDown += PART_Hours_PreviewKeyDown;

            PART_Hours.GotKeyboardFocus += PART_Hours_GotKeyboardFocus;
            PART_Minutes.GotKeyboardFocus += PART_Hours_GotKeyboardFocus;
            PART_Seconds.GotKeyboardFocus += PART_Hours_GotKeyboardFocus;
            
            if (_pendingHours > -1)
            {
                // Pending values are zero-padded here. For example, Hours = 7 set before the
                // template produces "07", whereas the same set after the template writes "7".
                PART_Hours.Text = _pendingHours.ToString("00");
                _pendingHours = -1;
            }

            if (_pendingMinutes > -1)
            {
                PART_Minutes.Text = _pendingMinutes.ToString("00");
                _pendingMinutes = -1;
            }

            if (_pendingSeconds > -1)
            {
                PART_Seconds.Text = _pendingSeconds.ToString("00");
                _pendingSeconds = -1;
            }
        }

        /// <summary>
        /// Selecting the whole text on focus means the next digit replaces the value, through the
        /// selection removal in the key handler.
        /// </summary>
        void PART_Hours_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        void PART_Hours_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;

            switch (e.Key)
            {
                // Tab and Return both commit the current box and move focus Hours to Minutes,
                // Minutes to Seconds, and Seconds back to Hours. Because Tab is in neither key
                // list, the end of this method marks it handled, so only this manual focus move
                // happens. Return is in _systemKeys and so continues to the TextBox.
                case Key.Tab:
                case Key.Return:
                    TextBox t = sender as TextBox;
                    if(t.Name == "PART_Hours")
                    {
                        if (t.Text.Length > 0)
                        {
                            // Hours above 23 clamp to 23, and a single digit gains a leading zero.
                            // For example, "30" becomes "23" and "7" becomes "07".
                            if (int.Parse(t.Text) > 23)
                            {
                                PART_Hours.Text = "23";
                            }
                            else if(t.Text.Length == 1)
                            {
                                if (int.Parse(t.Text) < 10)
                                {
                                    PART_Hours.Text = "0" + PART_Hours.Text;
                                }
                            }
                        }
                        PART_Minutes.Focus();
                    }
                    if (t.Name == "PART_Minutes")
                    {
                        if (t.Text.Length > 0)
                        {
                            if (int.Parse(t.Text) > 59)
                            {
                                PART_Minutes.Text = "59";
                            }
                            else if (t.Text.Length == 1)
                            {
                                if (int.Parse(t.Text) < 10)
                                {
                                    PART_Minutes.Text = "0" + PART_Minutes.Text;
                                }
                            }
                        }
                        PART_Seconds.Focus();
                    }
                    if (t.Name == "PART_Seconds")
                    {
                        // Uses a different shape from the other two boxes but gives the same
                        // results: two digits above 59 become "59", and one digit is padded.
                        if (t.Text.Length > 1)
                        {
                            if (int.Parse(t.Text) > 59)
                            {
                                PART_Seconds.Text = "59";
                            }
                        }
                        else if (t.Text.Length == 1)
                        {
                            if (int.Parse(t.Text) < 10)
                            {
                                PART_Seconds.Text = "0" + PART_Seconds.Text;
                            }
                        }
                        PART_Hours.Focus();
                    }
                    break;
            }

            // remove highlited text from the text box and replace it with the user pressed key
            if (tb.SelectedText.Length > 0)
            {
                foreach (Key key in _numberKeys)
                {
                    if (key == e.Key)
                    {   
                        tb.Text = tb.Text.Replace(tb.SelectedText, "");
                        break;
                    }
                }
            }

            // A full box rejects further digits. Editing keys still pass through this check.
            if (tb.Text.Length == 2)
            {
                foreach (Key key in _numberKeys)
                {
                    if (key == e.Key)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            bool isHandled = false;

            foreach (Key key in _numberKeys)
            {   
                // A digit counts as allowed only without Shift, so Shift+digit symbols are
                // rejected.
                if (key == e.Key && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    isHandled = true;
                    break;
                }
            }

            if (!isHandled)
            {
                foreach (Key key in _systemKeys)
                {
                    if (key == e.Key)
                    {
                        isHandled = true;
                        break;
                    }
                }
            }

            // Any key found in neither list is swallowed here, including letters, numeric keypad
            // digits and Tab.
            if(!isHandled)
            {
                e.Handled = true;
            }


            
        }

        

        /// <summary>
        /// Applies the same clamp and pad rules as the Tab and Return path, so focus leaving the
        /// control also normalises the text. For example, minutes "75" become "59" and "5" becomes
        /// "05".
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            if (PART_Hours.Text.Length > 0)
            {
                if (int.Parse(PART_Hours.Text) > 23)
                {
                    PART_Hours.Text = "23";
                }
                else if (PART_Hours.Text.Length == 1)
                {
                    if (int.Parse(PART_Hours.Text) < 10)
                    {
                        PART_Hours.Text = "0" + PART_Hours.Text;
                    }
                }
            }
            if (PART_Minutes.Text.Length > 0)
            {
                if (int.Parse(PART_Minutes.Text) > 59)
                {
                    PART_Minutes.Text = "59";
                }
                else if (PART_Minutes.Text.Length == 1)
                {
                    if (int.Parse(PART_Minutes.Text) < 10)
                    {
                        PART_Minutes.Text = "0" + PART_Minutes.Text;
                    }
                }
            }


            if (PART_Seconds.Text.Length > 1)
            {
                if (int.Parse(PART_Seconds.Text) > 59)
                {
                    PART_Seconds.Text = "59";
                }
            }
            else if (PART_Seconds.Text.Length == 1)
            {
                if (int.Parse(PART_Seconds.Text) < 10)
                {
                    PART_Seconds.Text = "0" + PART_Seconds.Text;
                }
            }

        }

        /// <summary>
        /// Repeats the normalisation for the routed LostFocus event, so the boxes are also fixed
        /// when only logical focus leaves the control.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            if (PART_Hours.Text.Length > 0)
            {
                if (int.Parse(PART_Hours.Text) > 23)
                {
                    PART_Hours.Text = "23";
                }
                else if (PART_Hours.Text.Length == 1)
                {
                    if (int.Parse(PART_Hours.Text) < 10)
                    {
                        PART_Hours.Text = "0" + PART_Hours.Text;
                    }
                }
            }
            if (PART_Minutes.Text.Length > 0)
            {
                if (int.Parse(PART_Minutes.Text) > 59)
                {
                    PART_Minutes.Text = "59";
                }
                else if (PART_Minutes.Text.Length == 1)
                {
                    if (int.Parse(PART_Minutes.Text) < 10)
                    {
                        PART_Minutes.Text = "0" + PART_Minutes.Text;
                    }
                }
            }


            if (PART_Seconds.Text.Length > 1)
            {
                if (int.Parse(PART_Seconds.Text) > 59)
                {
                    PART_Seconds.Text = "59";
                }
            }
            else if (PART_Seconds.Text.Length == 1)
            {
                if (int.Parse(PART_Seconds.Text) < 10)
                {
                    PART_Seconds.Text = "0" + PART_Seconds.Text;
                }
            }

        }

        private void InitializeControls()
        {
        }

        private void InitializeTime()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the hours portion.
        /// </summary>
        public int Hours
        {
            // An empty hours box reads as 0, like empty minutes and seconds.
            get
            {
                if (!string.IsNullOrEmpty(PART_Hours.Text))
                {
                    return Convert.ToInt32(PART_Hours.Text);
                }

                return 0;
            }
            set
            {
                // Values outside 0 to 23 are ignored, and the previous text stays in place. After
                // the template, the value is written without padding.
                if (value >= 0 && value < 24)
                {
                    if (PART_Hours != null)
                    {
                        PART_Hours.Text = value.ToString();
                    }
                    else
                    {
                        _pendingHours = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minutes portion.
        /// </summary>
        public int Minutes
        {
            get
            {
                if (!string.IsNullOrEmpty(PART_Minutes.Text))
                {
                    return Convert.ToInt32(PART_Minutes.Text);
                }

                return 0;
            }
            set
            {
                // Values outside 0 to 59 are ignored, as with the other setters.
                if (value >= 0 && value < 60)
                {
                    if (PART_Minutes != null)
                    {
                        PART_Minutes.Text = value.ToString();
                    }
                    else
                    {
                        _pendingMinutes = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the seconds portion
        /// </summary>
        public int Seconds
        {
            get
            {
                if (!string.IsNullOrEmpty(PART_Seconds.Text))
                {
                    return Convert.ToInt32(PART_Seconds.Text);
                }

                return 0;
            }
            set
            {
                if (value >= 0 && value < 60)
                {
                    if (PART_Seconds != null)
                    {
                        PART_Seconds.Text = value.ToString();
                    }
                    else
                    {
                        _pendingSeconds = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the time in a 24 hour format.
        /// </summary>
        public string Time
        {
            get
            {
                // Minutes and seconds are padded to two digits, but hours are not. For example,
                // boxes "07", "5" and "" give "7:05:00".
                string m = (Minutes < 10) ? "0" + Minutes.ToString() : Minutes.ToString();
                string s = (Seconds < 10) ? "0" + Seconds.ToString() : Seconds.ToString();
                return Hours + ":" + m + ":" + s;
            }
        }

        public TimeSpan Span
        {
            get
            {
                // This getter and the Time getter both parse the boxes' text through the property
                // getters.
                return new TimeSpan(Hours, Minutes, Seconds);
            }
            set
            {
                // Takes only the hour, minute and second components, so days are dropped:
                // 1.02:30:00 sets 2, 30 and 0. A negative span yields negative components, which
                // the setters ignore.
                Hours = value.Hours;
                Minutes = value.Minutes;
                Seconds = value.Seconds;
            }
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Finaliser to dispose of the object when GC runs.
        /// </summary>
        ~TimePicker()
        {
            // With disposing set to false, OnDispose does no work after its disposed check.
            OnDispose(false);
        }

        /// <summary>
        /// Dispose the object and de-alocate the resources.
        /// </summary>
        public void Dispose()
        {
            OnDispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// The disposed check lives here rather than in Dispose. Setting IsDisposed to true
        /// beforehand therefore makes Dispose skip the handler removal.
        /// </summary>
        protected virtual void OnDispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                //Dispose managed resources
                if (PART_Hours != null)
                {
                    PART_Hours.PreviewKeyDown -= PART_Hours_PreviewKeyDown;
                    PART_Hours.GotKeyboardFocus -= PART_Hours_GotKeyboardFocus;
                }

                if (PART_Minutes != null)
                {
                    PART_Minutes.PreviewKeyDown -= PART_Hours_PreviewKeyDown;
                    PART_Minutes.GotKeyboardFocus -= PART_Hours_GotKeyboardFocus;
                }

                if (PART_Seconds != null)
                {
                    PART_Seconds.PreviewKeyDown -= PART_Hours_PreviewKeyDown;
                    PART_Seconds.GotKeyboardFocus -= PART_Hours_GotKeyboardFocus;
                }

                PART_Hours = null;
                PART_Minutes = null;
                PART_Seconds = null;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
            set
            {
                _isDisposed = value;
            }
        }

        #endregion
    }
}
