/*
 * A WPF combo box whose editable area is a templated K2TextBoxBase holding a K2Field built from
 * field parts. List items are FieldPartRenderer rows, or any other object, which is turned into a
 * ValueTypePart field from its ToString. Until the template supplies the text box, the field,
 * selection, clear request and wizard flag are buffered in pending fields and pushed across in
 * OnApplyTemplate. A context browser button opens a reused K2InputWindow that hosts a tree from an
 * IContextBrowserService found through PluginContext; double-clicking or pressing Add there turns
 * the item's drag data into a field part and inserts it at the caret. The info message is rebuilt
 * from AllowUserInput, AllowDrop, SingleField and FieldPartFilter unless OverrideInfoMessage is
 * set, and Dispose detaches handlers and drops references.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Interfaces;
using WizardResources = SourceCode.Workflow.WizardFramework.Resources;
using Screen = System.Windows.Forms.Screen;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// The template must provide this part; OnApplyTemplate casts and dereferences it straight
    /// away, and also looks up a Grid named DropDown and a ToggleButton named ToggleButton.
    /// </summary>
    [TemplatePart(Name = "PART_K2TextBoxBase", Type = typeof(K2TextBoxBase))]
    public class K2ComboBox : ComboBox, IDisposable
    {
        #region Fields
        /// <summary>
        /// Templated editor. It is null before OnApplyTemplate and after Dispose, and most members
        /// fall back to the pending fields below while it is null.
        /// </summary>
        private K2TextBoxBase _textBoxBase;
        private Grid _dropDown;
        private ToggleButton _toggleButton;
        /// <summary>
        /// -1 means no buffered selection. OnSelectionChanged stores the index here when a
        /// selection happens before the template exists.
        /// </summary>
        private int _pendingSelectedIndex = -1;
        /// <summary>
        /// Field assigned through K2Field before the template exists; OnApplyTemplate moves it to
        /// the text box and resets this to null.
        /// </summary>
        private K2Field _pendingK2Field;
        /// <summary>
        /// Handle of the context browser window that is given to the context browser service while
        /// that window is visible.
        /// </summary>
        private IntPtr _contextBrowserWindowHandle;
        private EnvironmentSettingsManager _environmentLibrary;
        /// <summary>
        /// Set by the Loaded handler so that a template applied after load can size the drop-down
        /// at once.
        /// </summary>
        private bool _hasLoaded;
        /// <summary>
        /// Kept so Dispose can pass the same delegate instance to RemoveValueChanged.
        /// </summary>
        private EventHandler _allowDropEvent;
        /// <summary>
        /// Buffered CanExecuteWizard value. The constructor sets it to true, so wizards are enabled
        /// by default.
        /// </summary>
        private bool _pendingExecuteWizard;
        /// <summary>
        /// Service window handle saved before the swap, restored when the browser window is hidden.
        /// </summary>
        private IntPtr _oldWindowHandle;
        /// <summary>
        /// True only after the browser window's Loaded handler found the service and swapped its
        /// handle; the visibility handler does nothing until then.
        /// </summary>
        private bool _windowHandleChanged;
        private object _pendingSelectedItem;
        /// <summary>
        /// Tree created by the context browser service. It is disposed and replaced each time the
        /// browser is opened.
        /// </summary>
        private IContextBrowser _pluginTreeView;
        private K2InputWindow _contextWindow;
        /// <summary>
        /// Set by SetContextWindowContent only when a service produced a tree; the button click
        /// shows the window only when it is true.
        /// </summary>
        private bool _showWindow;
        /// <summary>
        /// Backing value of PluginContext, handed to the text box and used to find the service
        /// providers.
        /// </summary>
        private object _context;
        private Type _defaultType;
        private bool _skipUpdate;
        private bool _skipTextChanged;
        private Window _window;
        private Button _contextBrowserButton;
        private bool _isDisposed;
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Setting AllowUserInput through the CLR wrapper rebuilds InfoMessage; a binding or direct
        /// SetValue bypasses the wrapper and leaves the message as it was.
        /// </summary>
        public static readonly DependencyProperty AllowUserInputProperty =
            DependencyProperty.Register("AllowUserInput", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(true));

        public static readonly DependencyProperty HasFocusProperty =
            DependencyProperty.Register("HasFocus", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty OverrideInfoMessageProperty =
            DependencyProperty.Register("OverrideInfoMessage", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty InfoMessageProperty =
            DependencyProperty.Register("InfoMessage", typeof(string), typeof(K2ComboBox), new UIPropertyMetadata(""));

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register("IsRequired", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty CollapseRequiredVisualSpaceProperty =
            DependencyProperty.Register("CollapseRequiredVisualSpace", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsEmptyProperty =
            DependencyProperty.Register("IsEmpty", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(true));

        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty AcceptsTabProperty =
            DependencyProperty.Register("AcceptsTab", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        /// <summary>
        /// Registered anew on this type, so it is a separate property from
        /// ComboBox.IsReadOnlyProperty; setting it does not change the base combo box's read-only
        /// state.
        /// </summary>
        public static new readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty DataFieldTypeFilterProperty =
            DependencyProperty.Register("DataFieldTypeFilter", typeof(DataTypes[]), typeof(K2ComboBox), new UIPropertyMetadata(null));

        public static readonly DependencyProperty EnableFormattingProperty =
            DependencyProperty.Register("EnableFormatting", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        /// <summary>
        /// A null filter and an empty array differ: with an empty array GenerateInfoMessage leaves
        /// out the drop-related text.
        /// </summary>
        public static readonly DependencyProperty FieldPartFilterProperty =
            DependencyProperty.Register("FieldPartFilter", typeof(Type[]), typeof(K2ComboBox), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SingleFieldProperty =
            DependencyProperty.Register("SingleField", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty DisableSmartWindowProperty =
            DependencyProperty.Register("DisableSmartWindow", typeof(bool), typeof(K2ComboBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ListFieldProperty =
            DependencyProperty.Register("ListField", typeof(ListType), typeof(K2ComboBox), new UIPropertyMetadata(ListType.Any));

        /// <summary>
        /// Win32 owner used for the context browser window when no WPF ParentWindow is known.
        /// </summary>
        public static readonly DependencyProperty ParentWindowHandleProperty =
            DependencyProperty.Register("ParentWindowHandle", typeof(IntPtr), typeof(K2ComboBox), new UIPropertyMetadata(IntPtr.Zero));
        #endregion

        /// <summary>
        /// Points the default style key at this type so the theme style containing the named
        /// template parts is used instead of the ComboBox style.
        /// </summary>
        static K2ComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2ComboBox), new FrameworkPropertyMetadata(typeof(K2ComboBox)));
        }

        /// <summary>
        /// AllowDrop is inherited and has no change callback here, so its changes are observed
        /// through the property descriptor. The descriptor keeps the handler registered until
        /// RemoveValueChanged, which Dispose calls.
        /// </summary>
        public K2ComboBox()
            : base()
        {
            _pendingExecuteWizard = true;
            Loaded += K2ComboBox_Loaded;

            DependencyPropertyDescriptor allowDropPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(K2ComboBox.AllowDropProperty, typeof(K2ComboBox));
            if(allowDropPropertyDescriptor != null)
            {
                _allowDropEvent = new EventHandler(AllowDropEvent_Changed);
                allowDropPropertyDescriptor.AddValueChanged(this, _allowDropEvent);
            }
        }

        /// <summary>
        /// Keeps the info message in step with AllowDrop unless a custom message is in force.
        /// </summary>
        private void AllowDropEvent_Changed(object sender, EventArgs e)
        {
            if (!OverrideInfoMessage)
                InfoMessage = GenerateInfoMessage();
        }

        /// <summary>
        /// Sizes the drop-down and looks for the hosting Window by walking the logical Parent chain
        /// for at most 100 steps. Any exception in the walk is swallowed.
        /// </summary>
        void K2ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (_dropDown != null && _textBoxBase != null)
            {
                // Example: a text box 180 wide and a toggle button 20 wide give a drop-down 200
                // wide.
                _dropDown.Width = _textBoxBase.ActualWidth + _toggleButton.ActualWidth;
            }
            _hasLoaded = true;
            
            try
            {
                FrameworkElement parent = Parent as FrameworkElement;
                int i = 0;
                while (parent != null &&
                    i < 100)
                {
                    // Only logical parents are followed, so the walk ends at null for elements
                    // whose logical tree stops short of a Window.
                    parent = parent.Parent as FrameworkElement;
                    if (parent is Window)
                    {
                        break;
                    }
                    i++;
                }
                if (parent is Window)
                {
                    ParentWindow = parent as Window;
                    _textBoxBase.ParentWindow = ParentWindow;
                }
            }
            catch
            {
            }

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The context and window are copied here because PluginContext and ParentWindow only
            // store their values while no text box exists.
            _textBoxBase = (K2TextBoxBase)GetTemplateChild("PART_K2TextBoxBase");
            _textBoxBase.Context = _context;
            _textBoxBase.ParentWindow = _window;
            // Runs before the buffered field and selection are applied, so a Clear called before
            // the template existed keeps whatever they insert.
            if (_clearPending)
            {
                _textBoxBase.Document.Blocks.Clear();
                _clearPending = false;
            }
            // The buffered field is applied before the buffered selection, so a selection made
            // before the template existed overrides a field set directly.
            if (_pendingK2Field != null)
            {
                _textBoxBase.K2Field = _pendingK2Field;
                _pendingK2Field = null;
            }

            // A buffered index takes precedence over a buffered item, and it is used only when the
            // list has items. Objects that are not renderers become a single ValueTypePart from
            // ToString.
            if (_pendingSelectedIndex != -1 && Items.Count > 0)
            {
                object obj = Items[_pendingSelectedIndex];
                if (obj is FieldPartRenderer)
                {
                    _textBoxBase.K2Field = (obj as FieldPartRenderer).K2Field;
                }
                else
                {
                    _textBoxBase.K2Field = new K2Field(new ValueTypePart(obj.ToString()));
                }
            }
            else if (_pendingSelectedItem != null)
            {
                if (_pendingSelectedItem is FieldPartRenderer)
                {
                    _textBoxBase.K2Field = (_pendingSelectedItem as FieldPartRenderer).K2Field;
                }
                else
                {
                    _textBoxBase.K2Field = new K2Field(new ValueTypePart(_pendingSelectedItem.ToString()));
                }
            }

            // When wizards are disabled, the text box gets false before the default field is
            // inserted; the final assignment at the end applies the buffered value in either case.
            if (!_pendingExecuteWizard)
            {
                _textBoxBase.ExecuteWizard = false;
            }

            if (!OverrideInfoMessage)
                InfoMessage = GenerateInfoMessage();
            // Handlers are attached after the buffered values were pushed, so changes raised
            // during that setup are not forwarded as this control's events.
            _textBoxBase.TextChanged += _textBoxBase_TextChanged;
            _textBoxBase.AddingFieldPart += _textBoxBase_AddingFieldPart;
            _textBoxBase.FieldPartAdded += _textBoxBase_FieldPartAdded;
            _dropDown = (Grid)GetTemplateChild("DropDown");
            _toggleButton = (ToggleButton)GetTemplateChild("ToggleButton");
            // Before Loaded the ActualWidth values are not yet known, so the Loaded handler does
            // the sizing instead.
            if (_hasLoaded)
            {
                _dropDown.Width = _textBoxBase.ActualWidth + _toggleButton.ActualWidth;
            }

            // The default field from the environment is filled in only when the field is still
            // empty.
            if (_defaultType != null)
            {
                GetDefaultField();
            }

            _textBoxBase.ExecuteWizard = _pendingExecuteWizard;
        }

        /// <summary>
        /// Lets subscribers veto a part before the text box adds it.
        /// </summary>
        public event AddingPartHandler AddingFieldPart;

        /// <summary>
        /// With no subscriber every part is accepted. With several subscribers the multicast call
        /// returns only the last handler's result.
        /// </summary>
        bool _textBoxBase_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (AddingFieldPart != null)
            {
                return AddingFieldPart(this, part);
            }
            return true;
        }

        public event FieldPartAddedHandler FieldPartAdded;

        void _textBoxBase_FieldPartAdded(object sender, K2FieldPart part)
        {
            OnFieldPartAdded(part);
        }

        /// <summary>
        /// Override point for reacting to added parts; it raises FieldPartAdded with this combo box
        /// as the sender.
        /// </summary>
        protected virtual void OnFieldPartAdded(K2FieldPart part)
        {
            if (FieldPartAdded != null)
                FieldPartAdded(this, part);
        }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// With user input allowed, any edit clears the selection. Setting SelectedIndex to -1 runs
        /// OnSelectionChanged with no item and index -1, so neither branch there assigns a field
        /// and the typed text stays.
        /// </summary>
        public virtual void OnTextChanged(TextChangedEventArgs e)
        {
            if (AllowUserInput)
            {
                SelectedIndex = -1;
            }
            if (TextChanged != null)
                TextChanged(this, e);
        }

        void _textBoxBase_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnTextChanged(e);
        }

        /// <summary>
        /// Mirrors the chosen list entry into the text box. SelectedItem is tried first and the
        /// index is the fallback; clearing the selection leaves the text box content untouched.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Before the template exists, only the index is buffered for OnApplyTemplate.
            if (_textBoxBase == null)
            {
                _pendingSelectedIndex = SelectedIndex;
                _pendingSelectedItem = _pendingSelectedItem;
                return;
            }

            if (SelectedItem != null)
            {
                if (SelectedItem is FieldPartRenderer)
                {
                    _textBoxBase.K2Field = (SelectedItem as FieldPartRenderer).K2Field;
                }
                else
                {
                    _textBoxBase.K2Field = new K2Field(new ValueTypePart(SelectedItem.ToString()));
                }
            }
            else if (SelectedIndex != -1 && Items.Count > 0)
            {
                object obj = Items[SelectedIndex];
                if (obj is FieldPartRenderer)
                {
                    _textBoxBase.K2Field = (obj as FieldPartRenderer).K2Field;
                }
                else
                {
                    _textBoxBase.K2Field = new K2Field(new ValueTypePart(obj.ToString()));
                }
            }
        }

        #region Private Methods
        /// <summary>
        /// The window is created once and reused, so its handlers are attached only once. Manual
        /// start location lets the button click place it.
        /// </summary>
        void CreateContextWindow()
        {
            if (_contextWindow == null)
            {
                _contextWindow = new K2InputWindow();
                _contextWindow.OkCaption = "Add";
                _contextWindow.CancelCaption = "Close";
                _contextWindow.Width = 400;
                _contextWindow.Height = 500;
                _contextWindow.WindowStartupLocation = WindowStartupLocation.Manual;

                _contextWindow.Header = "Context Browser";
                _contextWindow.Content = null;

                // A known WPF parent window becomes the owner; otherwise a non-zero
                // ParentWindowHandle is set as the Win32 owner through WindowInteropHelper.
                if (ParentWindow != null &&
                _contextWindow.Owner == null)
                {
                    _contextWindow.Owner = ParentWindow;
                }
                else if (!ParentWindowHandle.Equals(IntPtr.Zero))
                {
                    WindowInteropHelper help = new WindowInteropHelper(_contextWindow);
                    help.Owner = ParentWindowHandle;
                }

                _contextWindow.Loaded += _contextWindow_Loaded;
                _contextWindow.OkClick += _contextWindow_OkClick;
                _contextWindow.CancelClick += _contextWindow_CancelClick;
                _contextWindow.CloseClick += _contextWindow_CloseClick;
                _contextWindow.VisibilityChanged += _contextWindow_VisibilityChanged;
            }
        }

        /// <summary>
        /// Finds the service provider: the context itself when it is one, otherwise the text box's
        /// lookup. Each call replaces the tree with a new one from the service. It then puts the
        /// tree into the window when the window is empty, and attaches the double-click handler.
        /// </summary>
        void SetContextWindowContent()
        {
            IServiceProvider serviceProvider = null;
            IContextBrowserService pluginTreeViewFactory = null;
            if (_context != null && _context is IServiceProvider)
            {
                serviceProvider = _context as IServiceProvider;
            }
            else if (_context != null)
            {
                serviceProvider = _textBoxBase.FindServiceProvider(_context);
            }

            if (serviceProvider != null)
            {
                pluginTreeViewFactory = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                if (pluginTreeViewFactory != null)
                {
                    // The service's Parent is refreshed on every open, but its Context is assigned
                    // only when it differs from the current one.
                    pluginTreeViewFactory.Parent = this;
                    if (pluginTreeViewFactory.Context != _context)
                    {
                        pluginTreeViewFactory.Context = _context;
                    }
                    // The old tree is unhooked, detached from the window and disposed before being
                    // replaced, so only the new tree raises double-click into this control.
                    if (_pluginTreeView != null)
                    {
                        _pluginTreeView.ItemDoubleClick -= _pluginTreeView_ItemDoubleClick;
                        if (ReferenceEquals(_contextWindow.Content, _pluginTreeView))
                        {
                            _contextWindow.Content = null;
                        }
                        _pluginTreeView.Dispose();
                        _pluginTreeView = null;
                    }
                    _pluginTreeView = pluginTreeViewFactory.CreateContextBrowser(this.PluginContext, serviceProvider);
                    _showWindow = true;

                    // A path stored in the service is restored, so the tree reopens at the
                    // previous selection.
                    if (pluginTreeViewFactory.SelectedPath.Count > 0)
                    {
                        _pluginTreeView.SetSelectedPath(pluginTreeViewFactory.SelectedPath);
                    }
                }
            }

            if (_contextWindow.Content == null &&
                _showWindow)
            {
                // A WPF element can have only one logical parent, so a tree already parented
                // elsewhere cannot become Content; a second tree is created for the window
                // instead.
                if (_pluginTreeView.Parent == null)
                {
                    _contextWindow.Content = _pluginTreeView as FrameworkElement;
                }
                else
                {
                    if (pluginTreeViewFactory != null)
                    {
                        _pluginTreeView = pluginTreeViewFactory.CreateContextBrowser(this.PluginContext, serviceProvider);
                        _contextWindow.Content = _pluginTreeView as FrameworkElement;
                    }
                }
            }

            if (_pluginTreeView != null)
            {
                _pluginTreeView.UseVisualStudioMenu = false;
                _pluginTreeView.ItemDoubleClick += _pluginTreeView_ItemDoubleClick;
            }
        }

        /// <summary>
        /// Turns a double-clicked tree item into a field part and inserts it at the caret. Drag
        /// data is either a Stream loaded through SerializationInfoProvider or a K2FieldPart
        /// object. Parts the text box filter rejects are ignored, and any exception is swallowed,
        /// so nothing is inserted.
        /// </summary>
        void _pluginTreeView_ItemDoubleClick(object sender, ContextBrowserEventArgs e)
        {
            if (_pluginTreeView != null)
            {
                try
                {
                    if (e.Item != null)
                    {
                        K2FieldPart part = null;
                        if (e.Item.DragData != null && e.Item.DragData is Stream)
                        {
                            using (SerializationInfoProvider info = new SerializationInfoProvider())
                            {
                                object temp = info.Load(e.Item.DragData as Stream);
                                if (temp is K2FieldPart)
                                {
                                    part = (K2FieldPart)temp;
                                }
                            }
                        }
                        else if ((e.Item as IContextBrowserItem).DragData != null &&
                            (e.Item as IContextBrowserItem).DragData is K2FieldPart)
                        {
                            part = (K2FieldPart)e.Item.DragData;
                        }

                        if (part != null)
                        {
                            if (_textBoxBase.IsFieldPartAllowed(part))
                            {
                                // The third InsertFieldPart argument is true only when wizards may
                                // run and the part is IWizardConfigurable; a
                                // ComplexTypeReferenceFieldPart also needs CanConfigureInstance.
                                // Example: a configurable non-complex part with wizards on gives
                                // true, and the same part with wizards off gives false.
                                if (CanExecuteWizard && part is IWizardConfigurable)
                                {
                                    if (part is ComplexTypeReferenceFieldPart)
                                    {
                                        if (((ComplexTypeReferenceFieldPart)part).CanConfigureInstance)
                                        {
                                            // The browser is closed before the insert in every
                                            // branch.
                                            CloseContextBrowserWindow();
                                            _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, true);
                                        }
                                        else
                                        {
                                            CloseContextBrowserWindow();
                                            _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, false);
                                        }
                                    }
                                    else
                                    {
                                        CloseContextBrowserWindow();
                                        _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, true);
                                    }
                                }
                                else
                                {
                                    CloseContextBrowserWindow();
                                    _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, false);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        void _pluginTreeView_BeforeDoDragDrop(object sender, EventArgs e)
        {
            CloseContextBrowserWindow();
        }

        /// <summary>
        /// Opens the browser next to the button. PointFromScreen of the screen origin gives the
        /// button's screen position negated, and Abs restores it. Example: a button at (300, 200)
        /// yields (-300, -200), then (300, 200).
        /// </summary>
        void ContextBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            _showWindow = false;
            CreateContextWindow();
            SetContextWindowContent();

            if (_showWindow)
            {
                Point p = (sender as Button).PointFromScreen(new Point(0.0d, 0.0d));
                p.X = Math.Abs(p.X);
                p.Y = Math.Abs(p.Y);

                // The window is kept 10 units inside the primary screen's working area. Example:
                // width 1920, window 400 and X 1700 give 1920 - 400 - 10 = 1510.
                if (p.X + _contextWindow.Width > Screen.PrimaryScreen.WorkingArea.Width)
                {
                    p.X = Screen.PrimaryScreen.WorkingArea.Width - _contextWindow.Width - 10;
                }

                if (p.Y + _contextWindow.Height > Screen.PrimaryScreen.WorkingArea.Height)
                {
                    p.Y = Screen.PrimaryScreen.WorkingArea.Height - _contextWindow.Height - 10;
                }

                _contextWindow.Left = p.X;
                _contextWindow.Top = p.Y;

                _contextWindow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Maps a workflow object to the Process that serves as its IServiceProvider: a Process
        /// directly, a Line or Activity through its Process, and an Event through its Activity's
        /// Process. ExecutableItem recurses to its Parent, ending at null because null matches no
        /// branch. Any other input gives null.
        /// </summary>
        IServiceProvider FindServiceProvider(object item)
        {
            IServiceProvider result = null;

            if (item is K2Object)
            {
                if (item is Process)
                {
                    result = item as IServiceProvider;
                }
                else if (item is Line)
                {
                    Process process = (item as Line).Process;
                    if (process != null)
                    {
                        result = process;
                    }
                }
                else if (item is Activity)
                {
                    Process process = (item as Activity).Process;
                    if (process != null)
                    {
                        result = process;
                    }
                }
                else if (item is Event)
                {
                    Activity activity = (item as Event).Activity;
                    if (activity != null && activity.Process != null)
                    {
                        result = activity.Process;
                    }
                }
            }
            else if (item is ExecutableItem)
            {
                result = FindServiceProvider((item as ExecutableItem).Parent);
            }
            return result;
        }

        /// <summary>
        /// Builds the hint from resource strings. Example: user input, drop and multiple fields
        /// give Text + And + MultipleField. Drop alone gives only the drop text, and neither input
        /// nor drop gives an empty string.
        /// </summary>
        private string GenerateInfoMessage()
        {
            string message = "";
            if (AllowUserInput)
            {
                message += WizardResources.K2TextBox_Message_Text;
            }

            // An empty filter array accepts no parts, so only the typing text, or nothing, is
            // returned.
            if (FieldPartFilter != null && FieldPartFilter.Length == 0)
            {
                return message;
            }

            if (AllowDrop)
            {
                if (AllowUserInput)
                {
                    message += WizardResources.K2TextBox_Message_And;
                }

                if (SingleField)
                {
                    message += WizardResources.K2TextBox_Message_SingleField;
                }
                else
                {
                    message += WizardResources.K2TextBox_Message_MultipleField;
                }
            }
            else if (!AllowUserInput)
            {
                message = "";
            }
            return message;
        }
        #endregion

        #region Private Events
        /// <summary>
        /// Detaches the tree without collapsing the window, then calls EnsureParentVisibilty.
        /// </summary>
        void _contextWindow_CloseClick(object sender, RoutedEventArgs e)
        {
            _contextWindow.Content = null;
            _contextWindow.EnsureParentVisibilty();
        }

        /// <summary>
        /// Detaches the tree so the next open can host a fresh one, then hides the window.
        /// </summary>
        void _contextWindow_CancelClick(object sender, RoutedEventArgs e)
        {
            _contextWindow.Content = null;
            _contextWindow.Visibility = Visibility.Collapsed;
            _contextWindow.EnsureParentVisibilty();
        }

        /// <summary>
        /// Applies the same part extraction and insert rules as the double-click handler, using the
        /// tree's selected item instead of the clicked one.
        /// </summary>
        void _contextWindow_OkClick(object sender, RoutedEventArgs e)
        {
            if (_pluginTreeView != null)
            {
                try
                {
                    IContextBrowserItem item = _pluginTreeView.GetSelectedItem();
                    if (item != null)
                    {
                        K2FieldPart part = null;
                        if (item.DragData != null && item.DragData is Stream)
                        {
                            using (SerializationInfoProvider info = new SerializationInfoProvider())
                            {
                                object temp = info.Load(item.DragData as Stream);
                                if (temp is K2FieldPart)
                                {
                                    part = (K2FieldPart)temp;
                                }
                            }
                        }
                        else if (item.DragData != null && item.DragData is K2FieldPart)
                        {
                            part = (K2FieldPart)item.DragData;
                        }

                        if (part != null)
                        {
                            if (_textBoxBase.IsFieldPartAllowed(part))
                            {
                                if (CanExecuteWizard && part is IWizardConfigurable)
                                {
                                    if (part is ComplexTypeReferenceFieldPart)
                                    {
                                        if (((ComplexTypeReferenceFieldPart)part).CanConfigureInstance)
                                        {
                                            CloseContextBrowserWindow();
                                            _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, true);
                                        }
                                        else
                                        {
                                            CloseContextBrowserWindow();
                                            _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, false);
                                        }
                                    }
                                    else
                                    {
                                        CloseContextBrowserWindow();
                                        _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, true);
                                    }
                                }
                                else
                                {
                                    CloseContextBrowserWindow();
                                    _textBoxBase.InsertFieldPart(part, _textBoxBase.CaretPosition, false);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// While the browser window is visible, the service's WindowHandle points at it; when the
        /// window is hidden, the handle saved by the Loaded handler is restored. Nothing happens
        /// unless that handler swapped the handle.
        /// </summary>
        void _contextWindow_VisibilityChanged(object sender, EventArgs e)
        {
            if (_windowHandleChanged && sender is Window)
            {
                if (((Window)sender).Visibility == Visibility.Visible)
                {
                    IServiceProvider serviceProvider = _textBoxBase.FindServiceProvider(_context);
                    if (serviceProvider != null)
                    {
                        IContextBrowserService service = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                        if (service != null)
                        {
                            service.WindowHandle = _contextBrowserWindowHandle;
                        }
                    }
                }
                else
                {
                    IServiceProvider serviceProvider = _textBoxBase.FindServiceProvider(_context);
                    if (serviceProvider != null)
                    {
                        IContextBrowserService service = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                        if (service != null)
                        {
                            service.WindowHandle = _oldWindowHandle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A loaded window has its Win32 handle, so this is where the service's current handle is
        /// saved and replaced with the browser's. Without a context or service the swap flag stays
        /// false.
        /// </summary>
        void _contextWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _windowHandleChanged = false;
            if (sender is Window)
            {
                WindowInteropHelper help = new WindowInteropHelper((Window)sender);
                if (_context != null)
                {
                    IServiceProvider serviceProvider = _textBoxBase.FindServiceProvider(_context);
                    if (serviceProvider != null)
                    {
                        IContextBrowserService service = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                        if (service != null)
                        {
                            _oldWindowHandle = service.WindowHandle;
                            _windowHandleChanged = true;
                            _contextBrowserWindowHandle = help.Handle;
                            service.WindowHandle = help.Handle;
                        }
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds the field as a renderer row 17 high. Items.Add throws when ItemsSource is in use,
        /// so these overloads only work with a directly filled list.
        /// </summary>
        public void AddField(K2Field field)
        {
            FieldPartRenderer r = new FieldPartRenderer();
            r.Height = 17;
            r.K2Field = field;

            Items.Add(r);
        }

        /// <summary>
        /// Same as the field overload, with the string wrapped as a single ValueTypePart.
        /// </summary>
        public void AddField(string value)
        {
            FieldPartRenderer r = new FieldPartRenderer();
            r.Height = 17;
            r.K2Field = new K2Field(new ValueTypePart(value));

            Items.Add(r);
        }

        /// <summary>
        /// The index must be inside Items. Renderer rows return their stored field; other items get
        /// a new ValueTypePart field on every call.
        /// </summary>
        public K2Field GetField(int index)
        {
            if (Items[index] is FieldPartRenderer)
            {
                return (Items[index] as FieldPartRenderer).K2Field;
            }
            else
            {
                return new K2Field(new ValueTypePart(Items[index].ToString()));
            }
        }

        bool _clearPending;
        /// <summary>
        /// With the text box present, its document blocks are removed at once. Otherwise the flag
        /// is set and the buffered field is dropped, so OnApplyTemplate starts from an empty
        /// document.
        /// </summary>
        public void Clear()
        {
            if (_textBoxBase != null)
            {
                _textBoxBase.Document.Blocks.Clear();
                return;
            }
            _clearPending = true;
            _pendingK2Field = null;
        }

        /// <summary>
        /// Rebuilds the text box's InternalField from its document with its skip flags raised, so
        /// the rebuild does not run its update and text-changed handling, then lowers them again.
        /// IndexOf gives -1 for a part that is not found; before the template exists the result is
        /// 0.
        /// </summary>
        public int GetPartIndex(K2FieldPart part)
        {
            int result = 0;

            if (_textBoxBase != null)
            {
                _textBoxBase.SkipTextChanged = true;
                _textBoxBase.SkipUpdate = true;
                _textBoxBase.BuildK2Field();
                result = _textBoxBase.InternalField.Parts.IndexOf(part);
                _textBoxBase.SkipTextChanged = false;
                _textBoxBase.SkipUpdate = false;
            }

            return result;
        }

        /// <summary>
        /// Must run after the template is applied, since it writes to the text box; OnApplyTemplate
        /// calls it. The environment's default for DefaultTypeToSelect is wrapped as an
        /// ArtifactLibraryFieldPart and set only when the current field has no parts.
        /// </summary>
        public void GetDefaultField()
        {
            if (_defaultType != null)
            {
                EnvironmentSettingsManager library = EnvironmentLibrary;
                EnvironmentField field = library != null ? library.CurrentEnvironment.GetDefaultField(DefaultTypeToSelect) : null;

                if (field != null)
                {
                    ArtifactLibraryFieldPart part = new ArtifactLibraryFieldPart(field);
                    if (K2Field.Parts.Count == 0)
                    {
                        K2Field newField = new K2Field(_textBoxBase.K2FieldParent);
                        newField.Parts.Add(part);
                        _textBoxBase.K2Field = newField;
                    }
                }
            }
        }

        /// <summary>
        /// Removing the Content frees the tree's logical parent, so SetContextWindowContent can
        /// attach a tree again next time.
        /// </summary>
        public void CloseContextBrowserWindow()
        {
            if (_contextWindow != null)
            {
                _contextWindow.Content = null;
                _contextWindow.Visibility = Visibility.Collapsed;
            }

            if (_contextWindow != null)
            {
                _contextWindow.EnsureParentVisibilty();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read from the text box's built field; before the template exists it is an empty string.
        /// </summary>
        public string DesignTimeValue
        {
            get
            {
                if (_textBoxBase != null)
                {
                    return ((K2FieldPart)_textBoxBase.InternalField).DesignTimeValue;
                }
                return "";
            }
        }

        /// <summary>
        /// A new list is built on each read; items that are not renderers are converted from
        /// ToString.
        /// </summary>
        public List<K2Field> FieldItems
        {
            get
            {
                List<K2Field> fields = new List<K2Field>();
                foreach (object item in Items)
                {
                    if (item is FieldPartRenderer)
                    {
                        fields.Add((item as FieldPartRenderer).K2Field);
                    }
                    else
                    {
                        fields.Add(new K2Field(new ValueTypePart(item.ToString())));
                    }
                }
                return fields;
            }
        }

        /// <summary>
        /// Null with nothing selected; otherwise it follows the same conversion as FieldItems.
        /// </summary>
        public K2Field SelectedK2Field
        {
            get
            {
                if (SelectedItem == null)
                {
                    return null;
                }
                if (SelectedItem is FieldPartRenderer)
                {
                    return (SelectedItem as FieldPartRenderer).K2Field;
                }
                return new K2Field(new ValueTypePart(SelectedItem.ToString()));
            }
        }

        /// <summary>
        /// Before the template exists, reads and writes go to the buffered field that
        /// OnApplyTemplate applies.
        /// </summary>
        public K2Field K2Field
        {
            get
            {
                if (_textBoxBase != null)
                {
                    return _textBoxBase.K2Field;
                }
                return _pendingK2Field;
            }
            set
            {
                if (_textBoxBase != null)
                {
                    _textBoxBase.K2Field = value;
                    return;
                }
                _pendingK2Field = value;
            }
        }

        public bool AllowUserInput
        {
            get { return (bool)GetValue(AllowUserInputProperty); }
            set
            {
                SetValue(AllowUserInputProperty, value);
                if (!OverrideInfoMessage)
                {
                    InfoMessage = GenerateInfoMessage();
                }
            }
        }

        public bool HasFocus
        {
            get { return (bool)GetValue(HasFocusProperty); }
            set { SetValue(HasFocusProperty, value); }
        }

        public bool OverrideInfoMessage
        {
            get { return (bool)GetValue(OverrideInfoMessageProperty); }
            set { SetValue(OverrideInfoMessageProperty, value); }
        }

        public string InfoMessage
        {
            get { return (string)GetValue(InfoMessageProperty); }
            set { SetValue(InfoMessageProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        /// <summary>
        /// A plain property, not a dependency property, so it cannot be bound. It reaches the text
        /// box immediately when one exists, or in OnApplyTemplate otherwise.
        /// </summary>
        public object PluginContext
        {
            get { return _context; }
            set
            {
                _context = value;
                if (_textBoxBase != null)
                {
                    _textBoxBase.Context = _context;
                }
            }
        }

        public bool CollapseRequiredVisualSpace
        {
            get { return (bool)GetValue(CollapseRequiredVisualSpaceProperty); }
            set { SetValue(CollapseRequiredVisualSpaceProperty, value); }
        }

        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            set { SetValue(IsEmptyProperty, value); }
        }

        /// <summary>
        /// Read by OnApplyTemplate. Setting it later has no effect until GetDefaultField is called.
        /// </summary>
        public Type DefaultTypeToSelect
        {
            get { return _defaultType; }
            set { _defaultType = value; }
        }

        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public bool AcceptsTab
        {
            get { return (bool)GetValue(AcceptsTabProperty); }
            set { SetValue(AcceptsTabProperty, value); }
        }

        public new bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public DataTypes[] DataFieldTypeFilter
        {
            get { return (DataTypes[])GetValue(DataFieldTypeFilterProperty); }
            set { SetValue(DataFieldTypeFilterProperty, value); }
        }

        public bool EnableFormatting
        {
            get { return (bool)GetValue(EnableFormattingProperty); }
            set { SetValue(EnableFormattingProperty, value); }
        }

        /// <summary>
        /// As with AllowUserInput, only the CLR setter rebuilds InfoMessage.
        /// </summary>
        public Type[] FieldPartFilter
        {
            get { return (Type[])GetValue(FieldPartFilterProperty); }
            set
            {
                SetValue(FieldPartFilterProperty, value);
                if (!OverrideInfoMessage)
                {
                    InfoMessage = GenerateInfoMessage();
                }
            }
        }

        /// <summary>
        /// Counts parts that are not plain values. Example: parts [value "a", data field, value
        /// "b"] give 1.
        /// </summary>
        public int FieldPartCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < K2Field.Parts.Count; i++)
                {
                    if (!(K2Field.Parts[i] is ValueTypePart))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public bool SingleField
        {
            get { return (bool)GetValue(SingleFieldProperty); }
            set
            {
                SetValue(SingleFieldProperty, value);
                if (!OverrideInfoMessage)
                {
                    InfoMessage = GenerateInfoMessage();
                }
            }
        }

        /// <summary>
        /// Stored on this control only; GetPartIndex raises the text box's own flags of the same
        /// name instead.
        /// </summary>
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

        /// <summary>
        /// OnApplyTemplate and the Loaded handler copy this to the text box; a value assigned here
        /// after both have run is not copied.
        /// </summary>
        public Window ParentWindow
        {
            get { return _window; }
            set { _window = value; }
        }

        public bool DisableSmartWindow
        {
            get { return (bool)GetValue(DisableSmartWindowProperty); }
            set { SetValue(DisableSmartWindowProperty, value); }
        }

        public ListType ListField
        {
            get { return (ListType)GetValue(ListFieldProperty); }
            set { SetValue(ListFieldProperty, value); }
        }

        /// <summary>
        /// Subscribes Click on the assigned button; Dispose removes the handler from the button
        /// held at that time.
        /// </summary>
        public Button ContextBrowserButton
        {
            get { return _contextBrowserButton; }
            set
            {
                _contextBrowserButton = value;
                _contextBrowserButton.Click += ContextBrowserButton_Click;
            }
        }

        /// <summary>
        /// Resolved lazily from PluginContext and cached once found. It stays null, and is retried
        /// on the next access, while no provider or environment service can be found.
        /// </summary>
        private EnvironmentSettingsManager EnvironmentLibrary
        {
            // Uses this class's FindServiceProvider, whereas the context browser code asks the
            // text box for its provider.
            get
            {
                if (_environmentLibrary == null)
                {
                    IServiceProvider serviceProvider = FindServiceProvider(PluginContext);
                    if (serviceProvider != null)
                    {
                        IEnvironmentLibraryService service = (IEnvironmentLibraryService)serviceProvider.GetService(typeof(IEnvironmentLibraryService));
                        if (service != null)
                        {
                            _environmentLibrary = service.EnvironmentSettingsManager;
                        }
                    }
                }
                return _environmentLibrary;
            }
        }

        public IntPtr ParentWindowHandle
        {
            get { return (IntPtr)GetValue(ParentWindowHandleProperty); }
            set { SetValue(ParentWindowHandleProperty, value); }
        }

        /// <summary>
        /// Forwards to the text box when there is one, otherwise buffers the value for
        /// OnApplyTemplate.
        /// </summary>
        public bool CanExecuteWizard
        {
            get
            {
                if (_textBoxBase != null)
                {
                    return _textBoxBase.ExecuteWizard;
                }
                return _pendingExecuteWizard;
            }
            set
            {
                if (_textBoxBase != null)
                {
                    _textBoxBase.ExecuteWizard = value;
                    return;
                }
                _pendingExecuteWizard = value;
            }
        }

        /// <summary>
        /// Read straight from the text box, so it needs the template applied.
        /// </summary>
        public ReadOnlyCollection<K2FieldPart> FieldParts
        {
            get { return _textBoxBase.FieldParts; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// The finalizer path runs Dispose(false), which only clears the pending field, the context
        /// and the event delegates.
        /// </summary>
        ~K2ComboBox()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Repeat calls return early. SuppressFinalize stops the finalizer from running again after
        /// a full dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Handlers and references to other objects are released only when disposing; the tail
        /// clears delegates and context on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Loaded -= K2ComboBox_Loaded;

                DependencyPropertyDescriptor allowDropPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(K2ComboBox.AllowDropProperty, typeof(K2ComboBox));
                if (allowDropPropertyDescriptor != null)
                {
                    // Pairs with AddValueChanged in the constructor, which uses the same delegate
                    // instance.
                    allowDropPropertyDescriptor.RemoveValueChanged(this, _allowDropEvent);
                }

                if (_textBoxBase != null)
                {
                    _textBoxBase.TextChanged -= _textBoxBase_TextChanged;
                    _textBoxBase.AddingFieldPart -= _textBoxBase_AddingFieldPart;
                    _textBoxBase.FieldPartAdded -= _textBoxBase_FieldPartAdded;
                }

                if (_contextWindow != null)
                {
                    _contextWindow.OkClick -= _contextWindow_OkClick;
                    _contextWindow.CancelClick -= _contextWindow_CancelClick;
                    _contextWindow.CloseClick -= _contextWindow_CloseClick;
                }

                if (_contextBrowserButton != null)
                {
                    _contextBrowserButton.Click -= ContextBrowserButton_Click;
                }

                if (_pluginTreeView != null)
                {
                    // The tree is disposed here because each open replaces it and this control
                    // owns the last one.
                    _pluginTreeView.Dispose();
                }

                Tag = null;
                ParentWindow = null;
                // Reset through SetValue, since ParentWindowHandle is a dependency property.
                ParentWindowHandle = IntPtr.Zero;
                _dropDown = null;
                _textBoxBase = null;
                _toggleButton = null;
                _contextBrowserButton = null;
                _contextWindow = null;
                _defaultType = null;
                _environmentLibrary = null;
                _pendingSelectedItem = null;
                _pluginTreeView = null;
                _window = null;
            }

            _pendingK2Field = null;
            _context = null;
            _allowDropEvent = null;
            TextChanged = null;
            AddingFieldPart = null;
            FieldPartAdded = null;
        }
        #endregion
    }
}
