using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Windows.Input;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// This control allows end users to input and maintain search tags.  All search tags are 
    /// seperated by a delimiter within the textbox, and applications may 
    /// programmatically access the seperated search tags whenever necessary.  Applications can
    /// also set the raw value of the search tags, including the delimiters, in bulk.
    /// </summary>
    public class SimpleTagControl 
        : System.Windows.Controls.TextBox
    {
        private const string _cDelimiter = ";";
        /// <summary>
        /// The hint is kept in Text itself, so Text equals this message whenever the user has
        /// entered nothing.
        /// </summary>
        private readonly string _cTagEmpty = SourceCode.Workflow.WizardFramework.Resources.SimpleTagsInfoMessage;
        private string[] _tags;
        private string _delimitedTags;

        /// <summary>
        /// Initializes static members of the <see cref="SimpleTagControl"/> class.
        /// </summary>
        static SimpleTagControl()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleTagControl), new System.Windows.FrameworkPropertyMetadata(typeof(SimpleTagControl)));
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SimpleTagControl() : base() 
        {
        }

        /// <summary>
        /// Gets or sets the list of seperated search tags.
        /// </summary>
        /// <value></value>
        public string[] Tags
        {
            get
            {
                // Returns null when Text has no delimiter. Because a trailing delimiter is kept,
                // the last element is empty: "a;b;" gives {"a", "b", ""}.
                return this.SplitSearchTags(this.Text);
            }
            set
            {
                this.Text = this.CombineSearchTags(value);
            }
        }

        /// <summary>
        /// Gets or sets the text of the search tags, as they will be added to the Xml file attribute.
        /// </summary>
        /// <value></value>
        public string DelimitedTags
        {
            get
            {
                // Text holding only the hint or a lone delimiter is reported as no tags. For
                // example, " ; " trims to ";" and yields an empty string.
                if (this.Text.Trim().Equals(_cTagEmpty, StringComparison.InvariantCultureIgnoreCase)) return string.Empty;
                if (this.Text.Trim().Equals(_cDelimiter, StringComparison.InvariantCultureIgnoreCase)) return string.Empty;
                return this.Text;
            }
            set
            {
                this.Text = value;
            }
        }

        #region -- Base Object Overrides --

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event and
        /// sets the text to the empty tags message.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Shows the hint at start-up, so the box is never blank until it gets focus.
            this.Text = _cTagEmpty;
        }

        /// <summary>
        /// Invoked whenever an unhandled <see cref="System.Windows.Input.Keyboard.PreviewTextInput"/> 
        /// routed event reaches this class in its route. Implement this method to add class 
        /// handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> that contains the event data.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Clears the hint before the typed character is inserted, so the first keystroke
            // replaces the hint instead of being appended to it.
            if (this.Text.Equals(_cTagEmpty, StringComparison.InvariantCultureIgnoreCase)) this.Text = string.Empty;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Controls.Primitives.TextBoxBase.TextChanged"/> event. This allows for additional text processing capabilities.
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Controls.TextChangedEventArgs"/> that contains the event data.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            string _trim = this.Text.Trim();
            if (!_trim.Equals(_cTagEmpty, StringComparison.InvariantCultureIgnoreCase))
            {
                // Keeps the text ending in a delimiter. For "a;b" the trimmed length is 3 and
                // LastIndexOf(";") + 1 is 2, so ";" is appended. Empty text gives 0 and -1 + 1 =
                // 0, so nothing is added.
                if (!_trim.Length.Equals(_trim.LastIndexOf(_cDelimiter) + 1))
                {
                    // Setting Text raises TextChanged again. On that pass "a;b;" has length 4,
                    // which equals 3 + 1, so the recursion stops.
                    this.Text = this.Text + _cDelimiter;
                    // Puts the caret just before the appended delimiter, so further typing
                    // continues the current tag.
                    this.CaretIndex = this.Text.Length - 1;
                }
            }
        }

        /// <summary>
        /// Invoked whenever an unhandled <see cref="System.Windows.UIElement.GotFocus"/> event 
        /// reaches this element in its route.
        /// Determine whether or not the <see cref="P:System.Windows.Controls.TextBox.Text"/> value contains the default
        /// value, and clear it if so.
        /// </summary>
        /// <param name="e">The event data for the <see cref="System.Windows.UIElement.GotFocus"/> event.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (this.Text.Equals(_cTagEmpty, StringComparison.InvariantCultureIgnoreCase)) 
                this.Text = string.Empty;
        }

        /// <summary>
        /// Invoked whenever an unhandled <see cref="E:System.Windows.UIElement.LostFocus"/> event
        /// reaches this element in its route.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> object that contains the event data.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.FixEmptyText();
        }

        private bool FixEmptyText()
        {
            string _trim = this.Text.Trim();
            // An empty box, or one holding only the delimiter, reverts to the hint when focus
            // leaves. Returns true only when the hint was restored.
            if (string.IsNullOrEmpty(_trim) || _trim.Equals(_cDelimiter, StringComparison.InvariantCultureIgnoreCase))
            {
                this.Text = _cTagEmpty;
                this.CaretIndex = 0;
                return true;
            }
            return false;
        }
        #endregion -- Base Object Overrides --

        #region -- Private Helpers --

        /// <summary>
        /// This method will take the delimited tags, and 
        /// split them into an array based off of the delimiter.
        /// </summary>
        /// <param name="stringToSplit">The delimited strings.</param>
        /// <returns>An array of tags.</returns>
        private string[] SplitSearchTags(string stringToSplit)
        {
            string[] _result = null;
            // Split keeps empty entries, so ";;" gives three empty strings.
            if (stringToSplit.Contains(_cDelimiter)) _result = stringToSplit.Split(_cDelimiter.ToCharArray());
            return _result;
        }

        /// <summary>
        /// This method will take an array of search tags and 
        /// combine them into a single delimited string with the delimiter.
        /// </summary>
        /// <param name="searchTags">The search tag array.</param>
        /// <returns>A delimited string of tags.</returns>
        private string CombineSearchTags(string[] searchTags)
        {
            StringBuilder _sb = new StringBuilder();
            if (searchTags != null)
            {
                for (int i = 0; i < searchTags.Length; i++)
                {
                    // Every tag is followed by the delimiter: {"a", "b"} becomes "a;b;". A null or
                    // empty array gives an empty string.
                    _sb.Append(searchTags[i] + _cDelimiter);
                }
            }
            return _sb.ToString();
        }
        #endregion -- Private Helpers --
    }
}
