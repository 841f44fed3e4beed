/*
 * Wraps a TextBox with an overlaid watermark text that shows while the box is empty and not
 * focused. TextChanged and KeyDown from the inner box are raised again with this control as the
 * sender. The remaining properties pass straight through to the inner TextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class WatermarkedTextBox : UserControl
    {
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<KeyEventArgs> KeyDown;

        public WatermarkedTextBox()
        {
            this.InitializeComponent();

            // For one particular browser product name, an extra KeyUp handler is registered with
            // handledEventsToo set to true, so it runs even when the key event is already marked
            // handled.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                // for some reason the TextChanged event doesn't fire for backspace, waiting for ms, http://silverlight.net/forums/p/5923/29969.aspx
                TextBox.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }

            Watermark.Text = Sourcecode.WebDesigner.Designer.Resources.WatermarkedTextbox_TypeHere;
        }

        public string Text
        {
            get { return TextBox.Text; }
            // Text set from code does not pass through the focus handlers, so the watermark is
            // checked here.
            set { TextBox.Text = value; CheckWaterMark(); }
        }

        /// <summary>
        /// Passing true always hides the watermark; otherwise it shows only when the text is null
        /// or empty.
        /// </summary>
        private void CheckWaterMark(bool hideWatermark = false)
        {
            if (!hideWatermark && string.IsNullOrEmpty(TextBox.Text))
                Watermark.Visibility = Visibility.Visible;
            else
                Watermark.Visibility = Visibility.Collapsed;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }

        public bool AcceptsReturn
        {
            get { return TextBox.AcceptsReturn; }
            set { TextBox.AcceptsReturn = value; }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
        }

        public int MaxLength
        {
            get { return TextBox.MaxLength; }
            set { TextBox.MaxLength = value; }
        }

        public TextWrapping TextWrapping
        {
            get { return TextBox.TextWrapping; }
            set { TextBox.TextWrapping = value; }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return TextBox.VerticalScrollBarVisibility; }
            set { TextBox.VerticalScrollBarVisibility = value; }
        }

        public Style Style
        {
            get { return TextBox.Style; }
            set { TextBox.Style = value; }
        }

        public bool IsReadOnly
        {
            get { return TextBox.IsReadOnly; }
            set { TextBox.IsReadOnly = value; }
        }

        /// <summary>
        /// Clicking the watermark moves focus into the text box beneath it, which then hides the
        /// watermark.
        /// </summary>
        private void Watermark_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox.Focus();
        }

        private void Watermark_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox.Focus();
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // If we don't do this, the textbox loses focus by losing the cursor
            //viewing the watermark.
            CheckWaterMark(true);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // On leaving the box, the watermark comes back only if the text is still empty.
            CheckWaterMark();
        }
    }
}
