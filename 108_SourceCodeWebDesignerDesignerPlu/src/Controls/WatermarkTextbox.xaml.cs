/*
 * Wraps a TextBox with a label laid over it that shows a hint while the box is empty and
 * unfocused. The label starts with a resource text and can be replaced through WaterMark. Focus
 * hides the label, and losing focus or setting Text shows it again only when the box is empty.
 * TextChanged and KeyDown from the inner box are re-raised with this control as the sender, and
 * clicking the label moves focus into the box. When the browser reports Safari, an extra key-up
 * handler performs Backspace deletion itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Browser;
using System;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class WatermarkTextbox : UserControl
    {
        public WatermarkTextbox()
        {
            InitializeComponent();

            lblWatermark.Text = SourceCode.WebDesigner.DesignerPlugin.General.Resources.ExpressionTypeOnly;

            // Passing true registers the handler even for key events that are already marked
            // handled.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
                txtWatermarkTextbox.AddHandler(Control.KeyUpEvent, new KeyEventHandler(this.Backspace_KeyUp), true); 
        }

        #region properties

        public bool AcceptsReturn
        {
            get { return txtWatermarkTextbox.AcceptsReturn; }
            set
            {
                txtWatermarkTextbox.AcceptsReturn = value;
                // Multi-line input wraps its text; single-line input does not wrap.
                if (value == true)
                    txtWatermarkTextbox.TextWrapping = TextWrapping.Wrap;
                else
                    txtWatermarkTextbox.TextWrapping = TextWrapping.NoWrap;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return txtWatermarkTextbox.IsReadOnly;
            }
            set
            {
                txtWatermarkTextbox.IsReadOnly = value;
                // A read-only box dims the hint to 0.2 opacity, compared with 0.5 when editable.
                if(value == true)
                    lblWatermark.Opacity = 0.2;
                else
                    lblWatermark.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Write-only; the value is forwarded straight to the inner box.
        /// </summary>
        public int MaxLength
        {
            set
            {
                txtWatermarkTextbox.MaxLength = value;
            }
        }

        public string WaterMark
        {
            get { return lblWatermark.Text; }
            set { lblWatermark.Text = value; }
        }

        public string Text
        {
            get { return txtWatermarkTextbox.Text; }
            set
            {
                // Visibility follows the new value here because a set from code does not pass
                // through the focus handlers.
                txtWatermarkTextbox.Text = value;
                if (string.IsNullOrEmpty(value))
                    lblWatermark.Visibility = Visibility.Visible;
                else
                    lblWatermark.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region events

        public event System.Windows.Controls.TextChangedEventHandler TextChanged;
        /// <summary>
        /// Re-raised with this control as the sender, so subscribers see the wrapper rather than
        /// the inner TextBox.
        /// </summary>
        private void txtText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }

        public event System.Windows.Input.KeyEventHandler KeyDown;
        private void txtText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
        }

        /// <summary>
        /// Focus always hides the hint, even while the box is still empty.
        /// </summary>
        private void txtText_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            lblWatermark.Visibility = Visibility.Collapsed;
        }

        private void txtText_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtWatermarkTextbox.Text))
                lblWatermark.Visibility = Visibility.Visible;
            else
                lblWatermark.Visibility = Visibility.Collapsed;
        }

        private void lblWatermark_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            txtWatermarkTextbox.Focus();
        }

        private void lblWatermark_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            txtWatermarkTextbox.Focus();
        }


        /// <summary>
        /// Example: in "abc" with the caret at 2 and no selection, index 1 is removed, giving "ac"
        /// with the caret at 1; with the first two characters selected, they are removed, giving
        /// "c" with the caret at 0. With the caret at 0 and no selection, the else branch removes
        /// zero characters and the text stays unchanged.
        /// </summary>
        private void Backspace_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            //Remove text for Backspace
            if (e.Key == Key.Back && (txt.Text.Length > 0))
            {
                int caretIndex = txt.SelectionStart;

                if(txt.SelectionLength == 0 && (txt.SelectionStart != 0))
                {
                    // SelectionStart is not 0 in this branch, so caretIndex - 1 is never negative.
                    txt.Text = txt.Text.Remove(caretIndex - 1, 1);
                    txt.SelectionStart = caretIndex - 1;
                }
                else
                {
                    txt.Text = txt.Text.Remove(caretIndex, txt.SelectionLength);
                    txt.SelectionStart = caretIndex;

                }
            }
        }
        #endregion
    }
}
