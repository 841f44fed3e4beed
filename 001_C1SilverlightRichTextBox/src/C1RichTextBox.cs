using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The rich text box: it shows its document through a view manager, drawn on a canvas inside
    /// the box's border, and edits it at its selection. Its text counts a character for each
    /// character of a run, one for each hosted element and one for each break between blocks;
    /// SelectionStart and SelectionLength count in that text.
    /// </summary>
    public class C1RichTextBox : Control
    {
        private readonly Border _border;
        private readonly Canvas _panel;
        private C1Document _document;
        private ViewManager _viewManager;
        private C1TextRange _selection;

        public C1RichTextBox()
        {
            _panel = new Canvas();
            _border = new Border { Child = _panel, ClipToBounds = true };
            _border.SetBinding(Border.BackgroundProperty, new Binding("Background") { Source = this });
            _border.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { Source = this });
            _border.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { Source = this });
            _border.SetBinding(Border.PaddingProperty, new Binding("Padding") { Source = this });
            AddVisualChild(_border);

            Focusable = true;
            TextWrapping = TextWrapping.Wrap;
            AcceptsReturn = true;
            SizeChanged += (s, e) => UpdateViewport();

            // An empty paragraph with an empty run, where typing starts.
            var document = new C1Document();
            var paragraph = new C1Paragraph();
            paragraph.Children.Add(new C1Run());
            document.Children.Add(paragraph);
            Document = document;
        }

        /// <summary>Raised after each change of the document's text or style.</summary>
        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        public event EventHandler SelectionChanged;

        public bool AcceptsReturn { get; set; }

        public bool AcceptsTab { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>With Wrap, lines break at the box's width; otherwise each block is one line per hard break.</summary>
        public TextWrapping TextWrapping { get; set; }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public C1Document Document
        {
            get { return _document; }
            set
            {
                if (_viewManager != null)
                {
                    _viewManager.Clean();
                    _panel.Children.Clear();
                    _document.TextChanged -= OnDocumentTextChanged;
                }
                _document = value ?? new C1Document();
                _document.TextChanged += OnDocumentTextChanged;
                _viewManager = new ViewManager(_document, _panel, 4) { SelectionBackground = new SolidColorBrush(Color.FromArgb(0x60, 0x33, 0x99, 0xFF)) };
                Selection = new C1TextRange(PositionAt(0));
                UpdateViewport();
            }
        }

        public C1TextRange Selection
        {
            get { return _selection; }
            set
            {
                _selection = value;
                _viewManager.Selection = value;
                _viewManager.InvalidateDraw(_document.ContentRange);
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        public string Text
        {
            get { return _document.ContentRange.Text; }
            set
            {
                // A paragraph for each line of the text.
                var document = new C1Document();
                foreach (string line in (value ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
                {
                    var paragraph = new C1Paragraph();
                    paragraph.Children.Add(new C1Run { Text = line });
                    document.Children.Add(paragraph);
                }
                Document = document;
            }
        }

        /// <summary>The document as HTML; setting it puts the HTML's text and emphasis in the place of the selection.</summary>
        public string Html
        {
            get { return HtmlFilter.ConvertFromDocument(_document); }
            set
            {
                C1Document html = HtmlFilter.ConvertToDocument(value);
                EditExtensions.Delete(Selection);
                if (_document.ContentRange.Text.Length == 0)
                {
                    Document = html;
                    return;
                }
                C1TextPointer at = Selection.Start;
                foreach (C1Paragraph paragraph in html.Children.OfType<C1Paragraph>())
                {
                    foreach (C1Inline inline in paragraph.Children.OfType<C1Inline>().ToList())
                    {
                        paragraph.PreventCollectionChanged = true;
                        paragraph.Children.Remove(inline);
                        paragraph.PreventCollectionChanged = false;
                        at = EditExtensions.InsertInline(at, inline);
                    }
                }
                Selection = new C1TextRange(at);
            }
        }

        public int SelectionStart
        {
            get { return new C1TextRange(_document.ContentStart, Selection.Start).Text.Length; }
            set { Select(value, SelectionLength); }
        }

        public int SelectionLength
        {
            get { return Selection.Text.Length; }
            set { Select(SelectionStart, value); }
        }

        public string SelectedText
        {
            get { return Selection.Text; }
            set
            {
                int start = SelectionStart;
                Selection.Text = value;
                Select(start + (value ?? string.Empty).Length, 0);
            }
        }

        /// <summary>Selects length characters of the text from start, both kept within the text.</summary>
        public void Select(int start, int length)
        {
            int textLength = Text.Length;
            start = Math.Max(0, Math.Min(start, textLength));
            int end = Math.Max(start, Math.Min(start + Math.Max(0, length), textLength));
            Selection = new C1TextRange(PositionAt(start), PositionAt(end));
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        /// <summary>Scrolls so the element's first line is at the top of the box.</summary>
        public void ScrollIntoView(C1TextElement element)
        {
            Rect rect = _viewManager.GetRectFromPosition(element.ContentStart);
            Rect viewport = _viewManager.Viewport;
            _viewManager.Viewport = new Rect(viewport.X, Math.Max(0, rect.Top), viewport.Width, viewport.Height);
        }

        public C1TextPointer GetPositionFromPoint(Point point)
        {
            Rect viewport = _viewManager.Viewport;
            return _viewManager.GetPositionFromPoint(new Point(point.X + viewport.X, point.Y + viewport.Y));
        }

        /// <summary>
        /// The position at an offset of the text: before the character or hosted element there, at
        /// the end of a block before its break, or at the end of the last text.
        /// </summary>
        internal C1TextPointer PositionAt(int offset)
        {
            int count = 0;
            int index = 0;
            int end = -1;
            foreach (object symbol in _document.ContentRange.Symbols)
            {
                var endTag = symbol as EndTag;
                bool hosted = symbol is FrameworkElement;
                bool blockBreak = endTag != null && endTag.Element is C1Block && endTag.Element.NextSibling is C1Block;
                if (symbol is char || hosted || blockBreak)
                {
                    if (count == offset)
                    {
                        // A hosted element is taken whole: the position is before its container.
                        return _document.ContentStart.GetPositionAtOffset(hosted ? index - 1 : index);
                    }
                    count++;
                    end = hosted ? index + 2 : index + 1;
                }
                else if (end < 0 && endTag == null && ((StartTag)symbol).Element is C1Run)
                {
                    // No text yet: the start of the first (empty) run.
                    end = index + 1;
                }
                index++;
            }
            if (end >= 0)
            {
                return _document.ContentStart.GetPositionAtOffset(end);
            }
            C1TextElement paragraph = _document.EnumerateSubtree().OfType<C1Paragraph>().FirstOrDefault();
            return paragraph != null ? paragraph.ContentStart : _document.ContentStart;
        }

        /// <summary>Typed text takes the place of the selection, unless the box is read only.</summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (!IsReadOnly && !string.IsNullOrEmpty(e.Text) && (e.Text != "\t" || AcceptsTab) && e.Text != "\r")
            {
                SelectedText = e.Text;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The editing keys: Backspace and Delete take out the selection or the character before or
        /// after the caret, Enter breaks the line where returns are taken, and the arrows move the caret.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            int start = SelectionStart;
            int length = SelectionLength;
            switch (e.Key)
            {
                case Key.Back:
                case Key.Delete:
                    if (IsReadOnly)
                    {
                        return;
                    }
                    if (length == 0)
                    {
                        if (e.Key == Key.Back && start == 0 || e.Key == Key.Delete && start == Text.Length)
                        {
                            return;
                        }
                        Select(e.Key == Key.Back ? start - 1 : start, 1);
                    }
                    SelectedText = string.Empty;
                    break;
                case Key.Enter:
                    if (IsReadOnly || !AcceptsReturn)
                    {
                        return;
                    }
                    SelectedText = "\n";
                    break;
                case Key.Left:
                    Select(length > 0 ? start : start - 1, 0);
                    break;
                case Key.Right:
                    Select(length > 0 ? start + length : start + 1, 0);
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        /// <summary>A click puts the caret at the position under the pointer.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            // The canvas is moved by the scroll offset, so a point on it is in the document's coordinates.
            Selection = new C1TextRange(_viewManager.GetPositionFromPoint(e.GetPosition(_panel)));
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            _viewManager.DrawCaret = true;
            _viewManager.DrawSelection = true;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            _viewManager.DrawCaret = false;
        }

        private void OnDocumentTextChanged(object sender, C1TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(this, e);
            }
        }

        private void UpdateViewport()
        {
            if (_viewManager == null)
            {
                return;
            }
            double width = Math.Max(0, ActualWidth - BorderThickness.Left - BorderThickness.Right - Padding.Left - Padding.Right);
            double height = Math.Max(0, ActualHeight - BorderThickness.Top - BorderThickness.Bottom - Padding.Top - Padding.Bottom);
            _viewManager.Viewport = new Rect(_viewManager.Viewport.X, _viewManager.Viewport.Y, width, height);
            _viewManager.AvailableSize = new Sizef(TextWrapping == TextWrapping.Wrap ? (float)width : float.PositiveInfinity, float.PositiveInfinity);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _border;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _border.Measure(constraint);
            return _border.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _border.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
