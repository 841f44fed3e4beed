/*
 * Hosts a rich text email editor: a toolbar of formatting toggles, font and size combos, color
 * pickers and template buttons around an ExpressionBuilder held in richTextBox, which the host
 * reaches through the controller, plugin and drag-drop interfaces. Toolbar clicks push formatting
 * into the box, and the public Update methods push formatting back into the toolbar. Both are
 * gated by _isInitializing and _isLoaded, so loads done in code and events raised before Loaded
 * change nothing. Switching between editing and a read-only HTML preview disposes and recreates
 * the box each time, and the editable HTML is kept in _rawData while the preview shows.
 * PreviewButton.IsChecked records the mode: checked means editing, unchecked means previewing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Client.Converters;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Windows.Browser;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
    public partial class EmailControl : UserControl, IRichTextController, IDisposable, IPlugin, IDragDrop
    {
        #region Delegates

        /// <summary>
        /// Signature of OnPreviewClicked; state is false when the preview has just been shown and
        /// true when the editable view has been restored or cleared.
        /// </summary>
        public delegate void PreviewClicked(bool state);

        #endregion

        #region Events

        /// <summary>
        /// Raised with this control as sender when the maximize button is clicked; the handler
        /// decides what maximizing means.
        /// </summary>
        public event EventHandler MaximizeClicked;
        public event PreviewClicked OnPreviewClicked;
        /// <summary>
        /// Raised at the end of every ShowPreview swap, after the mode and the box have changed.
        /// </summary>
        public event EventHandler PreviewHtmlChanged;

        #endregion

        #region Private fields

        /// <summary>
        /// One-shot timer that returns focus to the box 100 ms after a combo selection; it is null
        /// whenever no refocus is pending, which keeps repeated selections from stacking timers.
        /// </summary>
        private DispatcherTimer _focusTimer;
        /// <summary>
        /// Popup and picker are shared by the foreground and background buttons, so only one color
        /// popup is tracked at a time; both are reset to null when it closes.
        /// </summary>
        private Popup _colorPopup;
        private ColorPicker _colorPicker;
        /// <summary>
        /// Set only in UserControl_Loaded; until then toolbar clicks and Update calls leave the box
        /// and the toolbar untouched.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// True while SetValue loads content, so formatting changes reported during the load do not
        /// toggle toolbar buttons.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Cleared by UpdateFontSize so the next FontSizes_TextChanged skips applying the size;
        /// that handler always sets it back to true.
        /// </summary>
        private bool _refreshSize = true;
        private bool _isDisposed;
        /// <summary>
        /// Editable HTML parked while the read-only preview is shown; empty while editing, which is
        /// how ShowPreview picks which way to switch.
        /// </summary>
        private string _rawData = string.Empty;
        private WizardContainer _loadTemplateWizardContainer;
        private LoadTemplateControl _loadTemplateControl;
        private Popup _loadTemplatePopup;
        /// <summary>
        /// True once an HTML template is in the box; while true the formatting toolbar stays
        /// disabled and the Preview and Clear buttons are enabled.
        /// </summary>
        private bool _hasLoadedTemplate;
        /// <summary>
        /// Lets the first ReturnTextboxFocus call after defaults are set return without starting
        /// the focus timer.
        /// </summary>
        private bool _isSettingDefaultOnCombos = true;
        /// <summary>
        /// Re-entry guard for ShowPreview, so a nested call during a box swap returns at once.
        /// </summary>
        private bool _isSettingPreview;

        #endregion

        #region Constructor

        public EmailControl()
        {
            // InitializeComponent must run first because every following step uses the named
            // controls it creates.
            InitializeComponent();

            SetupFonts();
            SetupFontSizes();
            // Runs after the combos are filled; the icon and tooltip setup below does not depend
            // on the box.
            SetupRichTextBox();
            // Menu Icons
            MakeBold.Content = new IconTextContentControlSmall(new BoldIcon(), String.Empty, 16);
            MakeItalic.Content = new IconTextContentControlSmall(new ItalicIcon(), String.Empty, 16);
            MakeUnderline.Content = new IconTextContentControlSmall(new UnderlineIcon(), String.Empty, 16);
            AlignLeft.Content = new IconTextContentControlSmall(new AlignLeftIcon(), String.Empty);
            AlignCenter.Content = new IconTextContentControlSmall(new AlignCenterIcon(), String.Empty);
            AlignRight.Content = new IconTextContentControlSmall(new AlignRightIcon(), String.Empty);
            ForegroundColor.Content = new IconTextContentControlSmall(new ForegroundColorIcon(), String.Empty);
            BackgroundColor.Content = new IconTextContentControlSmall(new BackgrounColorIcon(), String.Empty);

            // Add Tool Tips
            ToolTipService.SetToolTip(MakeBold, General.Resources.EmailTooltip_Bold);
            ToolTipService.SetToolTip(MakeItalic, General.Resources.EmailTooltip_Italic);
            ToolTipService.SetToolTip(MakeUnderline, General.Resources.EmailTooltip_Underline);
            ToolTipService.SetToolTip(AlignCenter, General.Resources.EmailTooltip_CenterAlign);
            ToolTipService.SetToolTip(AlignLeft, General.Resources.EmailTooltip_LeftAlign);
            ToolTipService.SetToolTip(AlignRight, General.Resources.EmailTooltip_RightAlign);
            ToolTipService.SetToolTip(ForegroundColor, General.Resources.EmailTooltip_Foreground);
            ToolTipService.SetToolTip(BackgroundColor, General.Resources.EmailTooltip_Background);
            ToolTipService.SetToolTip(LoadTemplateButton, General.Resources.EmailTooltip_LoadTemplate);
            ToolTipService.SetToolTip(PreviewButton, General.Resources.EmailTooltip_Preview);
            ToolTipService.SetToolTip(MaximizeEmailButton, General.Resources.EmailTooltip_MaximizeMinimize);
            ToolTipService.SetToolTip(ClearButton, General.Resources.EmailTooltip_ClearTemplate);
        }

        #endregion
        
        /// <summary>
        /// Configures a freshly created box. It is called from the constructor and again after
        /// every recreation in ShowPreview, ClearButton_Click and OnLoadTemplateClosed, because a
        /// new ExpressionBuilder carries none of these settings.
        /// </summary>
        void SetupRichTextBox()
        {
            // Setup the expression builder as the email box
            richTextBox.EnableRichTextBox(this);
            // Registers this control as the box's controller, which links it to the
            // IRichTextController members below.
            richTextBox.EnableEmailControl();
            // The 23 pixel top margin keeps the box below the toolbar row.
            richTextBox.Margin = new Thickness(0, 23, 0, 0);
            richTextBox.VerticalAlignment = VerticalAlignment.Stretch;
            richTextBox.Width = Width - 3;

            richTextBox.ShowDesignTimeValueTooltip = false;
            richTextBox.Expression.TextWrapping = TextWrapping.Wrap;

            // Default.
            richTextBox.DefaultFontSize = Double.Parse("10");
        }

        #region FontSize and Font

        /// <summary>
        /// Fills the size combo with the usual point sizes from 8 to 72; numeric entry is enabled,
        /// so typed sizes are handled by FontSizes_TextChanged.
        /// </summary>
        private void SetupFontSizes()
        {
            FontSizes.EnableNumeric();

            // The text is shown and the double is stored as item data, which FontSizes_Selected
            // casts back to double.
            FontSizes.AddItem("8", 8.0);
            FontSizes.AddItem("9", 9.0);
            FontSizes.AddItem("10", 10.0);
            FontSizes.AddItem("11", 11.0);
            FontSizes.AddItem("12", 12.0);
            FontSizes.AddItem("14", 14.0);
            FontSizes.AddItem("16", 16.0);
            FontSizes.AddItem("18", 18.0);
            FontSizes.AddItem("20", 20.0);
            FontSizes.AddItem("22", 22.0);
            FontSizes.AddItem("24", 24.0);
            FontSizes.AddItem("26", 26.0);
            FontSizes.AddItem("28", 28.0);
            FontSizes.AddItem("36", 36.0);
            FontSizes.AddItem("48", 48.0);
            FontSizes.AddItem("72", 72.0);
        }

        /// <summary>
        /// The display text and the data value are the same font family name, and SetFont receives
        /// the data.
        /// </summary>
        private void SetupFonts()
        {
            FontsCombo.AddItem("Arial", "Arial");
            FontsCombo.AddItem("Comic Sans MS", "Comic Sans MS");
            FontsCombo.AddItem("Courier New", "Courier New");
            FontsCombo.AddItem("Lucida Grande", "Lucida Grande");
            FontsCombo.AddItem("Lucida Sans Unicode", "Lucida Sans Unicode");
            FontsCombo.AddItem("Times New Roman", "Times New Roman");
            FontsCombo.AddItem("Trebuchet MS", "Trebuchet MS");
            FontsCombo.AddItem("Verdana", "Verdana");
        }

        #endregion
        
        #region Icon Buttons

        /// <summary>
        /// Applies the toggle's new checked state to the current selection; the box gets focus back
        /// even when the change is ignored.
        /// </summary>
        private void MakeBold_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                richTextBox.MakeBold(MakeBold.IsChecked.Value);
            }

            richTextBox.Focus();
        }

        private void MakeItalic_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                richTextBox.MakeItalic(MakeItalic.IsChecked.Value);
            }
            richTextBox.Focus();
        }

        private void MakeUnderline_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                richTextBox.MakeUnderline(MakeUnderline.IsChecked.Value);
            }

            richTextBox.Focus();
        }

        /// <summary>
        /// Syncs the Bold toggle with a state reported to this controller; calls before Loaded or
        /// during SetValue are dropped.
        /// </summary>
        public void UpdateBold(bool isOn)
        {
            if (!_isInitializing && _isLoaded)
            {
                MakeBold.IsChecked = isOn;
            }
        }

        public void UpdateItalic(bool isOn)
        {
            if (!_isInitializing && _isLoaded)
            {
                MakeItalic.IsChecked = isOn;
            }
        }

        public void UpdateUnderline(bool isOn)
        {
            if (!_isInitializing && _isLoaded)
            {
                MakeUnderline.IsChecked = isOn;
            }
        }

        /// <summary>
        /// The font is applied only in edit mode; during preview the selection changes the combo
        /// but not the read-only box.
        /// </summary>
        private void FontsCombo_Selected(object sender, EventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                if (PreviewButton.IsChecked.Value)
                    richTextBox.SetFont((string)FontsCombo.SelectedItemData);
            }

            ReturnTextboxFocus();
        }

        /// <summary>
        /// Starts a delayed refocus of the box. The first call after defaults are set consumes
        /// _isSettingDefaultOnCombos and returns, so setting defaults does not pull focus. Calls
        /// made while a timer is already pending are merged into that timer.
        /// </summary>
        private void ReturnTextboxFocus()
        {
            if (_isSettingDefaultOnCombos)
            {
                _isSettingDefaultOnCombos = false;
                return;
            }
            //A timer is used instead of the SelectedValueProperty becausing dispay the RichTextBox
            //is expensive, it would be even more expensive if done continually for each SelectionChanged event. 
            if (_isLoaded && _focusTimer == null)
            {
                _focusTimer = new DispatcherTimer();
                _focusTimer.Interval = TimeSpan.FromMilliseconds(100);
                _focusTimer.Tick += _focusTimer_Tick;
                _focusTimer.Start();
            }
        }

        /// <summary>
        /// Unsubscribes, stops and clears the timer before focusing, so each timer fires once and
        /// the next selection can start a new one.
        /// </summary>
        private void _focusTimer_Tick(object sender, EventArgs e)
        {
            _focusTimer.Tick -= _focusTimer_Tick;
            _focusTimer.Stop();
            _focusTimer = null;

            richTextBox.Focus();
        }

        /// <summary>
        /// Applies a chosen size only in edit mode.
        /// </summary>
        private void FontSizes_Selected(object sender, EventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                if (PreviewButton.IsChecked.Value)
                {
                    // Listed items carry a double; any other data, such as a typed value, is
                    // parsed from its string form, so "14" becomes 14.0.
                    if (FontSizes.SelectedItemData is double)
                        richTextBox.SetSize((double)FontSizes.SelectedItemData);
                    else
                        richTextBox.SetSize(double.Parse(FontSizes.SelectedItemData.ToString()));
                }
            }

            ReturnTextboxFocus();
        }

        /// <summary>
        /// Sets both text and data so the combo shows the reported font and holds the same value
        /// SetFont would use.
        /// </summary>
        public void UpdateFont(string fontName)
        {
            if (!_isInitializing && _isLoaded)
            {
                FontsCombo.SelectedItemText = fontName;
                FontsCombo.SelectedItemData = fontName;
            }
        }

        /// <summary>
        /// Clears _refreshSize before changing the combo text so that a FontSizes_TextChanged
        /// raised by this update does not send the size straight back to the box.
        /// </summary>
        public void UpdateFontSize(double fontSize)
        {
            if (!_isInitializing && _isLoaded)
            {
                _refreshSize = false;
                FontSizes.SelectedItemData = fontSize;
                FontSizes.SelectedItemText = fontSize.ToString();
            }
        }

        /// <summary>
        /// Applies a typed size that parses to 8 or more, in edit mode only. For example "12" sets
        /// size 12 and stores 12.0 as item data, while "7" or "abc" are ignored. When _refreshSize
        /// is false nothing is applied, and the flag is reset for the next change.
        /// </summary>
        private void FontSizes_TextChanged(object sender, EventArgs e)
        {
            if (_refreshSize)
            {
                double number;
                if (double.TryParse(FontSizes.SelectedItemText, out number))
                {
                    if (number >= 8)
                    {
                        if (PreviewButton.IsChecked.Value)
                        {
                            richTextBox.SetSize(number);
                            FontSizes.SelectedItemData = number;
                        }
                    }
                }
            }

            _refreshSize = true;
        }

        #endregion

        #region Alignment

        /// <summary>
        /// Sends the toggle state to the box's alignment; the left, center and right handlers
        /// differ only in which alignment they set.
        /// </summary>
        private void AlignLeft_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                richTextBox.MakeAlignLeft(AlignLeft.IsChecked.Value);
            }

            richTextBox.Focus();
        }

        private void AlignCenter_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                richTextBox.MakeAlignCenter(AlignCenter.IsChecked.Value);
            }

            richTextBox.Focus();
        }

        private void AlignRight_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitializing && _isLoaded)
            {
                richTextBox.MakeAlignRight(AlignRight.IsChecked.Value);
            }

            richTextBox.Focus();
        }

        /// <summary>
        /// Syncs the left alignment toggle with a reported state, ignored before Loaded or while
        /// initializing.
        /// </summary>
        public void UpdateAlignLeft(bool isOn)
        {
            if (!_isInitializing && _isLoaded)
            {
                AlignLeft.IsChecked = isOn;
            }
        }

        public void UpdateAlignCenter(bool isOn)
        {
            if (!_isInitializing && _isLoaded)
            {
                AlignCenter.IsChecked = isOn;
            }
        }

        public void UpdateAlignRight(bool isOn)
        {
            if (!_isInitializing && _isLoaded)
            {
                AlignRight.IsChecked = isOn;
            }
        }

        #endregion

        #region Colors

        /// <summary>
        /// Opens a color picker popup under the button. The button's transform to MainPage gives
        /// its page coordinates, and adding the button height to the Y offset places the popup
        /// below it.
        /// </summary>
        private void ForegroundColor_Click(object sender, RoutedEventArgs e)
        {
            MatrixTransform buttonMatrix = ForegroundColor.TransformToVisual(Page.MainPage) as MatrixTransform;

            _colorPicker = new ColorPicker();
            _colorPicker.ColorSelected += foreground_ColorSelected;

            _colorPopup = Page.MainPage.ShowPopup(
                            _colorPicker, 
                            null, 
                            false, 
                            PopupAnimations.Fade, 
                            new System.Windows.Point(
                                buttonMatrix.Matrix.OffsetX,
                                buttonMatrix.Matrix.OffsetY + ForegroundColor.Height
                            )
            );

            // Closing the popup, whether by a selection or otherwise, runs the cleanup handler
            // that detaches both handlers.
            _colorPopup.Closed += _foregroundColorPopup_Closed;
        }


        /// <summary>
        /// Detaches handlers before nulling the shared fields, so a picker that is closed does not
        /// keep calling into this control.
        /// </summary>
        void _foregroundColorPopup_Closed(object sender, EventArgs e)
        {
            _colorPopup.Closed -= _foregroundColorPopup_Closed;
            _colorPicker.ColorSelected -= foreground_ColorSelected;

            _colorPopup = null;
            _colorPicker = null;

            richTextBox.Focus();
        }

        /// <summary>
        /// Applies the picked color and closes the popup only in edit mode; in preview mode the
        /// selection is ignored and the popup stays open.
        /// </summary>
        private void foreground_ColorSelected(object sender, EventArgs e)
        {
            if (PreviewButton.IsChecked.Value)
            {
                richTextBox.SetForegroundColor(_colorPicker.SelectedColor);

                // Close the color picker.
                _colorPopup.IsOpen = false;
            }
        }

        public void UpdateForeground(Color color)
        {

        }

        /// <summary>
        /// Same popup setup as the foreground button, wired to the background handlers.
        /// </summary>
        private void BackgroundColor_Click(object sender, RoutedEventArgs e)
        {
            MatrixTransform buttonMatrix = BackgroundColor.TransformToVisual(Page.MainPage) as MatrixTransform;

            _colorPicker = new ColorPicker();
            _colorPicker.ColorSelected += background_ColorSelected;

            _colorPopup = Page.MainPage.ShowPopup(
                            _colorPicker, 
                            null, 
                            false, 
                            PopupAnimations.Fade, 
                            new System.Windows.Point(
                                buttonMatrix.Matrix.OffsetX,
                                buttonMatrix.Matrix.OffsetY + ForegroundColor.Height
                            )
            );

            _colorPopup.Closed += _backgroundColorPopup_Closed;

        }

        void _backgroundColorPopup_Closed(object sender, EventArgs e)
        {
            _colorPopup.Closed -= _backgroundColorPopup_Closed;
            _colorPicker.ColorSelected -= background_ColorSelected;

            _colorPopup = null;
            _colorPicker = null;

            richTextBox.Focus();
        }

        /// <summary>
        /// Applies the picked background color in edit mode and closes the popup, which triggers
        /// _backgroundColorPopup_Closed.
        /// </summary>
        private void background_ColorSelected(object sender, EventArgs e)
        {
            if (PreviewButton.IsChecked.Value)
            {
                richTextBox.SetBackgroundColor(_colorPicker.SelectedColor);

                // Close the color picker.
                _colorPopup.IsOpen = false;
            }
        }

        public void UpdateBackground(Color color)
        {
        }

        #endregion


        /// <summary>
        /// Sets the default font and size before marking the control loaded, so the Selected
        /// handlers raised here skip applying formatting; _isSettingDefaultOnCombos keeps them from
        /// starting the focus timer.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isSettingDefaultOnCombos = true;
            FontsCombo.SelectedItemText = "Verdana";
            FontSizes.SelectedItemText = "10";
            _isLoaded = true;
        }

        /// <summary>
        /// Disables every toolbar button first, then enables by mode. Non-HTML content leaves all
        /// of them disabled. HTML with a loaded template enables only Load Template, Preview, Clear
        /// and Maximize. HTML without a template enables formatting, Load Template and Maximize but
        /// not Preview or Clear.
        /// </summary>
        public void CheckUIStatus(bool isHtml)
        {
            MakeBold.IsEnabled = MakeItalic.IsEnabled = MakeUnderline.IsEnabled =
            AlignLeft.IsEnabled =AlignCenter.IsEnabled=AlignRight.IsEnabled =
            ForegroundColor.IsEnabled =BackgroundColor.IsEnabled =
            FontsCombo.IsEnabled = FontSizes.IsEnabled = 
            LoadTemplateButton.IsEnabled = 
            PreviewButton.IsEnabled = 
            MaximizeEmailButton.IsEnabled = 
            ClearButton.IsEnabled = false;


            if (isHtml)
            {
                MakeBold.IsEnabled = MakeItalic.IsEnabled = MakeUnderline.IsEnabled = !_hasLoadedTemplate;
                AlignLeft.IsEnabled = AlignCenter.IsEnabled = AlignRight.IsEnabled = !_hasLoadedTemplate;
                ForegroundColor.IsEnabled = BackgroundColor.IsEnabled = !_hasLoadedTemplate;
                FontsCombo.IsEnabled = FontSizes.IsEnabled = !_hasLoadedTemplate;
                LoadTemplateButton.IsEnabled = true;
                PreviewButton.IsEnabled = _hasLoadedTemplate;
                ClearButton.IsEnabled = _hasLoadedTemplate;
                MaximizeEmailButton.IsEnabled = true;
            }
        }
        
        #region IRichTextController Members
        
        /// <summary>
        /// Hides the inherited IsEnabled, so only callers typed as EmailControl or the interface
        /// reach the box's IsEnabled; the toolbar is not affected.
        /// </summary>
        public new bool IsEnabled 
        {
            get
            {
                return richTextBox.IsEnabled;
            }
            
            set
            {
                richTextBox.IsEnabled = value;
            }
        }
        
        /// <summary>
        /// Focuses the box as well as the user control, because focus on the user control alone
        /// does not reach the text.
        /// </summary>
        public new void Focus()
        {
            base.Focus();
            richTextBox.Focus();
        }

        public void SetValue(string text, bool isHtml)
        {
            SetValue(text, isHtml, true);
        }

        /// <summary>
        /// Loads content with the toolbar-sync guard set. When showPreview is true the
        /// ContentLoaded handler is attached before the load, so it can switch a loaded template
        /// straight into preview. _hasLoadedTemplate is read from the box after the load and then
        /// drives CheckUIStatus.
        /// </summary>
        public void SetValue(string text, bool isHtml, bool showPreview)
        {
            _isInitializing = true;
            if (showPreview)
            {
                richTextBox.ContentLoaded += richTextBox_ContentLoaded;
            }

            richTextBox.SetValue(text, isHtml);

            _hasLoadedTemplate = richTextBox.HasLoadedHtmlTemplate;
            CheckUIStatus(isHtml);

            _isInitializing = false;
        }

        /// <summary>
        /// One-shot handler: it detaches itself, then shows the preview only if the loaded content
        /// was an HTML template.
        /// </summary>
        void richTextBox_ContentLoaded(object sender, EventArgs e)
        {
            richTextBox.ContentLoaded -= richTextBox_ContentLoaded;

            if (_hasLoadedTemplate)
            {
                ShowPreview();
            }
        }

        /// <summary>
        /// Loads plain text with the sync guard set; unlike the HTML overload it leaves the
        /// template flag and toolbar state unchanged.
        /// </summary>
        public void SetValue(string text)
        {
            _isInitializing = true;

            richTextBox.SetValue(text);
            
            _isInitializing = false;
        }
        
        public void SetValue(XElement element)
        {
            _isInitializing = true;

            richTextBox.SetValue(element);

            _isInitializing = false;
        }
        
        public string GetText()
        {
            return GetText(false);
        }
        
        public string GetText(bool pureText)
        {
            return richTextBox.GetText(pureText);
        }
        
        public string GetTextWithDroppedObjects()
        {
            return richTextBox.GetTextWithDroppedObjects();
        }

        /// <summary>
        /// While the preview shows, the box holds read-only preview HTML, so the parked editable
        /// HTML in _rawData is returned instead.
        /// </summary>
        public string GetHtml()
        {
            if (!string.IsNullOrEmpty(_rawData))
            {
                return _rawData;
            }

            return richTextBox.GetHtml();
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
            // No Implementation
        }

        public void OnPageSizeRestored()
        {
            // No Implementation
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// True while previewing, because ShowPreview unchecks PreviewButton when it shows the
        /// preview.
        /// </summary>
        internal bool IsPreviewingHtml
        {
            get
            {
                return !PreviewButton.IsChecked.Value;
            }
        }

        #endregion
        #region IDisposable Members

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Releases the picker and the box and sets richTextBox to null; nothing else that touches
        /// the box may run after this.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            if (_colorPicker != null)
                _colorPicker.Dispose();

            _colorPicker = null;
            _colorPopup = null;

            LayoutRoot.Children.Remove(richTextBox);
            richTextBox.Dispose();
            richTextBox = null;

        }

        #endregion
        #region IPlugin Members

        /// <summary>
        /// Loads non-empty object data as HTML with preview enabled; empty data leaves the box as
        /// constructed.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            if (!string.IsNullOrEmpty(objectData))
                SetValue(objectData,true);
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        public bool CanFinish(bool showMessage)
        {
            return true;
        }

        /// <summary>
        /// Returns the same value as GetHtml, preferring the parked editable HTML while the preview
        /// shows.
        /// </summary>
        public string GetResultXml()
        {
            if (!string.IsNullOrEmpty(_rawData))
            {
                return _rawData;
            }
            return richTextBox.GetHtml();
        }

        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get { return -1; }
        }

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }
        #endregion
        #region IDragDrop Members

        /// <summary>
        /// Drag-over is forwarded to the box, which also handles leave and drop.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return ((IDragDrop)richTextBox).OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            //Not Used -- RichTextBox handles it.
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            //Not Used -- RichTextBox handles it.
        }



        #endregion




        /// <summary>
        /// Builds a one-page wizard around LoadTemplateControl and shows it in a popup. The popup's
        /// drag panel is handed to the wizard so it can be moved, and closing it runs
        /// popContainer_Closed.
        /// </summary>
        private void LoadTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            _loadTemplateControl = new LoadTemplateControl(this);
            _loadTemplateWizardContainer = new WizardContainer();
            _loadTemplateWizardContainer.AddPage(_loadTemplateControl);            
            _loadTemplatePopup = Page.MainPage.ShowPopup(_loadTemplateWizardContainer, null, true);
            Panel panel = Page.MainPage.GetPopupDragPanel(_loadTemplatePopup);
            _loadTemplateWizardContainer.SetDragPanel(panel);
            _loadTemplateWizardContainer.Closed += popContainer_Closed;
        }

        /// <summary>
        /// When the wizard finishes, the box is replaced by a fresh one marked as holding an HTML
        /// template and filled with placeholder spaces. The template HTML itself is loaded in
        /// NewPreviewContentLoaded once the box raises ContentLoaded. In both outcomes the wizard
        /// is disposed and the popup closed and emptied.
        /// </summary>
        private void OnLoadTemplateClosed(bool finished)
        {

            if (finished)
            {
                _rawData = string.Empty;

                LayoutRoot.Children.Remove(richTextBox);
                richTextBox.Dispose();
                richTextBox = new ExpressionBuilder();
                LayoutRoot.Children.Add(richTextBox);
                SetupRichTextBox();

                richTextBox.HasLoadedHtmlTemplate = true;

                // Gives the new box content to load, so that ContentLoaded fires and
                // NewPreviewContentLoaded can load the template.
                richTextBox.SetValue("   ");

                richTextBox.ContentLoaded += NewPreviewContentLoaded;
            }

            _loadTemplateWizardContainer.Dispose();
            _loadTemplatePopup.IsOpen = false;
            _loadTemplatePopup.Child = null;
            _loadTemplateWizardContainer = null;
            _loadTemplatePopup = null;
        }

        /// <summary>
        /// One-shot handler: it loads the chosen template HTML and locks formatting, keeping
        /// Preview and Clear enabled. _rawData is cleared before ShowPreview so that call takes the
        /// preview branch. _loadTemplateControl is read here before it is released, which is why
        /// OnLoadTemplateClosed leaves it set.
        /// </summary>
        void NewPreviewContentLoaded(object sender, EventArgs e)
        {
            richTextBox.ContentLoaded -= NewPreviewContentLoaded;

            richTextBox.SetValue(_loadTemplateControl.Html, false);
            _hasLoadedTemplate = true;

            PreviewButton.IsEnabled = true;
            ClearButton.IsEnabled = true;
            MakeBold.IsEnabled = MakeItalic.IsEnabled = MakeUnderline.IsEnabled =
            AlignLeft.IsEnabled = AlignCenter.IsEnabled = AlignRight.IsEnabled =
            ForegroundColor.IsEnabled = BackgroundColor.IsEnabled =
            FontsCombo.IsEnabled = FontSizes.IsEnabled = false;

            _rawData = string.Empty;
            _loadTemplateControl = null;

            ShowPreview();

        }

        /// <summary>
        /// Toggles between edit and preview, deciding by _rawData. Empty means editing, so the
        /// current HTML is parked and a new read-only box shows the preview. Non-empty means
        /// previewing, so a new editable box is loaded from the parked HTML and _rawData is
        /// cleared. Each direction raises OnPreviewClicked with the new state, then
        /// PreviewHtmlChanged.
        /// </summary>
        void ShowPreview()
        {
            if (_isSettingPreview)
            {
                return;
            }

            _isSettingPreview = true;
            if (string.IsNullOrEmpty(_rawData)) //show preview
            {
                // Unchecking marks preview mode, which IsPreviewingHtml and the formatting
                // handlers read.
                PreviewButton.IsChecked = false;
                ToolTipService.SetToolTip(PreviewButton, General.Resources.EmailTooltip_EditHTML);
                _rawData = richTextBox.GetHtml();
                string previewHtml = richTextBox.GetPreviewHtml();//keep this before removing child

                LayoutRoot.Children.Remove(richTextBox);
                richTextBox.Dispose();
                richTextBox = new ExpressionBuilder();
                LayoutRoot.Children.Add(richTextBox);
                SetupRichTextBox();

                // The preview box renders the captured preview HTML and blocks editing and drops,
                // so _rawData stays the only editable copy.
                richTextBox.LoadHtmlTemplate(previewHtml);
                richTextBox.IsReadOnly = true;
                richTextBox.DisableDragDrop(General.Resources.ExpressionDragDropDisabled);

                MakeBold.IsEnabled = MakeItalic.IsEnabled = MakeUnderline.IsEnabled =
                    AlignLeft.IsEnabled = AlignCenter.IsEnabled = AlignRight.IsEnabled =
                    ForegroundColor.IsEnabled = BackgroundColor.IsEnabled =
                    FontsCombo.IsEnabled = FontSizes.IsEnabled = false;

                if (OnPreviewClicked != null)
                    OnPreviewClicked(false);
            }
            else //show html
            {
                // Checking PreviewButton marks edit mode again, before the box is rebuilt.
                PreviewButton.IsChecked = true;
                ToolTipService.SetToolTip(PreviewButton, General.Resources.EmailTooltip_Preview);

                LayoutRoot.Children.Remove(richTextBox);
                richTextBox.Dispose();
                richTextBox = new ExpressionBuilder();
                LayoutRoot.Children.Add(richTextBox);
                SetupRichTextBox();

                // showPreview false keeps SetValue from attaching ContentLoaded, which would
                // otherwise send a template straight back into preview.
                SetValue(_rawData, true, false);

                // Cleared only after loading, because SetValue reads _rawData first.
                _rawData = string.Empty;
                richTextBox.IsReadOnly = false;

                MakeBold.IsEnabled = MakeItalic.IsEnabled = MakeUnderline.IsEnabled = !_hasLoadedTemplate;
                AlignLeft.IsEnabled = AlignCenter.IsEnabled = AlignRight.IsEnabled = !_hasLoadedTemplate;
                ForegroundColor.IsEnabled = BackgroundColor.IsEnabled = !_hasLoadedTemplate;
                FontsCombo.IsEnabled = FontSizes.IsEnabled = !_hasLoadedTemplate;
                if (OnPreviewClicked != null)
                    OnPreviewClicked(true);
            }

            _isSettingPreview = false;
            //This is used to notify expressionBuilder so context browser is not shown for html
            if (PreviewHtmlChanged != null)
            {
                PreviewHtmlChanged(this, EventArgs.Empty);
            }
        }

        

        /// <summary>
        /// Unsubscribes from the wizard that raised the event and passes on whether the user
        /// finished it.
        /// </summary>
        void popContainer_Closed(object sender, EventArgs e)
        {
            (sender as WizardContainer).Closed -= popContainer_Closed;
            OnLoadTemplateClosed((sender as WizardContainer).Finished);
        }

        private void MaximizeEmailButton_Click(object sender, RoutedEventArgs e)
        {
            if (MaximizeClicked != null)
                MaximizeClicked(this, EventArgs.Empty);

            richTextBox.Focus();
        }
                
        /// <summary>
        /// Each click flips the mode; ShowPreview sets the checked state itself rather than reading
        /// the click's state.
        /// </summary>
        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPreview();
        }
                

        /// <summary>
        /// Drops the template and any parked HTML and returns to an empty editable box. The final
        /// CheckUIStatus(true) overrides the enable states set just above: with no template,
        /// Preview and Clear are disabled and the formatting buttons stay enabled.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            _hasLoadedTemplate = false;
            PreviewButton.IsChecked = true;

            LayoutRoot.Children.Remove(richTextBox);
            richTextBox.Dispose();
            richTextBox = new ExpressionBuilder();
            LayoutRoot.Children.Add(richTextBox);
            SetupRichTextBox();

            _rawData = string.Empty;
            richTextBox.IsReadOnly = false;
            MakeBold.IsEnabled = MakeItalic.IsEnabled = MakeUnderline.IsEnabled =
            AlignLeft.IsEnabled = AlignCenter.IsEnabled = AlignRight.IsEnabled =
            ForegroundColor.IsEnabled=BackgroundColor.IsEnabled=
            FontsCombo.IsEnabled = FontSizes.IsEnabled = true;

            if (OnPreviewClicked != null)
                OnPreviewClicked(true);

            CheckUIStatus(true);
        }
    

        #region "Wizard Container"

        /// <summary>
        /// Moves keyboard focus into the box when the wizard page becomes active.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            richTextBox.Focus(); //had to add this to get focus to rtb

        }

        /// <summary>
        /// Completion is not asynchronous, so the host does not wait.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            //No Implementation
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
            //No method as it is a direct control - Not a plugin.
        }

        /// <summary>
        /// Setup completes in the constructor, so the host's completion callback is invoked at once
        /// after being cast to its delegate type.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            MainApplication.OnPluginInitializationCompleted completed = onInitializationCompleted as MainApplication.OnPluginInitializationCompleted;
            completed();
        }

        #endregion
    }
}
