/*
 * Hosts a WPF RichTextBox whose content mixes plain text runs with embedded field parts, each
 * shown as a FieldPartVisual inside an InlineUIContainer. Content moves in two directions: the
 * K2Field setter clones the given parts and RenderViewFromK2Field builds paragraphs from them, and
 * BuildK2Field walks the document back into _k2Field.Parts whenever K2Field, FieldParts,
 * DesignTimeValue or a tooltip hover needs current content. Drops, pastes and wizard edits all
 * pass through RaiseAddingFieldPart, IsFieldPartAllowed, InsertFieldPart or ReplacePart, which
 * raise the adding and added events and apply the SingleField, type and ListField filters. The
 * flags _renderingField, _skipTextChanged and _skipUpdate are set around document rewrites so that
 * OnTextChanged does not mark the box modified or recompute IsEmpty partway through. Border
 * padding switches between a text value and a field value, and is parked in _paddingPending until
 * the template supplies PART_Border.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using IODrawing = System.Drawing;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Used as a base interface for common functionality for K2Textbox and K2SingleLineTextbox
    /// </summary>
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    public class K2TextBoxBase : RichTextBox, IDisposable
    {
        /// <summary>
        /// Name of a custom clipboard format. CopyEvent stores a XAML Span string of the selection
        /// under this name, PasteEvent gives it precedence over every other format, and
        /// AddContextMenuItems checks for it to decide whether Paste is enabled.
        /// </summary>
        private const string K2TEXTBOX_FORMAT = "K2FORMAT-15274F18-21AA-404e-999E-63BA0FE35C46";
        /// <summary>
        /// Page width given to the document while AcceptsReturn is false; AcceptsReturn_Changed
        /// swaps between this value and _orignalPageWidth.
        /// </summary>
        private const double SINGLE_LINE_PAGEWIDTH = 40960;
        /// <summary>
        /// Marker that BuildK2Field writes into a ValueTypePart's FormattingOptions for each
        /// LineBreak inline. It lets RenderViewFromK2Field tell a "\r\n" part that came from a line
        /// break (rebuilt as a LineBreak) from a "\r\n" part that ends a paragraph (which starts a
        /// new Paragraph).
        /// </summary>
        private const string LINEBREAK_ID = "<LineBreak(4f07f751-3e89-46f2-9e13-e55bfdce2baa)>";
        /// <summary>
        /// Border padding used when the box holds only text or nothing. The field variant below is
        /// one unit smaller at the top (3 instead of 4) and applies once CountFieldParts is above
        /// zero.
        /// </summary>
        private Thickness _paddingForText = new Thickness(0.0, 4.0, 0.0, 0.0);
        private Thickness _paddingForFields = new Thickness(0.0, 3.0, 0.0, 0.0);
        /// <summary>
        /// When EnableFormatting is false, OnPreviewKeyDown swallows these keys if Control alone is
        /// held. The base RichTextBox would otherwise use them as alignment and
        /// bold/italic/underline editing shortcuts.
        /// </summary>
        private Key[] invalidKeys = new Key[] { Key.E, Key.R, Key.L, Key.B, Key.I, Key.U };

        #region events
        /// <summary>
        /// Raised through OnIsModifiedChanged on every assignment to IsModified, including
        /// assignments that leave the value unchanged.
        /// </summary>
        internal event EventHandler IsModifiedChanged;
        /// <summary>
        /// Raised by InsertFieldPart just before a field part's wizard runs. Its args carry
        /// _fieldPartDropped, so listeners can tell whether the insertion began as a drag-drop.
        /// </summary>
        internal event EventHandler<WizardRunArgs> BeforeWizardRun;
        /// <summary>
        /// Raised by OnDrop with the original drag args once a dropped K2FieldPart has been
        /// obtained, and before InsertFieldPart runs for it.
        /// </summary>
        internal event EventHandler BeforeInsertFieldPartDropped;
        /// <summary>
        /// Raised from RaiseAddingFieldPart after AddingFieldPart has approved a part. A handler
        /// can substitute a different part through K2FieldPartEventArgs.FieldPart, or set that
        /// property to null to cancel the insertion.
        /// </summary>
        internal event EventHandler<K2FieldPartEventArgs> PreparingFieldPart;
        /// <summary>
        /// Invoked at the end of AddContextMenuItems, after all built-in items are in place. It
        /// receives the mouse args and the FieldPartVisual under the pointer, which may be null.
        /// </summary>
        public event AddingContextMenuItemsHandler AddingContextMenuItems;
        /// <summary>
        /// The handler returns a bool. If it returns false, RaiseAddingFieldPart cancels the
        /// insertion before PreparingFieldPart is raised.
        /// </summary>
        public event AddingPartHandler AddingFieldPart;
        /// <summary>
        /// Raised with the part that actually ended up in the document: the clone held by the new
        /// visual in InsertFieldPart, or each accepted part during a K2TEXTBOX_FORMAT paste.
        /// </summary>
        public event FieldPartAddedHandler FieldPartAdded;
        /// <summary>
        /// The handler receives the parts accepted from a K2TEXTBOX_FORMAT paste and returns the
        /// ones to keep. HandleFormat_K2TEXTBOX_FORMAT drops every pasted field that is not in the
        /// returned array, and drops all fields when the handler returns null.
        /// </summary>
        public event FieldPartsPastedHandler FieldPartsPasted;
        /// <summary>
        /// Raised by the IsEmpty setter on every assignment, not only when the value changes.
        /// </summary>
        internal event RoutedEventHandler EmptyChanged;
        #endregion

        #region constructors
        /// <summary>
        /// Registers the dependency properties before any instance exists. Defaults: AllowUserInput
        /// true, DisableSmartWindow, EnableFormatting, IsEmpty and SingleField false, both filters
        /// null, and ListField Any.
        /// </summary>
        static K2TextBoxBase()
        {
            AllowUserInputProperty = DependencyProperty.Register("AllowUserInput", typeof(bool), typeof(K2TextBoxBase), new UIPropertyMetadata(true));
            DisableSmartWindowProperty = DependencyProperty.Register("DisableSmartWindow", typeof(bool), typeof(K2TextBoxBase), new UIPropertyMetadata(false));
            DataFieldTypeFilterProperty = DependencyProperty.Register("DataFieldTypeFilter", typeof(DataTypes[]), typeof(K2TextBoxBase), new UIPropertyMetadata(null));
            EnableFormattingProperty = DependencyProperty.Register("EnableFormatting", typeof(bool), typeof(K2TextBoxBase), new UIPropertyMetadata(false));
            FieldPartFilterProperty = DependencyProperty.Register("FieldPartFilter", typeof(Type[]), typeof(K2TextBoxBase), new UIPropertyMetadata(null));
            IsEmptyProperty = DependencyProperty.Register("IsEmpty", typeof(bool), typeof(K2TextBoxBase), new UIPropertyMetadata(false));
            SingleFieldProperty = DependencyProperty.Register("SingleField", typeof(bool), typeof(K2TextBoxBase), new UIPropertyMetadata(false));
            ListFieldProperty = DependencyProperty.Register("ListField", typeof(ListType), typeof(K2TextBoxBase), new UIPropertyMetadata(ListType.Any));

            // Makes WPF take this control's template from a style keyed on K2TextBoxBase.
            // OnApplyTemplate expects that template to contain the Border named PART_Border.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2TextBoxBase), new FrameworkPropertyMetadata(typeof(K2TextBoxBase)));
        }
        #endregion


        #region Dependency Properties
        /// <summary>
        /// The User can enter standard text
        /// </summary>
        public static readonly DependencyProperty AllowUserInputProperty;

        /// <summary>
        /// Disables User from editing SmartField's text
        /// </summary>
        public static readonly DependencyProperty DisableSmartWindowProperty;

        /// <summary>
        /// DataFields of the given types can be added to this text box
        /// </summary>
        public static readonly DependencyProperty DataFieldTypeFilterProperty;

        /// <summary>
        /// Allow the user to format the text being entered.
        /// </summary>
        public static readonly DependencyProperty EnableFormattingProperty;

        /// <summary>
        /// Objectives of only the given types can be added to this text box
        /// </summary>
        public static readonly DependencyProperty FieldPartFilterProperty;

        /// <summary>
        /// Whether the text box is empty. This property is provided for 
        /// use with a ControlTemplate that handles the cases 
        /// such as showing a watermark when the text box is empty.
        /// </summary>
        public static readonly DependencyProperty IsEmptyProperty;
        /// <summary>
        /// Backing model for the box's content. BuildK2Field refills it in place from the document,
        /// the K2Field setter replaces it, and RenderViewFromK2Field reads it. The public K2Field
        /// getter returns a clone, while InternalField exposes this live instance.
        /// </summary>
        private K2Field _k2Field;
        /// <summary>
        /// When true, InsertFieldPart removes the first embedded InlineUIContainer before inserting
        /// the new part, and a K2TEXTBOX_FORMAT paste accepts only the first field it encounters.
        /// </summary>
        public static readonly DependencyProperty SingleFieldProperty;
        /// <summary>
        /// Consulted by IsFieldPartAllowed for K2FieldPart types whose exact type is listed in
        /// FieldPartFilter. Any accepts the part, ListOnly requires IsList to be true, and NoList
        /// requires IsList to be false.
        /// </summary>
        public static readonly DependencyProperty ListFieldProperty;
        #endregion

        #region template
        /// <summary>
        /// True only while RenderViewFromK2Field rebuilds the document, so the TextChanged events
        /// caused by that rebuild do not set IsModified.
        /// </summary>
        private bool _renderingField;
        /// <summary>
        /// Backing field for IsModified. The K2Field setter clears it directly, so loading a new
        /// field raises no IsModifiedChanged.
        /// </summary>
        private bool _isModified;
        /// <summary>
        /// Set to true around ReplacePart after a wizard edit and cleared immediately after;
        /// exposed through SkipUpdate.
        /// </summary>
        private bool _skipUpdate;
        /// <summary>
        /// While true, OnTextChanged skips the base TextChanged handling and the IsEmpty
        /// recalculation. It is set while pasted block containers are rewritten and during
        /// RenderViewFromK2Field, and is exposed through SkipTextChanged.
        /// </summary>
        private bool _skipTextChanged;
        private K2Field _originalInstance;
        /// <summary>
        /// Document.PageWidth captured in the constructor before any AcceptsReturn change. It is
        /// restored when AcceptsReturn becomes true.
        /// </summary>
        private double _orignalPageWidth;
        /// <summary>
        /// Set by OnDrop once a dropped part has gone through InsertFieldPart. It stays true
        /// afterwards, so every later drop that carries the persistable format also applies field
        /// padding.
        /// </summary>
        private bool _fieldPartAdded;
        /// <summary>
        /// Template border whose Padding SetContentPadding changes. It is null until
        /// OnApplyTemplate runs, and Dispose nulls it again.
        /// </summary>
        private Border PART_Border;
        /// <summary>
        /// Padding requested by SetContentPadding before the template existed; OnApplyTemplate
        /// consults and resets it.
        /// </summary>
        private Thickness _paddingPending;
        /// <summary>
        /// Hover tooltip sequence: OnMouseMove starts the open timer (interval 1000); its tick
        /// opens the tooltip and starts the close timer (interval 3000); the close tick hides the
        /// tooltip again.
        /// </summary>
        private K2Timer _toolTipTimerOpen;
        private K2Timer _toolTipTimerClose;
        private ToolTip _toolTip;
        private Run _bufferRun;
        private K2MenuItem _mnuEditWizard;
        /// <summary>
        /// The delegates are kept in fields so Dispose can remove exactly the instances that the
        /// constructor added.
        /// </summary>
        private DataObjectCopyingEventHandler _copyEvent;
        private DataObjectPastingEventHandler _pasteEvent;

        private EventHandler _acceptsReturnChangedEvent;
        private EventHandler _disableSmartWindowPropertyChangedEvent;
        /// <summary>
        /// Owner for wizard dialogs. ParentWindow is used when set, otherwise ParentWindowHandle.
        /// </summary>
        private Window _window;
        private IntPtr _windowHandle;
        /// <summary>
        /// Context object passed to every wizard Run call and to FindServiceProvider. OnDrop also
        /// hands it to SerializationInfoProvider as the container for the deserialized part.
        /// </summary>
        private object _context;
        private bool _isDisposed;
        /// <summary>
        /// Items created for the current context menu. Each list is kept so the Click handlers can
        /// be detached before AddContextMenuItems rebuilds the menu.
        /// </summary>
        private List<System.Windows.Controls.MenuItem> _formattingOptions;
        private List<System.Windows.Controls.MenuItem> _fontFamilyOptions;
        private List<System.Windows.Controls.MenuItem> _fontSizeOptions;
        /// <summary>
        /// True only while OnDrop is inserting a part, so the WizardRunArgs raised from
        /// InsertFieldPart report a drop.
        /// </summary>
        private bool _fieldPartDropped;
        /// <summary>
        /// True only while a double-click wizard is running in OnMouseDown; exposed through
        /// IgnoreInherittedFocusBehaviour.
        /// </summary>
        private bool _ignoreInherittedFocusBehaviour;
        /// <summary>
        /// Set at the end of PasteEvent and consumed by the next OnTextChanged, which then moves
        /// pasted block-level field visuals into paragraphs.
        /// </summary>
        private bool _paseEventFired;
        private bool _skipEventFieldPartRemoved;
        #endregion

        #region constructors
        /// <summary>
        /// ExecuteWizard starts true, and DisableSmartWindow_Changed later keeps it in step with
        /// DisableSmartWindow. The constructor also wires the clipboard, tooltip and
        /// property-change handlers that Dispose removes.
        /// </summary>
        public K2TextBoxBase()
        {
            // set internal state variables
            ExecuteWizard = true;

            // Captured here, before AcceptsReturn can change, so AcceptsReturn_Changed has the
            // default width to restore.
            _orignalPageWidth = Document.PageWidth;

            // event handlers for copy/paste functionality
            _copyEvent = new DataObjectCopyingEventHandler(CopyEvent);
            _pasteEvent = new DataObjectPastingEventHandler(PasteEvent);
            // Passing true for handledEventsToo makes CopyEvent and PasteEvent run even when the
            // RichTextBox has already marked the copying or pasting event as handled.
            AddHandler(DataObject.CopyingEvent, _copyEvent, true);
            AddHandler(DataObject.PastingEvent, _pasteEvent, true);


            // setup the tootltip control
            _toolTipTimerOpen = new K2Timer(1000);
            // Both timers are ticked back into this control. The tooltip handlers below and
            // OnMouseMove/OnMouseLeave coordinate them through IsRunning checks.
            _toolTipTimerOpen.Tick += _toolTipTimerOpen_Tick;
            _toolTipTimerClose = new K2Timer(3000);
            _toolTipTimerClose.Tick += _toolTipTimerClose_Tick;
            _toolTip = new ToolTip();
            _toolTip.FontFamily = new FontFamily("Arial");
            _toolTip.FontSize = 11;
            _toolTip.Foreground = Brushes.Black;
            _toolTip.FontWeight = FontWeights.Normal;
            _toolTip.FontStretch = FontStretches.Normal;
            _toolTip.Placement = PlacementMode.Bottom;
            _toolTip.Closed += _toolTip_Closed;
            _toolTip.Opened += _toolTip_Opened;

            // watch for AcceptsReturn changes to modify the document's page width.
            DependencyPropertyDescriptor propAcceptsReturn =
                DependencyPropertyDescriptor.FromProperty(TextBox.AcceptsReturnProperty, typeof(K2TextBoxBase));
            // AddValueChanged registers this instance with the descriptor. Dispose removes the
            // registration using the same stored delegate.
            if (propAcceptsReturn != null)
            {
                _acceptsReturnChangedEvent = new EventHandler(AcceptsReturn_Changed);
                propAcceptsReturn.AddValueChanged(this, _acceptsReturnChangedEvent);
            }


            // watch for DisableWindow changes to control whether 
            // SmartFields show the wizard "button".
            DependencyPropertyDescriptor propDisableSmartWindow =
              DependencyPropertyDescriptor.FromProperty(DisableSmartWindowProperty, typeof(K2TextBoxBase));
            if (propDisableSmartWindow != null)
            {
                _disableSmartWindowPropertyChangedEvent = new EventHandler(DisableSmartWindow_Changed);
                propDisableSmartWindow.AddValueChanged(this, _disableSmartWindowPropertyChangedEvent);
            }

            // manage the K2Field instance for the SmartField
            _k2Field = new K2Field();

            // set some properties
            UndoLimit = 5;

            // create com item
            _mnuEditWizard = new K2MenuItem("Edit...");
            // A single shared item. AddContextMenuItems re-adds it on each right-click with Tag
            // set to the target part, and _mnuEditWizard_Click clears that Tag after use.
            _mnuEditWizard.Click += _mnuEditWizard_Click;


            // setup formatting options
            _fontFamilyOptions = new List<System.Windows.Controls.MenuItem>();
            _formattingOptions = new List<System.Windows.Controls.MenuItem>();
            _fontSizeOptions = new List<System.Windows.Controls.MenuItem>();

            // Default line height of 1.5; SetSpacing later switches it to 1.0 or NaN.
            SetValue(Block.LineHeightProperty, 1.5);
        }

        /// <summary>
        /// Keeps ExecuteWizard the inverse of DisableSmartWindow. Setting DisableSmartWindow to
        /// true stops wizards on double-click and on drop, and removes the Edit... menu item.
        /// </summary>
        private void DisableSmartWindow_Changed(object sender, EventArgs e)
        {
            ExecuteWizard = !DisableSmartWindow;
        }

        /// <summary>
        /// Switches between multi-line and single-line layout whenever AcceptsReturn changes.
        /// </summary>
        private void AcceptsReturn_Changed(object sender, EventArgs e)
        {
            if (AcceptsReturn)
            {
                // restore the original pagewidth so paragraphs behave as usual.
                Document.PageWidth = _orignalPageWidth;
                // Can not interopt properly with the base padding settings for the RichTextbox. 
                // It's cutting off text and/or resizing the visible area improperly.
                Padding = new Thickness(0.0, 4.0, 0.0, 0.0);
            }
            else
            {
                // change to infinity so there is only 1 possible paragraph line
                Document.PageWidth = SINGLE_LINE_PAGEWIDTH;
            }
        }
        #endregion

        #region overrides
        /// <remarks/>
        public override void OnApplyTemplate()
        {
            // Runs the base template handling first so GetTemplateChild can find the parts of the
            // applied template.
            base.OnApplyTemplate();

            // handle template parts: Border
            PART_Border = GetTemplateChild("PART_Border") as Border;

            // execute code
            // 1. set empty value to what IsEmpty calculates
            IsEmpty = CheckIfEmpty();

            // If the pending padding equals zero thickness, it is written to the border and then
            // reset. Otherwise padding is chosen from the content: text padding when the box is
            // empty or has no field parts, and field padding when CountFieldParts is above zero.
            if (_paddingPending.Equals(new Thickness(0.0)))
            {
                PART_Border.Padding = _paddingPending;
                _paddingPending = new Thickness(0.0);
            }
            else
            {
                if (IsEmpty)
                    SetContentPadding(_paddingForText);
                else
                {
                    if (CountFieldParts() > 0)
                        SetContentPadding(_paddingForFields);
                    else
                        SetContentPadding(_paddingForText);
                }
            }
        }

        /// <summary>
        /// The base handler runs first, so the filtering below only decides whether the event is
        /// marked handled before the RichTextBox's own key processing.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (!EnableFormatting)
            {
                for (int i = 0; i < invalidKeys.Length; i++)
                {
                    if (e.Key == invalidKeys[i])
                    {
                        // Requires Control alone: ModifierKeys is compared with ==, so
                        // Ctrl+Shift+B, for example, is not blocked.
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            e.Handled = true;
                            break;
                        }
                    }
                }
            }

            // check AllowUserInput property
            if (AllowUserInput == false)
            {
                // With AllowUserInput false, End, Delete and Tab (when AcceptsTab is false) return
                // without marking the event handled. Navigation and Backspace keys, plus
                // Ctrl+V/C/X/Z/Y, also fall through unhandled. Every other key, such as typing
                // "a", is marked handled so it inserts nothing.
                if (e.Key == Key.End || e.Key == Key.Delete || (AcceptsTab == false && e.Key == Key.Tab))
                {
                    return;
                }
                else if (e.Key == Key.Escape || e.Key == Key.End || e.Key == Key.Home || e.Key == Key.Prior || e.Key == Key.Next || e.Key == Key.Back ||
                  ((e.Key == Key.V) && (Keyboard.Modifiers == ModifierKeys.Control)) ||
                  ((e.Key == Key.C) && (Keyboard.Modifiers == ModifierKeys.Control)) ||
                  ((e.Key == Key.X) && (Keyboard.Modifiers == ModifierKeys.Control)) ||
                  ((e.Key == Key.Z) && (Keyboard.Modifiers == ModifierKeys.Control)) ||
                  ((e.Key == Key.Y) && (Keyboard.Modifiers == ModifierKeys.Control)))
                {

                }
                else
                {
                    // Handling the preview event keeps the keystroke from reaching the
                    // RichTextBox, which is what blocks free text entry.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Runs for every document change, including the changes made by PasteEvent,
        /// InsertFieldPart and RenderViewFromK2Field.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // set internal state management properties
            if (!_renderingField)
                IsModified = true;

            // IsModified was already set above unless a render is in progress. Only the base
            // TextChanged and the emptiness check are suppressed by _skipTextChanged.
            if (!_skipTextChanged)
            {
                base.OnTextChanged(e);
                IsEmpty = CheckIfEmpty();
            }

            // After a paste, any FieldPartVisual that landed in a BlockUIContainer is moved into a
            // new Paragraph inside an InlineUIContainer. CountFieldParts, BuildK2Field and
            // ReplacePart only scan Paragraph inlines, so they would otherwise miss it.
            if (_paseEventFired)
            {
                _paseEventFired = false;
                try
                {
                    IList blocks = Document.Blocks;
                    for (int i = 0; i < blocks.Count; i++)
                    {
                        if (blocks[i] is BlockUIContainer)
                        {
                            BlockUIContainer bui = (BlockUIContainer)blocks[i];
                            FieldPartVisual fieldVisual = bui.Child as FieldPartVisual;

                            if (fieldVisual != null)
                            {
                                // Detaches the visual before it is placed in the new
                                // InlineUIContainer, because a UIElement can have only one parent.
                                bui.Child = null;

                                Paragraph temp = new Paragraph(new InlineUIContainer(fieldVisual));
                                // Suppresses the nested TextChanged handling caused by the insert
                                // and the remove. The new paragraph takes the removed block's
                                // index, so the loop continues correctly.
                                _skipTextChanged = true;
                                Document.Blocks.InsertBefore(bui, temp);
                                Document.Blocks.Remove(bui);

                                _skipTextChanged = false;
                            }
                        }
                    }
                }
                catch
                {
                    // do nothing
                }
            }

            // Padding is recomputed on every change, because typing or deleting may add or remove
            // the last field part.
            if (CountFieldParts() > 0)
                SetContentPadding(_paddingForFields);
            else
                SetContentPadding(_paddingForText);
        }

        /// <summary>
        /// The base runs first, so a rejection by DragEnterAndOver overrides whatever effects the
        /// RichTextBox set.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            // do not allow invalid drags to reach this textbox
            DragEnterAndOver(e);
        }

        /// <summary>
        /// Repeated on every drag-over, so a disallowed part stays rejected for the whole drag.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            // do not allow invalid drags to reach this textbox
            DragEnterAndOver(e);
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            base.OnQueryContinueDrag(e);
        }

        /// <summary>
        /// Only data in ClipBoardFormats.CF_PersistableObjectFormat is turned into a field part;
        /// other drops get just the base RichTextBox behaviour.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // exit if the drop comes from outside a CALRELIO app 
            // like Excel or another process. If so, do not add it.
            if (e.Data.GetDataPresent(ClipBoardFormats.CF_PersistableObjectFormat))
            {
                // obtain a reference to position in textbox
                // where the drop was made
                Point p = e.GetPosition(this);
                // Passing true for snapToText returns the nearest insertion position even when the
                // drop point is not over text.
                TextPointer tp = GetPositionFromPoint(p, true);

                // setup a reference to the FieldPart that is being serialized
                K2FieldPart k2FieldPart = null;
                // The payload is either a MemoryStream of serialized data or a live
                // PersistableObject. A PersistableObject that is not a K2FieldPart yields null,
                // and nothing is inserted.
                var o = e.Data.GetData(ClipBoardFormats.CF_PersistableObjectFormat);

                if (o is MemoryStream)
                {
                    // The provider is created with Context cast to PersistableContainerObject,
                    // which is null when Context is some other type.
                    using (SerializationInfoProvider provider = new SerializationInfoProvider(Context as PersistableContainerObject))
                    {
                        k2FieldPart = provider.Load(o as MemoryStream) as K2FieldPart;
                    }
                }
                else if (o is PersistableObject)
                {
                    k2FieldPart = o as K2FieldPart;
                }

                if (k2FieldPart is K2FieldPart)
                {
                    _fieldPartDropped = true;
                    K2FieldPart f = k2FieldPart as K2FieldPart;

                    var handler = BeforeInsertFieldPartDropped;
                    if (handler != null) handler(this, e);

                    // The dropped part's wizard runs only when ExecuteWizard is true and the part
                    // implements IWizardConfigurable.
                    bool flag = (ExecuteWizard && f is IWizardConfigurable);
                    InsertFieldPart(f, tp, flag);

                    _fieldPartAdded = true;
                }

                // on every drop, lets set the padding appropriately. This is necessary
                // because we don't always know if the user entered some text or fields
                if (_fieldPartAdded)
                    SetContentPadding(_paddingForFields);
            }

            // Cleared on every exit path, so BeforeWizardRun reports a drop only for wizards
            // started by this call.
            _fieldPartDropped = false;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Stops both timers, hides the tooltip, and clears its target and Tag, so the next
        /// OnMouseMove over a field starts the sequence from the beginning.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // disable the tooltip
            if (_toolTipTimerClose != null && _toolTipTimerClose.IsRunning)
            {
                _toolTipTimerClose.Stop();
            }

            if (_toolTipTimerOpen != null && _toolTipTimerOpen.IsRunning)
            {
                _toolTipTimerOpen.Stop();
            }

            if (_toolTip != null)
            {
                if (_toolTip.IsOpen)
                    _toolTip.IsOpen = false;

                _toolTip.PlacementTarget = null;
                _toolTip.Tag = null;
            }

        }

        /// <summary>
        /// Tag holds the FieldPartVisual captured when the menu was built; the item's header text
        /// ("8" through "72") is passed as the new size.
        /// </summary>
        private void mnuFontSize_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
            FieldPartVisual fp = item.Tag as FieldPartVisual;
            fp.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Size, item.Header.ToString());
        }

        /// <summary>
        /// Passes the clicked family name from the item header to the visual captured in Tag.
        /// </summary>
        private void fontFamilyItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
            FieldPartVisual fp = item.Tag as FieldPartVisual;
            fp.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Family, item.Header.ToString());
        }

        /// <summary>
        /// Bold, italic and underline all share this handler; the item's header text decides which
        /// formatting option is sent to the visual.
        /// </summary>
        void mnuFormatting_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
            FieldPartVisual fp = item.Tag as FieldPartVisual;

            // Headers are lowercased before comparison, matching the "Bold", "Italic" and
            // "Underline" labels set in AddContextMenuItems.
            if (item.Header.ToString().ToLower() == "bold")
                fp.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Bold);

            if (item.Header.ToString().ToLower() == "italic")
                fp.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Italic);

            if (item.Header.ToString().ToLower() == "underline")
                fp.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Underline);
        }

        /// <summary>
        /// True only while OnMouseDown has a double-click wizard open.
        /// </summary>
        internal bool IgnoreInherittedFocusBehaviour
        {
            get { return _ignoreInherittedFocusBehaviour; }
        }

        /// <summary>
        /// A single right-click rebuilds the context menu unless DisableMenuItems is set. A left
        /// double-click on a field part opens that part's wizard and replaces the part with the
        /// result.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // right button should open the K2ContextMenu
            if (e.RightButton == MouseButtonState.Pressed && e.ClickCount == 1 && !DisableMenuItems)
                AddContextMenuItems(e);

            // double click for wizards
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                // obtain a reference to position in textbox
                TextPointer tp = GetPositionFromPoint(e.GetPosition(this), false);

                // With snapToText false, the pointer is null when the click is not over content,
                // so nothing further happens.
                if (tp == null)
                    return;

                // Takes the element adjacent to the pointer in its logical direction, which is the
                // embedded FieldPartVisual when the mouse is over a field.
                var nextElem = tp.GetAdjacentElement(tp.LogicalDirection) as UIElement;

                #region check for wizard
                if (nextElem != null && nextElem is FieldPartVisual)
                {
                    FieldPartVisual fpv = nextElem as FieldPartVisual;
                    if (fpv.K2FieldPart != null)
                    {
                        K2FieldPart fp = fpv.K2FieldPart;

                        if (fp is IWizardConfigurable && ExecuteWizard)
                        {
                            IWizardConfigurable wizInterface = fp as IWizardConfigurable;

                            if (wizInterface.WizardDefinition != null)
                            {
                                // obtain reference to the wizard to start.
                                IWizard wizard = wizInterface.WizardDefinition.CreateInstance() as IWizard;

                                if (wizard is K2FieldPartWizard)
                                {
                                    K2FieldPartWizard fpWiz = (K2FieldPartWizard)wizard;
                                    // The wizard edits a clone, so a cancelled wizard leaves the
                                    // part in the document untouched.
                                    fpWiz.InitializeFieldPart(fp.Clone<K2FieldPart>());

                                    // run the wizard and capture the results
                                    // so we can update the field displayed in the textbox
                                    _ignoreInherittedFocusBehaviour = true;
                                    IntPtr hwnd = IntPtr.Zero;

                                    // Chooses the dialog owner: ParentWindow if set, otherwise
                                    // ParentWindowHandle, and otherwise IntPtr.Zero.
                                    if (ParentWindow != null)
                                    {
                                        fpWiz.Run(FindServiceProvider(_context), _context, ParentWindow);
                                    }
                                    else if (ParentWindowHandle != IntPtr.Zero)
                                    {
                                        fpWiz.Run(FindServiceProvider(_context), _context, ParentWindowHandle);
                                    }
                                    else
                                    {
                                        fpWiz.Run(FindServiceProvider(_context), _context, hwnd);
                                    }
                                    _ignoreInherittedFocusBehaviour = false;

                                    if (!(fpWiz.Cancelled)) // was not cancelled
                                    {
                                        // use the skip update flag here so we
                                        // prevent rendering the field twice
                                        _skipUpdate = true;
                                        // ReplacePart finds each container whose FieldPartVisual
                                        // holds fp and swaps in a new visual that holds a clone of
                                        // the wizard's result.
                                        ReplacePart(fp, fpWiz.FieldPart.Clone<K2FieldPart>());
                                        _skipUpdate = false;

                                        // mark as modified
                                        IsModified = true;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            } // if doubleclicked
        }

        /// <summary>
        /// Drives the hover tooltip. Each move over a field part with a description either
        /// retargets an open tooltip or arms the open timer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // obtain a reference to position in textbox
            TextPointer tp = GetPositionFromPoint(e.GetPosition(this), false);

            if (tp == null)
                return;

            var nextElem = tp.GetAdjacentElement(tp.LogicalDirection) as UIElement;

            #region check for wizard
            if (nextElem != null && nextElem is FieldPartVisual)
            {
                FieldPartVisual fpv = nextElem as FieldPartVisual;
                if (fpv.K2FieldPart != null)
                {
                    // rebuild the internal K2Field to contain an
                    // updated version of K2FieldPart[]
                    BuildK2Field();

                    K2FieldPart fp = fpv.K2FieldPart;

                    // Parts with a null or empty Description never show a tooltip.
                    if (fp != null && !String.IsNullOrEmpty(fp.Description))
                    {
                        // ok, we are over a text box and we want a tool tip
                        if (_toolTip.IsOpen)
                        {
                            // ok this is already open, we want to change it to the currently focused tt
                            if (_toolTip.Tag != null && !_toolTip.Tag.Equals(fpv))
                            {
                                // changing to the new item but ONLY if the tool tip is currently open and is a
                                // different element than before
                                _toolTip.IsOpen = false;
                                // The tooltip is closed, given the new field's description and
                                // placement, and reopened, so the popup moves directly to the
                                // field now under the mouse.
                                _toolTip.Content = fp.Description;
                                _toolTip.PlacementTarget = fpv;
                                _toolTip.Tag = fpv;
                                _toolTip.IsOpen = true;
                            }
                            else
                            {
                                // disable close time since we are still over the current field
                                if (_toolTipTimerClose.IsRunning)
                                {
                                    // The mouse is still over the same field, so the pending close
                                    // is cancelled and the tooltip stays up.
                                    _toolTipTimerClose.Stop();
                                }

                                // also shut off any timer that was running to open (i.e. we hovered but left too soon)
                                if (_toolTipTimerOpen.IsRunning)
                                {
                                    _toolTipTimerClose.Stop();
                                }
                            }
                        }
                        else if (!_toolTip.IsOpen && !_toolTipTimerOpen.IsRunning)
                        {
                            // ok for the first time, we need to prepare the tooltip for displaying
                            _toolTip.Content = fp.Description;
                            // First hover over this field: the content and target are prepared
                            // now, and _toolTipTimerOpen_Tick opens the tooltip when the open
                            // timer fires.
                            _toolTip.PlacementTarget = fpv;
                            _toolTip.Tag = fpv;

                            // just start the timer
                            _toolTipTimerOpen.Start();
                        }
                    }
                }
            }
            else
            {
                // ok we need to stop the tooltip since it isn't appropriate here
                if (_toolTipTimerOpen.IsRunning)
                {
                    // Leaving a field cancels a pending open. A tooltip that is already open is
                    // left for the close timer or OnMouseLeave to hide.
                    _toolTipTimerOpen.Stop();
                }
            }
            #endregion
        }

        /// <summary>
        /// Re-applies border padding on focus, since content may have changed without a TextChanged
        /// reaching OnTextChanged.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (CountFieldParts() == 0)
            {
                SetContentPadding(_paddingForText);
            }
            else
            {
                SetContentPadding(_paddingForFields);
            }
        }
        #endregion

        #region private functions (Copy/Paste)

        /// <summary>
        /// When the document contains at least one field part, the selection is also exported as a
        /// XAML Span under K2TEXTBOX_FORMAT. Text-only content keeps the plain RichTextBox copy
        /// behaviour.
        /// </summary>
        private void CopyEvent(object sender, DataObjectCopyingEventArgs e)
        {
            // only care about copy events when there are field parts
            if (CountFieldParts() > 0)
            {
                TextPointer start = Selection.Start;
                TextPointer end = Selection.End;
                TextPointer p1 = start;
                Inline inl = null;
                TextRange tr = null;

                // The root Span carries the WPF presentation namespace and preserves whitespace,
                // so DeserializeXAML can later parse it with XamlReader.Load.
                string textBoxText = "<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xml:space=\"preserve\" xml:lang=\"en-us\">";
                // Steps through context positions from the selection start to its end. Each Run or
                // InlineUIContainer encountered as a parent is appended to the string.
                for (; p1.CompareTo(end) == -1; p1 = p1.GetNextContextPosition(LogicalDirection.Forward))
                {
                    // get parent
                    inl = p1.Parent as Inline;

                    // standard Text in the textbox
                    if (inl is Run)
                    {
                        if (!AcceptsReturn || !EnableFormatting) // Single Line Behavior
                        {
                            // Clips the first and last runs to the selection. Example: in Run
                            // "hello world" with "llo wo" selected, p1 equals start and the run
                            // ends after end, so the range is start..end, which gives "llo wo".
                            if (p1.CompareTo(start) == 0) // first run start text
                                tr = new TextRange(start, inl.ContentEnd.CompareTo(end) > 0 ? end : inl.ContentEnd);
                            else if (inl.ContentEnd.CompareTo(end) > 0) // last run
                                tr = new TextRange(inl.ContentStart, end);
                            else
                                tr = new TextRange(inl.ContentStart, inl.ContentEnd);

                            // SecurityElement.Escape turns characters such as <, > and & into
                            // entities so the run text cannot break the XAML markup.
                            textBoxText += "<Run>" + System.Security.SecurityElement.Escape(tr.Text) + "</Run>";
                        }
                        else
                        {
                            // In formatted multi-line mode the whole Run is serialized with its
                            // formatting properties and is not clipped to the selection.
                            textBoxText += XamlWriter.Save(inl as Run);
                        }

                        // If the next context position still belongs to the same inline, p1 is
                        // advanced once more, so the loop's own step moves past the inline and it
                        // is not appended twice. A failure at the document end is ignored.
                        try
                        {
                            // paragraph behavior message
                            var temp = p1.GetNextContextPosition(LogicalDirection.Forward).Parent;

                            if (temp.Equals(inl))
                            {
                                p1 = p1.GetNextContextPosition(LogicalDirection.Forward);
                            }
                        }
                        catch
                        {
                            // ignore next run exception
                        }
                    }
                    else if (inl is InlineUIContainer) // FieldPart visuals
                    {
                        string fpv = null;
                        try
                        {
                            // XamlWriter.Save serializes the container together with its
                            // FieldPartVisual. If serialization fails, the field contributes an
                            // empty string and is left out.
                            fpv = XamlWriter.Save(inl as InlineUIContainer);
                        }
                        catch
                        {
                            fpv = string.Empty;
                        }

                        textBoxText += fpv;

                        try
                        {
                            // paragraph behavior message
                            var temp = p1.GetNextContextPosition(LogicalDirection.Forward).Parent;

                            if (temp.Equals(inl))
                            {
                                p1 = p1.GetNextContextPosition(LogicalDirection.Forward);
                            }
                        }
                        catch
                        {
                            // ignore next run exception
                        }
                    }
                }

                // Closes the root element. The data is stored as a string and added to the
                // DataObject that the copy operation is already filling, so the other formats
                // remain available.
                textBoxText += "</Span>";
                // be sure to use a string because copying IDataObjects
                // to other apps won't work (i.e. we have a problem serializing other types to other apps and
                // this causes a problem to the app being used).  
                e.DataObject.SetData(K2TEXTBOX_FORMAT, textBoxText);

            }
        }

        /// <summary>
        /// With EnableFormatting false, the pasted data is replaced by a new DataObject holding
        /// exactly one format, chosen in this order: K2TEXTBOX_FORMAT, Xaml/XamlPackage,
        /// UnicodeText, Text, and otherwise empty text. With formatting enabled, the original data
        /// is pasted unchanged.
        /// </summary>
        private void PasteEvent(object sender, DataObjectPastingEventArgs e)
        {
            DataObject newDO = new DataObject();

            // when not formattable, we need to trash all the Data in place and on clipboard
            if (!EnableFormatting)
            {
                // K2TextBox format has precedence over Xaml
                #region paste K2TEXTBOX_FORMAT

                if (e.DataObject.GetDataPresent(K2TEXTBOX_FORMAT))
                {
                    // Returns the XAML of a Span holding only the runs and field parts that this
                    // box accepts; see HandleFormat_K2TEXTBOX_FORMAT.
                    string xaml = HandleFormat_K2TEXTBOX_FORMAT(e);

                    if (xaml != null)
                        newDO.SetData(DataFormats.Xaml, xaml);
                }
                #endregion

                #region Paste SerializedXAML (e.g. copied from this control from another process)

                // Other Formats for ClipBoard Copies from ourself and others that will
                // do "formatted text". If this is used, we need to strip out carriage returns,
                // flags for fields, strip out formatting, etc. based on the settings of this control.
                else if (e.DataObject.GetDataPresent(DataFormats.Xaml) || e.DataObject.GetDataPresent(DataFormats.XamlPackage))
                {
                    // For single-line boxes, ExtractRuns keeps only the Run elements. Paragraphs,
                    // line breaks and embedded field containers from the source are dropped.
                    string xaml = e.DataObject.GetData(DataFormats.Xaml) as string;

                    // remove embedded noise we don't want to access
                    if (!AcceptsReturn)
                        xaml = ExtractRuns(xaml);

                    if (xaml != null)
                        newDO.SetData(DataFormats.Xaml, xaml);
                }
                #endregion

                #region Paste simple standard text
                else
                {
                    // fallbacks for lesser formats that we can strip out the carriage returns
                    if (e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                    {
                        string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;

                        // remove extraneous characters for single-line textboxes
                        if (!AcceptsReturn)
                        {
                            // "\r\n" is removed before "\n", so Windows and Unix line endings both
                            // disappear. Example: "a\r\nb\nc" becomes "abc".
                            text = text.Replace("\r\n", "");
                            text = text.Replace("\n", "");
                        }

                        if (text != null)
                            newDO.SetData(DataFormats.UnicodeText, text);
                    }

                    // superset format anyway
                    else if (e.DataObject.GetDataPresent(DataFormats.Text))
                    {
                        string text = e.DataObject.GetData(DataFormats.Text) as string;

                        // remove extraneous characters for single-line textboxes
                        if (!AcceptsReturn)
                        {
                            text = text.Replace("\r\n", "");
                            text = text.Replace("\n", "");
                        }

                        if (text != null)
                            newDO.SetData(DataFormats.Text, text);
                    }
                    else
                    {
                        // No usable text format was found, so an empty text paste inserts nothing.
                        newDO.SetData(DataFormats.Text, "");
                    }
                }
                #endregion

                // overwrite original DO.
                e.DataObject = newDO;
            }
            // when "Html Input", then consider merging Xaml directly
            else
            {
                // Other Formats for ClipBoard Copies from ourself and others that will
                // do "formatted text". If this is used, we need to strip out carriage returns,
                // flags for fields, strip out formatting, etc. based on the settings of this control.
                if (e.DataObject.GetDataPresent(DataFormats.Xaml))
                {
                    string xaml = e.DataObject.GetData(DataFormats.Xaml) as string;
                }
            }

            // if we are pasting rich text, 
            // check for empty text to set that proeprty accordingly
            IsEmpty = CheckIfEmpty();
            // OnTextChanged, which runs after the pasted content is inserted, reads this flag to
            // relocate block-level field visuals.
            _paseEventFired = true;
        }

        /// <summary>
        /// Cut all the content outside of the run.
        /// </summary>
        private string ExtractRuns(string xaml)
        {
            // Repeatedly takes the text from the first "<Run" through the first "</Run>", appends
            // it to the output and removes it from the source, until no "<Run" remains. Example:
            // "<Paragraph><Run>a</Run><LineBreak/><Run>b</Run></Paragraph>" gives "<Span
            // ...><Run>a</Run><Run>b</Run></Span>". On an exception, the runs collected so far are
            // still closed with "</Span>".
            string newXaml = "<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xml:space=\"preserve\" xml:lang=\"en-us\">";
            int startIndex = 0;
            int endIndex = 0;

            try
            {
                while (true) // mh...yeah something crazy can happen with infinite loop...
                {
                    startIndex = xaml.IndexOf("<Run");

                    if (startIndex == -1)
                        break;

                    endIndex = xaml.IndexOf("</Run>");

                    newXaml = newXaml + xaml.Substring(startIndex, endIndex + ("</Run>".Length) - startIndex);
                    xaml = xaml.Remove(startIndex, endIndex + ("</Run>".Length) - startIndex);
                }

                // our output
                xaml = newXaml;
            }
            catch
            {
                // do nothing for now
            }

            newXaml += "</Span>";
            return newXaml;
        }
        #endregion

        #region private functions (ToolTips)
        /// <summary>
        /// Fires once: it opens the tooltip, stops its own timer, and starts the close timer that
        /// will hide the tooltip later.
        /// </summary>
        private void _toolTipTimerOpen_Tick(object sender, EventArgs e)
        {
            if (_toolTip.IsOpen == false)
            {
                // open the tooltip
                _toolTip.IsOpen = true;
            }

            if (_toolTipTimerOpen.IsRunning)
                _toolTipTimerOpen.Stop();

            if (!_toolTipTimerClose.IsRunning)
                _toolTipTimerClose.Start();
        }

        /// <summary>
        /// Hides the tooltip and clears its target and Tag, so OnMouseMove treats the next hover as
        /// a first hover.
        /// </summary>
        private void _toolTipTimerClose_Tick(object sender, EventArgs e)
        {
            if (_toolTip.IsOpen == true)
            {
                _toolTip.IsOpen = false;
            }

            if (_toolTipTimerClose.IsRunning)
                _toolTipTimerClose.Stop();

            if (_toolTip != null)
            {
                _toolTip.PlacementTarget = null;
                _toolTip.Tag = null;
            }
        }

        /// <summary>
        /// A tooltip opened without a PlacementTarget is reopened against this text box, so the
        /// popup always has an element to position against.
        /// </summary>
        private void _toolTip_Opened(object sender, RoutedEventArgs e)
        {
            if (_toolTip.PlacementTarget == null)
            {
                _toolTip.IsOpen = false;
                _toolTip.PlacementTarget = this;
                _toolTip.IsOpen = true;
            }
        }

        /// <summary>
        /// Stops both timers whenever the tooltip closes, including closes started by WPF itself,
        /// so no stale tick reopens or re-closes it.
        /// </summary>
        private void _toolTip_Closed(object sender, RoutedEventArgs e)
        {
            if (_toolTipTimerOpen.IsRunning)
                _toolTipTimerOpen.Stop();

            if (_toolTipTimerClose.IsRunning)
                _toolTipTimerClose.Stop();
        }
        #endregion

        #region private functions (Context Menu Items)

        /// <summary>
        /// Obtain a prefabricated MenuItem off the current menu item stack.
        /// </summary>
        /// <param name="name">Name of the menu item to returns.</param>
        /// <returns></returns>
        private System.Windows.Controls.MenuItem GetMenuItem(string name)
        {
            // Matches headers case-insensitively by lowercasing them; callers pass lowercase
            // names. Separators are skipped, and null is returned when no item matches.
            foreach (var item in this.ContextMenu.Items)
            {
                if (!(item is K2Separator))
                {
                    System.Windows.Controls.MenuItem menuItem = item as System.Windows.Controls.MenuItem;
                    if (menuItem != null)
                        if (menuItem.Header.ToString().ToLower() == name)
                            return item as System.Windows.Controls.MenuItem;
                }
            }

            return null;
        }

        /// <summary>
        /// New items start disabled; AddContextMenuItems enables them from the selection, clipboard
        /// and undo state.
        /// </summary>
        private K2MenuItem CreateMenuItem(string name)
        {
            K2MenuItem item = new K2MenuItem()
            {
                Header = name,
                IsEnabled = false,
            };

            return item;
        }

        /// <summary>
        /// Tag holds the K2FieldPart stored by AddContextMenuItems. The wizard edits a clone, and
        /// the result replaces the original in the document only when the wizard was not cancelled.
        /// </summary>
        private void _mnuEditWizard_Click(object sender, RoutedEventArgs e)
        {
            IWizardConfigurable config = ((sender as K2MenuItem).Tag as IWizardConfigurable);
            if (config != null)
            {
                K2FieldPartWizard wiz = config.WizardDefinition.CreateInstance() as K2FieldPartWizard;
                wiz.InitializeFieldPart(((K2FieldPart)config).Clone<K2FieldPart>());

                if (ParentWindow != null)
                {
                    wiz.Run(FindServiceProvider(_context), _context, ParentWindow);
                }
                else if (ParentWindowHandle != IntPtr.Zero)
                {
                    wiz.Run(FindServiceProvider(_context), _context, ParentWindowHandle);
                }

                if (!(wiz.Cancelled)) // was not cancelled
                {
                    // use the skip update flag here so we
                    // prevent rendering the field twice
                    _skipUpdate = true;
                    // Same swap as the double-click path: _skipUpdate is held around ReplacePart,
                    // and the box is then marked modified.
                    ReplacePart((K2FieldPart)config, wiz.FieldPart.Clone<K2FieldPart>());
                    _skipUpdate = false;

                    // mark as modified
                    IsModified = true;
                }

            }
            (sender as K2MenuItem).Tag = null;
        }

        /// <summary>
        /// The menu is rebuilt on every right-click, in this order: edit commands, formatting items
        /// (only over a field), the Edit... wizard item, and then the AddingContextMenuItems event.
        /// </summary>
        private void AddContextMenuItems(MouseButtonEventArgs e)
        {
            if (this.ContextMenu == null)
            {
                this.ContextMenu = new K2ContextMenu();
            }

            // common Items
            K2MenuItem mnu_common;

            // reset format menus
            if (_fontFamilyOptions.Count > 0)
            {
                // Handlers are detached before the lists are cleared, so the previous menu's items
                // keep no reference to this control's handlers.
                foreach (System.Windows.Controls.MenuItem item in _fontFamilyOptions)
                    item.Click -= fontFamilyItem_Click;

                _fontFamilyOptions.Clear();
            }

            if (_formattingOptions.Count > 0)
            {
                foreach (System.Windows.Controls.MenuItem item in _formattingOptions)
                    item.Click -= mnuFormatting_Click;

                _formattingOptions.Clear();
            }

            if (_fontSizeOptions.Count > 0)
            {
                foreach (System.Windows.Controls.MenuItem item in _fontSizeOptions)
                    item.Click -= mnuFontSize_Click;

                _fontSizeOptions.Clear();
            }

            // remove all the existing items
            ContextMenu.Items.Clear();

            // start authoring the Menu
            mnu_common = CreateMenuItem("Cut");
            // Each item is bound to the standard ApplicationCommands command, so a click runs the
            // RichTextBox's own Cut, Copy, Paste, Delete, Undo or Redo.
            mnu_common.Command = ApplicationCommands.Cut;
            ContextMenu.Items.Add(mnu_common);

            mnu_common = CreateMenuItem("Copy");
            mnu_common.Command = ApplicationCommands.Copy;
            ContextMenu.Items.Add(mnu_common);

            mnu_common = CreateMenuItem("Paste");
            mnu_common.Command = ApplicationCommands.Paste;
            ContextMenu.Items.Add(mnu_common);

            mnu_common = CreateMenuItem("Delete");
            mnu_common.Command = ApplicationCommands.Delete;
            ContextMenu.Items.Add(mnu_common);

            ContextMenu.Items.Add(new K2Separator());

            mnu_common = CreateMenuItem("Undo");

            mnu_common.Command = ApplicationCommands.Undo;
            ContextMenu.Items.Add(mnu_common);

            mnu_common = CreateMenuItem("Redo");
            mnu_common.Command = ApplicationCommands.Redo;
            ContextMenu.Items.Add(mnu_common);

            // if there is a highlight in place then we should set cut, copy and delete to Active
            if (Selection.IsEmpty == false)
            {
                // Cut, Copy and Delete are enabled only when text is selected.
                GetMenuItem("cut").IsEnabled = true;
                GetMenuItem("copy").IsEnabled = true;
                GetMenuItem("delete").IsEnabled = true;
            }

            // if there is a variableTag or some text in the clip board we should enable paste
            if (Clipboard.ContainsData(K2TEXTBOX_FORMAT) ||
              Clipboard.ContainsData(DataFormats.Rtf) || // RTF info
              Clipboard.ContainsData(DataFormats.UnicodeText) || // plain text
              Clipboard.ContainsData(DataFormats.Xaml) || // Xaml info
              Clipboard.ContainsData(DataFormats.Html) || // Html info
              Clipboard.ContainsData(DataFormats.Text) // plain text  
              )
            {
                // Paste is enabled when the clipboard holds any of the formats checked above: the
                // custom format, RTF, Unicode text, XAML, HTML or plain text.
                GetMenuItem("paste").IsEnabled = true;
            }

            // if there is something to undo or redo, then set the menus appropriately
            if (CanUndo == true)
                GetMenuItem("undo").IsEnabled = true;

            if (CanRedo == true)
                GetMenuItem("redo").IsEnabled = true;

            // add Formatting options if Formatting is enabled
            #region Formatting

            // obtain a reference to position in textbox
            TextPointer tp = GetPositionFromPoint(e.GetPosition(this), false);
            // Stays null unless the right-click lands on an embedded FieldPartVisual. Formatting
            // items and the wizard item depend on it.
            FieldPartVisual myFpv = null;
            if (tp != null)
            {
                var nextElem = tp.GetAdjacentElement(tp.LogicalDirection) as UIElement;

                // trying to get some code reusability going here ...
                if (nextElem is FieldPartVisual)
                {
                    myFpv = nextElem as FieldPartVisual;
                }
            }

            // Formatting items appear only when EnableFormatting is true and the click is on a
            // field that holds a part. Each item keeps the visual in Tag for its Click handler.
            if (EnableFormatting && myFpv != null && myFpv.K2FieldPart != null)
            {
                // remove all the existing items
                K2FieldPart part = myFpv.K2FieldPart;

                // add the separator
                ContextMenu.Items.Add(new K2Separator());

                // Formatting Items
                K2MenuItem mnuFormat = new K2MenuItem();
                mnuFormat.Header = "Bold";
                // Check states come from tags inside FormattingOptions: "<b>" for bold, "<i>" for
                // italic and "<u>" for underline. If FormattingOptions is null, every item starts
                // unchecked.
                if (part.FormattingOptions != null)
                    mnuFormat.IsChecked = part.FormattingOptions.Contains("<b>");
                mnuFormat.IsCheckable = true;
                mnuFormat.Tag = myFpv;
                mnuFormat.Click += new RoutedEventHandler(mnuFormatting_Click);
                _formattingOptions.Add(mnuFormat);

                ContextMenu.Items.Add(mnuFormat);

                mnuFormat = new K2MenuItem();
                mnuFormat.Header = "Italic";
                if (part.FormattingOptions != null)
                    mnuFormat.IsChecked = part.FormattingOptions.Contains("<i>");
                mnuFormat.IsCheckable = true;
                mnuFormat.Tag = myFpv;
                mnuFormat.Click += new RoutedEventHandler(mnuFormatting_Click);
                _formattingOptions.Add(mnuFormat);
                ContextMenu.Items.Add(mnuFormat);

                mnuFormat = new K2MenuItem();
                mnuFormat.Header = "Underline";
                if (part.FormattingOptions != null)
                    mnuFormat.IsChecked = part.FormattingOptions.Contains("<u>");
                mnuFormat.IsCheckable = true;
                mnuFormat.Tag = myFpv;
                mnuFormat.Click += new RoutedEventHandler(mnuFormatting_Click);
                _formattingOptions.Add(mnuFormat);
                ContextMenu.Items.Add(mnuFormat);

                mnuFormat = new K2MenuItem();
                mnuFormat.Header = "Font Family";
                // InstalledFontCollection lists the fonts installed on the machine. One checkable
                // submenu item is created per family name.
                IODrawing.Text.InstalledFontCollection installedFonts = new IODrawing.Text.InstalledFontCollection();
                IODrawing.FontFamily[] fontFamilies = installedFonts.Families;
                string currentFamily = "";

                // Defaults to 11 when no "<size" tag exists. If parsing fails, double.TryParse
                // leaves 0, so no size item is checked.
                double currentSize = 11;
                if (part.FormattingOptions != null)
                {
                    if (part.FormattingOptions.Contains("<size"))
                    {
                        // Reads the value between "<size " and the next ">". Example: "<size 14>"
                        // gives startSize 0 and endSize 8, so Substring(6, 2) yields "14".
                        int startSize = part.FormattingOptions.IndexOf("<size");
                        int endSize = part.FormattingOptions.IndexOf(">", startSize + 1);

                        if (part.FormattingOptions != null)
                            double.TryParse(part.FormattingOptions.Substring(startSize + "<size ".Length, endSize - startSize - "<size ".Length), out currentSize);
                    }
                }

                if (part.FormattingOptions != null)
                {
                    if (part.FormattingOptions.Contains("<font"))
                    {
                        // Reads the family name between "<font " and the next ">". Example: "<font
                        // Arial>" gives startFamily 0 and endFamily 11, so Substring(6, 5) yields
                        // "Arial".
                        int startFamily = part.FormattingOptions.IndexOf("<font");
                        int endFamily = part.FormattingOptions.IndexOf(">", startFamily + 1);

                        if (part.FormattingOptions != null)
                            currentFamily = part.FormattingOptions.Substring(startFamily + "<font ".Length, endFamily - startFamily - "<font ".Length);
                    }
                }

                foreach (IODrawing.FontFamily family in fontFamilies)
                {
                    System.Windows.Controls.MenuItem item = new K2MenuItem();
                    item.Header = family.Name;
                    item.Tag = myFpv;
                    item.IsCheckable = true;
                    item.Click += fontFamilyItem_Click;
                    _fontFamilyOptions.Add(item);
                    mnuFormat.Items.Add(item);

                    // Checks the family whose name exactly equals the parsed one; the comparison
                    // is case-sensitive.
                    if (!(currentFamily == "") && currentFamily.Equals(family.Name))
                    {
                        item.IsChecked = true;
                    }
                }

                ContextMenu.Items.Add(mnuFormat);


                // Add size options here
                mnuFormat = new K2MenuItem();
                mnuFormat.Header = "Font Size";
                // Fixed size list. An item is checked when its value equals currentSize exactly,
                // so a stored size outside the list checks nothing.
                double[] sizes = { 8, 9, 10, 11, 12, 14, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
                foreach (double size in sizes)
                {
                    System.Windows.Controls.MenuItem item = new K2MenuItem();
                    item.IsCheckable = true;
                    item.Header = size.ToString();
                    item.Tag = myFpv;
                    item.Click += mnuFontSize_Click;
                    _fontSizeOptions.Add(item);
                    mnuFormat.Items.Add(item);

                    if (currentSize == size)
                        item.IsChecked = true;
                }

                ContextMenu.Items.Add(mnuFormat);
            }
            #endregion

            #region Wizard Support
            // The shared Edit... item is offered only for wizard-configurable parts that have a
            // WizardDefinition, and only while ExecuteWizard is true.
            if (myFpv != null && myFpv.K2FieldPart is IWizardConfigurable
              && ((IWizardConfigurable)myFpv.K2FieldPart).WizardDefinition != null
              && ExecuteWizard)
            {
                _mnuEditWizard.Tag = myFpv.K2FieldPart;
                ContextMenu.Items.Add(_mnuEditWizard);
            }
            #endregion

            #region raise custom addcontextmenuitem
            // Raised last, so subscribers can append their own items after the built-in ones.
            // myFpv may be null when the click was not on a field.
            if (AddingContextMenuItems != null)
                AddingContextMenuItems(this, e, myFpv);
            #endregion
        }
        #endregion

        #region private functions (General)
        /// <summary>
        /// A string is deserialized through DeserializeFieldPart, a K2FieldPart is returned
        /// unchanged, and any other input yields null.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2FieldPart GetFieldPart(object data)
        {
            if (data is string)
                return DeserializeFieldPart(data as string);
            else if (data is K2FieldPart)
                return data as K2FieldPart;

            return null;
        }

        /// <summary>
        /// Counts only FieldPartVisuals that are direct inlines of top-level Paragraphs. Visuals
        /// nested in a Span or sitting in a BlockUIContainer are not counted.
        /// </summary>
        private int CountFieldParts()
        {
            int numberOfParts = 0;

            foreach (Block block in Document.Blocks)
            {
                if (block is Paragraph)
                {
                    foreach (Inline item in (block as Paragraph).Inlines)
                    {
                        if (item is InlineUIContainer && (item as InlineUIContainer).Child is FieldPartVisual)
                        {
                            numberOfParts++;
                        }
                    }
                }
            }

            return numberOfParts;
        }

        /// <summary>
        /// Marks the drag as refused (DragDropEffects.None, handled) when the persistable payload
        /// fails IsFieldPartAllowed. Payloads in any other format are left to the base control.
        /// </summary>
        private void DragEnterAndOver(DragEventArgs e)
        {
            // do not allow invalid drags to reach this textbox
            if (e.Data.GetDataPresent(ClipBoardFormats.CF_PersistableObjectFormat))
            {
                object o = e.Data.GetData(ClipBoardFormats.CF_PersistableObjectFormat);

                // A stream payload is fully deserialized on each DragEnter and DragOver call, just
                // to run the filter check.
                if (o is Stream)
                {
                    Stream dataAsStream = (Stream)o;

                    // if we are a stream, we have to do a lot of work to discover allowability for the drop ...
                    using (SerializationInfoProvider provider = new SerializationInfoProvider())
                    {
                        // get a reference of the data object ... all of which are PersistableObjects
                        object dragData = provider.Load(dataAsStream);

                        if (IsFieldPartAllowed(dragData) == false)
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                        }
                    }
                }
                else
                {
                    // A live part that is not a K2FieldPart is not checked here.
                    if (o is K2FieldPart)
                    {
                        if (IsFieldPartAllowed(o) == false)
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the custom-format XAML and rebuilds a Span containing only the field parts that
        /// pass the filters and both adding events, plus text runs when AllowUserInput is true. The
        /// FieldPartsPasted handler then prunes the fields, and the Span is returned as XAML.
        /// </summary>
        private string HandleFormat_K2TEXTBOX_FORMAT(DataObjectPastingEventArgs e)
        {
            List<K2FieldPart> fieldPartCollection = new List<K2FieldPart>();

            // when formatting is not allowed, we need to clean XAML and 
            // create a new one for the TextBox (and any spillover to other apps) 
            // to render properly
            string xaml = e.DataObject.GetData(K2TEXTBOX_FORMAT) as string;
            // DeserializeXAML returns null for XAML that cannot be parsed. In that case data is
            // not a Span and an empty Span is produced.
            object data = DeserializeXAML(xaml);

            // now handle the type of content so we can build a new DataObject from the Text, and set that as the return value
            // strip out the Text, and all serialized K2FieldPart[]. We don't allow these for our SingleLine TextBox
            int pastedFieldCounter = 0;
            Span s = new Span();

            if (data is Span)
            {
                // pull out Control data and Text from the content
                Span newContent = data as Span;
                // Adding an inline to s moves it out of newContent, so the index is stepped back
                // after each move and the inline that slides into the same slot is visited next.
                for (int inlineCount = 0; inlineCount < newContent.Inlines.Count; inlineCount++)
                {
                    // only care about FieldParts and Text
                    Inline inl = ((IList)newContent.Inlines)[inlineCount] as Inline;
                    // pastedFieldCounter counts every field visual seen, including rejected ones.
                    // With SingleField, only the first field can pass: counter 1 is allowed and
                    // counter 2 is refused.
                    if (inl is InlineUIContainer && (inl as InlineUIContainer).Child is FieldPartVisual)
                    {
                        // FieldPartVisual copy/paste operations
                        pastedFieldCounter++;

                        // get our FieldPartVisual out by casting
                        InlineUIContainer c = inl as InlineUIContainer;
                        if (c.Child is FieldPartVisual)
                        {
                            FieldPartVisual fp = c.Child as FieldPartVisual;

                            // allocate a FieldPart that is valid for insertion
                            // based on filter settings
                            K2FieldPart part = GetFieldPart(fp.K2FieldPart);

                            // we need to make sure we aren't in a single field state here
                            if (IsFieldPartAllowed(part) && (!SingleField || (SingleField && pastedFieldCounter <= 1)))
                            {
                                // A vetoed field stays in newContent and is not copied into s, so
                                // the loop moves on without stepping the index back.
                                if (RaiseAddingFieldPart(ref part) == false)
                                {
                                    continue; // try the next inline control
                                }

                                // collect valid fieldparts
                                fieldPartCollection.Add(part);
                                // The visual is pointed at the part that RaiseAddingFieldPart may
                                // have substituted, so the pasted field shows the replacement.
                                fp.K2FieldPart = part;

                                // add this to our new span for copy/paste from different CALRELIO process/app
                                s.Inlines.Add(inl as Inline);

                                // Decrement the counter so we don't skip a field for our single2multiline conversion
                                // this is a hack to prevent failure to strip out cross-process/app fields when we convert from SingleLine to MultiLine
                                inlineCount--;

                                // run event
                                if (FieldPartAdded != null)
                                {
                                    FieldPartAdded(this, part);
                                }
                            }
                        }
                    }
                    else if (inl is Run)
                    {
                        // FieldPartVisual copy/paste operations
                        // ALWAYS allow user input when control is set to AllowUserInput = true, or whe nControl is MultiLine.
                        if (AllowUserInput)
                        {
                            // collect Text content
                            s.Inlines.Add(inl as Inline);

                            // Decrement the counter so we don't skip a field for our single2multiline conversion
                            // this is a hack to prevent failure to strip out cross-process/app fields when we convert from SingleLine to MultiLine
                            inlineCount--;
                        }
                    }
                }
            }

            // now allow the interested listeners to
            // allow us to work with fieldParts that were dropped on the textbox
            K2FieldPart[] results = null;

            // Without a FieldPartsPasted handler, every accepted field is kept.
            if (FieldPartsPasted != null)
            {
                results = FieldPartsPasted(this, fieldPartCollection.ToArray());

                // The returned array acts as a whitelist compared with Equals. Fields of s missing
                // from it are removed, and i is stepped back because each removal shifts the later
                // inlines down.
                if (results != null)
                {
                    // remove fieldParts that do not belong to this textbox since the event handler removed these
                    for (int i = 0; i < s.Inlines.Count; i++)
                    {
                        Inline inl = ((IList)s.Inlines)[i] as Inline;
                        if (inl is InlineUIContainer && (inl as InlineUIContainer).Child is FieldPartVisual)
                        {
                            // FieldPartVisual copy/paste operations
                            // get our FieldPartVisual out by casting
                            InlineUIContainer c = inl as InlineUIContainer;

                            if (c.Child is FieldPartVisual)
                            {
                                FieldPartVisual fp = c.Child as FieldPartVisual;

                                // check to see if the field is still here ...
                                if (fp.K2FieldPart != null)
                                {
                                    K2FieldPart part = fp.K2FieldPart;

                                    bool found = false;
                                    // look for this field in the results and 
                                    // remove it if it is not there
                                    for (int j = 0; j < results.Length; j++)
                                    {
                                        if (part.Equals(results[j]))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        s.Inlines.Remove(inl);
                                        i--;
                                    }
                                }
                            }
                        }
                    }
                }
                else // this must be the cancel operation, so remove all fields now
                {
                    // A null result is treated as a cancel: every field container in s that holds
                    // a part is removed, leaving only the text runs.
                    for (int i = 0; i < s.Inlines.Count; i++)
                    {
                        Inline inl = ((IList)s.Inlines)[i] as Inline;
                        if (inl is InlineUIContainer && (inl as InlineUIContainer).Child is FieldPartVisual)
                        {
                            // FieldPartVisual copy/paste operations
                            // get our FieldPartVisual out by casting
                            InlineUIContainer c = inl as InlineUIContainer;

                            if (c.Child is FieldPartVisual && ((c.Child as FieldPartVisual).K2FieldPart != null))
                            {
                                s.Inlines.Remove(inl);
                                i--;
                            }
                        }
                    }
                }
            }

            // Serializes the filtered Span. PasteEvent places this string under DataFormats.Xaml
            // in the new DataObject.
            return XamlWriter.Save(s);
        }
        #endregion

        #region internal functions (for faster execution)

        /// <summary>
        /// Two-stage veto: AddingFieldPart can refuse the part, and then PreparingFieldPart can
        /// replace it (returned through ref) or cancel it by nulling FieldPart. Returns true when
        /// both stages pass or have no subscribers.
        /// </summary>
        private bool RaiseAddingFieldPart(ref K2FieldPart fieldPart)
        {
            var addingPartHandler = AddingFieldPart;
            if (addingPartHandler != null) // if it is handled, lets do it ... otherwise just tuck away and continue
            {
                if (addingPartHandler(this, fieldPart) == false) // we need to cancel all the way down the chain, so exit here.
                {
                    return false;
                }
            }

            var handler = PreparingFieldPart;
            if (handler != null)
            {
                var args = new K2FieldPartEventArgs(fieldPart);
                handler(this, args);

                if (args.FieldPart == null) // cancel the operation
                {
                    return false;
                }

                fieldPart = args.FieldPart;
            }

            return true;
        }

        /// <summary>
        /// Applies only to single-line boxes; multi-line boxes rely on the Padding set in
        /// AcceptsReturn_Changed. Before the template is applied, the value is kept in
        /// _paddingPending.
        /// </summary>
        internal void SetContentPadding(Thickness padding)
        {
            if (!AcceptsReturn)
            {
                if (PART_Border == null)
                {
                    _paddingPending = padding;
                    return;
                }
                PART_Border.Padding = padding;
            }
            else
                return;
        }

        /// <summary>
        /// A K2FieldPart is saved to a memory stream and read back as UTF-8 text. Any other
        /// argument is returned through an "as string" cast, so non-string objects yield null.
        /// </summary>
        public string SerializeFieldPart(object part)
        {
            string text = "";
            if (part is K2FieldPart)
            {
                using (SerializationInfoProvider serializer = new SerializationInfoProvider())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        serializer.Save(part as K2FieldPart, ms);

                        // Rewinds the stream after Save, because reading starts at the current
                        // position, which is at the end after writing.
                        ms.Position = 0;

                        using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                        {
                            text = sr.ReadToEnd();
                        }
                    }
                }
            }
            else
                text = part as string;

            return text;
        }

        /// <summary>
        /// Null or empty input yields null, and so does a payload that deserializes to something
        /// other than a K2FieldPart.
        /// </summary>
        public K2FieldPart DeserializeFieldPart(string data)
        {
            if (data != null && data.Length > 0)
            {
                using (SerializationInfoProvider deSerializer = new SerializationInfoProvider())
                {
                    using (StringReader reader = new StringReader(data))
                    {
                        return deSerializer.Load(reader) as K2FieldPart;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Encodes the string as UTF-8 for XamlReader.Load. Any parse failure returns null instead
        /// of throwing.
        /// </summary>
        private object DeserializeXAML(string xaml)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xaml)))
            {
                try
                {
                    // instantiate our Span wrapper object
                    return XamlReader.Load(ms);
                }
                catch (Exception)
                {
                    // eat the exception, we don't need to
                    // run the specified content
                    return null;
                }
            }

        }

        /// <summary>
        /// Looks for the owning Process to act as the service provider: a Process itself; the
        /// Process of a Line or an Activity; the Activity's Process for an Event; the Parent of an
        /// ExecutableItem, checked recursively; or, for other PersistableObjects, the nearest
        /// containing Process. Returns null when none is found.
        /// </summary>
        protected internal IServiceProvider FindServiceProvider(object item)
        {
            IServiceProvider provider = null;
            if (item is K2Object)
            {
                if (item is Process)
                    provider = item as IServiceProvider;
                else if (item is Line)
                {
                    Process process = (item as Line).Process;
                    if (process != null)
                        provider = process;
                }
                else if (item is Activity)
                {
                    Process process = (item as Activity).Process;
                    if (process != null)
                        provider = process;
                }
                else if (item is Event)
                {
                    Activity activity = (item as Event).Activity;
                    if (activity != null)
                    {
                        if (activity.Process != null)
                            provider = activity.Process;
                    }
                }
            }
            else
            {
                // see if it is an executable item first
                ExecutableItem exec = (item as ExecutableItem);
                // Recurses with the parent, so an ExecutableItem nested under an Activity or Event
                // resolves through that item's branch.
                if (exec != null)
                    return FindServiceProvider(exec.Parent);
                else
                {
                    // Only reached for objects that are not K2Object; a K2Object of some other
                    // type returns null without this container search.
                    PersistableObject obj = (item as PersistableObject);
                    if (obj != null)
                    {
                        Process p = obj.FindContainerOfType<Process>();
                        if (p != null)
                            provider = p;
                    }
                }
            }

            return provider;
        }

        /// <summary>
        /// Returns null for a null provider or when the provider offers no IWizardService;
        /// InsertFieldPart runs a wizard only when this is non-null.
        /// </summary>
        internal IWizardService GetWizardService(IServiceProvider provider)
        {

            if (provider != null)
            {
                return provider.GetService(typeof(IWizardService)) as IWizardService;
            }
            return null;
        }

        /// <summary>
        /// Walks top-level Paragraph inlines, and Span children one level deep, replacing every
        /// container whose visual holds oldPart.
        /// </summary>
        private void ReplacePart(K2FieldPart oldPart, K2FieldPart newPart)
        {
            for (int i = 0; i < Document.Blocks.Count; i++)
            {
                Block currBlock = ((IList)Document.Blocks)[i] as Block;
                if (currBlock is Paragraph)
                {
                    Paragraph p = currBlock as Paragraph;

                    for (int j = 0; j < p.Inlines.Count; j++)
                    {
                        Inline currInline = ((IList)p.Inlines)[j] as Inline;
                        if (currInline is InlineUIContainer)
                        {
                            InlineUIContainer currContainer = ReplaceInline(currInline, oldPart, newPart);

                            if (currContainer != null)
                            {
                                // Insert-before-then-remove keeps the replacement at the same
                                // index, so the loop continues with the inline after it.
                                p.Inlines.InsertBefore(currInline, currContainer);
                                p.Inlines.Remove(currInline);
                            }
                        }
                        else if (currInline is Span)
                        {
                            Span span = currInline as Span;
                            for (int k = 0; k < span.Inlines.Count; k++)
                            {
                                Inline currSpanInline = ((IList)span.Inlines)[k] as Inline;
                                if (currSpanInline is InlineUIContainer)
                                {
                                    InlineUIContainer currContainer = ReplaceInline(currSpanInline, oldPart, newPart);

                                    if (currContainer != null)
                                    {
                                        span.Inlines.InsertBefore(currSpanInline, currContainer);
                                        span.Inlines.Remove(currSpanInline);
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns a new container holding a fresh FieldPartVisual for newPart when inl's visual
        /// holds oldPart (compared with ==), and null otherwise. The new container is centred on
        /// the baseline like the containers InsertFieldPart creates.
        /// </summary>
        private InlineUIContainer ReplaceInline(Inline inl, K2FieldPart oldPart, K2FieldPart newPart)
        {
            InlineUIContainer cont = inl as InlineUIContainer;
            if (cont.Child is FieldPartVisual && ((cont.Child as FieldPartVisual).K2FieldPart == oldPart))
            {
                InlineUIContainer newCont = new InlineUIContainer(new FieldPartVisual()
                {
                    K2FieldPart = newPart,
                    Text = newPart.Text,
                });
                newCont.BaselineAlignment = BaselineAlignment.Center;
                return (InlineUIContainer)newCont;
            }

            return null;
        }

        /// <summary>
        /// Returns false at the first non-empty Run, InlineUIContainer, ListItem or
        /// BlockUIContainer found while walking context positions from the first block's start.
        /// Example: a document that is a single empty Paragraph yields true.
        /// </summary>
        internal bool CheckIfEmpty()
        {
            // this logic tests if any Text or K2FieldParts exist in the textbox. The idea
            // is to use a FALSE return to increment our counter and keep looking for Text.
            // A TRUE return will cause the loop to exit and return TRUE.
            if (Document.Blocks.Count > 0)
            {
                // At each position, the element ending just before it is examined; the walk stops
                // at the document's ContentEnd or at a null pointer.
                for (TextPointer tp = (((IList)Document.Blocks)[0] as Block).ContentStart; tp != null && tp != Document.ContentEnd; tp = tp.GetNextContextPosition(LogicalDirection.Forward))
                {
                    object nextItem = tp.GetAdjacentElement(LogicalDirection.Backward);
                    if (nextItem is Run) // text lies here
                    {
                        if (!String.IsNullOrEmpty((nextItem as Run).Text))
                            return false;
                    }
                    else if (nextItem is InlineUIContainer) // this will be a K2FieldPart
                        return false;
                    else if (nextItem is ListItem) // okay, we are inside a list
                        return false;
                    else if (nextItem is BlockUIContainer)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Inserts without running a wizard, while still raising the adding events.
        /// </summary>
        internal void InsertFieldPart(K2FieldPart part, TextPointer position)
        {
            // prepare the fieldpart if we are allowed to overwrite it
            InsertFieldPart(part, position, false);
        }

        /// <summary>
        /// Order of steps: the veto and substitution events, an optional wizard, the decorator
        /// format option, SingleField removal, insertion of a cloned visual or Run, field padding,
        /// and finally FieldPartAdded. A veto, a cancelled wizard or a null wizard result stops the
        /// insertion entirely.
        /// </summary>
        internal void InsertFieldPart(K2FieldPart part, TextPointer position, bool runWizard)
        {
            if (RaiseAddingFieldPart(ref part) == false)
            {
                return; // do nothing, we shouldn't allow this
            }


            #region check for wizard
            // Only parts that implement IWizardConfigurable and have a WizardDefinition whose
            // instance is a K2FieldPartWizard are edited before insertion.
            if (runWizard && part is IWizardConfigurable)
            {
                IWizardConfigurable wizInterface = part as IWizardConfigurable;

                if (wizInterface.WizardDefinition != null)
                {
                    // obtain reference to the wizard to start.
                    IWizard wizard = wizInterface.WizardDefinition.CreateInstance();

                    if (wizard is K2FieldPartWizard)
                    {
                        // fire this event when we are about to run a wizard for our
                        // field part
                        if (BeforeWizardRun != null)
                        {
                            BeforeWizardRun(this, new WizardRunArgs(_fieldPartDropped));
                        }
                        K2FieldPartWizard fpWiz = (K2FieldPartWizard)wizard;
                        fpWiz.InitializeFieldPart(part.Clone<K2FieldPart>());

                        // run the wizard and capture the results
                        // so we can update the field displayed in the textbox

                        if (GetWizardService(FindServiceProvider(Context)) != null)
                        {
                            // The wizard runs only when FindServiceProvider(Context) yields a
                            // provider that offers IWizardService; otherwise the part is inserted
                            // as it is. The dialog owner is ParentWindow, or else
                            // ParentWindowHandle.
                            if (ParentWindow != null)
                            {
                                fpWiz.Run(FindServiceProvider(Context), Context, ParentWindow);
                            }
                            else
                            {
                                fpWiz.Run(FindServiceProvider(Context), Context, ParentWindowHandle);
                            }
                            // A cancelled wizard aborts the whole insertion, and a completed
                            // wizard's FieldPart replaces the part that will be inserted.
                            if (!(fpWiz.Cancelled)) // was not cancelled
                            {
                                part = ((K2FieldPartWizard)wizard).FieldPart;
                                if (part == null)
                                    return;
                            }
                            else
                                return;
                        }
                    }
                }
            }
            #endregion

            DecoratorPart decPart = part as DecoratorPart;

            if (decPart != null)
            {
                // DecoratorParts are told to render as HTML when formatting is enabled, and as
                // plain text otherwise.
                decPart.DecoratorPartFormatOption = EnableFormatting ? DecoratorPartFormatOptions.Html : DecoratorPartFormatOptions.PlainText;
            }

            #region if single field only, then remove field here
            TextPointer star = null;
            // With SingleField, the first InlineUIContainer in any paragraph is removed, even when
            // it holds no FieldPartVisual. Its start pointer is kept in star, so the new part
            // takes the old one's place instead of going to the requested position.
            if (SingleField)
            {
                bool flag = false;
                for (int iBlock = 0; iBlock < Document.Blocks.Count; iBlock++)
                {
                    Block block = (((IList)Document.Blocks)[iBlock] as Block);

                    if (flag)
                        break;

                    if (block is Paragraph)
                    {
                        for (int iInline = 0; iInline < (block as Paragraph).Inlines.Count; iInline++)
                        {
                            Inline item = (((IList)(block as Paragraph).Inlines)[iInline] as Inline);
                            if (item is InlineUIContainer)
                            {
                                // Captured before the removal so the pointer can still be used as
                                // the insertion position afterwards.
                                star = item.ContentStart;
                                // null out the previous item, if one exists
                                // inlines can contain both Text and variableTags
                                // so we loop through everything until we have only one field
                                if ((item as InlineUIContainer).Child is FieldPartVisual)
                                {
                                    ((item as InlineUIContainer).Child as FieldPartVisual).K2FieldPart = null;

                                }

                                (block as Paragraph).Inlines.Remove(item);

                                // minor optimization
                                flag = true;

                                // we have removed the part that was there
                                break;
                            }
                        }
                    }
                }
            }
            #endregion

            // add the visual presentation of the field part
            // to the textbox
            FieldPartVisual partVisual = new FieldPartVisual();
            // The visual receives a clone, and part is then pointed at that clone, so
            // FieldPartAdded reports the instance that actually lives in the document.
            partVisual.Text = part.Text;
            partVisual.K2FieldPart = part.Clone<K2FieldPart>();
            part = partVisual.K2FieldPart;

            Inline inlineCont = null;
            #region Inline creation
            if (star != null)
            {
                // A ValueTypePart is inserted as a plain Run of its text rather than a field
                // visual. The Run and InlineUIContainer constructors that take a TextPointer
                // insert at that position.
                if (part is ValueTypePart)
                {
                    inlineCont = new Run(((K2FieldPart)part as ValueTypePart).Text, star);
                }
                else
                {
                    inlineCont = new InlineUIContainer(partVisual, star);
                }
                inlineCont.BaselineAlignment = BaselineAlignment.Center;

                // Moves the caret right after the inserted inline so typing continues after the
                // field.
                if (inlineCont != null)
                    CaretPosition = inlineCont.ContentEnd;
            }
            else
            {
                if (part is ValueTypePart)
                {
                    inlineCont = new Run(((K2FieldPart)part as ValueTypePart).Text, position);
                }
                else
                {
                    inlineCont = new InlineUIContainer(partVisual, position);
                }
                inlineCont.BaselineAlignment = BaselineAlignment.Center;

                if (inlineCont != null)
                    CaretPosition = inlineCont.ContentEnd;
            }
            #endregion

            // Field padding is applied after every insertion.
            SetContentPadding(_paddingForFields);

            // run event
            if (FieldPartAdded != null)
            {
                FieldPartAdded(this, part);
            }
        }

        /// <summary>
        /// Checks in order: with no filters, anything is allowed; ItemFilterByName rejects
        /// FunctionFieldParts by name; FieldPartFilter accepts ArtifactLibraryFieldParts by
        /// FieldType string, then requires an exact type match. K2FieldParts then go through
        /// ListField and DataFieldParts through DataFieldTypeFilter. With only ItemFilterByName
        /// set, every part not named there is allowed.
        /// </summary>
        internal bool IsFieldPartAllowed(object dragData)
        {
            if (FieldPartFilter == null && ItemFilterByName == null) return true;

            // Name comparison is exact and case-sensitive; a matching name refuses the part
            // immediately.
            if (ItemFilterByName != null)
            {
                if (dragData is FunctionFieldPart)
                {
                    foreach (string s in ItemFilterByName)
                    {
                        if (((FunctionFieldPart)dragData).Name == s)
                            return false;
                    }

                }
            }

            if (FieldPartFilter != null)
            {
                // FieldType is compared with Type.ToString(), which is the full type name, for
                // example "System.String".
                if (dragData is ArtifactLibraryFieldPart)
                {
                    foreach (Type type in FieldPartFilter)
                    {
                        if ((dragData as ArtifactLibraryFieldPart).FieldType.Equals(type.ToString()))
                        {
                            return true;
                        }
                    }
                }

                // GetType().Equals requires the exact type, so a subclass of a listed type does
                // not match, and a part matching no entry is refused.
                for (int i = 0; i < FieldPartFilter.Length; i++)
                {
                    if (dragData.GetType().Equals(FieldPartFilter[i]))
                    {
                        // Example: a K2FieldPart whose exact type is listed, with IsList false, is
                        // refused when ListField is ListOnly and accepted when it is NoList or
                        // Any.
                        if (dragData is K2FieldPart)
                        {
                            // if AnyList is selected, then we can return true right here.
                            if (ListField == ListType.Any)
                            {
                                return true;
                            }
                            else if (ListField == ListType.ListOnly && (dragData as K2FieldPart).IsList)
                            {
                                return true;
                            }
                            else if (ListField == ListType.NoList && (dragData as K2FieldPart).IsList == false)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (DataFieldTypeFilter != null && dragData.GetType().Equals(typeof(DataFieldPart)) && DataFieldTypeFilter.Length > 0)
                        {
                            for (int j = 0; j < DataFieldTypeFilter.Length; j++)
                            {
                                if ((dragData as DataFieldPart).Type.Equals(DataFieldTypeFilter[j]))
                                {
                                    return true;
                                }
                            }

                            return false; // can't return below because we may have found the FieldPartFilter type (i.e. DataFieldPart), but the data type is not valid
                        }
                        else
                        {
                            return true; // return okay because we have a K2FieldPart but we don't want to filter on data type by now.
                        }
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds _k2Field.Parts from top-level Paragraph inlines: Runs become text parts, field
        /// visuals contribute their K2FieldPart, and LineBreaks become "\r\n" ValueTypeParts marked
        /// with LINEBREAK_ID. An exception stops the rebuild and leaves the parts added so far.
        /// </summary>
        internal void BuildK2Field()
        {
            try
            {
                // clear out existing parts
                _skipEventFieldPartRemoved = true;
                // _skipEventFieldPartRemoved is held true only around Clear.
                _k2Field.Parts.Clear();
                _skipEventFieldPartRemoved = false;

                // rebuild our KField from the data in the textbox.
                for (int iBlockNumber = 0; iBlockNumber < Document.Blocks.Count; iBlockNumber++)
                {
                    Block currBlock = ((IList)Document.Blocks)[iBlockNumber] as Block;
                    if (currBlock is Paragraph)
                    {
                        Paragraph p = currBlock as Paragraph;

                        for (int iInlineNumber = 0; iInlineNumber < p.Inlines.Count; iInlineNumber++)
                        {
                            Inline currInline = ((IList)p.Inlines)[iInlineNumber] as Inline;
                            if (currInline is Run)
                            {
                                // Multi-line boxes keep every Run, even empty ones; single-line
                                // boxes skip empty text.
                                if (AcceptsReturn)
                                    _k2Field.Parts.Add((currInline as Run).Text);
                                else
                                {
                                    string singleLineText = (currInline as Run).Text;
                                    if (!String.IsNullOrEmpty(singleLineText))
                                        _k2Field.Parts.Add(singleLineText);
                                }
                            }
                            else if (currInline is InlineUIContainer)
                            {
                                InlineUIContainer cont = currInline as InlineUIContainer;
                                if (cont.Child is FieldPartVisual)
                                {
                                    FieldPartVisual containerVisual = cont.Child as FieldPartVisual;

                                    K2FieldPart k2FieldPart = GetFieldPart(containerVisual.K2FieldPart);
                                    if (k2FieldPart != null)
                                        _k2Field.Parts.Add(k2FieldPart);
                                }
                            }
                            else if (currInline is LineBreak)
                            {
                                // The marker lets RenderViewFromK2Field rebuild this part as a
                                // LineBreak instead of starting a new paragraph.
                                ValueTypePart newCarriage = new ValueTypePart("\r\n");
                                newCarriage.FormattingOptions = LINEBREAK_ID;
                                _k2Field.Parts.Add(newCarriage);
                            }
                        }

                        // Multi-line boxes end every paragraph, including the last, with an
                        // unmarked "\r\n". Example: paragraphs "a" and "b" give the parts "a",
                        // "\r\n", "b", "\r\n".
                        if (AcceptsReturn)
                        {
                            _k2Field.Parts.Add(new ValueTypePart("\r\n"));
                        }

                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Replaces the document with content built from _k2Field.Parts. _renderingField keeps the
        /// resulting TextChanged events from setting IsModified, and IsEmpty is recomputed at the
        /// end.
        /// </summary>
        internal void RenderViewFromK2Field()
        {
            _renderingField = true;
            _skipTextChanged = true;

            Document.Blocks.Clear();
            Paragraph p = new Paragraph();

            // for the SingleField property - to render field
            // only if we didn't render one already.
            bool singleFieldRendered = false;
            int fieldCount = 0;

            if (_k2Field == null)
            {
                return;
            }

            // fieldCount tracks the position in the loop; _skipTextChanged is cleared when the
            // last part, or an only part, is reached.
            foreach (K2FieldPart part in _k2Field.Parts)
            {
                if (_k2Field.Parts.Count == 1 || fieldCount == _k2Field.Parts.Count - 1)
                {
                    _skipTextChanged = false;
                }

                if (part is ValueTypePart)
                {
                    // Single-line boxes turn every ValueTypePart into a centred Run with all line
                    // endings removed, so paragraph and line-break parts collapse into one line.
                    if (AcceptsReturn == false)
                    {
                        string value = string.Empty;

                        if (part.Value != null)
                        {
                            value = part.Value.ToString();
                        }

                        value = value.Replace("\r\n", "");
                        value = value.Replace("\n", "");
                        Run r = new Run(value);
                        if (AcceptsReturn == false)
                        {
                            r.BaselineAlignment = BaselineAlignment.Center;
                        }
                        p.Inlines.Add(r);
                    }
                    else
                    {
                        if (part.Value != null)
                        {
                            string value = part.Value.ToString();

                            // Multi-line: a "\r\n" carrying LINEBREAK_ID becomes a LineBreak; any
                            // other "\r\n" adds the current paragraph to the document and starts a
                            // new one. This reverses BuildK2Field's output.
                            if (value.ToString().Equals("\r\n"))
                            {
                                if (part.FormattingOptions == LINEBREAK_ID)
                                    p.Inlines.Add(new LineBreak());
                                else
                                {
                                    if (p != null)
                                        Document.Blocks.Add(p);
                                    p = new Paragraph();
                                }
                            }
                            else
                            {
                                Run r = new Run(value);
                                p.Inlines.Add(r);
                            }
                        }
                    }
                }
                else
                {
                    // this is a new thing all together ... 
                    // only if we are allowed to insert here ... 
                    if (SingleField && !singleFieldRendered)
                    {
                        // don't allow field insertion at this point
                        FieldPartVisual v = new FieldPartVisual();
                        // The visual holds the model part itself, not a clone.
                        // InlineCollection.Add wraps a UIElement in an InlineUIContainer, so
                        // CountFieldParts and BuildK2Field find it.
                        v.Text = part.Text;
                        v.K2FieldPart = part;

                        p.Inlines.Add(v);
                        singleFieldRendered = true;
                    }
                    else
                    {
                        // allow field insertion at this point
                        FieldPartVisual v = new FieldPartVisual();
                        v.Text = part.Text;
                        v.K2FieldPart = part;

                        p.Inlines.Add(v);
                        singleFieldRendered = true;
                    }
                }

                fieldCount++;
            }
            // add the paragraph as we are always inside one
            Document.Blocks.Add(p);
            // The final paragraph is added first, and only then is normal TextChanged handling
            // restored, before IsEmpty is recomputed.
            _skipTextChanged = false;

            // check for empty field ...
            IsEmpty = CheckIfEmpty();

            _renderingField = false;
        }

        /// <summary>
        /// true sets the line height to 1.0; false sets NaN, which lets WPF compute the line height
        /// automatically.
        /// </summary>
        internal void SetSpacing(bool @default)
        {
            if (@default == true)
                SetValue(Block.LineHeightProperty, 1.0);
            else
                SetValue(Block.LineHeightProperty, Double.NaN); // or 15 for arial font - looks to be same as default...
        }

        /// <summary>
        /// Clears IsModified through the property, so IsModifiedChanged is raised.
        /// </summary>
        internal void Reset()
        {
            IsModified = false;
        }

        protected virtual void OnIsModifiedChanged()
        {
            if (IsModifiedChanged != null)
            {
                IsModifiedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Places an empty selection at the document end, which moves the caret there.
        /// </summary>
        public void MoveCaretToEnd()
        {
            this.Selection.Select(CaretPosition.DocumentEnd, CaretPosition.DocumentEnd);
        }
        #endregion

        #region public properties
        /// <summary>
        /// Rebuilds _k2Field from the document first, so the value reflects the current content.
        /// </summary>
        public string DesignTimeValue
        {
            get { BuildK2Field(); return _k2Field.DesignTimeValue; }
        }

        public bool AllowUserInput
        {
            get { return (bool)GetValue(AllowUserInputProperty); }
            set { SetValue(AllowUserInputProperty, value); }
        }

        public bool DisableSmartWindow
        {
            get { return (bool)GetValue(DisableSmartWindowProperty); }
            set { SetValue(DisableSmartWindowProperty, value); }
        }

        public SourceCode.Workflow.Authoring.DataTypes[] DataFieldTypeFilter
        {
            get { return (SourceCode.Workflow.Authoring.DataTypes[])GetValue(DataFieldTypeFilterProperty); }
            set { SetValue(DataFieldTypeFilterProperty, value); }
        }

        public bool EnableFormatting
        {
            get { return (bool)GetValue(EnableFormattingProperty); }
            set { SetValue(EnableFormattingProperty, value); }
        }

        public Type[] FieldPartFilter
        {
            get { return (Type[])GetValue(FieldPartFilterProperty); }
            set { SetValue(FieldPartFilterProperty, value); }
        }

        /// <summary>
        /// Names of FunctionFieldParts that IsFieldPartAllowed refuses; null disables this check.
        /// </summary>
        public List<string> ItemFilterByName { get; set; }

        public int FieldPartCount
        {
            get { return CountFieldParts(); }
        }
        /// <summary>
        /// The setter always raises EmptyChanged after storing the value, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            set
            {
                SetValue(IsEmptyProperty, value);

                if (EmptyChanged != null)
                    EmptyChanged(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The getter rebuilds from the document, enables events on the internal field and returns
        /// a clone, so callers cannot change the box's model directly.
        /// </summary>
        public K2Field K2Field
        {
            get
            {
                BuildK2Field();
                _k2Field.EnableEvents();
                return _k2Field.Clone<K2Field>();
            }

            // The setter clones each part into a new K2Field with the same Parent and IsList,
            // disables its events, and re-renders. A null value keeps the current field but still
            // re-renders it.
            set
            {
                _isModified = false;

                if (value != null)
                {
                    _k2Field = new K2Field(value.Parent);
                    _k2Field.IsList = value.IsList;
                    if (value.Parts.Count > 0)
                    {
                        // start cloning
                        for (int i = 0; i < value.Parts.Count; i++)
                        {
                            _k2Field.Parts.Add(value.Parts[i].Clone<K2FieldPart>());
                        }
                    }
                    _k2Field.DisableEvents();
                }

                RenderViewFromK2Field();
            }
        }

        public bool SingleField
        {
            get { return (bool)GetValue(SingleFieldProperty); }
            set { SetValue(SingleFieldProperty, value); }
        }

        public ListType ListField
        {
            get { return (ListType)GetValue(ListFieldProperty); }
            set { SetValue(ListFieldProperty, value); }
        }

        public bool SkipUpdate
        {
            get { return _skipUpdate; }
            set { _skipUpdate = value; }
        }

        public bool SkipTextChanged
        {
            get { return _skipTextChanged; }
            set { _skipTextChanged = value; }
        }

        public Window ParentWindow
        {
            get { return _window; }
            set { _window = value; }
        }

        public IntPtr ParentWindowHandle
        {
            get { return _windowHandle; }
            set { _windowHandle = value; }
        }

        public object Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public bool DisableMenuItems { get; set; }
        /// <summary>
        /// Kept in step with DisableSmartWindow; when false, no wizard runs on double-click, drop
        /// or from the menu.
        /// </summary>
        protected internal bool ExecuteWizard { get; set; }

        internal PersistableContainerObject K2FieldParent
        {
            get { return _k2Field.Parent; }
        }

        internal K2Field InternalField
        {
            get { return _k2Field; }
        }

        /// <summary>
        /// Only this class and subclasses can set the value; each set raises IsModifiedChanged.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            protected set
            {
                _isModified = value;
                OnIsModifiedChanged();
            }
        }

        /// <summary>
        /// Returns the K2FieldParts collection.
        /// </summary>
        internal ReadOnlyCollection<K2FieldPart> FieldParts
        {
            // Rebuilds from the document and returns a read-only snapshot list of the parts; later
            // edits to the box do not change it.
            get
            {
                BuildK2Field();
                List<K2FieldPart> tempList = new List<K2FieldPart>(_k2Field.Parts.Count);
                foreach (K2FieldPart item in _k2Field.Parts)
                {
                    tempList.Add(item);
                }

                return new ReadOnlyCollection<K2FieldPart>(tempList);
            }
        }
        #endregion

        #region dispose pattern
        #region IDisposable Members
        /// <summary>
        /// The finalizer runs Dispose(false), which only clears references; handlers are detached
        /// only when Dispose is called explicitly.
        /// </summary>
        ~K2TextBoxBase()
        {
            // make sure our object is also disposed
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// _isDisposed makes repeated calls no-ops; SuppressFinalize skips the finalizer once
        /// cleanup has run.
        /// </summary>
        public void Dispose()
        {
            // call dispose if we are not already disposed
            if (_isDisposed == false)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                _isDisposed = true;
            }
        }

        /// <summary>
        /// When disposing, this detaches the AcceptsReturn and DisableSmartWindow watchers, the
        /// tooltip and timer handlers, the menu handler and the copy/paste handlers, using the
        /// delegates stored by the constructor. The field clearing below runs on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // referenced property change
                DependencyPropertyDescriptor propAcceptsReturn = DependencyPropertyDescriptor.FromProperty(TextBox.AcceptsReturnProperty, typeof(K2TextBoxBase));
                if (propAcceptsReturn != null)
                {
                    propAcceptsReturn.RemoveValueChanged(this, _acceptsReturnChangedEvent);
                }
                DependencyPropertyDescriptor propDisableSmartWindow = DependencyPropertyDescriptor.FromProperty(DisableSmartWindowProperty, typeof(K2TextBoxBase));
                if (propDisableSmartWindow != null)
                {
                    propDisableSmartWindow.RemoveValueChanged(this, _disableSmartWindowPropertyChangedEvent);
                }

                // tooltips

                if (_toolTip != null)
                {
                    _toolTip.IsOpen = false;
                    _toolTip.Closed -= _toolTip_Closed;
                    _toolTip.Opened -= _toolTip_Opened;
                }

                if (_toolTipTimerClose != null)
                {
                    _toolTipTimerClose.Stop();
                    _toolTipTimerClose.Tick -= _toolTipTimerClose_Tick;
                    _toolTipTimerClose.Dispose();
                }

                if (_toolTipTimerOpen != null)
                {
                    _toolTipTimerOpen.Stop();
                    _toolTipTimerOpen.Tick -= _toolTipTimerOpen_Tick;
                    _toolTipTimerOpen.Dispose();
                }

                if (_mnuEditWizard != null)
                {
                    _mnuEditWizard.Click -= _mnuEditWizard_Click;
                }

                // Managed Code we can dispose if Disposing
                RemoveHandler(DataObject.CopyingEvent, _copyEvent);
                RemoveHandler(DataObject.PastingEvent, _pasteEvent);
            }

            // Many handlers above dereference these fields, so the control must not receive input
            // or property changes after disposal.
            _originalInstance = null;
            _context = null;
            BeforeInsertFieldPartDropped = null;

            _fontSizeOptions = null;
            _fontFamilyOptions = null;
            _formattingOptions = null;
            _toolTip = null;
            _bufferRun = null;
            PART_Border = null;

            AddingContextMenuItems = null;
            EmptyChanged = null;
            FieldPartsPasted = null;
            AddingFieldPart = null;
            FieldPartAdded = null;

            _window = null;
            _k2Field = null;
            _toolTipTimerOpen = null;
            _toolTip = null;
            _toolTipTimerClose = null;
            _mnuEditWizard = null;
            _copyEvent = null;
            _pasteEvent = null;

            _acceptsReturnChangedEvent = null;
            _disableSmartWindowPropertyChangedEvent = null;

            invalidKeys = null;
        }

        /// <summary>
        /// Set by Dispose and by the finalizer.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
        #endregion
    }
}
