/*
 * Wraps an ExpressionBuilder (txtValue) in a one-cell Grid with a grey italic TextBlock laid over
 * it. Most members only delegate to txtValue. Those that can change the content or focus
 * (SetValue, Clear, OnDrop, the Watermark setter, and the TextChanged and focus handlers) then
 * call UpdateWatermark, which works out the overlay's visibility from _hasFocus, the watermark
 * text and txtValue.IsEmpty(). Events from txtValue are raised again with this control as sender,
 * so subscribers never see the inner builder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using C1.Silverlight.RichTextBox;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Expressions
{
    /// <summary>
    /// An expression builder that shows a watermark (a hint such as "Type or drop here") while it
    /// is empty and has no focus. The wizard pages place it where a value is typed or dropped; it
    /// hands everything else on to its expression builder (txtValue).
    /// </summary>
    public class WatermarkExpressionBuilder : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// Drawn above txtValue; IsHitTestVisible false lets clicks and drops reach the editor
        /// beneath instead of stopping at the hint.
        /// </summary>
        private readonly TextBlock _watermark;
        /// <summary>
        /// Set from txtValue's GotAllFocus and LostAllFocus events rather than queried, and starts
        /// false, so the hint can show before the control is ever focused.
        /// </summary>
        private bool _hasFocus;

        public WatermarkExpressionBuilder()
        {
            txtValue = new ExpressionBuilder();
            txtValue.EnableSimpleExpressions();
            _watermark = new TextBlock
            {
                IsHitTestVisible = false,
                Foreground = new SolidColorBrush(Colors.Gray),
                FontStyle = FontStyles.Italic,
                Margin = new Thickness(12, 8, 0, 0),
            };
            // Both children share the Grid's single cell, and the later child draws on top, so the
            // watermark must stay after txtValue to appear over it.
            Content = new Grid { Children = { txtValue, _watermark } };

            // Refreshes the hint before raising the event again, so handlers find the watermark
            // already matching the new text; the event args pass on unchanged and only the sender
            // changes.
            txtValue.TextChanged += (s, e) =>
            {
                UpdateWatermark();
                if (TextChanged != null)
                {
                    TextChanged(this, e);
                }
            };
            txtValue.DragDropped += (s, e) =>
            {
                if (DragDropped != null)
                {
                    DragDropped(this, e);
                }
            };
            // Focus flips _hasFocus and recomputes visibility, so the hint hides while the user is
            // in the editor even if it stays empty.
            txtValue.GotAllFocus += (s, e) => { _hasFocus = true; UpdateWatermark(); };
            txtValue.LostAllFocus += (s, e) => { _hasFocus = false; UpdateWatermark(); };
        }

        /// <summary>Raised when the text of the expression changes.</summary>
        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        /// <summary>Raised when an object has been dropped on the expression.</summary>
        public event EventHandler DragDropped;

        /// <summary>The expression builder that holds the value.</summary>
        public ExpressionBuilder txtValue { get; private set; }

        /// <summary>The hint shown while the expression is empty.</summary>
        public string Watermark
        {
            get { return _watermark.Text; }
            set
            {
                // A null or empty watermark keeps the overlay collapsed whatever the content,
                // because UpdateWatermark tests for it.
                _watermark.Text = value;
                UpdateWatermark();
            }
        }

        public string ExpressionType
        {
            get { return txtValue.ExpressionType; }
            set { txtValue.ExpressionType = value; }
        }

        public bool IsDesignTimeValueOptional
        {
            get { return txtValue.IsDesignTimeValueOptional; }
            set { txtValue.IsDesignTimeValueOptional = value; }
        }

        /// <summary>Whether a drop is checked the other way round: the dropped field's type against this one's.</summary>
        public bool TransverseDropValidation
        {
            get { return txtValue.TransverseDropValidation; }
            set { txtValue.TransverseDropValidation = value; }
        }

        public bool IsExtendedStringDragDropEnabled
        {
            get { return txtValue.IsExtendedStringDragDropEnabled; }
        }

        /// <summary>Takes e-mail addresses: the lines don't wrap and tabs are kept.</summary>
        public bool DropEmail
        {
            // Setting false does nothing, so once e-mail mode is on this property cannot turn it
            // off; there is also no getter.
            set
            {
                if (value)
                {
                    txtValue.EnableEmailControl();
                }
            }
        }

        public void SetValue(string text)
        {
            // The watermark is refreshed directly after each SetValue overload rather than
            // depending on txtValue raising TextChanged.
            txtValue.SetValue(text);
            UpdateWatermark();
        }

        public void SetValue(string text, bool isHtml)
        {
            txtValue.SetValue(text, isHtml);
            UpdateWatermark();
        }

        public void SetValue(XElement element)
        {
            txtValue.SetValue(element);
            UpdateWatermark();
        }

        public void SetType(string type)
        {
            ExpressionType = type;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
            txtValue.SetParentType(parentType, parentExtendedStringDragDrop);
        }

        public string GetXml()
        {
            return txtValue.GetXml();
        }

        public string GetText()
        {
            return txtValue.GetText();
        }

        public string GetText(bool pureText)
        {
            return txtValue.GetText(pureText);
        }

        public string GetDesigntimeValue()
        {
            return txtValue.GetDesigntimeValue();
        }

        public bool IsEmpty()
        {
            return txtValue.IsEmpty();
        }

        public void Clear()
        {
            // Clearing empties txtValue, so the refresh after it shows the hint again when the
            // control has no focus and a watermark text is set.
            txtValue.Clear();
            UpdateWatermark();
        }

        public void SetFocus()
        {
            txtValue.SetFocus();
        }

        public void EnableSimpleExpressions()
        {
            txtValue.EnableSimpleExpressions();
        }

        public void EnableSimpleExpressions(bool resetSize)
        {
            txtValue.EnableSimpleExpressions(resetSize);
        }

        public void EnableMultilineExpressions(bool size)
        {
            txtValue.EnableMultilineExpressions(size);
        }

        public void EnableExtendedStringDragDrop()
        {
            txtValue.EnableExtendedStringDragDrop();
        }

        public void TrimSpaces()
        {
            txtValue.TrimSpaces();
        }

        public void DisableMultipleDrop()
        {
            txtValue.DisableMultipleDrop();
        }

        public void DisableUserType()
        {
            txtValue.DisableUserType();
        }

        /// <summary>Values are dropped only: typing is off.</summary>
        public void DropOnly()
        {
            // Calls the same method as DisableUserType, so the two do the same thing.
            txtValue.DisableUserType();
        }

        /// <summary>Values are typed only: dropping is off.</summary>
        public void TypeOnly()
        {
            txtValue.DisableDragDrop(string.Empty);
        }

        public void HideBorder()
        {
            txtValue.DisableBorders();
        }

        public void ShowBorder()
        {
            txtValue.EnableBorders();
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Drag-over and drag-leave only delegate, since they do not change the content; the
            // IDragDrop returned is whatever txtValue reports.
            return txtValue.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragData, MouseEventArgs e)
        {
            txtValue.OnDragLeave(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            txtValue.OnDrop(dragData, e);
            // A drop can fill an empty editor, so visibility is recomputed after the inner drop
            // has run.
            UpdateWatermark();
        }

        public bool IsDisposed
        {
            get { return txtValue.IsDisposed; }
        }

        public void Dispose()
        {
            // Only txtValue is disposed; the handlers attached in the constructor are not
            // detached.
            txtValue.Dispose();
        }

        private void UpdateWatermark()
        {
            // Visible only when all three conditions hold: no focus, a non-empty watermark text
            // and an empty editor. For example, unfocused with Watermark "Type here" and nothing
            // typed gives Visible. Clicking in sets _hasFocus and gives Collapsed although the
            // editor is still empty.
            _watermark.Visibility = !_hasFocus && !string.IsNullOrEmpty(_watermark.Text) && txtValue.IsEmpty() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
