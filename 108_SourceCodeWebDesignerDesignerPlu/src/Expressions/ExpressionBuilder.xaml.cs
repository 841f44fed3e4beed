/*
 * Edits one expression in a C1 rich text box where typed runs sit beside non-editable chips, and
 * each chip grid carries its ExpressionField as Base64 of UTF-16 XML in a hidden TextBlock.
 * SetValue and Initialize load content through LoadValue, or store it until the Loaded handler
 * replays it. GetResultXml, GetText, GetEvalText and GetDesigntimeValue read the content back by
 * walking the document's paragraphs and decoding each chip. OnDragOver checks whether a dragged
 * item's type fits, OnDrop inserts it as a chip and may open a plugin editor, and OnPluginFinished
 * writes the edits back into the chip. Finishing the wizard starts a chain of callbacks: host
 * validation, then an optional save to a data field, then an optional save as a reusable function,
 * ending in the stored completion callback. EnsureLastElement keeps chips bracketed by runs so the
 * caret can reach both sides of each chip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using C1.Silverlight.RichTextBox.Documents;
using System.Xml.Linq;
using System.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Browser;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Text;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Expressions
{
    /// <summary>
    /// Usercontrol for Expression Builder.
    /// </summary>
    public partial class ExpressionBuilder : UserControl, IPlugin, IDisposable, IDragDrop
    {
        #region Events

        /// <summary>
        /// Occurs when this control or any of its childern loses the focus.
        /// </summary>
        public event EventHandler LostAllFocus;

        /// <summary>
        /// Occurs when this control or any of its childern gets the focus.
        /// </summary>
        public event EventHandler GotAllFocus;

        /// <summary>
        /// Occurs when the rich text has changed. When disposing the handler for this event gets dettached.
        /// </summary>
        public event EventHandler<C1.Silverlight.RichTextBox.C1TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Occurs when a plugin inside the expression builder is clicked.
        /// </summary>
        public event EventHandler PluginClicked;

        /// <summary>
        /// Occurs when a plugin inside the expression builder is closed.
        /// </summary>
        public event EventHandler PluginClosed;

        /// <summary>
        /// Occurs when an object has been dropped on the expression builder.
        /// </summary>
        public event EventHandler DragDropped;

        /// <summary>
        /// Occurs before a dropped object is processed.
        /// </summary>
        public event EventHandler BeforeDrop;

        /// <summary>
        /// Occurs when a value has been loaded into the expression builder.
        /// </summary>
        public event EventHandler ContentLoaded;
        #endregion

        #region Private Fields

        /// <summary>
        /// Height in pixels that SaveForLater_Click adds to this control when the save-for-later
        /// area expands and takes away when it retracts; OnExpanded and the retract path apply the
        /// same amount to LayoutRoot and MainFrame.
        /// </summary>
        private const double ExpandSize = 50.0; 

        /// <summary>
        /// Size given to new runs, to the first paragraph and to the font-size of chips in the HTML
        /// preview; changed through DefaultFontSize.
        /// </summary>
        private double _defaultFontSize = 11;
        /// <summary>
        /// Set to true while SetSelected or SetSelectedByTag changes a combo selection in code, so
        /// that ExecuteFormatting returns early for those changes.
        /// </summary>
        private bool _ignoreFormattingChanges = false;
        /// <summary>
        /// Height captured in the constructor; SaveForLater_Click sets Height either to this value
        /// or to this value plus ExpandSize, so both layout states are measured from it.
        /// </summary>
        private double _originalHeight = 0.0;
        /// <summary>
        /// Set by EnableRichTextBox. While it is false, Expression_KeyDown swallows Ctrl+V whenever
        /// the clipboard holds HTML data, so formatted content cannot be pasted into a plain
        /// expression.
        /// </summary>
        private bool _richTextBoxEnabled = false;
        /// <summary>
        /// Backs both RequiresDesigTimeValue and the inverted IsDesignTimeValueOptional. When it is
        /// true, GetText returns the design time value, and a dropped field without a design time
        /// value opens its plugin.
        /// </summary>
        private bool _requiresDesigntimeValue = false;
        /// <summary>
        /// The chip grid that CreateDropGrid built last, or the chip that was clicked last. OnDrop
        /// and OnPluginFinished rewrite its label, hidden XML and tooltip, so it must still point
        /// at the chip the plugin was opened for.
        /// </summary>
        private Grid _currentPluginCanvas = null;
        /// <summary>
        /// Written as the MailTemplate attribute by GetResultXml and GetTextWithDroppedObjects;
        /// LoadValue and SetValue read it back.
        /// </summary>
        private bool _hasLoadedHtmlTemplate = false;
        /// <summary>
        /// Reentrancy guard for EnsureLastElement. Inserting runs changes the document, which can
        /// raise TextChanged, and that handler calls EnsureLastElement again.
        /// </summary>
        private bool _isEnsuringLastElement = false;
        private bool _isDisposed = false;
        private bool _isDisposing = false;
        /// <summary>
        /// Backing field of TransverseDropValidation, which OnDragOver reads to swap the roles of
        /// expression type and drag type.
        /// </summary>
        private bool _transverseDropValidation = false;
        /// <summary>
        /// When this is true, OnDrop appends a dropped destination's Email to the current result
        /// XML as a Text element, instead of replacing the content with the destination's name.
        /// </summary>
        public bool _dropEmail = false;
        /// <summary>
        /// The ExpressionField built for the last dropped template or wrapping candidate. OnDrop
        /// and ConfigureWrappingInlineFunction read its DesigntimeValue and Template to decide
        /// whether a plugin must open.
        /// </summary>
        private ExpressionField _tempInsertField = null;
        /// <summary>
        /// Caret offset at the moment a chip or text was inserted. OnPluginFinished selects one
        /// position here to delete a new chip whose plugin was cancelled, and OnDrop compares it
        /// with the caret to decide where a suffix goes.
        /// </summary>
        private int _dropIndex = 0;
        /// <summary>
        /// The last object passed to OnDrop, kept so that BeforeDrop handlers and
        /// DropInlineFunction can inspect it. Dispose sets it to null.
        /// </summary>
        internal object dragData = null;
        
        /// <summary>
        /// A BeforeDrop handler can set this to stop OnDrop right after the event.
        /// ConfigureWrappingInlineFunction sets it to true, and it stays true until
        /// DropInlineFunction resets it.
        /// </summary>
        internal bool dontContinueOnDrop = false;

        /// <summary>
        /// Lookup table for InsertAtCurrentPosition. The inserted string is compared with each
        /// entry's Text, ignoring case, and the first match becomes an operator chip; for example
        /// the And button's "and" matches "AND", so the chip shows "AND". Because the comparison is
        /// on the whole string, "&lt;=" matches its own entry and not "&lt;".
        /// </summary>
        private OperatorCharacterAssociation[] _operatorAssociations = {  new OperatorCharacterAssociation(ExpressionOperators.LessThanOrEqual, "<="), 
                                                                          new OperatorCharacterAssociation(ExpressionOperators.GreaterThanOrEqual, ">="),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.NotEqual, "<>"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.LessThan, "<"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.Equal, "="),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.GreaterThan, ">"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.Plus, "+"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.Concat, "&"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.AND, "AND"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.RightBracket, ")"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.Divide, "/"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.Modulo, "MOD"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.Multiply, "*"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.NOT, "NOT"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.LeftBracket, "("),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.XOR, "XOR"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.OR, "OR"),
                                                                          new OperatorCharacterAssociation(ExpressionOperators.Minus, "-")};

        /// <summary>
        /// Function name recorded by WrapIntoDataFieldXml. GetResultDisplayText returns it while
        /// the save-to-data-field box is checked, so it stays empty until GetResultXml has done the
        /// wrapping.
        /// </summary>
        private string _wrappedFunctionName = string.Empty;
        /// <summary>
        /// The declared type of the expression. OnDragOver checks dragged types against it, and
        /// ProcessEvalText uses it to decide how text runs are quoted. The ExpressionType setter
        /// also copies it into _returnType.
        /// </summary>
        private string _expressionType = string.Empty;
        /// <summary>
        /// XML the host returns after the result was saved to a data field. While it is not empty,
        /// GetResultXml returns the inline-function wrapper from WrapIntoDataFieldXml instead of
        /// the plain expression. BeginAsynchronousIsComplete clears it before each validation.
        /// </summary>
        private string _saveToDataFieldXml = string.Empty;

        /// <summary>
        /// The field the open plugin is editing. It is set only when the host accepts ShowPlugin,
        /// and OnPluginFinished writes the plugin's results back into it.
        /// </summary>
        private ExpressionField _pluginExpressionObject = null;
        /// <summary>
        /// True when the plugin was opened for a chip that was just dropped. If that plugin is
        /// cancelled, OnPluginFinished deletes the chip at _dropIndex; when the plugin was opened
        /// from a click, cancelling leaves the chip in place.
        /// </summary>
        private bool _currentPluginIsNew = true;
        /// <summary>
        /// Stops a second plugin from opening until OnPluginFinished clears the flag. ShowPlugin
        /// also clears it when the host refuses to open the plugin.
        /// </summary>
        private bool _isShowingPlugin = false;

        /// <summary>
        /// With _textToSet and _hasSetTextValue, records a SetValue call made before the control
        /// loaded, so that UserControl_Loaded can replay it as XML or as plain text.
        /// </summary>
        private bool _setValueHtml = false;
        /// <summary>
        /// True once SetValue has stored pending text. Until the control loads, GetText and
        /// GetEvalText return _textToSet instead of reading the empty document.
        /// </summary>
        private bool _hasSetTextValue = false;
        /// <summary>
        /// Set by EnableSimpleExpressions and EnableMultilineExpressions. Without a rich text
        /// controller, runs are written as plain Text elements and Simple="True" is emitted; it
        /// also turns on the padding rules in EnsurePaddings.
        /// </summary>
        private bool _isSimpleExpressions = false;
        /// <summary>
        /// Set on the first Loaded event. Before that, SetValue and Initialize only store their
        /// input.
        /// </summary>
        private bool _isLoaded = false;
        private string _textToSet = string.Empty;
        /// <summary>
        /// Object data from Initialize that arrived before loading. UserControl_Loaded loads it as
        /// XML after any pending SetValue text, so when both exist this data ends up displayed.
        /// </summary>
        private string _dataToLoad = string.Empty;
        /// <summary>
        /// Lets a string expression accept any dragged type in OnDragOver, and is passed to the
        /// host when a plugin opens.
        /// </summary>
        private bool _extendedStringDragDrop = false;
        /// <summary>
        /// Not null only after EnableRichTextBox. It switches ProcessC1Run to formatted Text
        /// elements with font attributes and receives the selection's formatting through
        /// UpdateFormattingControls.
        /// </summary>
        private IRichTextController _richTextController = null;
        /// <summary>
        /// Guard so that document changes made while handling TextChanged are not handled again.
        /// </summary>
        private bool _isBusyWithTextChange = false;
        /// <summary>
        /// Guard set around the quick EnsureLastElement call in Expression_TextChanged, so a nested
        /// text change does not start another one.
        /// </summary>
        private bool _isEnsuringLastElementOnTextChanged = false;

        /// <summary>
        /// Message OnDrop shows when DisableDragDrop has turned dropping off.
        /// </summary>
        private string _dragDropDisabledMessage = string.Empty;
        private bool _allowDragDrop = true;
        /// <summary>
        /// Wizard host set in OnActivate. ShowSaving, HideSaving and the save-for-later resize
        /// logic call into it, so OnActivate must run before any of them.
        /// </summary>
        private WizardContainer _wizardContainer = null;
        /// <summary>
        /// Template of the item being edited, taken from the wizard in OnActivate. When it is null,
        /// saving and wrapping use _destinationTemplate instead.
        /// </summary>
        private ContextRuleTemplate _contextRuleTemplate = null;
        /// <summary>
        /// Plugin data from the wizard. Its XML is copied into the saved function, and
        /// WrapIntoDataFieldXml rewrites it.
        /// </summary>
        private ContextTemplatePlugin _pluginData = null;
        private DestinationTemplate _destinationTemplate = null;

        /// <summary>
        /// Passed by reference to the host in WaitForSaveDataField, so after the save it holds the
        /// name the host chose. WrapIntoDataFieldXml then embeds it as the first parameter.
        /// </summary>
        private string _dataFieldName = string.Empty;
        private string _dataFieldType = string.Empty;
        /// <summary>
        /// Starts equal to ExpressionType. OnValidationFinished clears it and then sets it to the
        /// Type that validation reports, and the saved field and the ReturnType attribute use that
        /// value.
        /// </summary>
        private string _returnType = string.Empty;

        /// <summary>
        /// Field XML built in OnValidationFinished for the save-as-function step. It is kept so
        /// that the step can start after the data-field save finishes.
        /// </summary>
        private string _saveFunctionData = string.Empty;
        /// <summary>
        /// With _isWaitingForSaveToDataField, tracks which asynchronous saves are still pending.
        /// Each completion handler calls the wizard back only when the other save is no longer
        /// pending.
        /// </summary>
        private bool _isWaitingForSaveFunction = false;
        private bool _isWaitingForSaveToDataField = false;

        /// <summary>
        /// Completion callback stored by BeginAsynchronousIsComplete. The validation and save chain
        /// ends by calling it with true or false, and then calls HideSaving.
        /// </summary>
        private WizardContainer.AsynchronousIsCompleteFinished _onValidationFinishedMethod = null;

        /// <summary>
        /// Type the surrounding editor expects. OnValidationFinished checks the validated return
        /// type against it, and ShowPlugin passes it instead of _returnType when it is set.
        /// </summary>
        private string _parentType = string.Empty;
        /// <summary>
        /// When this is set, OnValidationFinished accepts any return type under a string parent
        /// type.
        /// </summary>
        private bool _parentExtendedStringDragDrop = false;

        /// <summary>
        /// Set by TrimSpaces; ProcessC1Run then trims each run's text when writing Text elements.
        /// </summary>
        private bool _trimSpaces = false;
        /// <summary>
        /// True between ConfigureWrappingInlineFunction and WrapFieldInlineFunction. While it is
        /// set, OnDrop skips the chip tooltip, and OnPluginFinished skips updating the chip and
        /// calls WrapFieldInlineFunction instead.
        /// </summary>
        private bool doWrapping = false;
        /// <summary>
        /// The dragged template that WrapFieldInlineFunction wraps; if it is null,
        /// WrapFieldInlineFunction does nothing.
        /// </summary>
        private ContextRuleTemplate wrappingFunctionTemplate = null;

        /// <summary>
        /// Toggled by SaveForLater_Click to choose between growing and shrinking the control.
        /// </summary>
        private bool _isExpanded = false;
        /// <summary>
        /// Debounce for SaveForLater_Click. A click proceeds when ContextBrowserDisplayed has set
        /// this back to true, or when more than 1000 ms of TickCount have passed since
        /// _previousExpandCheckTimeStamp.
        /// </summary>
        private bool _allowExpanding = true;
        private int _previousExpandCheckTimeStamp = 0;
        /// <summary>
        /// When this is false, OnDrop clears the content before each drop, so each drop replaces
        /// what was there.
        /// </summary>
        private bool _allowMultipleDrop = true;
        /// <summary>
        /// Set to false by DisableUserType. Expression_KeyDown then performs Backspace itself on
        /// the read-only box, removing the previous character or the whole previous chip.
        /// </summary>
        private bool _allowUserType = true;

        /// <summary>
        /// When this is true, chip tooltips and the box tooltip add the design time value after the
        /// ordinary tooltip text.
        /// </summary>
        private bool _showDesignTimeValueTooltip = true;
        #endregion

        #region Type Definitions
        /// <summary>
        /// Pairs an ExpressionOperators value with its symbol. The two-argument constructor also
        /// uses the symbol as Text, which is both what InsertAtCurrentPosition compares and what
        /// the chip shows.
        /// </summary>
        private class OperatorCharacterAssociation
        {
            private ExpressionOperators _operator;
            private string _character;
            private string _text;

            public OperatorCharacterAssociation(ExpressionOperators @operator, string character)
            {
                _text = character;
                _operator = @operator;
                _character = character;
            }

            public OperatorCharacterAssociation(ExpressionOperators @operator, string character, string text)
            {
                _text = text;
                _operator = @operator;
                _character = character;
            }

            public string Character
            {
                get { return _character; }
            }

            public ExpressionOperators Operator
            {
                get { return _operator; }
            }

            public string Text
            {
                get { return _text; }
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionBuilder"/> class.
        /// </summary>
        public ExpressionBuilder()
        {
            // The XAML must define Expression with a first paragraph holding one run, because the
            // lines below cast Children[0] of each.
            InitializeComponent();


            //It seems that on Safari the C1 Rich Text Box does not take notice of the Backspace Key so this does it manually
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                // Registered with handledEventsToo set to true, so these handlers run even when
                // the control has already marked the key event handled; the check compares the
                // browser's reported product name with one specific value.
                Expression.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(Expression_KeyUp), true);
                FunctionNameText.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(Backspace_KeyUp), true);
                DesignTimeValueTextBox.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(Backspace_KeyUp), true);
            }
            // Read right after InitializeComponent, so it holds the height set in XAML and is NaN
            // if none was set.
            _originalHeight = this.Height;
            Expression.LostFocus += new System.Windows.RoutedEventHandler(Expression_LostFocus);
            Expression.GotFocus += new System.Windows.RoutedEventHandler(Expression_GotFocus);

            Expression.AcceptsReturn = true;
            Expression.TextWrapping = TextWrapping.Wrap;
            Expression.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            
            // The initial paragraph and run both get Verdana at _defaultFontSize, so text typed
            // into a fresh box starts with the same font that Clear and EnsureLastElement use.
            var paragraph = ((C1Paragraph)Expression.Document.Children[0] as C1Paragraph);
            paragraph.FontFamily = new FontFamily("Verdana");
            paragraph.FontSize = _defaultFontSize;
            paragraph.Padding = new Thickness(0, 1, 0, 0);
            var run = ((C1Run)paragraph.Children[0] as C1Run);
            run.FontFamily = new FontFamily("Verdana");
            run.FontSize = _defaultFontSize;
            run.VerticalAlignment = C1VerticalAlignment.Middle;
        }

        /// <summary>
        /// Gets or sets the default font size of the expression text.
        /// </summary>
        public double DefaultFontSize
        {
            get { return _defaultFontSize; }
            set
            {
                // Only the first paragraph's size changes. Runs that were given their own
                // FontSize, such as the initial run or runs added by EnsureLastElement, keep it.
                _defaultFontSize = value;
                (Expression.Document.Children[0] as C1Paragraph).FontSize = _defaultFontSize;
            }
        }

        /// <summary>
        /// Performs Backspace by hand. With no selection, it selects the position before the caret,
        /// or the whole previous element when that position is not inside a run (for example a
        /// chip), then deletes the selection. So a caret right after a chip removes the entire chip
        /// rather than part of it.
        /// </summary>
        private void Expression_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back && (Expression.Text.Length > 0))
            {
                // At offset 0 with no selection nothing is selected, so the Delete below only acts
                // on an existing selection.
                if (Expression.SelectionLength == 0 && Expression.SelectionStart != 0)
                {
                    C1.Silverlight.RichTextBox.Documents.C1TextPointer start = Expression.Selection.Start.GetPositionAtOffset(-1);
                    C1.Silverlight.RichTextBox.Documents.C1TextPointer end = Expression.Selection.Start;
                    if (!(start.Element is C1Run))
                    {
                        start = Expression.Selection.Start.Element.PreviousSibling.ContentRange.Start;
                        end = Expression.Selection.Start.Element.PreviousSibling.ContentRange.End;
                    }
                    Expression.Selection = new C1.Silverlight.RichTextBox.Documents.C1TextRange(start, end);
                }
                // EnsureLastElement then puts back the bracketing runs, in case the deletion left
                // a chip at either end of the paragraph.
                C1.Silverlight.RichTextBox.EditExtensions.Delete(Expression.Selection);
                EnsureLastElement();
            }
        }

        /// <summary>
        /// Raises GotAllFocus only for focus arriving at Expression; other child controls do not
        /// raise it.
        /// </summary>
        private void Expression_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (GotAllFocus != null)
                GotAllFocus(this, EventArgs.Empty);
        }

        private void Expression_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (LostAllFocus != null)
                LostAllFocus(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets/sets whether this expression needs a design time value for simple expressions of Text Fields.
        /// If true it will add an extra field where a usr can enter a design time value.
        /// If false it will not and the design time value will default to the saved extra value or string.empty if the extra data equals "#OPTIONAL#"
        /// </summary>
        public bool RequiresDesigTimeValue
        {
            get { return _requiresDesigntimeValue; }
            set { _requiresDesigntimeValue = value; }
        }

        /// <summary>
        /// Builds the visual for a chip. A two-column grid (16 px for an icon when the field has a
        /// template, otherwise 0, plus a star column) holds a green rounded border spanning both
        /// columns, the icon or a placeholder, and the label in column 1. Callers depend on the
        /// child order: the result's Children[0] is this visible grid and Children[1] the hidden
        /// XML TextBlock, and inside the visible grid Children[2] is the label.
        /// </summary>
        private Grid CreateDropGrid(Grid grid, ExpressionField expressionField)
        {
            if (_isSimpleExpressions)
            {
                Expression.Padding = new Thickness(3, 0, 3, 0);
            }
            // CreateInline passes null, so a new grid is built; when an existing grid is passed it
            // is emptied and refilled.
            var resultCanvas = grid == null ? new Grid() : grid;
            
            resultCanvas.Children.Clear();

            var tb = new TextBlock()
            {
                Text = expressionField.Text,
                FontFamily = Expression.FontFamily,
                FontSize = Expression.FontSize,
                Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)),
                Margin = new Thickness(3, 3, 3, 0)
            };

            Grid.SetColumn(tb, 1);

            //add the background

            var b = new Border()
                {
                    Height = 18,
                    Background = new SolidColorBrush(Color.FromArgb(255, 128, 191, 28)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 222, 224, 219)),
                    CornerRadius = new CornerRadius(2, 2, 2, 2),
                    Margin = new Thickness(0, -1, 0, 0)
                };
            
            Grid.SetColumn(b, 0);
            Grid.SetColumnSpan(b, 2);

            ServerWizardIcon image = null;

            if (expressionField.Template != null)
            {
                image = new ServerWizardIcon(expressionField.Template.ImageName, ServerWizardIconSizes.Size16);
                image.Margin = new Thickness(0, 2, 0, 0);
               
                Grid.SetColumn(image, 0);

            }

            Grid cellGrid = new Grid();;
            cellGrid.Height = 20;
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(image != null ? 16 : 0) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            cellGrid.Children.Add(b);
            
            // An empty UserControl stands in when there is no icon, so the label stays at index 2
            // where OnPluginFinished writes to it.
            cellGrid.Children.Add(image != null ? (UserControl)image : new UserControl());
            cellGrid.Children.Add(tb);
            
            cellGrid.Margin = new Thickness(2, 0, 1, 0);
            cellGrid.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            
            resultCanvas.Children.Add(cellGrid);

            // The field's XML travels inside the visual tree as Base64 of UTF-16
            // (Encoding.Unicode). Every decoder in this class reverses it with the same encoding,
            // so the document itself is the only record of each chip's field.
            var text = new TextBlock() { Text = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(expressionField.GetXml())) };
            text.Visibility = Visibility.Collapsed;
            resultCanvas.Children.Add(text);

            // The handler is attached to the chip grid itself, so clicking any part of a chip
            // opens its plugin.
            resultCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(canvas_MouseLeftButtonDown);
            resultCanvas.Cursor = Cursors.Hand;

            //Tooltip handling ..
            
            string toolTip = expressionField.Tooltip;
            // Tooltip rules: with design-time tooltips on, the chip shows the tooltip and the
            // design time value joined by a newline (for example "Customer" and "Bob" give
            // "Customer\nBob"), or whichever of the two is present. With them off, only the
            // tooltip shows. No tooltip is set when both are empty.
            if (ShowDesignTimeValueTooltip)
            {
                string designtimeValue = expressionField.DesigntimeValue;
                if (!string.IsNullOrEmpty(designtimeValue))
                {
                    if (!string.IsNullOrEmpty(toolTip))
                    {
                        ToolTipService.SetToolTip(resultCanvas, toolTip + Environment.NewLine + designtimeValue);
                    }
                    else
                    {
                        ToolTipService.SetToolTip(resultCanvas, designtimeValue);
                    }
                }
                else if (!string.IsNullOrEmpty(toolTip))
                {
                    ToolTipService.SetToolTip(resultCanvas, toolTip);
                }
            }
            else if (!string.IsNullOrEmpty(toolTip))
            {
                ToolTipService.SetToolTip(resultCanvas, toolTip);
            }

            // Recorded so that OnDrop, which runs right after CreateInline, can set the tooltip on
            // the chip it just inserted.
            _currentPluginCanvas = resultCanvas;

            return resultCanvas;
        }

        /// <summary>
        /// Marked handled so the rich text box does not also handle the click. The chip's field is
        /// decoded from its hidden TextBlock and its plugin opens as an existing field (isNew
        /// false), so cancelling keeps the chip. Fields whose Template is null open nothing.
        /// </summary>
        private void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Grid canvas = sender as Grid;
            _currentPluginCanvas = canvas;
            // Children[1] is the hidden XML TextBlock that CreateDropGrid adds second.
            var ce = System.Convert.FromBase64String(((canvas.Children[1]) as TextBlock).Text);
            ExpressionField tmpl = new ExpressionField(XDocument.Parse(System.Text.Encoding.Unicode.GetString(ce, 0, ce.Length)).Root);

            if (tmpl.Template != null)
                ShowPlugin(tmpl, false);
        }
        #endregion

        #region IPlugin Members

        /// <summary>
        /// Initializes the specified XML data.
        /// </summary>
        /// <param name="xmlData">The XML data.</param>
        /// <param name="objectData">The string data.</param>
        public void Initialize(string xmlData, string objectData)
        {
            // Before the first Loaded event, objectData is only stored and UserControl_Loaded
            // parses it later; after loading it is parsed at once, and empty data leaves the
            // content as it is.
            if (!_isLoaded)
            {
                _dataToLoad = objectData;
            }
            else
            {
                if (!string.IsNullOrEmpty(objectData))
                {
                    XDocument doc = XDocument.Parse(objectData);
                    LoadValue(doc.Root);
                }
            }
        }

        /// <summary>
        /// Occurs when a key is pressed.
        /// </summary>
        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Determines whether this wizard this instance can finish.
        /// </summary>
        /// <param name="showMessage">if set to <c>true</c> [show message].</param>
        /// <returns>
        /// 	<c>true</c> if this wizard this instance can finish; otherwise, <c>false</c>.
        /// </returns>
        public bool CanFinish(bool showMessage)
        {
            // A name is required only when a save option is checked or the user typed a name. A
            // typed name must also pass name validation, so a blank name with no save option
            // returns true, while "a b" under a rule that rejects spaces returns false.
            var noName = string.IsNullOrEmpty(FunctionNameText.Text.Trim());
            if (SaveDatafield.IsChecked.Value || SaveFunction.IsChecked.Value || !noName)
            {
                if (noName)
                {
                    if (showMessage)
                        MainPage.ShowMessage(General.Resources.Expression_NameEmpty, false);
                    return false;
                }

                if (!MVCBaseObject.HasValidValue(ValidationTypes.Name, FunctionNameText.Text))
                {
                    if (showMessage)
                        MainPage.ShowMessage(string.Format(General.Resources.Expression_InvalidCharsInName, MVCBaseObject.SimpleInvalidCharacters), false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the HTML.
        /// </summary>
        /// <returns></returns>
        public string GetPreviewHtml()
        {
            return GetResultXml(true);
        }

        /// <summary>
        /// Gets the HTML.
        /// </summary>
        /// <returns></returns>
        public string GetHtml()
        {
            return GetResultXml();
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            return GetText(false);
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="pureText">if set to <c>true</c> line breaks are replaced by "#;#", customized controls with no text are replaced by "#nc#" and controls with texts are replaced by the text</param>
        /// <returns></returns>
        public string GetText(bool pureText)
        {
            // In design-time mode the result is the design time value. Otherwise every block of
            // the document is turned into text through the three-argument ProcessTextElement, with
            // fixForHtmlPreview set, so chips come out as their template title when pureText is
            // true and as an inline HTML span when it is false. Text stored by SetValue before
            // loading is returned unchanged.
            if (RequiresDesigTimeValue)
            {
                if (!_isLoaded && _hasSetTextValue)
                    return _textToSet;
                else
                    return GetDesigntimeValue();
            }
            else
            {
                if (!_isLoaded && _hasSetTextValue)
                    return _textToSet;

                StringBuilder sb = new StringBuilder();

                foreach (C1TextElement element in Expression.Document.Children)
                {
                    sb.Append(ProcessTextElement(element, true, pureText));
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// Builds a string meant for evaluation. Pending text from SetValue before loading is
        /// returned as it is; otherwise each block goes through ProcessEvalText.
        /// </summary>
        public string GetEvalText()
        {
            if (!_isLoaded && _hasSetTextValue)
                return _textToSet;

            StringBuilder sb = new StringBuilder();

            foreach (C1TextElement element in Expression.Document.Children)
            {
                sb.Append(ProcessEvalText(element));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Run text is quoted according to _expressionType. Numeric, boolean and date-time types
        /// keep it bare, string types wrap it in double quotes (run abc gives "abc"), and for any
        /// other type the run is left out. Chips add their field's GetEvalText.
        /// </summary>
        private string ProcessEvalText(C1TextElement element)
        {
            StringBuilder sb = new StringBuilder();

            foreach (C1TextElement child in element.Children)
            {
                if (child is C1Run)
                {
                    var item = child as C1Run;
                    if (!string.IsNullOrEmpty(item.Text))
                    {
                        if (_expressionType.IsNumeric())
                        {
                            sb.Append(item.Text);
                        }
                        else if (_expressionType.IsBoolean())
                        {
                            sb.Append(item.Text);
                        }
                        else if (_expressionType.IsDateTime())
                        {
                            sb.Append(item.Text);
                        }
                        else if (_expressionType.IsString())
                        {
                            sb.Append("\"" + item.Text + "\"");
                        }
                    }
                }
                else if (child is C1Inline)
                {
                    // The chip's field is rebuilt from the hidden TextBlock at Children[1] of the
                    // chip grid.
                    var ce = Convert.FromBase64String(((((child as C1InlineUIContainer).Child as Grid).Children[1]) as TextBlock).Text);
                    ExpressionField ef = new ExpressionField(XDocument.Parse(System.Text.Encoding.Unicode.GetString(ce, 0, ce.Length)).Root);
                    sb.Append(ef.GetEvalText());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the expression XML.
        /// </summary>
        /// <returns></returns>
        public string GetResultXml()
        {
            return GetResultXml(false);
        }

        /// <summary>
        /// Gets the expression XML.
        /// </summary>
        /// <param name="fixForHtmlPreview">if set to <c>true</c> [fix for HTML preview].</param>
        /// <returns></returns>
        public string GetResultXml(bool fixForHtmlPreview)
        {
            // The saving form wraps the content in an Expression element whose attributes come
            // from bool.ToString ("True"/"False"), which LoadValue reads back with Boolean.Parse,
            // followed by a Default element holding DesignTimeValue. Each block is then serialized
            // through ProcessTextElement in XML mode. The preview form emits only the HTML
            // fragments.
            StringBuilder sb = new StringBuilder();
            if (!fixForHtmlPreview)
            {
                // Simple is true only in simple mode without a rich text controller. Example of
                // the result: Simple="True" Name="Total" ReturnType="System.Int32"
                // RichText="False" MailTemplate="False".
                sb.Append("<Expression Simple=\"" + (_isSimpleExpressions && _richTextController == null).ToString() + "\" Name=\"" + FunctionNameText.Text + "\" ReturnType=\"" + _returnType + "\" RichText=\"" + (_richTextController != null).ToString() + "\" MailTemplate=\"" + _hasLoadedHtmlTemplate.ToString() + "\">");

                sb.Append("<Default xml:space=\"preserve\"><![CDATA[" + DesignTimeValue + "]]></Default>");

                foreach (C1TextElement element in Expression.Document.Children)
                {
                    sb.Append(ProcessTextElement(element, fixForHtmlPreview));
                }

                sb.Append("</Expression>");
            }
            else
            {
                foreach (C1TextElement element in Expression.Document.Children)
                {
                    sb.Append(ProcessTextElement(element, fixForHtmlPreview));
                }
            }
            

            // After a successful save to a data field, the expression is returned wrapped in
            // inline-function XML; this also applies to the preview form.
            if(!string.IsNullOrEmpty(_saveToDataFieldXml))
            {
                return WrapIntoDataFieldXml(sb.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Turns the expression into inline-function XML built from the pipe-separated ExtraData of
        /// the saved data-field XML. Segments 0 to 4 are fixed details, the last segment is the
        /// image name, and the segments between them are parameter descriptors. It also replaces
        /// the context template or destination template and the plugin data, so each call has side
        /// effects on those fields as well as returning the XML.
        /// </summary>
        private string WrapIntoDataFieldXml(string thisXml)
        {
            XDocument savedXmlInfo = XDocument.Parse(_saveToDataFieldXml);
            string[] extraInfo = savedXmlInfo.Root.Element("ExtraData").Value.Split(new char[1] { '|' });

            //The extra info xml element has the following format
            //0 - Internal Name
            //1 - Original Function Name
            //2 - Original Return Type
            //3 - Description
            //4 - Assembly
            //Parameters: Name$%Type$%Description$%False|Name$%Type$%Description$%True
            //numberOfOriginalParameters$%Image Name

            string templateInternalName = extraInfo[0];
            // The function name comes from the name box, not from the saved XML.
            string functionName = FunctionNameText.Text;
            string originalTemplateName = extraInfo[1];
            
            // Anything from the first parenthesis on is dropped, so "Update Data Field(Data Field,
            // Value)" gives "Update Data Field".
            if (originalTemplateName.IndexOf('(') > -1)
                originalTemplateName = originalTemplateName.Substring(0, originalTemplateName.IndexOf('('));
            
            string templateResultType = _returnType;
            string templateDescription = extraInfo[3];

            string templateAssembly = extraInfo[4];

            // The image name is always the last segment, whatever number of parameters comes
            // before it.
            string imageName = extraInfo[extraInfo.Length - 1];

            // Built from segments 5 up to the second-to-last segment; for 8 segments, segments 5
            // and 6 become parameters and segment 7 is the image. At least two parameters are
            // needed, because the code below uses parameters[0] and parameters[1].
            List <InlineFunctionsParameter> parameters = new List<InlineFunctionsParameter>();
            InlineFunctions data = new InlineFunctions();

            //Load past existing parameters and add a new parameter for the new expression...
            for (int i = 5; i < extraInfo.Length - 1; i++)
            {
                // Each descriptor splits on "$%" into name, type, description and an optional
                // flag, which bool.Parse reads.
                string[] paramDetails = extraInfo[i].Split(new string[] { "$%" }, StringSplitOptions.RemoveEmptyEntries);
                string newname = paramDetails[0];
                string newtype = paramDetails[1];
                string newDescription = paramDetails[2];
                string newOptional = paramDetails[3];

                InlineFunctionsParameter tempParam = new InlineFunctionsParameter(data, newname, newtype, newDescription, bool.Parse(newOptional));
                parameters.Add(tempParam);
            }

            // Recorded for GetResultDisplayText.
            _wrappedFunctionName = functionName;

            StringBuilder sb = new StringBuilder();

            //Create the inline function formatted xml 
            sb.Append("<InlineFunction>");
            sb.Append("<InternalName>" + templateInternalName + "</InternalName>");
            sb.Append("<ImageName>" + imageName + "</ImageName>");
            sb.Append("<Name><![CDATA[" + functionName + "]]></Name>");
            sb.Append("<Type>" + templateResultType + "</Type>");
            sb.Append("<CustType><![CDATA[false]]></CustType>");
            sb.Append("<CustName><![CDATA[true]]></CustName>");
            sb.Append("<OrigName><![CDATA[" + originalTemplateName + "]]></OrigName>");
            sb.Append("<Description><![CDATA[" + templateDescription + "]]></Description>");
            sb.Append("<Assembly>" + templateAssembly + "</Assembly>");
            sb.Append("<Parameters>");

            //Loop thorugh all the parameters and add their details to the function
            parameters[0].EmbedDatafieldParameter(_dataFieldName, _dataFieldType);
            // Before this step, the first parameter is filled with the data field the host saved
            // (_dataFieldName and _dataFieldType). Here the second parameter receives this
            // expression as a dropped object carrying thisXml and the plugin's init data; its drag
            // data comes from the context template when there is one, otherwise from the
            // destination template.
            if (_contextRuleTemplate != null)
            {
                parameters[1].EmbedDroppedObject(false, FunctionNameText.Text, "Expression", _contextRuleTemplate.GetHtmlDragData(), "ExpressionBuild16.png", thisXml, _pluginData.InitData);
            }
            else
            {
                parameters[1].EmbedDroppedObject(false, FunctionNameText.Text, "Expression", _destinationTemplate.Data, "ExpressionBuild16.png", thisXml, _pluginData.InitData);
            }


            foreach (InlineFunctionsParameter inlineFunctionParameter in parameters)
            {
                sb.Append(inlineFunctionParameter.GetXml());
            }
            sb.Append("</Parameters>");
            sb.Append("</InlineFunction>");
            //End of generating the function

            //Recreate the CONTEXT of the element with the new expression XML embedded
            if (_contextRuleTemplate != null)
            {
                // The context template is rewritten in place to the inline-functions context with
                // the saved data-field XML. Without a context template, a new destination template
                // is built from a rule template of that same XML.
                _contextRuleTemplate.ReplaceXml("InlineFunctions", imageName, _saveToDataFieldXml);
            }
            else
            {
                ContextRuleTemplate tempRuleTemplate = new ContextRuleTemplate("InlineFunctions", _destinationTemplate.ImageName, _saveToDataFieldXml);
                _destinationTemplate = new DestinationTemplate(tempRuleTemplate);
            }

            //recreate the PLUGIN data...
            string updateParametersDetails = "UpdateDataField|Update Data Field(Data Field, Value)|System.Object|Update the process data field with the provided value.|SourceCode.Workflow.Functions.DataFunctions.Context, SourceCode.Workflow.Functions.DataFunctions, Version=1.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Data Field$%SourceCode.Framework.Data.RuntimeData`1[System.Object]$%The process data field to update.$%False|Value$%SourceCode.Framework.Data.RuntimeData`1[System.Object]$%The value to update the data field with.$%False|Functions/ContextUpdateDataField.png";
            // The fixed descriptor follows the same pipe layout as ExtraData: internal name,
            // display name with its parameters, return type, description, assembly, two parameter
            // descriptors, and image name. The plugin data is pointed at it together with the
            // current template XML and image.
            if (_contextRuleTemplate != null)
                _pluginData.ReplaceXml(_contextRuleTemplate.PluginXml, updateParametersDetails, _contextRuleTemplate.Xml, _contextRuleTemplate.ImageName);
            //End of recreation of Context Info...

            if (_contextRuleTemplate != null)
            {
                // Without a context template, the plugin data takes its plugin XML, template XML
                // and image from the destination template rebuilt above.
                _pluginData.ReplaceXml(_contextRuleTemplate.PluginXml, updateParametersDetails, _contextRuleTemplate.Xml, _contextRuleTemplate.ImageName);
            }
            else
            {
                _pluginData.ReplaceXml(_destinationTemplate.Plugin.PluginXml, updateParametersDetails, _destinationTemplate.Xml, _destinationTemplate.ImageName);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the expression XML with the dropped objects preserved.
        /// </summary>
        /// <returns></returns>
        public string GetTextWithDroppedObjects()
        {
            // Like GetResultXml but without the Default element or data-field wrapping.
            // ProcessTextElement runs with returnTextOnly and preserveDroppedObjects set, so runs
            // become plain Text elements without formatting and chips become their field XML.
            StringBuilder sb = new StringBuilder();

            sb.Append("<Expression Simple=\"" + (_isSimpleExpressions && _richTextController == null).ToString() + "\" Name=\"" + FunctionNameText.Text + "\" ReturnType=\"" + _returnType + "\" RichText=\"" + (_richTextController != null).ToString() + "\" MailTemplate=\"" + _hasLoadedHtmlTemplate.ToString() + "\">");

            foreach (C1TextElement element in Expression.Document.Children)
            {
                sb.Append(ProcessTextElement(element, true, false, false, true));
            }

            sb.Append("</Expression>");

            return sb.ToString();
        }

        /// <summary>
        /// Gets the text that needs to be displayed on the expression button.
        /// </summary>
        /// <returns></returns>
        public string GetResultDisplayText()
        {
            // While saving to a data field, this returns the wrapped function name, which stays
            // empty until GetResultXml has done the wrapping.
            if (SaveDatafield.IsChecked.Value)
            {
                return _wrappedFunctionName;
            }
            else
            {
                return FunctionNameText.Text;
            }
        }

        /// <summary>
        /// Gets the result return type.
        /// </summary>
        /// <returns></returns>
        public string GetResultReturnType()
        {
            return _returnType;
        }

        private string ProcessTextElement(C1TextElement element, bool fixForHtmlPreview)
        {
            return ProcessTextElement(element, false, fixForHtmlPreview, false, false);
        }

        private string ProcessTextElement(C1TextElement element, bool fixForHtmlPreview, bool pureText)
        {
            return ProcessTextElement(element, false, fixForHtmlPreview, pureText, false);
        }
        
        /// <summary>
        /// Serializes one block. In text mode (returnTextOnly or fixForHtmlPreview), runs give
        /// their text, spans give their runs' text, and chips give their title or an HTML span;
        /// with preserveDroppedObjects set, runs become Text elements and chips their field XML. In
        /// XML mode, runs go through ProcessC1Run and chips give their field XML. In text mode with
        /// neither fixForHtmlPreview nor preserveDroppedObjects, inline elements are skipped and
        /// only run text remains.
        /// </summary>
        private string ProcessTextElement(C1TextElement element, bool returnTextOnly, bool fixForHtmlPreview, bool pureText, bool preserveDroppedObjects)
        {
            StringBuilder sb = new StringBuilder();

            if (returnTextOnly || fixForHtmlPreview)
            {
                foreach (C1TextElement child in element.Children)
                {
                    if (child is C1Run)
                    {
                        // Preserved runs go through ProcessC1Run, which writes them as plain Text
                        // elements because preserveDroppedObjects is passed on.
                        if (preserveDroppedObjects)
                        {
                            ProcessC1Run(child as C1Run, ref sb, preserveDroppedObjects);
                        }
                        else
                        {
                            var item = child as C1Run;
                            if (!string.IsNullOrEmpty(item.Text))
                            {
                            sb.Append(item.Text);
                        }
                        }
                    }
                    else if (child is C1Inline && (fixForHtmlPreview || preserveDroppedObjects))
                    {
                        // Dropped objects are kept as field XML here as well, so
                        // GetTextWithDroppedObjects can be loaded back through LoadValue.
                        if (preserveDroppedObjects)
                        {
                            if(child is C1Span)
                            {
                                foreach(C1Inline inline in (child as C1Span).Inlines)
                                {
                                    if(inline is C1Run)
                                    {
                                        ProcessC1Run(inline as C1Run, ref sb, preserveDroppedObjects);
                                    }
                                }
                            }
                            else if (child is C1InlineUIContainer)
                            {
                                var chunk = Convert.FromBase64String(((((child as C1InlineUIContainer).Child as Grid).Children[1]) as TextBlock).Text);
                                ExpressionField ef = new ExpressionField(XDocument.Parse(System.Text.Encoding.Unicode.GetString(chunk, 0, chunk.Length)).Root);
                                sb.Append(ef.GetXml());
                            }
                        }
                        else if (child is C1Span)
                        {
                            // A formatted span gives the text of its runs.
                            foreach (C1Inline inline in (child as C1Span).Inlines)
                            {
                                if (inline is C1Run)
                                {
                                    sb.Append((inline as C1Run).Text);
                                }
                            }
                        }
                        else if (child is C1InlineUIContainer)
                        {

                            // The chip's field is decoded from the hidden TextBlock at Children[1]
                            // of the chip grid.
                            var chunk = Convert.FromBase64String(((((child as C1InlineUIContainer).Child as Grid).Children[1]) as TextBlock).Text);
                            ExpressionField ef = new ExpressionField(XDocument.Parse(System.Text.Encoding.Unicode.GetString(chunk, 0, chunk.Length)).Root);

                            // pureText gives the template title, so a chip reads as its plain name
                            // inside the text.
                            if(pureText)
                            {
                                sb.Append(ef.Template.Title);
                            }
                            else
                            {
                                // The preview draws each chip as a green bordered span using
                                // _defaultFontSize in pixels; the default 11 gives "font-size:
                                // 11px".
                                sb.Append("<span style=\"margin: 2px; border: 1px solid #000000; padding: 4px; font-family: Verdana; font-size: " + _defaultFontSize.ToString() + "px; background-color: #80BF1C; color: White;\">" + ef.Text + "</span>");
                            }
                        }
                    }
                }
            }
            else
            {
                // XML mode is what GetResultXml uses for saving; LoadValue reads this output back.
                foreach (C1TextElement child in element.Children)
                {
                    if (child is C1Run)
                    {
                        ProcessC1Run(child as C1Run, ref sb);
                    }
                    else if (child is C1Inline)
                    {
                        if (child is C1Span)
                        {
                            foreach (C1Inline inline in (child as C1Span).Inlines)
                            {
                                if (inline is C1Run)
                                {
                                    ProcessC1Run(inline as C1Run, ref sb);
                                }
                            }
                        }
                        else if (child is C1InlineUIContainer)
                        {
                            // The chip's whole field XML is embedded, and LoadValue rebuilds the
                            // chip from any non-Text element.
                            var chunk = Convert.FromBase64String(((((child as C1InlineUIContainer).Child as Grid).Children[1]) as TextBlock).Text);
                            ExpressionField ef = new ExpressionField(XDocument.Parse(System.Text.Encoding.Unicode.GetString(chunk, 0, chunk.Length)).Root);
                            sb.Append(ef.GetXml());
                        }
                    }
                }
            }

            return sb.ToString();
        }

        private void ProcessC1Run(C1Run run, ref StringBuilder stringBuilder)
        {
            ProcessC1Run(run, ref stringBuilder, false);
        }

        /// <summary>
        /// Empty runs write nothing. Runs become plain Text elements when dropped objects are
        /// preserved, in simple mode without a controller, or whenever there is no controller; only
        /// with a rich text controller are font, size, style, weight, colours and underline written
        /// as attributes. Text is placed in CDATA with xml:space="preserve" so that spaces survive
        /// the round trip.
        /// </summary>
        private void ProcessC1Run(C1Run run, ref StringBuilder stringBuilder, bool preserveDroppedObjects)
        {
            var item = run as C1Run;
            if (!string.IsNullOrEmpty(item.Text))
            {
                // A missing brush becomes transparent black, and any colour with alpha 0 is
                // written as an empty attribute, which LoadValue reads as "no brush".
                Color color = item.Foreground != null ? ((SolidColorBrush)item.Foreground).Color : Color.FromArgb(0, 0, 0, 0);
                Color background = item.Background != null ? ((SolidColorBrush)item.Background).Color : Color.FromArgb(0, 0, 0, 0);
                if (preserveDroppedObjects || (_isSimpleExpressions && _richTextController == null))
                {
                    stringBuilder.Append("<Text xml:space=\"preserve\"><![CDATA[" + (_trimSpaces ? run.Text.Trim() : run.Text) + "]]></Text>");
                }
                else
                {

                    if (_richTextController == null)
                    {
                        stringBuilder.Append("<Text xml:space=\"preserve\"><![CDATA[" + (_trimSpaces ? run.Text.Trim() : run.Text) + "]]></Text>");
                        return;
                    }

                    // Colours are written as "R,G,B" (red gives "255,0,0") and underline as
                    // "true"/"false"; LoadValue parses both back.
                    stringBuilder.Append("<Text xml:space=\"preserve\" FontName=\"" + item.FontFamily.Source + "\" FontSize=\"" + item.FontSize + "\" FontStyle=\"" + item.FontStyle.ToString() + "\" FontWeight=\"" + item.FontWeight.ToString() + "\" FontColor=\"" + (color.A != 0 ? color.R + "," + color.G + "," + color.B : "") + "\" Background=\"" + (background.A != 0 ? background.R + "," + background.G + "," + background.B : "") + "\" Underline=\"" + ((item.TextDecorations != null && item.TextDecorations == C1TextDecorations.Underline) ? "true" : "false") + "\">");
                    stringBuilder.Append("<![CDATA[" + (_trimSpaces ? run.Text.Trim() : run.Text) + "]]>");
                    stringBuilder.Append("</Text>");
                }
            }
        }
        /// <summary>
        /// Loads the HTML template.
        /// </summary>
        /// <param name="html">The HTML.</param>
        public void LoadHtmlTemplate(string html)
        {
            // Sets the flag so that later results carry MailTemplate="True", then replaces the
            // box's content with the given HTML through the Html property.
            _hasLoadedHtmlTemplate = true;
            Expression.SelectAll();
            Expression.Html = html;
        }

        /// <summary>
        /// Gets or sets the has loaded HTML template.
        /// </summary>
        /// <value>The has loaded HTML template.</value>
        public bool HasLoadedHtmlTemplate
        {
            get
            {
                return _hasLoadedHtmlTemplate;
            }
            set
            {
                _hasLoadedHtmlTemplate = value;
            }
        }

        private void LoadValue(string text, bool isHtml)
        {
            // isHtml means the text is expression XML, parsed with whitespace preserved. Otherwise
            // the box is cleared and the text inserted at the selection, which after Clear is the
            // whole document.
            if (isHtml)
            {
                XDocument doc = XDocument.Parse(text, LoadOptions.PreserveWhitespace);
                LoadValue(doc.Root);
            }
            else
            {
                // Clear resets formatting before clearing, so the plain text arrives unformatted.
                this.Clear();
                Expression.Selection.Text = text;
                // The XML path raises ContentLoaded from LoadValue(XElement), so each path raises
                // it once.
                if (ContentLoaded != null)
                    ContentLoaded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Formatting is reset on the whole selection before the text is cleared, so text typed
            // afterwards starts in Verdana at the default size with the TextFontColor resource,
            // left aligned.
            Expression.SelectAll();
            Expression.Selection.FontFamily = new FontFamily("Verdana");
            Expression.Selection.FontSize = _defaultFontSize;
            Expression.Selection.TextDecorations = null;
            Expression.Selection.Foreground = (SolidColorBrush)Resources["TextFontColor"];
            Expression.Selection.InlineBackground = null;
            Expression.Selection.FontStyle = FontStyles.Normal;
            Expression.Selection.FontWeight = FontWeights.Normal;
            Expression.Selection.TextAlignment = C1.Silverlight.RichTextBox.Documents.C1TextAlignment.Left;
            Expression.Selection.Text = "";
        }

        /// <summary>
        /// Rebuilds the first paragraph from expression XML. The Simple attribute must be present;
        /// MailTemplate and Name are optional; Default fills the design-time box. Text elements
        /// become runs and every other element becomes a chip. Only the first paragraph is cleared
        /// and refilled.
        /// </summary>
        private void LoadValue(XElement element)
        {
            bool isSimple = Boolean.Parse(element.Attribute("Simple").Value);
            _hasLoadedHtmlTemplate = element.Attribute("MailTemplate") != null ? Boolean.Parse(element.Attribute("MailTemplate").Value) : false;
            FunctionNameText.Text = element.Attribute("Name") != null ? element.Attribute("Name").Value : string.Empty;
            if (element.Element("Default") != null)
            {
                DesignTimeValueTextBox.Text = element.Element("Default").Value;
            }
            var paragraph = ((Expression.Document.Children[0] as C1Paragraph));
            paragraph.Children.Clear();

            var noChildAdded = true;

            if (element.Elements().Count() > 0)
            {
                foreach (XElement child in element.Elements())
                {
                    // Default was already copied into the design-time box, so it adds no content
                    // and does not count as a child.
                    if (child.Name == "Default")
                    {
                        continue;
                    }
                    noChildAdded = false;

                    if (child.Name == "Text")
                    {
                        C1Run run = null;

                        // A Text element becomes a plain run in simple mode, when it has no
                        // attributes, or when its only attribute is xml:space. Otherwise it must
                        // carry all of FontName, FontSize, FontStyle, FontWeight, FontColor,
                        // Background and Underline.
                        if ((isSimple == true) || (child.Attributes().Count() == 0) || ((child.Attributes().Count() == 1) && (child.Attributes().FirstOrDefault().ToString().Equals("xml:space=\"preserve\""))))
                        {
                            run = new C1Run() { Text = child.Value };
                        }
                        else
                        {
                            // "255,0,0" splits into three bytes and gives opaque red; an empty
                            // value gives no brush, so the run keeps the inherited colour.
                            string[] color = !string.IsNullOrEmpty(child.Attribute("FontColor").Value) ? child.Attribute("FontColor").Value.Split(new char[3] { ',', ',', ',' }) : null;
                            string[] background = !string.IsNullOrEmpty(child.Attribute("Background").Value) ? child.Attribute("Background").Value.Split(new char[3] { ',', ',', ',' }) : null;
                            // Only "Italic" and "Bold" are recognized, matching what
                            // FontStyle.ToString and FontWeight.ToString produced when the run was
                            // saved; any other value becomes Normal.
                            run = new C1Run()
                            {
                                FontFamily = new FontFamily(child.Attribute("FontName").Value),
                                FontSize = Double.Parse(child.Attribute("FontSize").Value),
                                FontStyle = child.Attribute("FontStyle").Value == "Italic" ? FontStyles.Italic : FontStyles.Normal,
                                FontWeight = child.Attribute("FontWeight").Value == "Bold" ? FontWeights.Bold : FontWeights.Normal,
                                Foreground = color != null ? new SolidColorBrush(Color.FromArgb(255, byte.Parse(color[0]), byte.Parse(color[1]), byte.Parse(color[2]))) : null,
                                Background = background != null ? new SolidColorBrush(Color.FromArgb(255, byte.Parse(background[0]), byte.Parse(background[1]), byte.Parse(background[2]))) : null,
                                TextDecorations = Boolean.Parse(child.Attribute("Underline").Value) ? C1TextDecorations.Underline : null,

                                Text = child.Value
                            };
                        }

                        paragraph.Children.Add(run);
                    }
                    else
                    {
                        // Any element other than Text or Default is treated as ExpressionField XML
                        // and shown as a chip.
                        ExpressionField field = new ExpressionField(child);
                        paragraph.Children.Add(CreateInline(field));
                    }
                }
            }

            // An expression with no content still gets one empty run, so the paragraph always has
            // a place for the caret.
            if (noChildAdded)
            {
                C1Run run = new C1Run() { Text = "" };
                paragraph.Children.Add(run);
            }

            // Chips are bracketed, padded and spaced before ContentLoaded, so handlers see the
            // final layout.
            EnsureLastElement();

            if (ContentLoaded != null)
                ContentLoaded(this, EventArgs.Empty);
        }

        private void EnsureLastElement()
        {
            EnsureLastElement(false);
        }

        /// <summary>
        /// Makes sure the paragraph does not start or end with a chip by inserting empty Verdana
        /// runs there, so the caret can be placed before the first chip and after the last one. The
        /// quick check, used while editing, only fixes the end and skips the padding and spacing
        /// passes. The guard flag stops calls made from inside this method.
        /// </summary>
        private void EnsureLastElement(bool quickCheck)
        {
            if (_isEnsuringLastElement)
                return;

            _isEnsuringLastElement = true;
            
            if ((Expression != null) && (Expression.Document.Children.Count > 0) && Expression.Document.Children[0] is C1Paragraph)
            {
                var paragraph = (Expression.Document.Children[0] as C1Paragraph);
                if (paragraph.Children.Count > 0)
                {

                    // The start run is skipped in the quick check, which TextChanged uses after
                    // deletions.
                    if ((!quickCheck) && paragraph.Children[0] is C1InlineUIContainer)
                    {
                        C1Run run = new C1Run()
                        {
                            FontFamily = new FontFamily("Verdana"),
                            FontSize = _defaultFontSize,
                            Text = ""
                        };
                        paragraph.Children.Insert(0, run);
                    }

                    if (paragraph.Children[paragraph.Children.Count - 1] is C1InlineUIContainer)
                    {
                        C1Run run = new C1Run()
                        {
                            FontFamily = new FontFamily("Verdana"),
                            FontSize = _defaultFontSize,
                            Text = ""
                        };
                        paragraph.Children.Add(run);
                    }


                    // Padding and spacing run only in the full check, because each rebuilds or
                    // inserts elements across the paragraph.
                    if (!quickCheck)
                    {
                        EnsurePaddings();
                        EnsureDroppedObjectSpaces();
                    }
                }


            }

            _isEnsuringLastElement = false;
        }

        /// <summary>
        /// Inserts a single-space run between any two adjacent children that are not runs. For
        /// example [run, chipA, chipB, run] becomes [run, chipA, " ", chipB, run]. After one insert
        /// the loop stops, because changing the collection would break the enumeration, and the
        /// method starts again by recursion, fixing one pair per pass.
        /// </summary>
        private void EnsureDroppedObjectSpaces()
        {
            if (Expression != null)
            {
                foreach (C1TextElement element in Expression.Document.Children)
                {
                    if (element is C1Paragraph)
                    {
                        C1TextElement previousElement = null;
                        foreach (C1TextElement child in (element as C1Paragraph).Children)
                        {
                            if (child is C1Run)
                            {
                                previousElement = null;
                            }
                            else
                            {
                                // previousElement is set only while the previous child was also a
                                // non-run, so any run between two chips resets it.
                                if (previousElement != null)
                                {
                                    C1Run run = new C1Run()
                                    {
                                        FontFamily = new FontFamily("Verdana"),
                                        FontSize = _defaultFontSize,
                                        Text = " "
                                    };
                                    (element as C1Paragraph).Children.Insert((element as C1Paragraph).Children.IndexOf(child), run);
                                    previousElement = null;
                                    EnsureDroppedObjectSpaces();
                                    break;
                                }

                                previousElement = child;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Browser Properties

        /// <summary>
        /// Gets the help id, or -1 if this context browser does not have a help.
        /// </summary>
        /// <value></value>
        public int HelpId
        {
            get { return 10162; }
        }

        /// <summary>
        /// Gets the context browser type, this is a name in the property "ContextBrowserType" in the Coach Bus xml
        /// Possible values: "Expression", "MailTo", "Condition", "Process", "Activity"
        /// </summary>
        /// <value>The context browser type.</value>
        public string ContextBrowserType
        {
            get { return "Expression"; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance requires context browser.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance requires context browser; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresContextBrowser
        {
            get { return true; }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {

            // Detaches Expression's handlers, removes the rich text box from LayoutRoot and drops
            // references. Exceptions are swallowed. Afterwards Expression is null, so members that
            // use it must not be called; IsDisposed, UserControl_Loaded and HideSaving check the
            // flag.
            try
            {
                // Set first, so that UserControl_Loaded and HideSaving see the disposal even if a
                // later step throws.
                _isDisposed = true;

                if (_richTextController != null)
                {
                    // Unsubscribing with a new delegate works because delegates with the same
                    // target and method compare equal; the subscription exists only when
                    // EnableRichTextBox set a controller.
                    Expression.SelectionChanged -= new EventHandler(Expression_SelectionChanged);
                }

                _richTextController = null;

                Expression.LostFocus -= new System.Windows.RoutedEventHandler(Expression_LostFocus);
                Expression.GotFocus -= new System.Windows.RoutedEventHandler(Expression_GotFocus);

                _isDisposing = true;
                _currentPluginCanvas = null;
                _operatorAssociations = null;
                _pluginExpressionObject = null;
                _tempInsertField = null;
                _wizardContainer = null; //dispose the wizard container !!

                // The box is taken out of the visual tree before the field is nulled.
                LayoutRoot.Children.Remove(Expression);

                this.Expression = null;

                _contextRuleTemplate = null;
                _destinationTemplate = null;
                _pluginData = null;
                dragData = null;
            }
            catch
            { }
        }
        #endregion

        #region Button Handlers

        private void Ampersand_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("&");
        }

        private void Plus_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("+");
        }

        private void Minus_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("-");
        }

        private void Divide_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("/");
        }

        private void Multiply_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("*");
        }

        private void Equal_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("=");
        }

        private void NotEqual_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("<>");
        }

        private void GreaterThan_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition(">");
        }

        private void LessThan_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("<");
        }

        private void GreaterThanOrEqual_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition(">=");
        }

        private void LessThanOrEqual_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("<=");
        }

        private void And_Click(object sender, RoutedEventArgs e)
        {
            // The lowercase word still matches the "AND" entry because the match ignores case.
            InsertAtCurrentPosition("and");
        }

        private void Or_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("or");
        }

        private void Xor_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("xor");
        }

        private void Not_Click(object sender, RoutedEventArgs e)
        {
            InsertAtCurrentPosition("not");
        }

        /// <summary>
        /// Inserts a space and steps back in front of it, then inserts "(" and ")" chips and moves
        /// the caret back one place. Starting at caret 5, the "(" chip goes in at 5 (caret moves to
        /// 6), the ")" chip at 6 (caret moves to 7), and the final step puts the caret at 6,
        /// between the brackets, with the space after ")".
        /// </summary>
        private void Group_Click(object sender, RoutedEventArgs e)
        {
            Expression.SelectionLength = 0;
            Expression.SelectedText = " ";
            Expression.SelectionLength = 0;
            Expression.SelectionStart--;
            Expression.SelectionLength = 0;
            InsertAtCurrentPosition("(");
            InsertAtCurrentPosition(")");
            Expression.SelectionStart--;
        }


        private void InsertAtCurrentPosition(string textToInsert)
        {
            InsertAtCurrentPosition(textToInsert, true);
        }

        /// <summary>
        /// Inserts an operator chip at the end of the selection when the text matches an entry,
        /// then focuses the box, brackets the chips, and moves the caret one place so it lands
        /// after the one-position chip. Text that matches no entry inserts nothing, but the caret
        /// still moves.
        /// </summary>
        private void InsertAtCurrentPosition(string textToInsert, bool setSelectionStart)
        {
            foreach (OperatorCharacterAssociation association in _operatorAssociations)
            {
                if (association.Text.ToLower() == textToInsert.ToLower())
                {
                    C1.Silverlight.RichTextBox.EditExtensions.InsertInline((Expression.Selection.End), CreateInline(new ExpressionField(association.Operator, association.Text)));
                    break;
                }
            }
            // UpdateLayout runs before the caret moves, so that the inserted chip is counted in
            // Text.Length and SelectionStart.
            Expression.Focus();
            UpdateLayout();
            EnsureLastElement();

            // The caret moves only while it is before the end, so it never goes past the last
            // position.
            if (setSelectionStart && Expression.SelectionStart < Expression.Text.Length)
            {
                Expression.SelectionStart = Expression.SelectionStart + 1;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the type of the expression.
        /// </summary>
        /// <value>The type of the expression.</value>
        public string ExpressionType
        {
            get { return _expressionType; }
            set 
            {
                // Sets the declared type and the return type together; OnValidationFinished later
                // replaces _returnType with the type that validation reports.
                _expressionType = value;
                _returnType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating  whether the dragdrop vaidation should use the real expressiontype or use string as type
        /// </summary>
        /// <value>
        ///  true  <c>true</c> then the dragdrop will use string as expression type, else false
        /// </value>
        public bool TransverseDropValidation
        {
            get { return _transverseDropValidation; }
            set { _transverseDropValidation = value; }
        }
        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Called when an object is being dragged over the drop window.
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            // Returns this control when the drop would be accepted and null otherwise. The caret
            // follows the pointer, and the box is styled invalid when the pointer is inside it and
            // the types do not match. A disabled control accepts nothing.
            Expression.SelectionLength = 0;
            IDragDrop result = null;
            //if we are not enabled we do not allow dragdrop
            if (!this.IsEnabled)
            {
                return null;   
            }

            string expessionType = _expressionType;
            string dragDataType = null;

            // For template items the drag type is the template's Type. It becomes "date" when
            // ExtraData has more than eight pipe-separated segments (GetUpperBound above 7) and
            // segment 6 reads date, ignoring case.
            if (dragData is ContextRuleTemplate)
            {
                ContextRuleTemplate crt = dragData as ContextRuleTemplate;
                dragDataType = crt.Type;
                string[] extradata = crt.ExtraData.Split(new char[] { '|' });
                if( extradata.GetUpperBound(0) > 7 )
                {
                    if (string.Equals(extradata[6], "date", StringComparison.OrdinalIgnoreCase))
                    {
                        dragDataType = "date";
                    }
                }
            }

            // A local copy of the flag is used, so the swapped check below can allow any type for
            // a string without changing the field.
            var _extendedStringDragDropNow = _extendedStringDragDrop;
            // With swapped validation, the dragged item's type becomes the type that must be
            // satisfied and the expression's declared type becomes the one checked. When the
            // item's type is a string, anything passes.
            if (this.TransverseDropValidation)
            {
                string type = (dragData as ContextRuleTemplate).Type;
                expessionType = type;
                if (expessionType.IsString())
                    _extendedStringDragDropNow = true;
                dragDataType = _expressionType;
            }

            // Acceptance is decided only while the pointer is inside the box; outside it, the
            // result stays null and the style is left unchanged.
            var location = e.GetPosition(Expression);

            if (location.X > 0 && location.X < Expression.ActualWidth && location.Y > 0 && location.Y <= Expression.ActualHeight)
            {
                Expression.Focus();
                bool allowCompile = false;

                // Checked in this order: time, then the exact name "date", then date-time,
                // numeric, boolean and string; each also accepts an empty drag type and object
                // types. Time, date and date-time also accept "system.datetime", and strings also
                // accept anything when extended drag-drop is on. Another non-empty type needs an
                // object type on either side or a matching name. An empty expression type accepts
                // anything.
                if (expessionType.IsTime())
                {
                    if (dragDataType.IsTime() || string.IsNullOrEmpty(dragDataType) || dragDataType.IsObject() || string.Equals("system.datetime", dragDataType, StringComparison.OrdinalIgnoreCase))
                        allowCompile = true;
                }
                else if (string.Equals(expessionType, "date", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(dragDataType, "date", StringComparison.OrdinalIgnoreCase) || string.Equals(dragDataType, "system.datetime", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(dragDataType) || dragDataType.IsObject())
                        allowCompile = true;
                }
                else if (expessionType.IsDateTime())
                {
                    if (dragDataType.IsDateTime() || string.IsNullOrEmpty(dragDataType) || dragDataType.IsObject() || string.Equals("system.datetime", dragDataType, StringComparison.OrdinalIgnoreCase))
                        allowCompile = true;
                }
                else if (expessionType.IsNumeric())
                {
                    if (dragDataType.IsNumeric() || string.IsNullOrEmpty(dragDataType) || dragDataType.IsObject())
                        allowCompile = true;
                }
                else if (expessionType.IsBoolean())
                {
                    if (dragDataType.IsBoolean() || string.IsNullOrEmpty(dragDataType) || dragDataType.IsObject())
                        allowCompile = true;
                }
                else if (expessionType.IsString())
                {
                    if (_extendedStringDragDropNow || dragDataType.IsString() || string.IsNullOrEmpty(dragDataType) || dragDataType.IsObject())
                        allowCompile = true;
                }
                else if (!string.IsNullOrEmpty(expessionType))
                {
                    if (_expressionType.IsObject() || dragDataType.IsObject() || _expressionType == dragDataType || _expressionType == dragDataType.ToLower())
                        allowCompile = true;
                }
                else
                    allowCompile = true;

                if (allowCompile)
                {
                    result = this;
                    // The caret moves to the text offset under the pointer, so OnDrop inserts the
                    // item where the pointer is.
                    var textPointer = Expression.GetPositionFromPoint(location);
                    Expression.SelectionStart = textPointer.TextOffset;
                    Expression.SelectionLength = 0;
                    Expression.Style = this.Resources["RTBStyle"] as Style;
                }
                else
                {
                    // Expression_MouseLeave puts RTBStyle back once the pointer leaves.
                    Expression.Style = this.Resources["RTBStyleInvalid"] as Style;
                }
            }

            return result;
        }

        /// <summary>
        /// Called when the mouse leaves the control. Only the leftbutton down is specified.
        /// </summary>
        /// <param name="dragdata">The drag data.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Inserts a chip at the caret, records its position in _dropIndex so a cancelled plugin
        /// can delete it, and steps the caret past it.
        /// </summary>
        internal void AddExpressionField(ExpressionField expression)
        {
            _dropIndex = Expression.SelectionStart;
            C1.Silverlight.RichTextBox.EditExtensions.InsertInline((Expression.Selection.Start), CreateInline(expression));
            UpdateLayout();
            if (Expression.SelectionStart < Expression.Text.Length)
            {
                Expression.SelectionStart += 1;
            }
            if (string.IsNullOrEmpty(Expression.Selection.Text))
            {
                Expression.Selection.Text = "";
            }
        }

        /// <summary>
        /// Inserts text as a new run at the caret and records _dropIndex as AddExpressionField
        /// does.
        /// </summary>
        internal void AddText(string text)
        {
            _dropIndex = Expression.SelectionStart;
            C1.Silverlight.RichTextBox.EditExtensions.InsertInline((Expression.Selection.Start), new C1.Silverlight.RichTextBox.Documents.C1Run() { Text = text });
            UpdateLayout();
            if (Expression.SelectionStart < Expression.Text.Length)
            {
                Expression.SelectionStart += 1;
            }
            if (string.IsNullOrEmpty(Expression.Selection.Text))
            {
                Expression.Selection.Text = "";
            }
        }

        /// <summary>
        /// Called when an item is dragged from the workbench and dropped on the drop window.
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            // The order matters: the disabled check comes first, then dragData is stored, then
            // BeforeDrop is raised and may stop the drop. Only after that is the content cleared
            // for single-drop mode and the item inserted. Template items become chips, and
            // destination items replace or extend the content. DragDropped and bracketing finish
            // every drop that got past BeforeDrop.
            if(!_allowDragDrop)
            {
                MainPage.ShowMessage(_dragDropDisabledMessage, false);
                // Even a refused drop brackets the chips again.
                EnsureLastElement();
                return;
            }

            // Stored before BeforeDrop, so handlers such as DropInlineFunction can inspect the
            // dragged object.
            this.dragData = dragData;
            if(BeforeDrop != null)
            {
                BeforeDrop(this, EventArgs.Empty);
            }

            // This flag is not reset here, so the drop stops for as long as it stays set.
            if (dontContinueOnDrop)
                return;


            if (!_allowMultipleDrop)
                Clear();

            // An exact type comparison, so subclasses of ContextRuleTemplate fall through both
            // branches.
            if (dragData.GetType().Equals(typeof(SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate)))
            {
                if (!string.IsNullOrEmpty(Expression.Selection.Text))
                {
                    Expression.Selection.Text = "";
                }
                // Any selected text was removed first, so the chip replaces the selection.
                _tempInsertField = new ExpressionField(dragData as ContextRuleTemplate, (dragData as ContextRuleTemplate).Title);
                var tmpl = _tempInsertField;

                // Templates that have a plugin get plugin data built from their PluginXml and
                // ExtraData, which the plugin editor receives.
                if (!string.IsNullOrEmpty(tmpl.Template.PluginXml))
                {
                    tmpl.TemplatePluginData = new Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin(tmpl.Template.PluginXml, tmpl.Template.ExtraData, string.Empty, tmpl.Template.ImageName).GetXml();
                }

                // _dropIndex is recorded before insertion; OnPluginFinished deletes the position
                // here if the new chip's plugin is cancelled.
                _dropIndex = Expression.SelectionStart;
                C1.Silverlight.RichTextBox.EditExtensions.InsertInline((Expression.Selection.Start), CreateInline(tmpl));

                // If the caret did not move when the chip went in, the suffix is appended as a run
                // at the end of the first paragraph; otherwise it is inserted at the selection
                // end. The caret is set to caretPos plus suffix length minus one, and the step
                // below adds one, so for caretPos 4 and suffix ")" it ends at 5. Errors are
                // swallowed.
                string suffix = (dragData as ContextRuleTemplate).SuffixText;

                if (!string.IsNullOrEmpty(suffix))
                {
                    try
                    {
                        int caretPos = Expression.SelectionStart;
                        if (_dropIndex == caretPos)
                        {
                            Expression.Document.Children[0].Children.Add(new C1.Silverlight.RichTextBox.Documents.C1Run() { Text = suffix });
                        }
                        else
                        {
                            C1.Silverlight.RichTextBox.EditExtensions.InsertInline((Expression.Selection.End), new C1.Silverlight.RichTextBox.Documents.C1Run() { Text = suffix });
                        }
                        UpdateLayout();
                        Expression.SelectionStart = caretPos + suffix.Length - 1;
                    }
                    catch { }
                }
                try
                {
                    UpdateLayout();
                    if (Expression.SelectionStart < Expression.Text.Length)
                    {
                        Expression.SelectionStart += 1;
                    }
                }
                catch { }
                if (string.IsNullOrEmpty(Expression.Selection.Text))
                {
                    Expression.Selection.Text = "";
                }
                // The plugin opens as a new chip, so cancelling removes it, when the template has
                // plugin XML or when a required design time value is still empty. Otherwise the
                // chip only gets its tooltip, and even that is skipped while wrapping.
                if (!string.IsNullOrEmpty(tmpl.Template.PluginXml) || (_requiresDesigntimeValue && string.IsNullOrEmpty(_tempInsertField.DesigntimeValue)))
                {
                    ShowPlugin(tmpl, true);
                }
                else if (!doWrapping)
                {
                    // The tooltip goes on the chip's inner grid (Children[0] of the grid
                    // CreateDropGrid just stored), using the same rules as in CreateDropGrid.
                    var toolTip = tmpl.Tooltip;
                    if (ShowDesignTimeValueTooltip)
                    {
                        var designtimeValue = tmpl.DesigntimeValue;
                        if (!string.IsNullOrEmpty(designtimeValue))
                        {
                            if (!string.IsNullOrEmpty(toolTip))
                            {
                                ToolTipService.SetToolTip((((_currentPluginCanvas).Children)[0] as Grid), toolTip + Environment.NewLine + designtimeValue);
                            }
                            else
                            {
                                ToolTipService.SetToolTip((((_currentPluginCanvas).Children)[0] as Grid), designtimeValue);
                            }
                        }
                        else if (!string.IsNullOrEmpty(toolTip))
                        {
                            ToolTipService.SetToolTip((((_currentPluginCanvas).Children)[0] as Grid), toolTip);
                        }
                    }
                    else if (!string.IsNullOrEmpty(toolTip))
                    {
                        ToolTipService.SetToolTip((((_currentPluginCanvas).Children)[0] as Grid), toolTip);
                    }
                }


            }
            else if (dragData.GetType().Equals(typeof(Sourcecode.WebDesigner.Designer.MVC.DestinationTemplate)))
            {
                // In email mode the destination's Email is appended to the current result XML and
                // reloaded through SetValue(XElement). A destination without Email changes
                // nothing.
                if (_dropEmail)
                {
                    if (!string.IsNullOrEmpty((dragData as DestinationTemplate).Email))
                    {
                        var result = XElement.Parse(GetResultXml());
                        result.Add(new XElement("Text", (dragData as DestinationTemplate).Email));
                        SetValue(result);
                    }
                }
                else
                {
                    // Otherwise the content is replaced by the destination's name as plain text,
                    // which SetValue stores for later when the control has not loaded yet.
                    Expression.Selection.Text = "";
                    SetValue((dragData as DestinationTemplate).Name);
                }
            }
            if (DragDropped != null)
                DragDropped(this, EventArgs.Empty);
            EnsureLastElement();
        }

        /// <summary>
        /// The chip is wrapped in a non-editable inline container, so the rich text box treats it
        /// as one unit; callers step the caret past it by one position.
        /// </summary>
        private C1InlineUIContainer CreateInline(ExpressionField expressionField)
        {
            var grid = CreateDropGrid(null, expressionField);
            var resultInline = new C1InlineUIContainer()
            {
                Child = grid,
                VerticalAlignment = C1VerticalAlignment.Middle,
                IsEditable = false
            };

            return resultInline;
        }

        internal void ShowPlugin(ExpressionField expressionObject, bool isNew)
        {
            // While a plugin is already open, further requests are ignored.
            if (_isShowingPlugin)
                return;

            _isShowingPlugin = true;
            // The host receives the expected type (the parent type when set, otherwise
            // _returnType), the extended-string flag, both callbacks, the template type, the
            // current design time value, and whether a design time value is optional. State is
            // recorded only when the host reports that the plugin opened.
            if (MainApplication.MainApplicationControl.ShowPlugin(expressionObject.Template, expressionObject.TemplatePluginData, (!string.IsNullOrEmpty(_parentType)) ? _parentType : _returnType, _extendedStringDragDrop, new MainApplication.OnContextRulePluginFinished(OnPluginFinished), new MainApplication.OnPluginLoaded(OnPluginLoaded), true, expressionObject.Template.Type, expressionObject.DesigntimeValue, !RequiresDesigTimeValue))
            {
                _pluginExpressionObject = expressionObject;
                _currentPluginIsNew = isNew;
            }
            else
            {
                _isShowingPlugin = false;
            }
        }

        private void OnPluginLoaded()
        {
            if (PluginClicked != null)
            {
                PluginClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When not cancelled, it copies the plugin's results into the field: design time value,
        /// plugin XML, display text (also used as the template title) and the first return type.
        /// Unless wrapping, it rewrites the chip's label, hidden XML and tooltip so later
        /// serialization sees the edits. When a new chip is cancelled, it deletes that chip. It
        /// then raises PluginClosed, clears the open flag, and continues a pending wrap.
        /// </summary>
        private void OnPluginFinished(ContextTemplatePlugin plugin, ContextRuleTemplate template, string updatedDisplayValue, string[] updatedReturnValues, string designTimeValue, bool isCancelled)
        {
            string result = string.Empty;
            if (!isCancelled)
            {
                // An empty display value or an empty list of return values keeps the existing text
                // or type.
                _pluginExpressionObject.DesigntimeValue = designTimeValue;

                if (plugin != null)
                {
                    _pluginExpressionObject.TemplatePluginData = plugin.GetXml();
                }

                if (!string.IsNullOrEmpty(updatedDisplayValue))
                {
                    _pluginExpressionObject.Text = updatedDisplayValue;
                    _pluginExpressionObject.Template.Title = updatedDisplayValue;
                }

                if (updatedReturnValues != null && updatedReturnValues.Count() > 0)
                {
                    _pluginExpressionObject.Template.Type = updatedReturnValues[0];
                }

                // cellGrid.Children[2] is the label and _currentPluginCanvas.Children[1] the
                // hidden XML, following the layout built by CreateDropGrid.
                if (!doWrapping)
                {
                    (((((_currentPluginCanvas).Children[0] as Grid).Children[2]) as TextBlock)).Text = _pluginExpressionObject.Text;
                    ((_currentPluginCanvas.Children[1]) as TextBlock).Text = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(_pluginExpressionObject.GetXml()));
                    var toolTip = _pluginExpressionObject.Tooltip;
                    if (ShowDesignTimeValueTooltip)
                    {
                        result = _pluginExpressionObject.DesigntimeValue;
                        if (!string.IsNullOrEmpty(result))
                        {
                            if (!string.IsNullOrEmpty(toolTip))
                            {
                                ToolTipService.SetToolTip((((_currentPluginCanvas).Children)[0] as Grid), toolTip + Environment.NewLine + result);
                            }
                            else
                            {
                                ToolTipService.SetToolTip((((_currentPluginCanvas).Children)[0] as Grid), result);
                            }
                        }
                        else if (!string.IsNullOrEmpty(toolTip))
                        {
                            ToolTipService.SetToolTip((((_currentPluginCanvas).Children)[0] as Grid), toolTip);
                        }
                    }
                    else if (!string.IsNullOrEmpty(toolTip))
                    {
                        ToolTipService.SetToolTip(((_currentPluginCanvas).Children)[0] as Grid, toolTip);
                    }
                }
            }
            else if (_currentPluginIsNew)
            {
                // A new chip sits at _dropIndex and occupies one position, so selecting one
                // position there and deleting removes exactly that chip.
                Expression.Select(_dropIndex, 1);
                C1.Silverlight.RichTextBox.EditExtensions.Delete(Expression.Selection);
            }

            Expression.Focus();

            if (PluginClosed != null)
            {
                PluginClosed(this, EventArgs.Empty);
            }
            _isShowingPlugin = false;

            // The box's own tooltip shows the whole design time value, for example "Hello Bob" for
            // a run "Hello " followed by a chip with value "Bob".
            if(ShowDesignTimeValueTooltip)
            {
                result = GetDesigntimeValue();
                if (!string.IsNullOrEmpty(result))
                {
                    ToolTipService.SetToolTip(Expression, result);
                }
            }

            // Wrapping resumes only after the plugin was confirmed; if it was cancelled,
            // doWrapping stays set.
            if (doWrapping && !isCancelled)
            {
                WrapFieldInlineFunction(_pluginExpressionObject);
            }
        }
        #endregion

        #region IData Members

        /// <summary>
        /// Sets the XML value.
        /// Some plugins might want to create content based on the passed XML
        /// </summary>
        /// <param name="element">The xml element.</param>
        public void SetValue(XElement element)
        {
            if (element != null)
            {
                LoadValue(element);
            }
        }

        /// <summary>
        /// Sets the text value.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetValue(string text)
        {
            SetValue(text, false);
        }

        /// <summary>
        /// Sets the text value.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="isHtml">if set to <c>true</c> the text is expression XML.</param>
        public void SetValue(string text, bool isHtml)
        {
            // Once loaded, the value is applied at once. Before that, XML is parsed only to read
            // MailTemplate, so HasLoadedHtmlTemplate is correct early, and everything else waits
            // for UserControl_Loaded; badly formed XML throws here.
            if (_isLoaded)
            {
                LoadValue(text, isHtml);
            }
            else
            {
                if (isHtml && !string.IsNullOrEmpty(text))
                {
                    XDocument doc = XDocument.Parse(text);
                    _hasLoadedHtmlTemplate = doc.Root.Attribute("MailTemplate") != null ? Boolean.Parse(doc.Root.Attribute("MailTemplate").Value) : false;
                }
                _setValueHtml = isHtml;
                _textToSet = text;
                _hasSetTextValue = true;
            }
        }

        /// <summary>
        /// Determines whether this instance is empty.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Expression.Text);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            get
            {
                return Expression.IsReadOnly;
            }
            set
            {
                Expression.IsReadOnly = value;
            }
        }

        /// <summary>
        /// Gets the XML.
        /// </summary>
        /// <returns></returns>
        public string GetXml()
        {
            return GetResultXml();
        }

        /// <summary>
        /// Sets the focus on this object
        /// </summary>
        public void SetFocus()
        {
            Expression.Focus();
        }

        /// <summary>
        /// Enables the simple expressions.
        /// </summary>
        public void EnableSimpleExpressions()
        {
            EnableSimpleExpressions(true);
        }

        /// <summary>
        /// Applies only in simple mode. Margins are set to zero, runs get 2,3,2,3 padding and chips
        /// 2,1,2,1. The paragraph gets a 2 px top padding only when it holds no chips.
        /// </summary>
        private void EnsurePaddings()
        {
            if (_isSimpleExpressions && Expression != null)
            {
                foreach (C1TextElement element in Expression.Document.Children)
                {
                    if (element is C1Paragraph)
                    {
                        element.Margin = new Thickness(0);
                        bool hasInlines = false;
                        foreach (C1TextElement child in (element as C1Paragraph).Children)
                        {
                            child.Margin = new Thickness(0);
                            if (child is C1Run)
                            {
                                child.Padding = new Thickness(2, 3, 2, 3);

                            }
                            else
                            {
                                hasInlines = true;
                                child.Padding = new Thickness(2, 1, 2, 1);
                            }
                        }

                        if (hasInlines)
                        {
                            element.Padding = new Thickness(0, 0, 0, 0);
                        }
                        else
                        {
                            element.Padding = new Thickness(0, 2, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets simple mode like EnableSimpleExpressions but keeps wrapping, the return key and
        /// vertical scrolling, and leaves the name and design-time controls alone. The size
        /// argument decides whether the control itself stretches.
        /// </summary>
        public void EnableMultilineExpressions(bool size)
        {
            _isSimpleExpressions = true;
            ButtonsGrid.Visibility = Visibility.Collapsed;
            MainFrame.Visibility = Visibility.Collapsed;

            Expression.Margin = new Thickness(0);
            Expression.Padding = new Thickness(3, 2, 3, 0);

            if (size)
            {
                this.Width = double.NaN;
                this.Height = double.NaN;
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                this.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            }

            LayoutRoot.Width = double.NaN;
            LayoutRoot.Height = double.NaN;
            LayoutRoot.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            LayoutRoot.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            Expression.TextWrapping = TextWrapping.Wrap;
            Expression.AcceptsReturn = true;
            Expression.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Enables the simple expressions.
        /// </summary>
        public void EnableSimpleExpressions(bool resetSize)
        {
            // Hides the name, save-for-later, reuse and design-time controls. With
            // DesignTimeValueTextBox hidden, GetDesigntimeValue and DesignTimeValue read values
            // from the document instead. The box becomes one line: no wrapping, no return key, no
            // scroll bars.
            ExpressionNameLabel.Visibility = Visibility.Collapsed;
            SaveForLater.Visibility = Visibility.Collapsed;
            FunctionNameText.Visibility = Visibility.Collapsed;
            
            ReuseGrid.Visibility = Visibility.Collapsed;
            DesignTimeValueLabel.Visibility = Visibility.Collapsed;
            DesignTimeValueTextBox.Visibility = Visibility.Collapsed;

            Expression.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            Expression.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            Expression.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            Expression.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            Expression.Height = double.NaN;
            // The buttons grid gets a top margin of 42 and is then collapsed by the lines that
            // follow.
            ButtonsGrid.Margin = new Thickness(ButtonsGrid.Margin.Left, 42, ButtonsGrid.Margin.Right, 0);
            ButtonsGrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            _isSimpleExpressions = true;
            ButtonsGrid.Visibility = Visibility.Collapsed;
            MainFrame.Visibility = Visibility.Collapsed;

            Expression.Margin = new Thickness(0);
            Expression.Padding = new Thickness(3, 2, 3, 0);

            if (resetSize)
            {
                this.Width = double.NaN;
                this.Height = double.NaN;
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                this.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            }

            LayoutRoot.Width = double.NaN;
            LayoutRoot.Height = double.NaN;
            LayoutRoot.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            LayoutRoot.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            Expression.TextWrapping = TextWrapping.NoWrap;
            Expression.AcceptsReturn = false;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on every Loaded event, but replays deferred content only the first time: pending
        /// SetValue text first, then Initialize data, so the Initialize data is what ends up shown.
        /// The disposal checks follow each load because LoadValue raises ContentLoaded, and
        /// handlers run inside that call.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isDisposed)
                return;

            if (!_isLoaded)
            {
                _isLoaded = true;
                UpdateLayout();
                if (!string.IsNullOrEmpty(_textToSet))
                {
                    LoadValue(_textToSet, _setValueHtml);
                    if (_isDisposed)
                        return;
                }
                if (!string.IsNullOrEmpty(_dataToLoad))
                {
                    LoadValue(_dataToLoad, true);
                    if (_isDisposed)
                        return;
                }

            }

            if (_isDisposed)
                return;
            
            // The caret is reset to the start and the first block scrolled into view, so a loaded
            // expression opens at its beginning.
            if (Expression.Document.Children.Count > 0)
            {
                Expression.ScrollIntoView(Expression.Document.Children[0]);
                Expression.SelectionStart = 0;
                Expression.SelectionLength = 0;
            }

            // The formatting controls, bracketing and padding are refreshed after content has
            // loaded.
            UpdateFormattingControls();
            EnsureLastElement();
            EnsurePaddings();

            UpdateLayout();
        }

        /// <summary>
        /// Sends the selection's formatting to the rich text controller. Mixed selections, which
        /// have no single value, show as not bold and not italic, with the default size and the
        /// Verdana font; underline shows as on when any text decoration is present.
        /// </summary>
        private void UpdateFormattingControls()
        {
            if (!_isLoaded)
                return;
            

            if (_richTextController != null)
            {
                _richTextController.UpdateAlignCenter(Expression.Selection.TextAlignment == C1TextAlignment.Center);
                _richTextController.UpdateAlignLeft(Expression.Selection.TextAlignment == C1TextAlignment.Left);
                _richTextController.UpdateAlignRight(Expression.Selection.TextAlignment == C1TextAlignment.Right);
                _richTextController.UpdateBackground(Expression.Selection.BlockBackground != null ? ((SolidColorBrush)Expression.Selection.BlockBackground).Color : Color.FromArgb(0, 0, 0, 0));
                _richTextController.UpdateBold(Expression.Selection.FontWeight.HasValue ? (Expression.Selection.FontWeight.Value == FontWeights.Bold) : false);
                _richTextController.UpdateFont(Expression.Selection.FontFamily != null ? Expression.Selection.FontFamily.Source : "Verdana");
                _richTextController.UpdateFontSize(Expression.Selection.FontSize.HasValue ? Expression.Selection.FontSize.Value : _defaultFontSize);
                _richTextController.UpdateForeground(Expression.Selection.Foreground != null ? ((SolidColorBrush)Expression.Selection.Foreground).Color : Color.FromArgb(0, 0, 0, 0));
                _richTextController.UpdateItalic(Expression.Selection.FontStyle.HasValue ? (Expression.Selection.FontStyle.Value == FontStyles.Italic) : false);
                _richTextController.UpdateUnderline(Expression.Selection.TextDecorations != null ? Expression.Selection.TextDecorations.Count > 0 : false);
            }
        }

        /// <summary>
        /// Selects the combo item whose content matches the value, ignoring case. The flag stops
        /// ExecuteFormatting from acting on the selection change this causes; a null value changes
        /// nothing.
        /// </summary>
        private void SetSelected(ComboBox combo, string value)
        {
            if (value != null)
            {
                _ignoreFormattingChanges = true;

                foreach (ComboBoxItem item in combo.Items)
                {
                    if (item.Content.ToString().ToLower() == value.ToLower())
                    {
                        combo.SelectedItem = item;
                        break;
                    }
                }

                _ignoreFormattingChanges = false;
            }
        }

        /// <summary>
        /// Same as SetSelected, but matches each item's Tag instead of its content.
        /// </summary>
        private void SetSelectedByTag(ComboBox combo, string value)
        {
            if (value != null)
            {
                _ignoreFormattingChanges = true;
                foreach (ComboBoxItem item in combo.Items)
                {
                    if (item.Tag.ToString().ToLower() == value.ToLower())
                    {
                        combo.SelectedItem = item;
                        break;
                    }
                }

                _ignoreFormattingChanges = false;
            }
        }

        private void ExecuteFormatting(object format, object param)
        {
            if (_ignoreFormattingChanges)
                return;
        }

        /// <summary>
        /// Enables the email control.
        /// </summary>
        public void EnableEmailControl()
        {
            // Email mode scrolls horizontally instead of wrapping, and Tab inserts a tab in the
            // box.
            Expression.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            Expression.TextWrapping = TextWrapping.NoWrap;
            Expression.AcceptsTab = true;
        }

        /// <summary>
        /// Enables the extended string drag drop.
        /// </summary>
        public void EnableExtendedStringDragDrop()
        {
            // The parent flag is also set when a parent type is already known. SetParentType
            // called afterwards overwrites it with its own argument, so the order of the two calls
            // matters.
            _extendedStringDragDrop = true;
            if (!string.IsNullOrEmpty(_parentType))
                _parentExtendedStringDragDrop = true;
        }

        public bool IsExtendedStringDragDropEnabled
        {
            get { return _extendedStringDragDrop; }
        }

        /// <summary>
        /// Enables the rich text box.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public void EnableRichTextBox(IRichTextController controller)
        {
            // Calls EnableSimpleExpressions first, which hides the naming controls and makes the
            // box a single line, then turns wrapping, the return key and vertical scrolling back
            // on. The SelectionChanged subscription keeps the controller in step with the caret,
            // and Dispose removes it.
            _richTextController = controller;
            _richTextBoxEnabled = true;
            EnableSimpleExpressions();
            Expression.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Expression.AcceptsReturn = true;
            Expression.TextWrapping = TextWrapping.Wrap;


            Expression.SelectionChanged += new EventHandler(Expression_SelectionChanged);
        }

        private void Expression_SelectionChanged(object sender, EventArgs e)
        {
            UpdateFormattingControls();
        }

        /// <summary>
        /// Each of the formatting setters below changes the current selection and then refreshes
        /// the controller, so its toggles match what was applied.
        /// </summary>
        internal void MakeBold(bool isOn)
        {
            Expression.Selection.FontWeight = isOn ? FontWeights.Bold : FontWeights.Normal;
            UpdateFormattingControls();
        }

        internal void MakeItalic(bool isOn)
        {
            Expression.Selection.FontStyle = isOn ? FontStyles.Italic : FontStyles.Normal;
            UpdateFormattingControls();
        }

        internal void MakeUnderline(bool isOn)
        {
            Expression.Selection.TextDecorations = isOn ? C1TextDecorations.Underline : null;
            UpdateFormattingControls();
        }

        internal void SetFont(string fontName)
        {
            Expression.Selection.FontFamily = new FontFamily(fontName);
            UpdateFormattingControls();
        }

        internal void SetSize(double fontSize)
        {
            Expression.Selection.FontSize = fontSize;
            UpdateFormattingControls();
        }

        internal void MakeAlignLeft(bool isOn)
        {
            Expression.Selection.TextAlignment = isOn ? C1.Silverlight.RichTextBox.Documents.C1TextAlignment.Left : C1.Silverlight.RichTextBox.Documents.C1TextAlignment.Left;
            UpdateFormattingControls();
        }

        internal void MakeAlignCenter(bool isOn)
        {
            Expression.Selection.TextAlignment = isOn ? C1.Silverlight.RichTextBox.Documents.C1TextAlignment.Center : C1.Silverlight.RichTextBox.Documents.C1TextAlignment.Left;
            UpdateFormattingControls();
        }

        internal void MakeAlignRight(bool isOn)
        {
            Expression.Selection.TextAlignment = isOn ? C1.Silverlight.RichTextBox.Documents.C1TextAlignment.Right : C1.Silverlight.RichTextBox.Documents.C1TextAlignment.Left;
            UpdateFormattingControls();
        }

        internal void SetForegroundColor(Color c)
        {
            Expression.Selection.Foreground = new SolidColorBrush(c);
            UpdateFormattingControls();
        }
        #endregion

        #region IPlugin Members

        /// <summary>
        /// Sets the focus on this object.
        /// </summary>
        public new void Focus()
        {
            // Declared with new, so it replaces UserControl.Focus only when called through an
            // ExpressionBuilder reference; it then passes focus on to the rich text box.
            base.Focus();
            Expression.Focus();
        }
        #endregion

        internal void SetBackgroundColor(Color c)
        {
            Expression.Selection.InlineBackground = new SolidColorBrush(c);
            UpdateFormattingControls();
        }

        /// <summary>
        /// Also declared with new; setting it through an ExpressionBuilder reference enables or
        /// disables the inner box as well, and OnDragOver reads it through this.
        /// </summary>
        public new bool IsEnabled 
        { 
            get { return base.IsEnabled; } 
            set 
            { 
                base.IsEnabled = value;
                Expression.IsEnabled = value;
            } 
        }

        /// <summary>
        /// TextChanged is forwarded before the busy check, so subscribers also see changes made
        /// while the handler is busy. Deletions (a change range with no text) get the quick
        /// bracketing; when the caret was on the last position, it is moved to the new end. Other
        /// changes get full bracketing unless in simple mode.
        /// </summary>
        private void Expression_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);

            // The flag stops a nested run while EnsureLastElement changes the document.
            if (_isBusyWithTextChange)
                return;
            else
                _isBusyWithTextChange = true;

            if (ShowDesignTimeValueTooltip)
            {
                var designtimeValue = GetDesigntimeValue();
                if (!string.IsNullOrEmpty(designtimeValue))
                {
                    ToolTipService.SetToolTip(Expression, designtimeValue);
                }
            }

            if (string.IsNullOrEmpty(e.Range.Text))
            {
                if (!_isEnsuringLastElementOnTextChanged)
                {
                    // For Text length 5 and caret 4 this is true. After a trailing run is added,
                    // the caret moves to Text.Length; if that assignment throws, it goes to 0.
                    bool atLastPos = Expression.SelectionStart == Expression.Text.Length - 1;

                    _isEnsuringLastElementOnTextChanged = true;
                    EnsureLastElement(true);
                    _isEnsuringLastElementOnTextChanged = false;
                    
                    if (atLastPos)
                    {
                        try
                        {
                            Expression.SelectionStart = Expression.Text.Length;
                        }
                        catch
                        {
                            Expression.SelectionStart = 0;
                        }
                    }
                }
                _isBusyWithTextChange = false;
                return;
            }
            else if (_isSimpleExpressions)
            {
                // Simple mode skips full bracketing for typed text; Loaded, drops and deletions
                // still bracket.
                _isBusyWithTextChange = false;
                return;
            }

            _isBusyWithTextChange = false;
            EnsureLastElement();
        }

        /// <summary>
        /// Tries each position from the given start, builds a range of word.Length positions
        /// counted with TextTagFilter, and returns the first range whose text equals the word under
        /// current-culture rules, ignoring case. It returns null when the word runs past the end or
        /// no range matches.
        /// </summary>
        private C1.Silverlight.RichTextBox.Documents.C1TextRange FindWordFromPosition(C1.Silverlight.RichTextBox.Documents.C1TextPointer position, string word)
        {
            return position.Enumerate()
                .Select(pos => {
                    var end = pos.GetPositionAtOffset(word.Length, C1.Silverlight.RichTextBox.Documents.C1TextRange.TextTagFilter);
                    if (end == null)
                        return null;

                    return new C1.Silverlight.RichTextBox.Documents.C1TextRange(pos, end);
                })
                .FirstOrDefault(range => (range != null) && (string.Compare(range.Text, word, StringComparison.CurrentCultureIgnoreCase) == 0));
        }

        /// <summary>
        /// Gets a value indicating whether [min max button enabled].
        /// </summary>
        /// <value><c>true</c> if [min max button enabled]; otherwise, <c>false</c>.</value>
        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        /// <summary>
        /// Gets a value indicating whether [show data fields in context browser].
        /// </summary>
        /// <value><c>true</c> if [show data fields in context browser]; otherwise, <c>false</c>.</value>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [show reference fields in context browser].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show reference fields in context browser]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [requires users search].
        /// </summary>
        /// <value><c>true</c> if [requires users search]; otherwise, <c>false</c>.</value>
        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Switching scroll bars to Hidden and then to Visible, with a layout pass after each,
        /// makes the box measure and show both bars again.
        /// </summary>
        internal void ForceScrollbars()
        {
            Expression.HorizontalScrollBarVisibility = Expression.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            UpdateLayout();
            Expression.HorizontalScrollBarVisibility = Expression.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            UpdateLayout();
        }

        /// <summary>
        /// After this call, OnDrop shows the message and makes no change to the content.
        /// </summary>
        internal void DisableDragDrop(string message)
        {
            _dragDropDisabledMessage = message;
            _allowDragDrop = false;
        }

        /// <summary>
        /// Ctrl+V is swallowed for plain expressions when the clipboard holds HTML data, and
        /// KeyDown is not raised in that case. Otherwise, when typing is disabled, Backspace is
        /// performed by hand as in Expression_KeyUp. Every other key press re-brackets the chips
        /// before KeyDown is forwarded.
        /// </summary>
        private void Expression_KeyDown(object sender, KeyEventArgs e)
        {
            if (!_richTextBoxEnabled && Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V && !string.IsNullOrEmpty(C1.Silverlight.Clipboard.GetHtmlData()))
            {
                e.Handled = true;
            }
            else
            {
                // The box is read-only in this mode, so Backspace would do nothing without this
                // manual deletion of the previous position or the previous chip.
                if (!_allowUserType && e.Key == Key.Back)
                {
                    C1.Silverlight.RichTextBox.Documents.C1TextPointer start = Expression.Selection.Start.GetPositionAtOffset(-1);
                    C1.Silverlight.RichTextBox.Documents.C1TextPointer end = Expression.Selection.Start;


                    if (Expression.SelectionLength == 0 && Expression.SelectionStart != 0)
                    {
                        if (!(start.Element is C1Run))
                        {
                            start = Expression.Selection.Start.Element.PreviousSibling.ContentRange.Start;
                            end = Expression.Selection.Start.Element.PreviousSibling.ContentRange.End;
                        }
                        Expression.Selection = new C1.Silverlight.RichTextBox.Documents.C1TextRange(start, end);
                    }
                    C1.Silverlight.RichTextBox.EditExtensions.Delete(Expression.Selection);
                    EnsureLastElement();
                }
                EnsureLastElement();
                if (KeyDown != null)
                    KeyDown(this, e);
            }
        }

        /// <summary>
        /// Takes the wizard, templates and plugin data that validation, saving and wrapping use
        /// later, then focuses the box.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            _wizardContainer = wizardContainer as WizardContainer;
            _contextRuleTemplate = _wizardContainer.PluginTemplate;
            _destinationTemplate = _wizardContainer.DestinationTemplate;
            _pluginData =  _wizardContainer.PluginData;
            Expression.Focus();
        }

        /// <summary>
        /// The validated XML is the plain expression, because BeginAsynchronousIsComplete clears
        /// _saveToDataFieldXml first and GetResultXml therefore skips the data-field wrapping.
        /// </summary>
        private void ValidateExpression()
        {
            MainApplication.MainApplicationControl.ValidateExpression(GetResultXml(), new MainApplication.OnValidateExpressionFinished(OnValidationFinished));
        }

        /// <summary>
        /// Reads the Type and Errors elements from the host's result. Without a type mismatch or
        /// errors, it either reports success, or builds the field XML and starts the save steps,
        /// the data-field save first when both are checked. Mismatches and errors are shown as
        /// messages, and the callback is called with false.
        /// </summary>
        private void OnValidationFinished(string result)
        {
            _isWaitingForSaveFunction = false;
            _isWaitingForSaveToDataField = false;
            _returnType = string.Empty;

            XDocument xdocResult = XDocument.Parse(result);

            if (xdocResult.Root.Element("Type") != null)
            {
                _returnType = xdocResult.Root.Element("Type").Value;
            }
            bool allowCompile = false;

            string errors = string.Empty;
            if (xdocResult.Root.Element("Errors") != null)
            {
                foreach (XElement error in xdocResult.Root.Element("Errors").Elements())
                {
                    errors = errors + error.Value + "\r\n";
                }
            }

            allowCompile = false;
            var compileError = string.Empty;

            // The type check runs only when both parent type and return type are known. For
            // example, a Boolean parent with a System.String return type fails with the boolean
            // mismatch message, while parent types outside these four families accept any return
            // type.
            if (!string.IsNullOrEmpty(_parentType) && !string.IsNullOrEmpty(_returnType))
            {
                if (_parentType.IsBoolean())
                {
                    if (_returnType.IsBoolean())
                        allowCompile = true;
                    else
                        compileError = General.Resources.ExpressionTypeMatchError_Boolean;
                }
                else if (_parentType.IsDateTime())
                {
                    if (_returnType.IsDateTime())
                        allowCompile = true;
                    else
                        compileError = General.Resources.ExpressionTypeMatchError_Date;
                }
                else if (_parentType.IsNumeric())
                {
                    if (_returnType.IsNumeric())
                        allowCompile = true;
                    else
                        compileError = General.Resources.ExpressionTypeMatchError_Number;
                }
                else if (_parentType.IsString())
                {
                    if (_parentExtendedStringDragDrop || _returnType.IsString())
                        allowCompile = true;
                    else
                        compileError = General.Resources.ExpressionTypeMatchError_String;
                }
                else
                {
                    allowCompile = true;
                }
            }
            else
            {
                allowCompile = true;
            }

            if (!allowCompile)
            {
                MainPage.ShowMessage(compileError, false);
                _onValidationFinishedMethod(false);
                HideSaving();
                return;
            }

            if (string.IsNullOrEmpty(errors))
            {
                if (SaveDatafield.IsChecked.Value || SaveFunction.IsChecked.Value)
                {
                    if (SaveDatafield.IsChecked.Value)
                        _isWaitingForSaveToDataField = true;

                    if (SaveFunction.IsChecked.Value)
                        _isWaitingForSaveFunction = true;

                    // The function name, return type, display type and fixed resolver, image and
                    // context type are written into the template's Field element. The template XML
                    // must therefore contain a Field with Name, Title and Type children.
                    string expressionXML = GetResultXml();
                    string typeXml = (_contextRuleTemplate == null ? _destinationTemplate.Xml : _contextRuleTemplate.Xml);

                    Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin expressionToolPlugin = 
                        new Sourcecode.WebDesigner.Designer.MVC.ContextTemplatePlugin(_pluginData.GetXml());

                    expressionToolPlugin.UserData = this.GetResultXml();

                    // The root element exists only so that the template XML and the plugin XML,
                    // two separate fragments, can be parsed as one document.
                    _saveFunctionData = "<thin>" + typeXml + expressionToolPlugin.GetXml() + "</thin>";

                    XDocument fieldXml = XDocument.Parse(_saveFunctionData);
                    XElement field = fieldXml.Root.Element("Field");
                    field.Element("Name").Value = FunctionNameText.Text;
                    field.Element("Title").Value = FunctionNameText.Text;

                    // Elements that may be missing are added; those that exist are overwritten, so
                    // saving twice does not duplicate them.
                    if (field.Element("DisplayType") != null)
                        field.Element("DisplayType").Value = _returnType.GetFriendlyTypeName();
                    else
                        field.Add(XElement.Parse("<DisplayType>" + _returnType.GetFriendlyTypeName() + "</DisplayType>"));

                    field.Element("Type").Value = _returnType;

                    if (field.Element("Resolver") == null)
                        field.Add(new XElement("Resolver", "ExpressionBuilder"));
                    else
                        field.Element("Resolver").Value = "ExpressionBuilder";

                    if (field.Element("Image") == null)
                        field.Add(new XElement("Image", "ExpressionBuild16.png"));
                    else
                        field.Element("Image").Value = "ExpressionBuild16.png";

                    if (field.Element("ContextType") == null)
                        field.Add(new XElement("ContextType", "Expression"));
                    else
                        field.Element("ContextType").Value = "Expression";

                    _saveFunctionData = fieldXml.ToString();

                    // The saves run one after another: the data-field save first, whose completion
                    // then starts the function save if that is still pending.
                    if (_isWaitingForSaveToDataField)
                    {
                        WaitForSaveDataField(expressionXML);
                    }
                    else if (_isWaitingForSaveFunction)
                    {
                        WaitForSaveFunction(_saveFunctionData);
                    }
                }
                else
                {
                    _onValidationFinishedMethod(true);
                    HideSaving();
                }
            }
            else
            {
                MainPage.ShowMessage(errors, false);
                _onValidationFinishedMethod(false);
                HideSaving();
            }
        }

        /// <summary>
        /// Asks the host to save the expression as a reusable method under the typed name;
        /// OnTrySaveExpressionCompleted receives the outcome.
        /// </summary>
        private void WaitForSaveFunction(string xml)
        {
            _isWaitingForSaveFunction = true;
            MainApplication.MainApplicationControl.TrySaveObjectFunctionForReuse(SaveObjectsForLaterUseTypes.Method, FunctionNameText.Text, xml, _returnType, "ExpressionBuild16.png", new MainApplication.OnFinishTrySaveObjectFunctionForLaterUse(OnTrySaveExpressionCompleted));
        }

        /// <summary>
        /// Reports to the wizard only when the data-field save is not pending. In this chain that
        /// save always finishes before the function save starts.
        /// </summary>
        private void OnTrySaveExpressionCompleted(bool successful)
        {
            _isWaitingForSaveFunction = false;
            if (successful)
            {
                if (!_isWaitingForSaveToDataField)
                {
                    _onValidationFinishedMethod(true);
                    HideSaving();
                }
            }
            else
            {
                if (!_isWaitingForSaveToDataField)
                {
                    _onValidationFinishedMethod(false);
                    HideSaving();
                }
            }
        }

        /// <summary>
        /// Name and type are passed by reference, so after the save they hold whatever the host
        /// settled on; WrapIntoDataFieldXml embeds them.
        /// </summary>
        private void WaitForSaveDataField(string xml)
        {
            _isWaitingForSaveToDataField = true;
            _dataFieldName = FunctionNameText.Text;
            _dataFieldType = _returnType;
            MainApplication.MainApplicationControl.TrySaveObjectResultToDataField(SaveObjectsForLaterUseTypes.Method, ref _dataFieldName, xml, ref _dataFieldType, "ExpressionBuild16.png", new MainApplication.OnFinishTrySaveObjectFunctionResultToDataField(OnTrySaveExpressionToDataFieldCompleted));
        }

        /// <summary>
        /// On success the returned XML is stored, so GetResultXml from now on produces the
        /// inline-function wrapper, and a pending function save starts next. An empty result
        /// reports failure and skips the function save.
        /// </summary>
        private void OnTrySaveExpressionToDataFieldCompleted(string resultXml)
        {
            _isWaitingForSaveToDataField = false;
            if (!string.IsNullOrEmpty(resultXml))
            {
                _saveToDataFieldXml = resultXml;
                if (!_isWaitingForSaveFunction)
                {
                    _onValidationFinishedMethod(true);
                    HideSaving();
                }
                else
                {
                    WaitForSaveFunction(_saveFunctionData);
                }
            }
            else
            {
                _onValidationFinishedMethod(false);
                HideSaving();
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return true;
        }

        /// <summary>
        /// Begins the asynchronous check to see if the value is complete.
        /// </summary>
        /// <param name="onFinishedMethod">The method to call when the operation is complete.</param>
        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            // Locks the wizard buttons and shows the saving overlay, resets the waiting flags and
            // any earlier data-field result, stores the callback, then starts validation.
            // HideSaving unlocks again at each end of the chain.
            ShowSaving();
            _isWaitingForSaveFunction = false;
            _isWaitingForSaveToDataField = false;
            _saveToDataFieldXml = string.Empty;
            _onValidationFinishedMethod = (onFinishedMethod as WizardContainer.AsynchronousIsCompleteFinished);
            ValidateExpression();
        }

        /// <summary>
        /// Skipped after Dispose, because _wizardContainer is null by then.
        /// </summary>
        private void HideSaving()
        {
            if(!_isDisposed)
            {
                _wizardContainer.OverrideButtonStates(false, false, true, true);
                SavingGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowSaving()
        {
            _wizardContainer.OverrideButtonStates(false, false, false, false);
            SavingGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets both values, so it overwrites any parent flag set earlier by
        /// EnableExtendedStringDragDrop.
        /// </summary>
        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
            _parentType = parentType;
            _parentExtendedStringDragDrop = parentExtendedStringDragDrop;
        }

        /// <summary>
        /// Notifies the host when the plugin is initialized so that it can proceed remaining bootup tasks.
        /// </summary>
        /// <param name="onInitializationCompleted">The callback method to invoke when the initialization is complete.</param>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as MainApplication.OnPluginInitializationCompleted)();
        }

        internal void TrimSpaces()
        {
            _trimSpaces = true;
        }

        /// <summary>
        /// Original border brushes saved by DisableBorders so that EnableBorders can restore them.
        /// </summary>
        private Brush _borderBrush, _expressionBorderBrush;

        internal void DisableBorders()
        {
            // The ?? keeps the first brushes captured, so calling DisableBorders twice does not
            // store the transparent brushes.
            _borderBrush = _borderBrush ?? this.BorderBrush;
            _expressionBorderBrush = _expressionBorderBrush ?? Expression.BorderBrush;
            this.BorderBrush = new SolidColorBrush(Colors.Transparent);
            Expression.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>Puts back the borders that DisableBorders hid.</summary>
        internal void EnableBorders()
        {
            // Does nothing unless DisableBorders ran first.
            if (_borderBrush == null)
                return;
            this.BorderBrush = _borderBrush;
            Expression.BorderBrush = _expressionBorderBrush;
        }

        private void SaveForLater_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Resize callback for expanding: grows LayoutRoot and MainFrame by ExpandSize, shows the
        /// reuse grid, then has the wizard refresh the page size.
        /// </summary>
        private void OnExpanded()
        {
            {
                LayoutRoot.Height = LayoutRoot.Height + ExpandSize;
                MainFrame.Height += ExpandSize;
                ReuseGrid.Visibility = Visibility.Visible;
                _wizardContainer.RefreshCurrentPageSize();
            }
        }

        private void SaveForLater_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The retract path already shrank the layout before the resize, so only the page size is
        /// refreshed here.
        /// </summary>
        private void OnRetracted()
        {
            {
                _wizardContainer.RefreshCurrentPageSize();
            }
        }

        private void FunctionNameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        private void FunctionNameText_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Loads a one-chip simple expression whose field opens the inline-functions popup with the
        /// given init data and carries objectXml as UserData. objectXml is inserted as raw markup,
        /// so it must be well-formed for Parse to succeed; SetValue(XElement) applies it at once,
        /// even before loading.
        /// </summary>
        internal void LoadDroppedObjectInlineFunctionXml(string functionName, string templateName, string templateData, string imageName, string objectXml, string initData)
        {
            string inlineFunctionObject = "<Expression Simple=\"True\" Name=\"\" ReturnType=\"\" RichText=\"False\" MailTemplate=\"False\">";
            inlineFunctionObject = inlineFunctionObject + @"<ExpressionField Type=""template"">
                        <Text><![CDATA[" + functionName + @"]]></Text>
                            <TemplateName><![CDATA[" + templateName + @"]]></TemplateName>
                            <Template><![CDATA[" + templateData + @"]]></Template>
                            <ImageName>" + imageName + @"</ImageName>
                            <TemplatePluginData>
                              <ContextTemplatePlugin>
                                <Plugin>
                                  <Plugin>
                                    <Target />
                                    <Type />
                                    <File>SourceCode.WebDesigner.DesignerPlugin.General.bin</File>
                                    <PopupPlugin>SourceCode.WebDesigner.DesignerPlugin.General.Expressions.InlineFunctions</PopupPlugin>
                                    <TooltipService>SourceCode.WebDesigner.DesignerPlugin.General.Expressions.InlineFunctionTooltipService</TooltipService>
                                    <Validator />
                                    <HelpId></HelpId>
                                    <InitData />
                                  </Plugin>
                                </Plugin>
                                <InitData>" + initData + @"</InitData>
                                <UserData>";

            inlineFunctionObject += objectXml;

            inlineFunctionObject = inlineFunctionObject + @"</UserData>
                        <ImageName>" + imageName + @"</ImageName>
                      </ContextTemplatePlugin>
                    </TemplatePluginData>
                </ExpressionField>";

            inlineFunctionObject += "</Expression>";

            SetValue(XDocument.Parse(inlineFunctionObject).Root);
        }

        /// <summary>
        /// Same layout as LoadDroppedObjectInlineFunctionXml, but the popup is this expression
        /// builder, with no tooltip service and empty init data.
        /// </summary>
        internal void LoadDroppedObjectExpressionXml(string functionName, string templateName, string templateData, string imageName, string objectXml)
        {
            string inlineFunctionObject = "<Expression Simple=\"True\" Name=\"\" ReturnType=\"\" RichText=\"False\" MailTemplate=\"False\">";
            inlineFunctionObject = inlineFunctionObject + @"<ExpressionField Type=""template"">
                        <Text><![CDATA[" + functionName + @"]]></Text>
                            <TemplateName><![CDATA[" + templateName + @"]]></TemplateName>
                            <Template><![CDATA[" + templateData + @"]]></Template>
                            <ImageName>" + imageName + @"</ImageName>
                            <TemplatePluginData>
                              <ContextTemplatePlugin>
                                <Plugin>
                                  <Plugin>
                                    <Target />
                                    <Type />
                                    <File>SourceCode.WebDesigner.DesignerPlugin.General.bin</File>
                                    <PopupPlugin>SourceCode.WebDesigner.DesignerPlugin.General.Expressions.ExpressionBuilder</PopupPlugin>
                                    <TooltipService></TooltipService>
                                    <Validator />
                                    <HelpId></HelpId>
                                    <InitData />
                                  </Plugin>
                                </Plugin>
                                <InitData></InitData>
                                <UserData>";

            
            inlineFunctionObject += objectXml;

            inlineFunctionObject = inlineFunctionObject + @"</UserData>
                        <ImageName>" + imageName + @"</ImageName>
                      </ContextTemplatePlugin>
                    </TemplatePluginData>
                </ExpressionField>";

            inlineFunctionObject += "</Expression>";

            SetValue(XDocument.Parse(inlineFunctionObject).Root);
        }

        /// <summary>
        /// Builds a data-field context template from the name and type and drops it through OnDrop.
        /// OnDrop does not read its mouse argument, so passing null works. The drop goes through
        /// BeforeDrop, the type checks and plugin rules like any user drop.
        /// </summary>
        internal void EmbedDatafieldParameter(string textValue, string dataType)
        {
            string dataFieldContextRule = "<Field drag=\"true\">\r\n" +
                                            "  <Name><![CDATA[" + textValue + "]]></Name>\r\n" +
                                            "  <Title><![CDATA[" + textValue + "]]></Title>\r\n" +
                                            "  <Type>" + dataType + "</Type>\r\n" +
                                            "  <ExtraData />\r\n" +
                                            "  <DisplayType>" + dataType.GetFriendlyTypeName() + "</DisplayType>\r\n" +
                                            "</Field>";
             
            var datafieldTmpl = new ContextRuleTemplate("DataFieldContext", "DataField16.png", dataFieldContextRule);

            this.OnDrop(datafieldTmpl, null);
        }

        /// <summary>
        /// Resets dontContinueOnDrop, then leaves the drop to continue normally for one fixed name,
        /// for names ending in .xml and for inline-function context types. Any other dragged
        /// template starts wrapping, which sets the flag again so OnDrop stops after BeforeDrop.
        /// </summary>
        internal void DropInlineFunction()
        {
            if (dragData != null)
            {
                dontContinueOnDrop = false;
                var context = dragData as ContextRuleTemplate;

                if (context.Name.ToLower() == "fileleafref.complete" || context.Name.ToLower().EndsWith(".xml") || context.ContextType.ToLower() == "inlinefunction")
                    return;

                ConfigureWrappingInlineFunction(context);
            }
        }

        /// <summary>
        /// When the dragged field needs a plugin, the plugin opens as an existing chip (so
        /// cancelling deletes nothing) and wrapping continues from OnPluginFinished; otherwise the
        /// field is wrapped at once.
        /// </summary>
        private void ConfigureWrappingInlineFunction(ContextRuleTemplate dragCtxRuleTemplate)
        {
            doWrapping = true;
            wrappingFunctionTemplate = dragCtxRuleTemplate;
            dontContinueOnDrop = true;
            _tempInsertField = new ExpressionField(dragCtxRuleTemplate, dragCtxRuleTemplate.Title);
            
            if(!string.IsNullOrEmpty(_tempInsertField.Template.PluginXml) || (_requiresDesigntimeValue && string.IsNullOrEmpty(_tempInsertField.DesigntimeValue)))
            {
                _tempInsertField.TemplatePluginData = new ContextTemplatePlugin(_tempInsertField.Template.PluginXml, _tempInsertField.Template.ExtraData, string.Empty, _tempInsertField.Template.ImageName).GetXml();
                ShowPlugin(_tempInsertField, false);
            }
            else
            {
                WrapFieldInlineFunction(_tempInsertField);
            }
        }

        /// <summary>
        /// Builds an inline-function chip around the dragged template and inserts it at the caret.
        /// The plugin text from resources has its placeholders {0} to {4} filled with title, name,
        /// drag data, image, and the wrapped field's plugin data in a TemplatePluginData element
        /// (empty when there is none). doWrapping is cleared first, so the plugin opened below is
        /// handled normally.
        /// </summary>
        private void WrapFieldInlineFunction(ExpressionField fieldToWrap)
        {
            if (wrappingFunctionTemplate == null)
                return;

            doWrapping = false;
            ExpressionField templateToUse;
            var createContextPluginTag = true;
            var datafieldSettings = fieldToWrap.TemplatePluginData != "" ? "<TemplatePluginData>" + fieldToWrap.TemplatePluginData + "</TemplatePluginData>" : "";
           
            if (wrappingFunctionTemplate.DisplayType == "InfoPath Field")
            { 
                var tempInlineTemplate = new ContextRuleTemplate("InlineFunctions", wrappingFunctionTemplate.ImageName, General.Resources.InlineFunctions_InfoPathAttachment2);
                templateToUse = new ExpressionField(tempInlineTemplate, tempInlineTemplate.Title + (tempInlineTemplate.DisplayType.Length > 0 ? " (" + tempInlineTemplate.DisplayType + ")" : ""));
                templateToUse.TemplatePluginData = General.Resources.InlineFunctions_InfoPathAttachment
                                                        .Replace("{0}", wrappingFunctionTemplate.Title)
                                                        .Replace("{1}", wrappingFunctionTemplate.Name)
                                                        .Replace("{2}", wrappingFunctionTemplate.GetHtmlDragData())
                                                        .Replace("{3}", wrappingFunctionTemplate.ImageName)
                                                        .Replace("{4}", datafieldSettings);

            }
            else if (string.Equals(wrappingFunctionTemplate.Name, "ProcessAttachments", StringComparison.OrdinalIgnoreCase))
            {
                // This branch renames the dragged template itself and inserts the chip without
                // opening its plugin.
                wrappingFunctionTemplate.Name = "ProcessAttachmentsFunction";
                templateToUse = new ExpressionField(new ContextRuleTemplate("InlineFunctions", wrappingFunctionTemplate.ImageName, General.Resources.InlineFunction_GetProcessAttachmentSettings), wrappingFunctionTemplate.Title);
                templateToUse.TemplatePluginData = General.Resources.InlineFunctions_GetProcessAttachmentContextPlugin
                                                        .Replace("{0}", wrappingFunctionTemplate.Title)
                                                        .Replace("{1}", "ProcessAttachmentFunction")
                                                        .Replace("{2}", wrappingFunctionTemplate.GetHtmlDragData())
                                                        .Replace("{3}", wrappingFunctionTemplate.ImageName)
                                                        .Replace("{4}", datafieldSettings);
                createContextPluginTag = false;
            }
            else
            {
                var tempInlineTemplate = new ContextRuleTemplate("InlineFunctions", wrappingFunctionTemplate.ImageName, General.Resources.InlineFunctions_Attachment2);
                templateToUse = new ExpressionField(tempInlineTemplate, tempInlineTemplate.Title + (tempInlineTemplate.DisplayType.Length > 0 ? " (" + tempInlineTemplate.DisplayType + ")" : ""));
                templateToUse.TemplatePluginData = General.Resources.InlineFunctions_Attachment
                                                        .Replace("{0}", wrappingFunctionTemplate.Title)
                                                        .Replace("{1}", wrappingFunctionTemplate.Name)
                                                        .Replace("{2}", wrappingFunctionTemplate.GetHtmlDragData())
                                                        .Replace("{3}", wrappingFunctionTemplate.ImageName)
                                                        .Replace("{4}", datafieldSettings);
            }

            // The chip goes in at the caret like any dropped field; every branch except the
            // attachments one then opens its plugin as new, so cancelling removes the chip.
            AddExpressionField(templateToUse);

            if (createContextPluginTag)
                ShowPlugin(templateToUse, true);
        }

        /// <summary>
        /// A click proceeds only if the debounce allows it. The button is disabled until the wizard
        /// raises ContextBrowserDisplayed. Expanding sets Height to the original plus 50, for
        /// example 200 to 250, and grows the inner frames in OnExpanded after the resize;
        /// retracting shrinks everything at once before the resize.
        /// </summary>
        private void SaveForLater_Click(object sender, RoutedEventArgs e)
        {
            if (_allowExpanding || System.Environment.TickCount - _previousExpandCheckTimeStamp > 1000)
            {
                this.SaveForLater.IsEnabled = false;
                _previousExpandCheckTimeStamp = Environment.TickCount;
                _allowExpanding = false;
                if (!_isExpanded)
                {
                    _isExpanded = true;
                    this.Height = _originalHeight + ExpandSize;
                    (_wizardContainer.CurrentPage as Sourcecode.WebDesigner.Designer.PluginContainer).RefreshHeight();
                    _wizardContainer.DoResize(_wizardContainer.CurrentPage, new WizardContainer.OnResizeCompletedDelegate(OnExpanded));
                }
                else
                {
                    _isExpanded = false;
                    ReuseGrid.Visibility = Visibility.Collapsed;
                    this.Height = _originalHeight;
                    (_wizardContainer.CurrentPage as Sourcecode.WebDesigner.Designer.PluginContainer).RefreshHeight();
                    LayoutRoot.Height = LayoutRoot.Height - ExpandSize;
                    MainFrame.Height -= ExpandSize;
                    _wizardContainer.DoResize(_wizardContainer.CurrentPage, new WizardContainer.OnResizeCompletedDelegate(OnRetracted));
                }
                // A handler is added on every accepted click and removes itself when it runs.
                _wizardContainer.ContextBrowserDisplayed += new EventHandler(_wizardContainer_ContextBrowserDisplayed);
            }
        }

        /// <summary>
        /// Re-enables expanding and the button once the wizard has redisplayed its context browser.
        /// </summary>
        void _wizardContainer_ContextBrowserDisplayed(object sender, EventArgs e)
        {
            _wizardContainer.ContextBrowserDisplayed -= new EventHandler(_wizardContainer_ContextBrowserDisplayed);
            _allowExpanding = true;
            this.SaveForLater.IsEnabled = true;
        }

        internal void DisableMultipleDrop()
        {
            _allowMultipleDrop = false;
        }

        /// <summary>
        /// Makes the box read-only; Backspace keeps working through the manual path in
        /// Expression_KeyDown.
        /// </summary>
        internal void DisableUserType()
        {
            this.IsReadOnly = true;
            _allowUserType = false;
        }

        internal void EnableUserType()
        {
            this.IsReadOnly = false;
            _allowUserType = true;
        }

        /// <summary>
        /// When the design-time box is visible its text wins. Otherwise the value joins run text
        /// with each chip's DesigntimeValue, so the run "Hello " followed by a chip with value
        /// "Bob" gives "Hello Bob".
        /// </summary>
        public string GetDesigntimeValue()
        {
            if(DesignTimeValueTextBox.Visibility == Visibility.Visible)
                return DesignTimeValueTextBox.Text;

            StringBuilder sb = new StringBuilder();

            foreach (C1TextElement element in Expression.Document.Children)
            {
                sb.Append(GetDesigntimeValue(element));
            }

            return sb.ToString();
        }

        private string GetDesigntimeValue(C1TextElement element)
        {

            StringBuilder sb = new StringBuilder();

            foreach (C1TextElement child in element.Children)
            {
                if (child is C1Run)
                {
                    var item = child as C1Run;
                    if (!string.IsNullOrEmpty(item.Text))
                    {
                        sb.Append(item.Text);
                    }

                }
                else if (child is C1Inline)
                {
                    // Only chips add their design time value; spans are C1Inline elements that are
                    // not containers, so their text is left out.
                    if (child is C1InlineUIContainer)
                    {
                        var chunk = Convert.FromBase64String(((((child as C1InlineUIContainer).Child as Grid).Children[1]) as TextBlock).Text);
                        ExpressionField ef = new ExpressionField(XDocument.Parse(System.Text.Encoding.Unicode.GetString(chunk, 0, chunk.Length)).Root);
                        sb.Append(ef.DesigntimeValue);
                    }
                }
            }

            return sb.ToString();
        }

        public bool IsDesignTimeValueOptional 
        { 
            get 
            { 
                return !_requiresDesigntimeValue;
            } 
            set 
            { 
                _requiresDesigntimeValue = !value;
            } 
        }

        public bool ShowDesignTimeValueTooltip
        {
            get { return _showDesignTimeValueTooltip; }
            set { _showDesignTimeValueTooltip = value; }
        }

        /// <summary>
        /// Same source as GetDesigntimeValue; GetResultXml writes it into the Default element.
        /// </summary>
        public string DesignTimeValue
        {
            get
            {
                if (DesignTimeValueTextBox.Visibility != Visibility.Visible)
                    return GetDesigntimeValue();
                
                return DesignTimeValueTextBox.Text;
            }
        }

        /// <summary>
        /// Manual Backspace for the plain text boxes. With no selection, it removes the character
        /// before the caret ("abcd" with caret 3 becomes "abd", caret 2); otherwise it removes the
        /// selected range and keeps the caret at its start.
        /// </summary>
        private void Backspace_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (e.Key == Key.Back && (textBox.Text.Length > 0))
            {
                int pos = textBox.SelectionStart;
                // At position 0 with no selection, the else branch removes zero characters, so
                // nothing changes.
                if (textBox.SelectionLength == 0 && textBox.SelectionStart != 0)
                {
                    textBox.Text = textBox.Text.Remove(pos - 1, 1);
                    textBox.SelectionStart = pos - 1;
                }
                else
                {
                    textBox.Text = textBox.Text.Remove(pos, textBox.SelectionLength);
                    textBox.SelectionStart = pos;
                }
            }
        }

        /// <summary>
        /// Restores the normal style after a drag hovered over the box and marked it invalid.
        /// </summary>
        private void Expression_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Expression.Style = this.Resources["RTBStyle"] as Style;
        }
    }
}
