/*
 * An inline text box that reports how an edit ended through two events. Enter, Tab and loss of
 * focus run the same check: Accepted is raised if the text is non-empty and differs from the
 * initial value, otherwise Cancelled. Escape raises Cancelled without that check. One edit can
 * trigger the check more than once, for example by a key and then by the focus loss that follows,
 * so handlers may see more than one event.
 */
using System;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Input;
using SourceCode.Workflow.Design;
using System.ComponentModel.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.UI;
using System.Windows.Media;

namespace SourceCode.Workflow.Plugins.UI
{
    public class EditBox : TextBox
    {
        public event EventHandler<RoutedEventArgs> Cancelled;
        public event EventHandler<RoutedEventArgs> Accepted;

        string _initialValue;
        object _nodeContent;

        /// <summary>
        /// Plain Arial 11 text, a transparent border and background, and a fixed height of 20.
        /// </summary>
        public EditBox()
        {
            FontFamily = new FontFamily("Arial");
            FontSize = 11;
            FontWeight = FontWeights.Normal;
            AcceptsTab = true;
            BorderBrush = Brushes.Transparent;
            Background = Brushes.Transparent;
            Height = 20;
        }

        /// <summary>
        /// Text starts equal to the initial value, so leaving it unchanged counts as a cancel.
        /// </summary>
        public EditBox(string value)
            : this()
        {
            _initialValue = value;
            Text = value;
        }

        private void LostEditFocus(RoutedEventArgs e)
        {
            Accept(this, e);
        }

        private void Accept(object sender, RoutedEventArgs e)
        {
            // The comparison is ordinal and case-sensitive: with initial "Name", the text "Name"
            // or "" raises Cancelled, while "name" or "Name2" raises Accepted.
            if (!string.IsNullOrEmpty(Text) && !(Text).Equals(_initialValue))
            {
                if (Accepted != null)
                {
                    Accepted(this, e);
                }
            }
            else
            {
                if (Cancelled != null)
                {
                    Cancelled(this, e);
                }
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            if (e.Key == Key.Return)
            {
                Accept(this, e);
            }
            if (e.Key == Key.Tab)
            {
                Accept(this, e);
            }
            if (e.Key == Key.Escape)
            {
                if (Cancelled != null)
                {
                    Cancelled(this, e);
                }
            }
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Tab is marked handled on key down, so it neither inserts a tab character nor moves
            // focus; the key up that follows still accepts.
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            LostEditFocus(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            LostEditFocus(e);
        }

        public string InitialValue
        {
            get { return _initialValue; }
            // Setting this also replaces the current text, which resets the edit.
            set { _initialValue = value; Text = value; }
        }

        /// <summary>
        /// Stored for callers; the box itself never reads it.
        /// </summary>
        public object NodeContent
        {
            get { return _nodeContent; }
            set { _nodeContent = value; }
        }
    }
}
