/*
 * Builds a small toolbar for a text label's formatting. It has a font list of non-symbol system
 * fonts, an editable font-size box, and bold and italic toggles. A user change raises
 * FontChangedEvent and then calls ContinueEditing on the TextLabel stored in Tag, so Tag must hold
 * that label before the user touches the editor. The property setters set _skipFontChangeEvent
 * around changes made in code, so loading a label's current format raises nothing. _jumpBackToText
 * is cleared while the user types in the size box, and Return or loss of focus commits the typed
 * size. CustomLostFocusEvent is raised once neither focus nor the pointer remains in the editor.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Globalization;
using System.Windows.Markup;
using SourceCode.Workflow.Authoring;


namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// A very simple editor used to set the font and font size for the Text Labels. The editor contains
    /// ComboBoxes for the Fonts and Font Sizes. Toggle buttons for Bold and Italic. All that is required of
    /// the class is to set the IsItalic, IsBold, SelectedFontFamily
    /// and SelectedFontSize properties to the appropriate values.
    /// </summary>
    public class TextLabelFontEditor : Canvas, IDisposable
    {
        #region Class Member Declarations
        private ComboBox _fontsCombo;
        private ComboBox _fontSizesCombo;
        private ToggleButton _isBoldButton;
        private ToggleButton _isItalicButton;
        private Rectangle _background;
        /// <summary>
        /// True only while a property setter changes a control in code. The change handlers check
        /// it so that they do not raise FontChangedEvent.
        /// </summary>
        private bool _skipFontChangeEvent;
        private bool _isDisposed;
       
        public event EventHandler CustomLostFocusEvent;
        /// <summary>
        /// Occurs when the font for the associated TextLabel needs to be changed
        /// </summary>
        public event EventHandler FontChangedEvent;
        /// <summary>
        /// Cleared on any key press other than Return in the size box and set again on key up.
        /// While it is false, the selection handlers do nothing.
        /// </summary>
        private bool _jumpBackToText = true;

        #endregion

        #region Class Constructors/Destructors
        public TextLabelFontEditor()
        {
            #region Style Stuff
            // The fixed 315 x 30 size fits the children laid out below: the font list at 5 to 205,
            // sizes at 210 to 260, bold at 265 to 285 and italic at 290 to 310.
            this.Width = 315;
            this.Height = 30;
            _background = new Rectangle();
            _background.Width = this.Width;
            _background.Height = this.Height;
            _background.RadiusX = 5;
            _background.RadiusY = 5;
            _background.Fill = Brushes.WhiteSmoke;
            _background.Stroke = Brushes.DarkGray;
            this.Children.Add(_background);

            _isBoldButton = new ToggleButton();
            _isBoldButton.Width = 20;
            _isBoldButton.Height = 20;
            _isBoldButton.FontFamily = new FontFamily("Arial");
            _isBoldButton.FontSize = 8;
            _isBoldButton.Content = "B";
            _isBoldButton.Click += new RoutedEventHandler(_isBoldButton_Click);
            Canvas.SetLeft(_isBoldButton, 265);
            Canvas.SetTop(_isBoldButton, 5);
            this.Children.Add(_isBoldButton);


            _isItalicButton = new ToggleButton();
            _isItalicButton.Width = 20;
            _isItalicButton.FontFamily = new FontFamily("Arial");
            _isItalicButton.FontSize = 8;
            _isItalicButton.Height = 20;
            _isItalicButton.Content = "I";
            _isItalicButton.Click += new RoutedEventHandler(_isItalicButton_Click);
            Canvas.SetLeft(_isItalicButton, 290);
            Canvas.SetTop(_isItalicButton, 5);
            this.Children.Add(_isItalicButton);

            _fontsCombo = new ComboBox();
            _fontsCombo.SelectionChanged += new SelectionChangedEventHandler(_fontsCombo_SelectionChanged);
            // Each font is shown as a TextBlock drawn in its own face. Its Tag holds the
            // FontFamily, which SelectedFontFamily reads and matches.
            foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
            {
                // Families for which IsSymbolFont returns true are left out; every other system
                // font is added to the list.
                if (!IsSymbolFont(fontFamily))
                {
                    TextBlock block = new TextBlock();
                    // Only the first entry of FamilyNames is used as the display text.
                    foreach (KeyValuePair<XmlLanguage, string> item in fontFamily.FamilyNames)
                    {
                        block.Text = item.Value;
                        break;
                    }
                    block.FontSize = 12;
                    block.FontFamily = fontFamily;
                    block.Tag = fontFamily;
                    // Measures the uppercase alphabet in this font at size 12 and sets the row
                    // height from it, so each entry is tall enough for its own face.
                    FormattedText text = new FormattedText("ABCDEFGHIJKLMNOPQRSTUVWXYZ", CultureInfo.CurrentCulture, block.FlowDirection, new Typeface(block.FontFamily, block.FontStyle, block.FontWeight, block.FontStretch), block.FontSize, block.Foreground);
                    block.Height = text.Height;
                    _fontsCombo.Items.Add(block);
                }


            }
            _fontsCombo.Width = 200;
            _fontsCombo.LostFocus += new RoutedEventHandler(_fontsCombo_LostFocus);
            Canvas.SetLeft(_fontsCombo, 5);
            Canvas.SetTop(_fontsCombo, 5);
            this.Children.Add(_fontsCombo);

            _fontSizesCombo = new ComboBox();
            // The sizes are stored as strings. SelectedFontSize parses them, and its setter
            // compares them with value.ToString(); for example, 12.0 becomes "12" and matches.
            _fontSizesCombo.Items.Add((8).ToString());
            _fontSizesCombo.Items.Add((9).ToString());
            _fontSizesCombo.Items.Add((10).ToString());
            _fontSizesCombo.Items.Add((11).ToString());
            _fontSizesCombo.Items.Add((12).ToString());
            _fontSizesCombo.Items.Add((14).ToString());
            _fontSizesCombo.Items.Add((16).ToString());
            _fontSizesCombo.Items.Add((18).ToString());
            _fontSizesCombo.Items.Add((20).ToString());
            _fontSizesCombo.Items.Add((24).ToString());
            _fontSizesCombo.Items.Add((28).ToString());
            _fontSizesCombo.Items.Add((32).ToString());
            _fontSizesCombo.Items.Add((48).ToString());
            _fontSizesCombo.Items.Add((72).ToString());
            _fontSizesCombo.FontFamily = new FontFamily("Arial");
            _fontSizesCombo.FontSize = 12;
            _fontSizesCombo.SelectionChanged += new SelectionChangedEventHandler(_fontSizesCombo_SelectionChanged);
            // Editable so that a size missing from the list can be typed. FontSizeChanged then
            // adds the typed value to the list.
            _fontSizesCombo.IsEditable = true;
            _fontSizesCombo.Width = 50;
            _fontSizesCombo.KeyDown += new KeyEventHandler(_fontSizesCombo_KeyDown);
            _fontSizesCombo.KeyUp += new KeyEventHandler(_fontSizesCombo_KeyUp);
            _fontSizesCombo.MouseLeftButtonDown += new MouseButtonEventHandler(_fontSizesCombo_MouseLeftButtonDown);
            _fontSizesCombo.LostFocus += new RoutedEventHandler(_fontSizesCombo_LostFocus);
            Canvas.SetLeft(_fontSizesCombo, 210);
            Canvas.SetTop(_fontSizesCombo, 5);
            this.Children.Add(_fontSizesCombo);
            #endregion 
        }
        

        #endregion 


        #region Class Methods

        /// <summary>
        /// Walks the family's typefaces in order and returns the Symbol flag of the first one that
        /// yields a glyph typeface. A typeface that throws is skipped, and the result is false when
        /// none yields one.
        /// </summary>
        private bool IsSymbolFont(FontFamily font)
        {
            foreach (Typeface tf in font.GetTypefaces())
            {
                GlyphTypeface gt = new GlyphTypeface();
                try
                {
                    tf.TryGetGlyphTypeface(out gt);
                    if (gt != null)
                        return gt.Symbol;
                }
                catch
                { }
                
            }
            return false;
        }

        /// <summary>
        /// Switches the format of the text, i.e. italic.
        /// </summary>
        private void _isItalicButton_Click(object sender, RoutedEventArgs e)
        {
            // Fires only when someone listens, the change came from the user, and the user is not
            // typing a size. Afterwards, editing returns to the label.
            if (FontChangedEvent != null && _skipFontChangeEvent == false && _jumpBackToText)
            {
                FontChangedEvent(this, EventArgs.Empty);
                (Tag as TextLabel).ContinueEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Switches the format for the text to bold.
        /// </summary>
        private void _isBoldButton_Click(object sender, RoutedEventArgs e)
        {
            if (FontChangedEvent != null && _skipFontChangeEvent == false && _jumpBackToText)
            {
                FontChangedEvent(this, EventArgs.Empty);
                (Tag as TextLabel).ContinueEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Left-button presses on the size box are marked handled.
        /// </summary>
        private void _fontSizesCombo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// A typed size is committed on focus loss only when the pointer is not over the editor, so
        /// moving to another control inside the editor does not commit it.
        /// </summary>
        private void _fontSizesCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsMouseOver == false)
                FontSizeChanged();
        }
        private void _fontSizesCombo_KeyUp(object sender, KeyEventArgs e)
        {
            _jumpBackToText = true;
        }
        /// <summary>
        /// Return commits the typed size. Any other key blocks the selection-change path until key
        /// up, so list matches made while typing raise nothing.
        /// </summary>
        private void _fontSizesCombo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FontSizeChanged();
            }
            else
                _jumpBackToText = false;
        }
        private void _fontsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FontChangedEvent != null && _skipFontChangeEvent == false && _jumpBackToText)
            {
                FontChangedEvent(this, EventArgs.Empty);
                (Tag as TextLabel).ContinueEditing();
                e.Handled = true;

            }
        }
        /// <summary>
        /// Text that is not already in the list is appended and selected; for example, typing "13"
        /// adds "13" at the end. The change is then raised and editing returns to the label.
        /// </summary>
        private void FontSizeChanged()
        {
            if (_fontSizesCombo.Items.Contains(_fontSizesCombo.Text) == false)
            {
                _fontSizesCombo.Items.Add(_fontSizesCombo.Text);
                _fontSizesCombo.SelectedItem = _fontSizesCombo.Text;
            }
            FontChangedEvent(this, EventArgs.Empty);
            (Tag as TextLabel).ContinueEditing();
        }
        private void _fontSizesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any exception thrown while applying the size still returns editing to the label
                // through the catch below.
                if (FontChangedEvent != null && _skipFontChangeEvent == false && _jumpBackToText)
                {
                    FontSizeChanged();
                    e.Handled = true;
                }
               
            }
            catch //catching here as the value we are going to get is going to be strange, but the point was we wanted to jump back. so jump back.
            {
                (Tag as TextLabel).ContinueEditing();

            }

        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Gets or sets the size of the text font. 
        /// </summary>
        internal double SelectedFontSize
        {
            // Parses the selected item. When nothing valid is selected, the first item ("8") is
            // selected without raising an event and 8 is returned.
            get
            {
                double fontSize = 0;
                if (double.TryParse(_fontSizesCombo.SelectedItem as string, out fontSize))
                {
                    return fontSize;
                }
                else
                {
                    _skipFontChangeEvent = true;
                    _fontSizesCombo.SelectedIndex = 0;
                    _skipFontChangeEvent = false;
                    return double.Parse(_fontSizesCombo.SelectedItem.ToString());

                }
            }
            // Selects the item whose text equals value.ToString(). When none matches, the text is
            // appended and selected; for example, 13 adds "13".
            set
            {
                foreach (string item in _fontSizesCombo.Items)
                {
                    if (item == value.ToString())
                    {

                        _skipFontChangeEvent = true;
                        _fontSizesCombo.SelectedItem = item;
                        _skipFontChangeEvent = false;
                        break;
                    }
                }
                if (_fontSizesCombo.Items.Contains(value.ToString()) == false)
                {
                    _fontSizesCombo.Items.Add(value.ToString());
                    _skipFontChangeEvent = true;
                    _fontSizesCombo.SelectedItem = value.ToString();
                    _skipFontChangeEvent = false;
                }

            }
        }

        
        /// <summary>
        /// Gets or sets the font used by the current text.
        /// </summary>
        internal FontFamily SelectedFontFamily
        {
            // The selected TextBlock's Tag holds the FontFamily itself.
            get { return (_fontsCombo.SelectedItem as TextBlock).Tag as FontFamily; }
            set
            {
                // When no entry matches value, the current selection is left unchanged.
                foreach (TextBlock item in _fontsCombo.Items)
                {
                    if ((item.Tag as FontFamily).Equals(value))
                    {
                        _skipFontChangeEvent = true;
                        _fontsCombo.SelectedIndex = _fontsCombo.Items.IndexOf(item);
                        _skipFontChangeEvent = false;
                        return;
                    }
                }   
            }
        }

        /// <summary>
        /// Gets or sets wheter the selected font should be bold.
        /// </summary>
        internal bool IsBold
        {
            // IsChecked is a nullable bool, so only an explicit true counts as bold.
            get { return _isBoldButton.IsChecked == true; }
            set
            {
                _skipFontChangeEvent = true;
                _isBoldButton.IsChecked = value;
                _skipFontChangeEvent = false;
            }
        }
        /// <summary>
        /// Gets or sets wheter the selected font should be italic.
        /// </summary>
        internal bool IsItalic
        {
            get { return _isItalicButton.IsChecked == true; }
            set
            {
                _skipFontChangeEvent = true;
                _isItalicButton.IsChecked = value;
                _skipFontChangeEvent = false;
            }
        }

        private void _fontsCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckFocus();
        }

        /// <summary>
        /// Raises CustomLostFocusEvent only when HasFocus finds no focused child and no pointer
        /// over the editor.
        /// </summary>
        public void CheckFocus() 
        {
            if (HasFocus() == false && CustomLostFocusEvent != null)
            {
                CustomLostFocusEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tests the pointer position in this canvas's own coordinates. Points on the edges count
        /// as outside.
        /// </summary>
        private bool CheckMouseOver()
        {
            Point position = Mouse.GetPosition(this);
            if (position.X >0 && position.X < Width && position.Y > 0 && position.Y < Height)
                return true;
            return false;
        }

        public bool HasFocus()
        {
            // True if any of the four child controls has focus, or if the pointer is over the
            // editor by either WPF's IsMouseOver or the geometric test.
            return _fontsCombo.IsFocused || _fontSizesCombo.IsFocused || _isItalicButton.IsFocused || _isBoldButton.IsFocused || IsMouseOver || CheckMouseOver();
        }

        /// <summary>
        /// When the pointer enters, focus moves to the hosting Popup, so the editor must be placed
        /// directly inside a Popup.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            (Parent as Popup).Focus();
            this.InvalidateVisual();
        }

        ~TextLabelFontEditor()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Control handlers are removed only when disposing is true. Both public events are cleared
        /// on either path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_isBoldButton != null)
                {
                    _isBoldButton.Click -= _isBoldButton_Click;
                }
                if (_isItalicButton != null)
                {
                    _isItalicButton.Click -= _isItalicButton_Click;
                }
                if (_fontsCombo != null)
                {
                    _fontsCombo.SelectionChanged -= _fontsCombo_SelectionChanged;
                    _fontsCombo.LostFocus -= _fontsCombo_LostFocus;
                }
                if (_fontSizesCombo != null)
                {
                    _fontSizesCombo.SelectionChanged -= _fontSizesCombo_SelectionChanged;
                    _fontSizesCombo.KeyDown -= _fontSizesCombo_KeyDown;
                    _fontSizesCombo.KeyUp -= _fontSizesCombo_KeyUp;
                    _fontSizesCombo.MouseLeftButtonDown -= _fontSizesCombo_MouseLeftButtonDown;
                    _fontSizesCombo.LostFocus -= _fontSizesCombo_LostFocus;
                }
                _isBoldButton = null;
                _fontsCombo = null;
                _isItalicButton = null;
                _fontSizesCombo = null;
                _background = null;

            }
            CustomLostFocusEvent = null;
            FontChangedEvent = null;
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
