/*
 * Attaches an error indicator to one UI element: a clickable error icon placed on the element's
 * adorner layer, and a popup balloon that shows a header and message above the element. The
 * constructor builds the balloon and icon and wires their events. It also subscribes to the
 * element's change event, so that editing the element hides both the icon and the balloon. Callers
 * use Show to add and display the icon, ShowBalloon or a click on the icon to open the balloon,
 * and Close, Hide or Dispose to take it down. Dispose removes every handler the constructor added
 * before dropping the references.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Shows an error icon and an error balloon on a control.
    /// </summary>
    public class K2Error : IDisposable
    {
        #region Local Variables
        /// <summary>
        /// The popup that hosts the balloon content. StaysOpen is false, so a click outside the
        /// popup closes it; the focus-loss handlers and the close icon close it as well.
        /// </summary>
        private Popup _errorBalloon;
        private K2ErrorBalloon _errorBalloonContent;
        private K2ErrorIcon _errIcon;
        private UIElement _control;
        /// <summary>
        /// Started each time the balloon opens. Its first tick stops it.
        /// </summary>
        private DispatcherTimer _timer;
        private bool _showState;
        private bool _isDisposed;
        #endregion 

        #region Constructors

        /// <summary>
        /// Leaves every field unset, so no balloon or icon exists for Show, Close or the properties
        /// to work on.
        /// </summary>
        public K2Error()
        {
        }

        public K2Error(UIElement control)
            : this(control, "", "Error")
        {
        }

        public K2Error(UIElement control, string errorMessage)
            : this(control, errorMessage, "Error")
        {
        }

        /// <summary>
        /// Order matters: the balloon content must exist before ErrorMessage and Header are
        /// assigned, because both properties write straight through to it.
        /// </summary>
        public K2Error(UIElement control, string errorMessage, string header)
        {
            _control = control;

            _errorBalloonContent = new K2ErrorBalloon();
            _errorBalloonContent.CloseClick += _errorBalloonContent_CloseClick;
            _errorBalloon = new Popup();
            _errorBalloon.AllowsTransparency = true;
            _errorBalloon.StaysOpen = false;
            _errorBalloon.Child = _errorBalloonContent;
            _errorBalloon.PlacementTarget = control;
            // The balloon sits above the control. Its horizontal position is adjusted again each
            // time it opens.
            _errorBalloon.Placement = PlacementMode.Top;
            _errorBalloon.LostKeyboardFocus += _errorBalloon_LostKeyboardFocus;
            _errorBalloon.LostFocus += _errorBalloon_LostFocus;
            _errorBalloon.Opened += _errorBalloon_Opened;

            // add the error icon adorner to the control
            _errIcon = new K2ErrorIcon(_control as FrameworkElement);
            // A left-button release on the icon opens the balloon, which is the usual way a user
            // reaches the message.
            _errIcon.MouseLeftButtonUp += _errIcon_MouseLeftButtonUp;
            
            // Change events are hooked only for FrameworkElement controls. Any other UIElement
            // keeps its icon until Close or Hide is called.
            if (control is FrameworkElement)
            {
                HookControlEvents();
            }

            ErrorMessage = errorMessage;
            Header = header;

            _timer = new DispatcherTimer();
            // This constructor overload takes days, hours, minutes and seconds, so the interval is
            // 100 seconds.
            _timer.Interval = new TimeSpan(0, 0, 0, 100);
            _timer.Tick += _timer_Tick;
        }

        #endregion

        #region EventHandlers

        void _errorBalloonContent_CloseClick(object sender, EventArgs e)
        {
            _errorBalloon.IsOpen = false;
        }

        void _errorBalloon_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _errorBalloon.IsOpen = false;
        }

        void _errorBalloon_LostFocus(object sender, RoutedEventArgs e)
        {
            _errorBalloon.IsOpen = false;
        }

        void _errorBalloon_Opened(object sender, EventArgs e)
        {
            _timer.Start();
            // Shifts the balloon so its right edge lines up with the control's right edge, plus 13
            // units. For example, a 200-wide control and a 150-wide balloon give 200 - 150 + 13 =
            // 63.
            double horizonalOffSet = (_control as FrameworkElement).ActualWidth - _errorBalloonContent.ActualWidth + 13;
            _errorBalloon.HorizontalOffset = horizonalOffSet;
        }

        void _errIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _errorBalloon.IsOpen = true;
        }

        /// <summary>
        /// Runs when the hooked control's text, selection or check state changes. User input hides
        /// both the icon and the balloon. The caller must call Show again if the error still
        /// applies.
        /// </summary>
        void Controls_EventChanged(object sender, EventArgs e)
        {

            if (_errIcon != null)
            {
                _errIcon.Hide();
                _errorBalloon.IsOpen = false;
            }

        }

        /// <summary>
        /// Stops itself on the first tick, so each opening of the balloon produces at most one
        /// tick.
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer)
            {
                ((DispatcherTimer)sender).Stop();
            }

            if (_errorBalloon != null)
            {
                _errorBalloon.StaysOpen = false;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Control to anchor the balloon to
        /// </summary>
        public UIElement PlacementControl
        {
            get
            {
                return _control;
            }
            set
            {
                // This only swaps the stored reference. The popup's PlacementTarget and the events
                // hooked in the constructor still refer to the original control, while Show, the
                // Opened offset and UnhookControlEvents use the new one.
                _control = value;
            }
        }

        /// <summary>
        /// The header of the message window
        /// </summary>
        public string Header
        {
            get
            {
                return _errorBalloonContent.Title;
            }
            set
            {
                _errorBalloonContent.Title = value;
            }
        }

        /// <summary>
        /// The text shown in the message window
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorBalloonContent.Message;
            }
            set
            {
                _errorBalloonContent.Message = value;
            }
        }

        public bool ShowState
        {
            get
            {
                return _showState;
            }
            set
            {
                _showState = value;
            }
        }

        public bool ShowBalloon
        {
            get
            {
                return _errorBalloon.IsOpen;
            }
            set
            {
                // Opens or closes the balloon directly. It does not check whether the icon is
                // currently shown.
                _errorBalloon.IsOpen = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the error located on the control.
        /// </summary>
        public void Show()
        {

            // if the parent is null then we must add the icon to the adorner layer
            if (_errIcon.Parent == null)
            {
                // The icon is an adorner, so it needs an adorner layer above the control.
                // GetAdornerLayer returns null when none exists, for example before the control is
                // in a visual tree. In that case the icon is never added, yet _errIcon.Show is
                // still called. Because of the Parent check, repeated calls add the icon at most
                // once.
                AdornerLayer l = AdornerLayer.GetAdornerLayer(_control);

                if (l != null)
                {
                    l.Add(_errIcon);
                }
            }

            _errIcon.Show();
        }

        /// <summary>
        /// Closes and hide the error 
        /// </summary>
        public void Close()
        {
            // Closes the balloon and hides the icon, but leaves the icon in the adorner layer so
            // that a later Show can reuse it.
            _errorBalloon.IsOpen = false;
            _errIcon.Hide();
        }

        /// <summary>
        /// Hides the message icon
        /// </summary>
        public void Hide()
        {
            Close();
        }

        /// <summary>
        /// Hides the balloon but keeps the message icon displayed
        /// </summary>
        public void HideBalloon()
        {
            if (_errorBalloon != null)
            {
                _errorBalloon.IsOpen = false;
            }
        }

        /// <summary>
        /// Tests the types in the same order as HookControlEvents. For a given control, the branch
        /// that matches is the same one used at hook time, so the same event gets the handler
        /// removed.
        /// </summary>
        private void UnhookControlEvents()
        {
            // try and unhook right event from error note
            if (_control is K2TextBox)
            {
                (_control as K2TextBox).TextChanged -= Controls_EventChanged;
                return;
            }
           
            if (_control is K2ComboBox)
            {
                (_control as K2ComboBox).SelectionChanged -= Controls_EventChanged;
                return;
            }
            
            if (_control is TextBox)
            {
                (_control as TextBox).TextChanged -= Controls_EventChanged;
                return;
            }

            if (_control is RichTextBox)
            {
                (_control as RichTextBox).TextChanged -= Controls_EventChanged;
                return;
            }

            if (_control is TextBoxBase)
            {
                (_control as TextBoxBase).TextChanged -= Controls_EventChanged;
                return;
            }

            if (_control is ComboBox)
            {
                (_control as ComboBox).SelectionChanged -= Controls_EventChanged;
                return;
            }
            
            if (_control is ListBox)
            {
                (_control as ListBox).SelectionChanged -= Controls_EventChanged;
                return;
            }

            if (_control is ListView)
            {
                (_control as ListBox).SelectionChanged -= Controls_EventChanged;
                return;
            }

            if (_control is TreeView)
            {
                (_control as TreeView).SelectedItemChanged -= Controls_EventChanged;
                return;
            }
            if (_control is CheckBox)
            {
                (_control as CheckBox).Checked -= Controls_EventChanged;
                return;
            }

            if (_control is RadioButton)
            {
                (_control as RadioButton).Checked -= Controls_EventChanged;
            }
        }

        /// <summary>
        /// Subscribes Controls_EventChanged to exactly one event: the first branch whose type
        /// matches. Subclasses are tested before their bases. For example, K2TextBox comes before
        /// TextBox, and TextBox and RichTextBox come before TextBoxBase, so the most specific event
        /// is chosen. A control that matches no branch gets no handler.
        /// </summary>
        private void HookControlEvents()
        {
            // try and hook right event to error note
            if (_control is K2TextBox)
            {
                (_control as K2TextBox).TextChanged += Controls_EventChanged;
                return;
            }

            if (_control is K2ComboBox)
            {
                (_control as K2ComboBox).SelectionChanged += Controls_EventChanged;
                return;
            }

            if (_control is TextBox)
            {
                (_control as TextBox).TextChanged += Controls_EventChanged;
                return;
            }

            if (_control is RichTextBox)
            {
                (_control as RichTextBox).TextChanged += Controls_EventChanged;
                return;
            }

            if (_control is TextBoxBase)
            {
                (_control as TextBoxBase).TextChanged += Controls_EventChanged;
                return;
            }

            if (_control is ComboBox)
            {
                (_control as ComboBox).SelectionChanged += Controls_EventChanged;
                return;
            }
            
            if (_control is ListBox)
            {
                (_control as ListBox).SelectionChanged += Controls_EventChanged;
                return;
            }

            if (_control is ListView)
            {
                (_control as ListBox).SelectionChanged += Controls_EventChanged;
                return;
            }

            if (_control is TreeView)
            {
                (_control as TreeView).SelectedItemChanged += Controls_EventChanged;
                return;
            }
            if (_control is CheckBox)
            {
                (_control as CheckBox).Checked += Controls_EventChanged;
                return;
            }

            if (_control is RadioButton)
            {
                (_control as RadioButton).Checked += Controls_EventChanged;
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Dispose(false) does nothing here, because all cleanup sits under the disposing flag. The
        /// finalizer only marks the object as disposed.
        /// </summary>
        ~K2Error()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose the object and de-allocate the resources.
        /// </summary>
        public void Dispose()
        {
            // Makes repeated Dispose calls no-ops.
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Stops the timer and detaches every handler added in the constructor before the fields
        /// are nulled. The nulling must come last, because UnhookControlEvents and the -= lines
        /// still read the fields.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.IsEnabled = false;
                    _timer = null;
                }

                if (_control != null)
                {
                    UnhookControlEvents();
                }

                if (_errorBalloonContent != null)
                {
                    _errorBalloonContent.CloseClick -= _errorBalloonContent_CloseClick;
                }

                if (_errorBalloon != null)
                {
                    _errorBalloon.LostKeyboardFocus -= _errorBalloon_LostKeyboardFocus;
                    _errorBalloon.LostFocus -= _errorBalloon_LostFocus;
                    _errorBalloon.Opened -= _errorBalloon_Opened;
                }

                if (_errIcon != null)
                {
                    _errIcon.MouseLeftButtonUp -= _errIcon_MouseLeftButtonUp;
                }

                // After this point, members such as Show, Close, Header and ShowBalloon have no
                // objects to work on, so the instance must not be used again.
                _control = null;
                _errIcon = null;

                _errorBalloon = null;
                _errorBalloonContent = null;
            }
        }

        /// <summary>
        /// Checks if the object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        #endregion
    }
}
