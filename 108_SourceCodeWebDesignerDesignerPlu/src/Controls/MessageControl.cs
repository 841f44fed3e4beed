/*
 * Shows a small informational dialog. The heading and OK caption come from localized resources,
 * the icon image comes from the application's root URL, and the message text and size come from
 * the constructor arguments. Pressing Enter or Escape in the control or in the message box acts
 * like clicking OK, but only while that button is enabled and visible. Clicking OK raises Closed
 * first and then OKClicked. Once loaded, the control focuses the message and makes the window
 * draggable through its drag panel.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class MessageControl : UserControl, IDisposable, IKeyboardReceiver
    {
        #region Public Delegates & Events

        public event EventHandler OKClicked;

        public event EventHandler Closed;

        #endregion

        #region Control Constructor

        public MessageControl(string message, double height, double width)
        {
            InitializeComponent();

            Heading.Text = SourceCode.WebDesigner.DesignerPlugin.General.Resources.MessageControl_Information;
            OKButton.Content = SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_OK;

            // The URL is the root URL followed by "/images/InfoQuestion32.png", so the icon is
            // read from the application's image folder.
            string iconUrl = string.Concat(MainApplicationControl.RootURL, "/images/", "InfoQuestion32.png");
            ImageSourceConverter converter = new ImageSourceConverter();
            Image iconImage = new Image() { Source = converter.ConvertFromString(iconUrl) as ImageSource };
            Icon.Content = iconImage;

            Message.Text = message;
            Height = height;
            Width = width;

            // The comparison needs an exact match on the browser's product name. The final true
            // argument registers the handler for handled events too, so it still runs when the
            // TextBox has already marked KeyUp as handled.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                Message.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }

        #endregion

        public void Dispose()
        {
        }

        #region IKeyboardReceiver public Methods

        public void OnKeyDown(Key key)
        {
            // Enter and Escape take the same path, and every other key is ignored. Checking
            // IsEnabled and Visibility stops the keyboard from confirming a dialog whose OK button
            // the user cannot press.
            if (key == Key.Enter || key == Key.Escape)
            {
                if (OKButton.IsEnabled && OKButton.Visibility == Visibility.Visible)
                {
                    // Both arguments are null because the click handler reads neither of them.
                    OKButton_Click(null, null);
                }
            }
        }

        #endregion

        #region EventHandlers

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Closed is raised before OKClicked, so Closed subscribers always run first.
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }

            if (OKClicked != null)
            {
                OKClicked(this, EventArgs.Empty);
            }
        }

        private void PopupInfoButton_Click(object sender, RoutedEventArgs e)
        {
            MainApplicationControl.OpenHelp(MainApplicationControl.GetHelpId(HelpIdScreens.MessageControl));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing the message makes the first keystrokes reach Message_KeyDown, so Enter or
            // Escape can dismiss the dialog straight away.
            Message.Focus();
            MainPage.EnableWindowDrag(WindowDragPanel, this);
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e.Key);
        }

        private void Message_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e.Key);
        }

        #endregion
    }
}
