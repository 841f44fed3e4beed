/*
 * Runs a formatting toolbar for a K2TextBox: combo boxes for font size, font family and line
 * spacing, toggle buttons, and buttons for HTML templates. When the font size or family is picked,
 * the choice is applied to the rich-text selection of the box's Base editor. It is then applied
 * separately to each FieldPartVisual chip embedded in the selection, walking blocks, lists,
 * paragraphs and spans, and FontSizeChanged or FontFamilyChanged is raised. The template buttons
 * only forward their clicks to public delegate fields. Refresh and the spacing handler keep the
 * spacing combo and the editor's spacing in step, and Dispose unhooks the combo handlers and drops
 * references.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Interaction logic for FormattingToolbar.xaml
    /// </summary>
    public partial class FormattingToolbar : Grid, IDisposable
    {
        /// <summary>
        /// The box being formatted; it stays null when the parameterless constructor is used, and
        /// then the handlers only raise their events.
        /// </summary>
        K2TextBox _k2TextBox;
        /// <summary>
        /// Public delegate fields rather than events; the three template click handlers invoke them
        /// with the clicked button as sender.
        /// </summary>
        public EventHandler<RoutedEventArgs> SelectHtmlTemplateClick;
        public EventHandler<RoutedEventArgs> ClearHtmlTemplateClick;
        public EventHandler<RoutedEventArgs> PreviewHtmlClick;
        #region Private Fields
        bool _isDisposed = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingToolbar"/> class.
        /// </summary>
        public FormattingToolbar()
        {
            InitializeComponent();

            InitializeIcons();


            // Sizes are added as strings, so SelectedValue "10" matches an item. The handler is
            // attached only after the default is chosen, so the initial selection neither formats
            // text nor raises FontSizeChanged.
            int[] fontSizes = new int[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            foreach (int fontSize in fontSizes)
            {
                cboFontSizes.Items.Add(fontSize.ToString());
            }
            cboFontSizes.SelectedValue = "10";
            cboFontSizes.SelectionChanged += new SelectionChangedEventHandler(cboFontSizes_SelectionChanged);

            // Family names come from the System.Drawing collection of installed fonts; "Verdana"
            // becomes the selection only if it appears among those names.
            InstalledFontCollection fonts = new InstalledFontCollection();
            foreach (var fontFamily in fonts.Families)
            {
                cboFontFamilies.Items.Add(fontFamily.Name);
            }
            cboFontFamilies.SelectedValue = "Verdana";
            cboFontFamilies.SelectionChanged += new SelectionChangedEventHandler(cboFontFamilies_SelectionChanged);
            SetButtonToolTipDescriptions();

        }

        private void tglInkColor_Click(object sender, RoutedEventArgs e)
        {
        }

        public event SelectionChangedEventHandler FontSizeChanged;
        public event SelectionChangedEventHandler FontFamilyChanged;
        /// <summary>
        /// Sets the first-line indent of the paragraph at the caret to 50 device-independent units;
        /// it does nothing without a text box or when the caret is not inside a paragraph.
        /// </summary>
        private void tglLineSpacingIncrease_Click(object sender, RoutedEventArgs e)
        {
            if (this._k2TextBox != null && this._k2TextBox.Base.CaretPosition.Paragraph != null)
                this._k2TextBox.Base.CaretPosition.Paragraph.TextIndent = 50.0;
        }


        /// <summary>
        /// Chains to the parameterless constructor, so the combos are filled and their handlers
        /// attached while _k2TextBox is still null, and no formatting runs during construction.
        /// </summary>
        public FormattingToolbar(K2TextBox textBox)
            : this()
        {
            _k2TextBox = textBox;
        }
        #endregion
        #region Public Methods
        public void ClearToggles()
        {
            // Only direct items of the toolbar are checked; items that are not UIElements become
            // null and fail the type test.
            for (int i = 0; i < toolBar.Items.Count; i++)
            {
                UIElement uiElement = toolBar.Items[i] as UIElement;
                if (uiElement is System.Windows.Controls.Primitives.ToggleButton)
                {
                    (uiElement as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Syncs the spacing combo with the loaded HTML. It selects index 0 when any value-type
        /// part contains "line-height" and index 1 otherwise, and leaves the combo unchanged when
        /// there is no text box, no RawHTML or no parts. Index 0 matches the true argument that
        /// ComboBox_SelectionChanged passes to SetSpacing.
        /// </summary>
        public void Refresh()
        {
            if (_k2TextBox != null)
            {
                if (_k2TextBox.RawHTML != null)
                {
                    if (_k2TextBox.RawHTML.Parts.Count > 0)
                    {
                        //find out what spacing format we have
                        bool parsed = false;
                        foreach (K2FieldPart part in _k2TextBox.RawHTML.Parts)
                            if (part is SourceCode.Workflow.Design.ValueTypePart)
                                if (part.Text.Contains("line-height"))
                                {
                                    parsed = true;
                                    cboSpacing.SelectedIndex = 0;
                                    break;
                                }
                        if (!parsed) cboSpacing.SelectedIndex = 1;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps selecting a template and previewing or clearing one mutually exclusive: true
        /// enables preview and clear and disables select.
        /// </summary>
        public void SetHtmlTemplateControlsState(bool loaded)
        {
            tglPreviewHtml.IsEnabled = loaded;
            tglClearEmailTemplate.IsEnabled = loaded;

            tglEmailTemplate.IsEnabled = !loaded;
        }
        public void SetFormattingControlsState(bool enabled)
        {
            
            // The chained assignment gives every formatting control the same state; the template
            // buttons are not included and follow SetHtmlTemplateControlsState instead.
            cboFontSizes.IsEnabled = cboSpacing.IsEnabled = tglAlignCenter.IsEnabled = tglAlignLeft.IsEnabled = tglAlignRight.IsEnabled = tglBold.IsEnabled = tglBullets.IsEnabled = tglItalic.IsEnabled = tglJustify.IsEnabled = tglNumbering.IsEnabled = tglUnderline.IsEnabled = cboFontFamilies.IsEnabled = enabled;
        }
        #endregion

        #region Private Methods


        private void SetButtonToolTipDescriptions()
        {
            tglBold.ToolTip = "Make the selected text Bold";
            tglItalic.ToolTip = "Italicize the selected text";
            tglUnderline.ToolTip = "Underline the selected text";
            tglAlignLeft.ToolTip = "Align text to the left";
            tglAlignCenter.ToolTip = "Center text";
            tglAlignRight.ToolTip = "Align text to the right";
            tglJustify.ToolTip = "Align text to both the left and right margins, adding extra space between the words as necessary";
            tglBullets.ToolTip = "Start a bulleted list";
            tglNumbering.ToolTip = "Start a numbered list";
            tglEmailTemplate.ToolTip = "Load HTML Template";
            tglClearEmailTemplate.ToolTip = "Clear HTML Template";
            tglPreviewHtml.ToolTip = "Preview HTML";
        }

        private void InitializeIcons()
        {
            imgBold.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.Bold);
            imgItalic.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.Italic);
            imgUnderline.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.Underscore);
            imgAlignLeft.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.LeftAlign);
            imgAlignCenter.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.Center);
            imgAlignRight.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.RightAlign);
            imgJustify.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.JustifyAll);
            imgBullets.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.PictureBullets);
            imgNumbering.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.FormatNumber);
            imgEmailTemplate.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.SelectHTMLTemplate);
            imgClearEmailTemplate.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.ClearEmailTemplate);
            imgPreviewHtml.Source = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.PreviewHTML);
        }

        /// <summary>
        /// A Paragraph passes its inlines on; a List recurses into each item's blocks, so nested
        /// lists are reached; any other block type is skipped.
        /// </summary>
        private void ApplyFormattingOptions(Block parentBlock, FieldPartVisual.FontFormattingType formattingType, object value)
        {
            if (parentBlock is System.Windows.Documents.Paragraph)
            {
                Paragraph paragraph = (Paragraph)parentBlock;
                SetVisualFieldPartFormattingOptions(
                    inlines: paragraph.Inlines,
                    formattingType: formattingType,
                    value: value);
            }
            else if (parentBlock is List)
            {
                foreach (ListItem listItem in ((List)parentBlock).ListItems)
                {
                    foreach (Block block in listItem.Blocks)
                    {
                        ApplyFormattingOptions(
                            parentBlock: block,
                            formattingType: formattingType,
                            value: value);
                    }
                }
            }
        }
        /// <summary>
        /// Entry point for the whole document; it dereferences _k2TextBox, and both callers check
        /// it for null first.
        /// </summary>
        private void SetVisualFieldPartFormattingOptions(FieldPartVisual.FontFormattingType formattingType, object value)
        {
            foreach (Block parentBlock in _k2TextBox.Base.Document.Blocks)
            {
                ApplyFormattingOptions(
                    parentBlock: parentBlock,
                    formattingType: formattingType,
                    value: value);
            }
        }
        private void SetVisualFieldPartFormattingOptions(System.Windows.Documents.InlineCollection inlines, FieldPartVisual.FontFormattingType formattingType, object value)
        {
            foreach (Inline inline in inlines)
            {
                TextElement textElement = inline as TextElement;
                // An inline is handled only when all of its content lies inside the selection. For
                // example, if the selection starts partway into a Span, the span is skipped, along
                // with every chip nested in it.
                if (textElement.ContentStart.CompareTo(_k2TextBox.Base.Selection.Start) >= 0 &&
                   textElement.ContentEnd.CompareTo(_k2TextBox.Base.Selection.End) <= 0)
                {
                    // Only chips hosted in InlineUIContainers receive the option; Spans are
                    // searched recursively for more of them.
                    if (inline is InlineUIContainer)
                    {
                        InlineUIContainer uiContainer = inline as InlineUIContainer;
                        if (uiContainer.Child is FieldPartVisual)
                        {
                            (uiContainer.Child as FieldPartVisual).SetFontFormattingOption(formattingType, value);
                        }
                    }
                    else if (inline is Span)
                    {
                        SetVisualFieldPartFormattingOptions(
                            (inline as Span).Inlines,
                            formattingType: formattingType,
                            value: value);
                    }

                }
            }
        }
        #endregion
        #region Private Event Handlers
        /// <summary>
        /// Applies both the chosen family and the current size to the selection, then passes the
        /// family name to the embedded chips.
        /// </summary>
        private void cboFontFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_k2TextBox != null)
            {
                    if (_k2TextBox.Base.Selection != null)
                    {
                        _k2TextBox.Base.Selection.ApplyPropertyValue(TextBlock.FontFamilyProperty, new FontFamily(FontFamily));
                        _k2TextBox.Base.Selection.ApplyPropertyValue(TextBlock.FontSizeProperty, (double)(FontSize));
                        _k2TextBox.Focus();
                    }
                    else
                    {
                        _k2TextBox.Base.SelectAll();
                        _k2TextBox.Base.Selection.ApplyPropertyValue(TextBlock.FontFamilyProperty, new FontFamily(FontFamily));
                        _k2TextBox.Base.Selection.ApplyPropertyValue(TextBlock.FontSizeProperty, (double)(FontSize));
                        _k2TextBox.Focus();
                    }
                SetVisualFieldPartFormattingOptions(FieldPartVisual.FontFormattingType.Family, FontFamily);
            }
            // Raised even when there is no text box, passing the combo's original event args.
            if (FontFamilyChanged != null)
            {
                FontFamilyChanged(this, e);
            }
        }

        private void cboFontSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_k2TextBox != null)
            {
                    if (_k2TextBox.Base.Selection != null)
                    {
                        // A caret-only selection is widened to the whole document, so picking a
                        // size with nothing selected resizes all text.
                        if (_k2TextBox.Base.Selection.IsEmpty)
                        {
                            _k2TextBox.Base.SelectAll();
                            _k2TextBox.Base.Selection.ApplyPropertyValue(TextBlock.FontSizeProperty, (double)(FontSize));
                            _k2TextBox.Focus();
                        }
                        else
                        {
                            _k2TextBox.Base.Selection.ApplyPropertyValue(TextBlock.FontSizeProperty, (double)(FontSize));
                            _k2TextBox.Focus();
                        }
                    }
                    else
                    {
                        _k2TextBox.Base.SelectAll();
                        _k2TextBox.Base.Selection.ApplyPropertyValue(TextBlock.FontSizeProperty, (double)(FontSize));
                        _k2TextBox.Focus();
                    }
                // Chips receive the size as a double, for example "14" becomes 14.0.
                SetVisualFieldPartFormattingOptions(FieldPartVisual.FontFormattingType.Size, (double)(FontSize));

            }
            if (FontSizeChanged != null)
            {
                FontSizeChanged(this, e);
            }
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 passes true to SetSpacing and any other index passes false, matching the
            // indexes Refresh chooses.
            ComboBox cb = (ComboBox)sender;
            if (_k2TextBox != null)
                _k2TextBox.TextBoxBase.SetSpacing(cb.SelectedIndex == 0 ? true : false);

        }

        #endregion
        #region Public Properties
        public int FontSize
        {
            get
            {

                // The selected string is converted to an int, so "12" gives 12; Convert.ToInt32
                // returns 0 for a null selection.
                return Convert.ToInt32(cboFontSizes.SelectedValue);
            }
        }
        public string FontFamily
        {
            get
            {
                return cboFontFamilies.SelectedValue.ToString();
            }
        }

        /// <summary>
        /// Write-only; sets both combo heights together, and SetDefaultHeight restores them to 23.
        /// </summary>
        public double SelectionControlsHeight
        {
            set
            {
                cboFontSizes.Height = value;
                cboFontFamilies.Height = value;
            }
        }

        public void SetDefaultHeight()
        {
            cboFontSizes.Height = 23;
            cboFontFamilies.Height = 23;
        }

        #endregion

        private void tglClearEmailTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (ClearHtmlTemplateClick != null)
            {
                // Passes the clicked button as sender, not the toolbar.
                ClearHtmlTemplateClick(sender, e);
            }
        }

        private void tglEmailTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (SelectHtmlTemplateClick != null)
            {
                SelectHtmlTemplateClick(sender, e);
            }
        }

        private void tglPreviewHtml_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewHtmlClick != null)
            {
                PreviewHtmlClick(sender, e);
            }
        }

        #region IDisposable Members


        /// <summary>
        /// The finalizer path only clears the events and the text box reference; the combo handlers
        /// are unhooked only when disposing is true.
        /// </summary>
        ~FormattingToolbar()
        {
            Dispose(false);
            _isDisposed = true;
        }
        public void Dispose()
        {
            // A second call returns at once.
            if (_isDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The combo handlers are detached before the fields are nulled; after that,
                // references to the generated elements are released.
                if (cboFontSizes != null)
                    cboFontSizes.SelectionChanged -= cboFontSizes_SelectionChanged;
                if (cboFontFamilies != null)
                    cboFontFamilies.SelectionChanged -= cboFontFamilies_SelectionChanged;



                cboFontFamilies = null;
                cboFontSizes = null;
                cboFontSizes = null;

                imgAlignCenter = null;
                imgAlignLeft = null;
                imgAlignRight = null;
                imgBold = null;
                imgBullets = null;
                imgItalic = null;
                imgJustify = null;
                imgNumbering = null;
                imgNumbering = null;
                imgUnderline = null;
                tglAlignCenter = null;
                tglAlignRight = null;
                tglAlignLeft = null;
                tglBold = null;
                tglBullets = null;
                tglItalic = null;
                tglJustify = null;
                tglNumbering = null;
                tglUnderline = null;

                toolBar = null;
            }
            // Clearing the subscribers on both paths means the toolbar no longer holds references
            // to its listeners.
            FontFamilyChanged = null;
            FontSizeChanged = null;
          
                _k2TextBox = null;
              
        }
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
