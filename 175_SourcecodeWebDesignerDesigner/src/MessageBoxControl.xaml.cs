using static Sourcecode.WebDesigner.Designer.MainApplication;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.MessageBoxIcons;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Browser;
using System.Windows.Threading;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// A message box type dialog to display messages and optinally get confirmation from the user
    /// </summary>
    public partial class MessageBoxControl : UserControl, IDisposable, IKeyboardReceiver
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxControl"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="yesNo">if set to <c>true</c> [yes no].</param>
        public MessageBoxControl(string message, bool yesNo)
        {
            // Required to initialize variables
            InitializeComponent();

            // A yes/no box gets the confirmation caption and an info icon; otherwise it is treated
            // as an error with a single OK button.
            if (yesNo)
            {
                Text1.Text = global::Sourcecode.WebDesigner.Designer.Resources.MessageBoxControl_Confirmation;
            }
            else
            {
                Text1.Text = global::Sourcecode.WebDesigner.Designer.Resources.MessageBoxControl_Text1;
            }
            // All three button captions are set, and the unused button grid is collapsed below
            // instead.
            OKButton.Content = global::Sourcecode.WebDesigner.Designer.Resources.Button_Yes;
            PopupCancelButton.Content = global::Sourcecode.WebDesigner.Designer.Resources.Button_No;
            OKButton1.Content = global::Sourcecode.WebDesigner.Designer.Resources.Button_OK;

            Message.Text = message;

            if (yesNo)
            {
                OKGrid.Visibility = Visibility.Collapsed;
                Icon.Content = new InfoIcon();
            }
            else
            {
                YesNoGrid.Visibility = Visibility.Collapsed;
                Icon.Content = new ErrorIcon();
            }

            // On Safari only, a KeyUp handler is added with handledEventsToo set to true so it
            // still runs after the text box has handled the key.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                Message.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }

        #endregion

        #region Public Events
        /// <summary>
        /// Occurs when [yes clicked].
        /// </summary>
        public event EventHandler YesClicked;
        /// <summary>
        /// Occurs when [no clicked].
        /// </summary>
        public event EventHandler NoClicked;
        /// <summary>
        /// Occurs when [OK clicked].
        /// </summary>
        public event EventHandler OKClicked;
        /// <summary>
        /// Occurs when [closed].
        /// </summary>
        public event EventHandler Closed;
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles the Click event of the YesButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Closed is always raised before the specific result event, so listeners that tear
            // down the dialog run first.
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
            if (YesClicked != null)
            {
                YesClicked(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Handles the Click event of the NoButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void NoButton_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
            if (NoClicked != null)
            {
                NoClicked(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Handles the Click event of the OKButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
            if (OKClicked != null)
            {
                OKClicked(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Sets the result.
        /// </summary>
        /// <param name="result">The result.</param>
        internal void SetResult(bool? result)
        {
            // The result is applied after a one second delay on the UI thread rather than
            // immediately. A null result presses OK, true presses Yes and false presses No.
            var t = new DispatcherTimer();
            t.Interval = TimeSpan.FromSeconds(1);
            EventHandler del = null;
            del = (a, b) =>
            {
                if (result != null)
                {
                    if ((bool)result)
                    {
                        YesButton_Click(this, null);
                    }
                    else
                    {
                        NoButton_Click(this, null);
                    }
                }
                else
                {
                    OKButton_Click(this, null);
                }

                // The timer fires once: it stops itself and unhooks the handler so the closure can
                // be released.
                t.Stop();
                t.Tick -= del;
                t = null;
                del = null;
            };
            t.Tick += del;

            t.Start();
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {

        }
        #endregion

        #region IKeyboardReceiver Members
        /// <summary>
        /// Called when [key down].
        /// </summary>
        /// <param name="key">The key.</param>
        public void OnKeyDown(Key key)
        {
            // Enter and Escape both act as OK, and only when the OK button is shown and enabled; a
            // yes/no box ignores them.
            if (key == Key.Enter ||
                       key == Key.Escape)
            {
                if (OKButton1.IsEnabled)
                {
                    if (OKButton1.Visibility == Visibility.Visible &&
                        OKGrid.Visibility == Visibility.Visible)
                    {
                        OKButton_Click(null, null);
                    }
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles the KeyDown event of the Message control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        void Message_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e.Key);
        }
        /// <summary>
        /// Handles the InfoButtonClick event of the InfoButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            MainApplicationControl.OpenHelp(MainApplicationControl.GetHelpId(HelpIdScreens.GeneralWarning));
        }

        /// <summary>
        /// Appends the message.
        /// </summary>
        /// <param name="message">The message.</param>
        internal void AppendMessage(string message)
        {
            // Each appended message is separated from the previous text by a blank line.
            Message.Text += "\r\n\r\n" + message;
        }
        /// <summary>
        /// Handles the KeyDown event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e.Key);
        }
        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the message first, then to whichever button set is visible, so
            // keyboard input reaches the dialog.
            Message.Focus();
            if (OKButton.Visibility == Visibility.Visible)
            {
                OKButton.Focus();
            }
            else
            {
                OKButton1.Focus();
            }

            Page.MainPage.EnableWindowDrag(WindowDragPanel, this);
        }
        #endregion
    }
}
