using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.DesignerFramework.Properties;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Interfaces;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Wizard used when authoring
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = @"In most cases, this can be remedied around code-analysis 
                                                                                                                                 rule 'AvoidExcessiveColumnNumbers' where several 
                                                                                                                                 classes are grouped together during development 
                                                                                                                                 and each class could represent a different part of a class
                                                                                                                                 architecture.  The cyclomatic complexity is not
                                                                                                                                 as bad as it seems as the toolbox logic is the cause of 
                                                                                                                                 the majority of the reported issues. ")]
    public class WizardHost : Window, IWizardHostService, IDisposable
    {
        #region Control declaration

        WizardHostButtonArea ButtonArea;

        /// <summary>
        /// Title Bar Drag Area
        /// </summary>
        Border DragMoveArea;

        /// <summary>
        /// Wizard Close button.
        /// </summary>
        Grid CloseButton;

        /// <summary>
        /// Browser Area
        /// </summary>
        Border ObjectBrowserContentHolder;

        /// <summary>
        /// Page navigation area
        /// </summary>
        WizardPageArea PageArea;

        /// <summary>
        /// Wizard navigation area.
        /// </summary>
        WizardArea WizardArea;

        #endregion

        #region Declarations

        #region Public Dependency Declarations

        /// <summary>
        /// Define the titlebar background property.
        /// </summary>
        public static readonly DependencyProperty TitleBarBackgroundProperty = DependencyProperty.Register("TitleBarBackground", typeof(Brush), typeof(WizardHost), new UIPropertyMetadata(null));

        /// <summary>
        /// Define the is object browser visible property
        /// </summary>
        public static readonly DependencyProperty IsObjectBrowserAreaVisibleProperty = DependencyProperty.Register("IsObjectBrowserAreaVisible", typeof(bool), typeof(WizardHost), new UIPropertyMetadata(false));

        /// <summary>
        /// Determines whether the wizard area is visible.
        /// </summary>
        public static readonly DependencyProperty IsWizardAreaVisibleProperty = DependencyProperty.Register("IsWizardAreaVisible", typeof(bool), typeof(WizardHost), new UIPropertyMetadata(false));

        /// <summary>
        /// Determines whether the wizard pages area is visible.
        /// </summary>
        public static readonly DependencyProperty IsWizardPageAreaVisibleProperty = DependencyProperty.Register("IsWizardPageAreaVisible", typeof(bool), typeof(WizardHost), new UIPropertyMetadata(false));

        #endregion

        #region Internal dependency property declarations

        /// <summary>
        /// Determines whether to show 'Advanced' text on wizard pages.
        /// </summary>
        internal static readonly DependencyProperty ShowAdvancedTextProperty = DependencyProperty.Register("ShowAdvancedText", typeof(bool), typeof(WizardHost), new UIPropertyMetadata(false));

        #endregion

        private object _context;

        private bool _pendingSelectWizard;

        private List<WizardItem> _wizards;

        private IPropertyWizard _currentWizard;

        private IContextBrowser _objectBrowserTreeView;

        private List<K2Error> _k2Errors;

        bool _isDisposed;

        private bool _previewKeys;

        private WizardHostButton _back;

        private WizardHostButton _next;

        private WizardHostButton _finish;

        private WizardHostButton _cancel;

        private System.Windows.Threading.DispatcherTimer _pageRefreshTimer;

        private List<PersistableContainerObject> _customLayoutData;

        private WizardHostFinishBehaviour _finishButtonBehaviour;

        private WizardHostResults _result;

        private IServiceProvider _serviceProvider;

        private IntPtr _windowHandle;

        /// <summary>
        /// Event fired when IsWizardAreaVisible propertyis changed.
        /// </summary>
        private EventHandler _wizardAreaVisibleEvent;

        /// <summary>
        /// Event fired when IsObjectBrowserAreaVisible propertyis changed.
        /// </summary>
        private EventHandler _browserAreaVisibleEvent;

        /// <summary>
        /// Event fired when the IsWizardPageAreaVisible propertyis changed.
        /// </summary>
        private EventHandler _pagesAreaVisibleEvent;

        #region Visuals

        private Brush ToggleWizardsBrush;

        private Brush ToggleBrowserBrush;

        private Brush TogglePagesBrush;

        private ToggleButton ToggleWizards;

        private ToggleButton ToggleBrowser;

        private ToggleButton TogglePages;

        private System.Windows.Shapes.Path PathWizards;

        private System.Windows.Shapes.Path PathBrowser;

        private System.Windows.Shapes.Path PathPages;

        private ColumnDefinition colWizardArea;

        private ColumnDefinition colWizardAreaSpacer;

        private ColumnDefinition colObjectBrowserAreaSpacer;

        private ColumnDefinition colObjectBrowserArea;

        private RowDefinition rowWizardPageAreaSpacer;

        private RowDefinition rowWizardPagesArea;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Static 'WizardHost' constructor
        /// </summary>
        static WizardHost()
        {
            //Use code to set the default style key to the alternate style so the default xaml wont have to be re-written.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardHost), new FrameworkPropertyMetadata(typeof(WizardHost)));
        }
        
        /// <summary>
        /// Wizard host constructor
        /// </summary>
        public WizardHost()
        {
            //enable preview keys.
            _previewKeys = true;
            _wizards = new List<WizardItem>();
            _k2Errors = new List<K2Error>();

            //create our page refresh timer. This will help us keep our UI performance speedy.
            _pageRefreshTimer = new System.Windows.Threading.DispatcherTimer();
            // Single-shot delay of 200 ms after load before the page area is rebuilt; the tick
            // handler stops the timer straight away.
            _pageRefreshTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            _pageRefreshTimer.Tick += new EventHandler(_pageRefreshTimer_Tick);

            //initialize default buttons.
            InitializeButtons();

            //By default, size the window height and width to content (this is more for clean-up on load, it will allow us to remove some hard coded Width and Height in code).
            SizeToContent = SizeToContent.WidthAndHeight;
            // WPF requires WindowStyle.None when AllowsTransparency is true, and setting it the
            // other way round throws once the window is shown.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Loaded += new RoutedEventHandler(WizardHost_Loaded);

            // The handlers are kept in fields because Dispose must remove the same delegate
            // instances from the descriptors.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(IsWizardAreaVisibleProperty, typeof(WizardHost));
            if (descriptor != null)
            {
                _wizardAreaVisibleEvent = new EventHandler(IsWizardAreaVisible_Changed);
                descriptor.AddValueChanged(this, _wizardAreaVisibleEvent);
            }

            descriptor = DependencyPropertyDescriptor.FromProperty(IsWizardPageAreaVisibleProperty, typeof(WizardHost));
            if (descriptor != null)
            {
                _pagesAreaVisibleEvent = new EventHandler(IsWizardPageAreaVisible_Changed);
                descriptor.AddValueChanged(this, _pagesAreaVisibleEvent);
            }

            descriptor = DependencyPropertyDescriptor.FromProperty(IsObjectBrowserAreaVisibleProperty, typeof(WizardHost));
            if (descriptor != null)
            {
                _browserAreaVisibleEvent = new EventHandler(IsBrowserAreaVisible_Changed);
                descriptor.AddValueChanged(this, _browserAreaVisibleEvent);
            }
        }

        /// <summary>
        /// Construct the wizard host with a new windows handle passed in, this will allow the wizard to show up as
        /// a modal window in non-WPF applications.
        /// </summary>
        /// <param name="windowHandle">
        /// Put in a owner windows handle to allow the modal window to show up in applications which are not WPF applications, 
        /// for example an Office application.
        /// </param>
        public WizardHost(IntPtr windowHandle)
            : this()
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Setting the Win32 owner makes the dialog modal to a non-WPF host window; Dispose
            // clears it again.
            helper.Owner = windowHandle;
        }

        /// <summary>
        /// Construct the wizard host with a parent window which will serve as
        /// our owner.
        /// </summary>
        /// <param name="parentWindow">
        /// The owner window of the wizard host.
        /// </param>

        public WizardHost(Window parentWindow)
            : this()
        {
            // A WPF owner keeps the host above its parent and lets ParentWindow report it.
            this.Owner = parentWindow;
        }

        #endregion
        #region Loaded events

        /// <summary>
        /// Occurs when the <see cref='WizardHost'/> object is loaded.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Routed Event Arguments.</param>
        void WizardHost_Loaded(object sender, RoutedEventArgs e)
        {
            //Initialize the first wizard when our window is loaded.
            if (_currentWizard != null)
            {
                //wire up our wizard pages.
                IWizardPage[] pages = _currentWizard.Pages;
                // Only visible pages are listed, but every page gets a visibility handler so a
                // hidden page can appear later.
                foreach (IWizardPage page in pages)
                {
                    if (page.Visible)
                        PageArea.Items.Add(new WizardPageAreaItem(page));

                    page.VisibilityChanged += new EventHandler(Page_VisibilityChanged);
                }

                //wire up our wizards.
                foreach (WizardItem item in _wizards)
                {
                    // Disabled wizards are left out of the wizard list on first load.
                    if (item.Wizard.Enabled)
                        WizardArea.Items.Add(new WizardAreaItem(item.Wizard));
                }

                // CurrentWizard may have been set before the template was applied, when WizardArea
                // did not exist yet; the selection was deferred and is applied here once the area
                // is filled.
                if (_pendingSelectWizard)
                {
                    WizardArea.CurrentWizard = _currentWizard;
                    _pendingSelectWizard = false;
                }

                PageArea.CurrentPage = _currentWizard.CurrentPage;
                for (int i = 0; i < pages.Length; i++)
                {
                    pages[i] = null;
                }
                pages = null;

                //update the title area.
                UpdateTitle(_currentWizard);

                ReportWizardInitialize(this.Title);
            }

            //load our browser.
            if (_objectBrowserTreeView != null)
            {
                // A browser built earlier by Initialize is attached first; if a browser service is
                // found below, a new browser replaces it.
                ObjectBrowserContentHolder.Child = (_objectBrowserTreeView as FrameworkElement);
            }

            ////start the refresh timer.
            _pageRefreshTimer.Start();

            //find our window handle.
            System.Windows.Interop.WindowInteropHelper h = new System.Windows.Interop.WindowInteropHelper(this);
            _windowHandle = h.Handle;

            //set up the object browser.
            IServiceProvider p = null;
            // Provider resolution order: an explicit provider, then the context, then the Parent
            // of the first wizard argument that has one.
            if (_serviceProvider == null)
            {
                if(_context != null)
                    p = WizardService.FindServiceProvider(_context);
                else
                {
                    foreach (var item in _wizards)
                    {
                        if(item.Args != null && item.Args.Parent != null)
                        {
                            p = WizardService.FindServiceProvider(item.Args.Parent);
                            break;
                        }
                    }
                }
            }
            else
                p = _serviceProvider;

            if (p != null)
            {
                IContextBrowserService browserService = p.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                if (browserService != null)
                {
                    // The browser service's current window handle is saved before it is pointed at
                    // this window, so OnClosed can give the earlier owner its handle back.
                    _oldWindowHandle = browserService.WindowHandle;
                    browserService.WindowHandle = _windowHandle;
                    // This flag is what makes OnClosed restore the saved handle; without it the
                    // close path would never touch the browser service.
                    _windowHandleChanged = true;

                    // The browser created here is built for _context, which may be null when the
                    // provider came from a wizard argument.
                    _objectBrowserTreeView = browserService.CreateContextBrowser(_context, p);
                    _objectBrowserTreeView.UseVisualStudioMenu = false;

                    //Add the object browser.
                    ObjectBrowserContentHolder.Child = (_objectBrowserTreeView as FrameworkElement);
                }
            }
            p = null;
        }

        #endregion

        /// <summary>
        /// Fires when the location of the window changes.
        /// </summary>
        /// <param name ="e">The event arguments of the location change.</param>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            // Balloons are placed relative to the window's old position, so they are hidden on
            // every move; ShowAllK2Errors shows them again on the next refused navigation.
            foreach (var item in _k2Errors)
            {
                item.HideBalloon();
            }
        }

        /// <summary>
        /// Applies the template for the wizard host.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            #region Get our template controls from within this template.

            //get our template controls.
            DragMoveArea = (Border)this.GetTemplateChild("DragMoveArea");
            DragMoveArea.MouseLeftButtonDown += new MouseButtonEventHandler(DragMoveArea_MouseLeftButtonDown);

            CloseButton = (Grid)this.GetTemplateChild("CloseButton");
            CloseButton.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(CloseButton_PreviewMouseLeftButtonUp);

            ButtonArea = (WizardHostButtonArea)this.GetTemplateChild("ButtonArea");
            //add the default help button.
            ButtonArea.InfoButton.Visibility = System.Windows.Visibility.Visible;
            ButtonArea.InfoButtonClicked += new EventHandler(ButtonArea_InfoButtonClicked);

            //add our default buttons to our custom button area.
            ButtonArea.AddButton(_back);
            ButtonArea.AddButton(_next);
            ButtonArea.AddButton(_finish);
            ButtonArea.AddButton(_cancel);

            ObjectBrowserContentHolder = (Border)this.GetTemplateChild("ObjectBrowserContentHolder");
            PageArea = (WizardPageArea)this.GetTemplateChild("PageArea");
            PageArea.PageClicked += new EventHandler(PageArea_PageClicked);

            if (_currentWizard != null && _currentWizard.CurrentPage != null)
                PageArea.CurrentPage = _currentWizard.CurrentPage;

            WizardArea = (WizardArea)this.GetTemplateChild("WizardArea");
            WizardArea.WizardClicked += new EventHandler(WizardArea_WizardClicked);

            ToggleWizards = (ToggleButton)this.GetTemplateChild("LeftSliderButton");
            ToggleWizards.Click += new RoutedEventHandler(ToggleWizards_Click);

            ToggleBrowser = (ToggleButton)this.GetTemplateChild("RightSliderButton");
            ToggleBrowser.Click += new RoutedEventHandler(ToggleBrowser_Click);

            TogglePages = (ToggleButton)this.GetTemplateChild("BottomSliderButton");
            TogglePages.Click += new RoutedEventHandler(TogglePages_Click);

            rowWizardPageAreaSpacer = (RowDefinition)this.GetTemplateChild("rowWizardPageAreaSpacer");
            rowWizardPagesArea = (RowDefinition)this.GetTemplateChild("rowWizardPagesArea");
            colWizardArea = (ColumnDefinition)this.GetTemplateChild("colWizardArea");
            colWizardAreaSpacer = (ColumnDefinition)this.GetTemplateChild("colWizardAreaSpacer");
            colObjectBrowserAreaSpacer = (ColumnDefinition)this.GetTemplateChild("colObjectBrowserAreaSpacer");
            colObjectBrowserArea = (ColumnDefinition)this.GetTemplateChild("colObjectBrowserArea");

            PathWizards = (System.Windows.Shapes.Path)this.GetTemplateChild("LeftSliderPath");
            PathBrowser = (System.Windows.Shapes.Path)this.GetTemplateChild("RightSliderPath");
            PathPages = (System.Windows.Shapes.Path)this.GetTemplateChild("BottomSliderPath");

            #endregion

            #region Set our initial window UI states.

            //Force updates on these properties so our UI will correctly reflect the state in our template.
            //Sometimes, we never load the state visuals, and this will be the only way to correctly force-set
            //our UI state.
            SetBrowserVisibility(this.IsObjectBrowserAreaVisible);
            SetPagesVisibility(this.IsWizardPageAreaVisible);
            SetWizardVisibility(this.IsWizardAreaVisible);
            ToggleBrowser.IsChecked = this.IsObjectBrowserAreaVisible;
            TogglePages.IsChecked = this.IsWizardPageAreaVisible;
            ToggleWizards.IsChecked = this.IsWizardAreaVisible;

            #endregion
        }

        #region Tool button event handlers

        /// <summary>
        /// Occurs when the info button is clicked.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Event arguments.</param>
        void ButtonArea_InfoButtonClicked(object sender, EventArgs e)
        {
            if (_serviceProvider != null)
            {
                IHelpService helpService = _serviceProvider.GetService(typeof(IHelpService)) as IHelpService;
                // The page's own help index is used when one is set; otherwise a default topic id
                // is requested.
                if (helpService != null && _currentWizard != null && _currentWizard.CurrentPage != null && !string.IsNullOrEmpty(_currentWizard.CurrentPage.PageHelpIndex))
                {
                    try
                    {
                        helpService.ShowHelpForID(_currentWizard.CurrentPage.PageHelpIndex, true);
                    }
                    catch(Exception ex)
                    {
                        // A failure opening help is shown as a message box rather than thrown; the
                        // context-provider path below has no such guard.
                        var ex2 = new Exception(DesignerFramework.Properties.Resources.CannotAccessDocumentation, ex);
                        K2MessageBox.ShowMessage(this, DesignerFramework.Properties.Resources.MessageError, ex2.Message, DesignerFramework.Properties.Resources.CannotAccessDocumentationDetails, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
                    }
                }
                else if (helpService != null)
                {
                    helpService.ShowHelpForID("0", true);
                }
                helpService = null;
            }
            else if(_context is IServiceProvider)
            {
               IHelpService helpService = ((IServiceProvider)_context).GetService(typeof(IHelpService)) as IHelpService;
               if (helpService != null && _currentWizard != null && _currentWizard.CurrentPage != null && !string.IsNullOrEmpty(_currentWizard.CurrentPage.PageHelpIndex))
               {
                   helpService.ShowHelpForID(_currentWizard.CurrentPage.PageHelpIndex, true);
               }
               else if (helpService != null)
               {
                   helpService.ShowHelpForID("0", true);
               }
               helpService = null;
            }
        }

        #endregion

        #region Wizard Area

        /// <summary>
        /// Occurs when a wizard item is clicked.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Event arguments.</param>
        void WizardArea_WizardClicked(object sender, EventArgs e)
        {
            WizardAreaItem item = (WizardAreaItem)sender;

            //find our wizard.
            if (item.Wizard != null)
            {
                //go to the selected wizard.
                this.GotoWizard(item.Wizard);
            }
        }

        #endregion

        #region KeyPreviews

        /// <summary>
        /// Occurs when a key is released.
        /// </summary>
        /// <param name ="e">Key event arguments.</param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            //if we have disabled preview keys, we're done here.
            if (!_previewKeys)
                return;

            // With preview keys disabled, the base handler is skipped as well, so Escape and
            // Return do nothing at this level.
            base.OnPreviewKeyUp(e);

            if (e.Key == Key.Escape)
            {
                // Escape goes through CancelWizard, which still asks the user to confirm before
                // closing.
                this.CancelWizard();
                e.Handled = true;
            }
            else if(e.Key == Key.Return)
            {
                if(_currentWizard != null && _currentWizard.CurrentPage != null)
                {
                    //allow multiline to have their returns key happen in the text box instead of navigating around the wizard :-/
                    if(Keyboard.FocusedElement is K2TextBox && ((K2TextBox)Keyboard.FocusedElement).AcceptsReturn)
                        return;
                    
                    if(Keyboard.FocusedElement is K2ComboBox && ((K2ComboBox)Keyboard.FocusedElement).AcceptsReturn)
                        return;

                    if (Keyboard.FocusedElement is TextBox && ((TextBox)Keyboard.FocusedElement).AcceptsReturn)
                        return;

                    if (Keyboard.FocusedElement is RichTextBox && ((RichTextBox)Keyboard.FocusedElement).AcceptsReturn)
                        return;
                    
                    IWizardPage[] pages = _currentWizard.Pages;
                    bool isLastPage = false;
                    // The last page here means the last entry of the raw Pages array, whatever its
                    // visibility, so Return finishes only there and otherwise moves to the next
                    // page.
                    for (int i = 0; i < pages.Length; i++)
                    {
                        if (pages[i] == _currentWizard.CurrentPage)
                        {
                            if (i == pages.Length - 1)
                            {
                                isLastPage = true;
                                break;
                            }
                        }
                    }

                    //clean up explicitly, the garbage collector would normally clean these up for us, but this originally caused performance issues.
                    for (int i = 0; i < pages.Length; i++)
                    {
                        pages[i] = null;
                    }
                    pages = null;

                    if (isLastPage)
                        this.FinishWizard();
                    else
                        this.ShowNextPage();
                }

                // Return is marked handled even when there is no current page, so it never reaches
                // other handlers.
                e.Handled = true;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The page collection of a wizard has changed, update the page event registrations and the page area.
        /// </summary>
        /// <param name ="sender">Sender</param>
        /// <param name ="args">Wizard page collection arguments.</param>
        void Pages_CollectionChanged(object sender, WizardFramework.WizardPageCollectionArgs args)
        {
            // Each page added to a wizard gets a visibility handler so the page area follows its
            // Visible flag; removal and reset drop the handler again.
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (WizardFramework.WizardPage page in args.Items)
                {
                    page.VisibilityChanged += new EventHandler(Page_VisibilityChanged);
                }
            }
            else if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (WizardFramework.WizardPage page in args.Items)
                {
                    page.VisibilityChanged -= new EventHandler(Page_VisibilityChanged);
                }
            }
            else if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (WizardFramework.WizardPage page in args.Items)
                {
                    page.VisibilityChanged -= new EventHandler(Page_VisibilityChanged);
                }
            }

            // The page area is rebuilt for every kind of collection change, including kinds not
            // listed above.
            RefreshWizardPageArea();
        }

        /// <summary>
        /// When the pages area visibility is toggled.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        private void TogglePages_Click(object sender, RoutedEventArgs e)
        {
            // Toggle buttons here are two-state, so IsChecked is never null.
            this.IsWizardPageAreaVisible = TogglePages.IsChecked.Value;
        }

        /// <summary>
        /// When the browser area visibility is toggled.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        void ToggleBrowser_Click(object sender, RoutedEventArgs e)
        {
            this.IsObjectBrowserAreaVisible = ToggleBrowser.IsChecked.Value;
        }

        /// <summary>
        /// When the wizard area visibility is toggled.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        private void ToggleWizards_Click(object sender, RoutedEventArgs e)
        {
            this.IsWizardAreaVisible = ToggleWizards.IsChecked.Value;
        }

        /// <summary>
        /// Page Visibility updated.
        /// </summary>
        /// <param name ="sender">sender</param>
        /// <param name ="e">event arguments.</param>
        void Page_VisibilityChanged(object sender, EventArgs e)
        {
            this.RefreshWizardPageArea();

            //update buttons.
            if (_currentWizard != null && _currentWizard.CurrentPage != null)
                UpdateButtonNavigation(_currentWizard.CurrentPage);
        }

        /// <summary>
        /// The flag to toggle the object browser visibility has been changed.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Event arguments.</param>
        void IsBrowserAreaVisible_Changed(object sender, EventArgs e)
        {
            SetBrowserVisibility(IsObjectBrowserAreaVisible);

            // The toggle is null until the template is applied, and the property can change before
            // that.
            if (ToggleBrowser != null)
                ToggleBrowser.IsChecked = IsObjectBrowserAreaVisible;
        }

        /// <summary>
        /// The flag to toggle wizard page visibility has been changed.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Event arguments.</param>
        void IsWizardPageAreaVisible_Changed(object sender, EventArgs e)
        {
            SetPagesVisibility(IsWizardPageAreaVisible);

            if (TogglePages != null)
                TogglePages.IsChecked = IsWizardPageAreaVisible;
        }

        /// <summary>
        /// The flag to toggle wizard visibility has been changed.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Event arguments.</param>
        void IsWizardAreaVisible_Changed(object sender, EventArgs e)
        {
            SetWizardVisibility(IsWizardAreaVisible);

            if (ToggleWizards != null)
                ToggleWizards.IsChecked = IsWizardAreaVisible;
        }

        /// <summary>
        /// The timer has ticked, this indicates the passing of our set timer interval.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Event arguments.</param>
        void _pageRefreshTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the refresh happen once per Start rather than every 200 ms.
            _pageRefreshTimer.Stop();
            this.RefreshWizardPageArea();
        }

        /// <summary>
        /// Wizard mode changed event.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Event arguments.</param>
        void WizardModeChanged(object sender, EventArgs e)
        {
            if (sender is IPropertyWizard)
            {
                // The advanced caption follows the wizard that raised the event, even if it is not
                // the current wizard.
                if (((IPropertyWizard)sender).WizardMode == WizardModes.Advanced)
                    this.ShowAdvancedText = true;
                else
                    this.ShowAdvancedText = false;
            }

            this.RefreshWizardPageArea();
        }

        /// <summary>
        /// Window has been successfully loaded.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        void window_Loaded(object sender, RoutedEventArgs e)
        {
            //remove the loaded event.
            ((Window)sender).Loaded -= new RoutedEventHandler(window_Loaded);

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// When a page is clicked in the wizard page area we will swap out our current page in the wizard and update the host to display the selected page.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Event arguments.</param>
        void PageArea_PageClicked(object sender, EventArgs e)
        {
            if (_currentWizard != null && sender is WizardPageAreaItem)
            {
                WizardPageAreaItem item = (WizardPageAreaItem)sender;

            // Moving backwards to an earlier page needs no validation, so the clicked page is
            // shown directly.
            if (PageIndex(_currentWizard, _currentWizard.CurrentPage) > PageIndex(_currentWizard, item.WizardPage))
            {
                _currentWizard.CurrentPage = item.WizardPage;
                this.ShowPage(_currentWizard.CurrentPage);
            }
            else
            {
                //this is a forward navigation, we must make sure that we have passed every page in out path without any validation issue.
                if (_currentWizard.CurrentPage.Validate())
                {
                    //since we have the ability to 'jump' between pages by selecting an item in the list, we need to validate every page along the way as if we 'forwarded'
                    //through the wizard normally.
                    IWizardPage[] pages = _currentWizard.Pages;
                    // Pages before the target are checked in order, and only enabled and visible
                    // ones count. The first one that fails validation is shown instead of the
                    // target, so a jump can never skip an invalid page. Example: on page 0,
                    // clicking page 3 with page 2 invalid lands on page 2.
                    for (int i = 0; i < pages.Length; i++)
                    {
                        if (pages[i].Enabled == true && pages[i].Visible == true)
                        {
                            if (pages[i] == item.WizardPage)
                            {
                                _currentWizard.CurrentPage = pages[i];
                                this.ShowPage(_currentWizard.CurrentPage);
                                break;
                            }
                            else
                            {
                                if (!pages[i].Validate())
                                {
                                    //lets go to the page that has issues.
                                    _currentWizard.CurrentPage = pages[i];
                                    this.ShowPage(_currentWizard.CurrentPage);
                                    break;
                                }
                            }
                        }
                    }

                    //clean up explicitly, the garbage collector would normally clean these up for us, but this originally caused performance issues.
                    for (int i = 0; i < pages.Length; i++)
                    {
                        pages[i] = null;
                    }
                    pages = null;
                }
            }
            }
        }

        #endregion

        #region Title Bar Mouse

        /// <summary>
        /// Occurs when the <see cref="UIElement.MouseLeftButtonDown"/> event occurs.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Event arguments.</param>
        void DragMoveArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Occurs when the <see cref="FrameworkElement.PreviewMouseLeftButtonUp"/> event occurs.
        /// </summary>
        /// <param name ="sender">Sender object.</param>
        /// <param name ="e">Event arguments.</param>
        void CloseButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CancelWizard();
        }
        #endregion

        #region Wizard control item clicks
        /// <summary>
        /// The Cancel wizard button has been clicked.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReportWizardCancelClick(Title);

            CancelWizard();
        }

        /// <summary>
        /// The finish wizard button has been clicked.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        void Finish_Click(object sender, RoutedEventArgs e)
        {
            ReportWizardFinishClick(Title);

            FinishWizard();
        }

        /// <summary>
        /// The next button in the wizard host has been clicked.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        void Next_Click(object sender, RoutedEventArgs e)
        {
            ShowNextPage();
        }

        /// <summary>
        /// The previous button in the wizard host has been clicked.
        /// </summary>
        /// <param name ="sender">Sender.</param>
        /// <param name ="e">Routed event arguments.</param>
        void Back_Click(object sender, RoutedEventArgs e)
        {
            ShowPreviousPage();
        }
        #endregion
        private IntPtr _oldWindowHandle;
        private bool _windowHandleChanged;
        /// <summary>
        /// Occurs when the <see cref="Window.Closed"/> event occurs.
        /// </summary>
        /// <param name ="e">Event arguments.</param>
        protected override void OnClosed(EventArgs e)
        {
            // Only undo the handle swap if the Loaded handler actually made it; otherwise the
            // saved handle is zero and would overwrite a valid one.
            if(_windowHandleChanged)
            {
                IServiceProvider p = null;
                // The provider is looked up in the same order as in the Loaded handler (explicit
                // provider, then the context, then the first wizard argument with a parent), so
                // the same browser service gets its handle back.
                if (_serviceProvider == null)
                {
                    if (_context != null)
                        p = WizardService.FindServiceProvider(_context);
                    else if (_wizards != null)
                    {
                        foreach (var item in _wizards)
                        {
                            if (item.Args != null && item.Args.Parent != null)
                            {
                                p = WizardService.FindServiceProvider(item.Args.Parent);
                                break;
                            }
                        }
                    }
                }
                else
                    p = _serviceProvider;

                if (p != null)
                {
                    IContextBrowserService browserService = p.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                    if (browserService != null)
                    {
                        browserService.WindowHandle = _oldWindowHandle;
                    }
                }
                p = null;
            }

            this.ReportWizardClosed(this.Title);

            base.OnClosed(e);
        }

        /// <summary>
        /// Add wizards and their initialize arg.
        /// </summary>
        /// <param name ="wizards">Wizards collection.</param>
        /// <param name ="args">Initialization arguments colleciton.</param>
        public void AddWizards(ICollection<SourceCode.Framework.IPropertyWizard> wizards, ICollection<WizardInitializeArgs> args)
        {
            // Wizards and arguments are paired by position, so both collections must hold the same
            // number of items in matching order.
            if (wizards.Count != args.Count)
                throw new Exception("The parameters wizards and args should have the same amount of items");

            for (int i = 0; i < wizards.Count; i++)
            {
                // ElementAt on an ICollection that is not a list walks from the start each time,
                // so this loop is quadratic in the number of wizards.
                this.AddWizard(wizards.ElementAt<IPropertyWizard>(i), args.ElementAt<WizardInitializeArgs>(i));
            }
        }

        /// <summary>
        /// Find a service provider for a property window.
        /// </summary>
        /// <param name ="item">Wizard host context.</param>
        /// <returns><see cref="IServiceProvider"/>.</returns>
        internal static IServiceProvider FindServiceProvider(object item)
        {
            // A context that is itself a provider wins. A collection is searched item by item,
            // recursing into nested collections, and the first item that yields a provider is
            // used. Anything else yields null.
            if (item is IServiceProvider)
                return (IServiceProvider)item;

            if (item is System.Collections.ICollection)
            {
                foreach (object o in (System.Collections.ICollection)item)
                {
                    IServiceProvider provider = FindServiceProvider(o);
                    if (provider != null)
                        return provider;
                }
            }
            else if (item is PersistableObject)
                return ((PersistableObject)item).FindContainerOfType<IServiceProvider>();

            return null;
        }

        /// <summary>
        /// Update our page navigation buttons on screen.
        /// </summary>
        /// <param name ="page">Wizard page that will be sent in as a reference to determine which buttons to enable or disable.</param>
        void UpdateButtonNavigation(IWizardPage page)
        {
            _next.IsEnabled = true;
            _back.IsEnabled = true;
            _finish.IsEnabled = true;
            _cancel.IsEnabled = true;

            SourceCode.Framework.IWizardPage[] cwpages = _currentWizard.Pages;
            if (_currentWizard != null)
            {
                // A single-page wizard has nowhere to go, so both Back and Next are disabled;
                // Finish and Cancel stay enabled.
                if (cwpages.Length == 1)
                {
                    _next.IsEnabled = false;
                    _back.IsEnabled = false;
                }
                else if (PageIndex(_currentWizard, page) == 0)
                {
                    //prevent user from going back, first page...
                    _back.IsEnabled = false;
                }

                //start at the last page and determine where we stop matching the visible check.
                int i2 = 0;
                // Walk back from the end to find the last page that is both visible and enabled.
                // Example: with four pages where the last one is hidden, i2 ends at 2. If no page
                // qualifies, i2 ends at -1.
                i2 = _currentWizard.Pages.Length - 1;
                for (; i2 >= 0; i2--)
                {
                    // Both Visible and Enabled must hold for a page to count as the last reachable
                    // one.
                    if (_currentWizard.Pages[i2].Visible && _currentWizard.Pages[i2].Enabled)
                        break;
                }

                // Next is disabled only on the last visible, enabled page, so hidden trailing
                // pages never leave a Next button that leads nowhere.
                if (PageIndex(_currentWizard, page) == i2)
                    _next.IsEnabled = false;
            }

            //clean up explicitly, the garbage collector would normally clean these up for us, but this originally caused performance issues.
            for(int i = 0; i < cwpages.Length; i++)
            {
                cwpages[i] = null;
            }

            cwpages = null;
        }

        /// <summary>
        /// Navigate to the specified page.
        /// </summary>
        /// <param name ="page">Page to display.</param>
        private void ShowPage(IWizardPage page)
        {
            //Clear out things in our wizard.
            this.Content = null;
            // Content is cleared first so the previous page is detached before the new page is
            // set; a page that is not a UIElement leaves the content empty.
            this.Content = (page as UIElement);

            UpdateButtonNavigation(page);

            // PageArea is null before the template is applied and after Dispose.
            if (PageArea != null)
                PageArea.CurrentPage = page;

            //let wizard know we shifted pages.
            if (_currentWizard != null && _currentWizard.CurrentPage != null)
                _currentWizard.CurrentPage.AfterPageDisplayed();
        }

        /// <summary>
        /// Update the window title for new wizard.
        /// </summary>
        /// <param name ="wizard">New wizard.</param>
        void UpdateTitle(IPropertyWizard wizard)
        {
            if (wizard != null)
            {
                //update the host title.
                if (wizard.Definition != null && wizard.Definition.RegisteredItem != null)
                    this.Title = wizard.Definition.RegisteredItem.Text;

                if (wizard.WizardMode == WizardModes.Advanced)
                    this.ShowAdvancedText = true;
                else
                    this.ShowAdvancedText = false;

            }
        }

        /// <summary>
        /// Initalize default wizard buttons
        /// </summary>
        private void InitializeButtons()
        {
            _back = new WizardHostButton();
            // Back and Next get a fixed width; Finish and Cancel size to their text.
            _back.Width = 73;
            _back.Content = new BackButtonContent();
            _back.Click += new RoutedEventHandler(Back_Click);

            _next = new WizardHostButton();
            _next.Width = 73;
            _next.Content = new NextButtonContent();
            _next.Click += new RoutedEventHandler(Next_Click);

            _finish = new WizardHostButton();
            _finish.Content = CreateButtonText("_Finish");
            _finish.Click += new RoutedEventHandler(Finish_Click);

            _cancel = new WizardHostButton();
            _cancel.Content = CreateButtonText("_Cancel");
            _cancel.Click += new RoutedEventHandler(Cancel_Click);
        }

        /// <summary>
        /// Generate an access-text control for our text buttons.
        /// </summary>
        /// <param name ="text">Button text, including the access key marker.</param>
        /// <returns>The access-text control.</returns>
        private AccessText CreateButtonText(string text)
        {
            AccessText t = new AccessText();
            // AccessText turns the underscore in the text into the access key, for example Alt+F
            // for Finish.
            t.Foreground = Brushes.White;
            t.FontFamily = new FontFamily("Arial");
            t.FontSize = 12;
            t.FontWeight = FontWeights.Bold;
            t.Text = text;
            return t;
        }

        /// <summary>
        /// Retrieve the index of the specified page.
        /// </summary>
        /// <param name ="wizard">Wizard containing the page.</param>
        /// <param name ="page">Page to retrieve the index from.</param>
        /// <returns>Index of the specified page.</returns>
        int PageIndex(IPropertyWizard wizard, IWizardPage page)
        {
            // Returns -1 when the page is not in the wizard, which never equals a valid index in
            // the callers' comparisons.
            int index = -1;
            int count = 0;
            SourceCode.Framework.IWizardPage[] pages = wizard.Pages;
            foreach(IWizardPage p in pages)
            {
                // Matching uses Equals on the requested page, so page must not be null.
                if (page.Equals(p))
                {
                    index = count;
                    break;
                }
                count++;
            }

            //clean up explicitly, the garbage collector would normally clean these up for us, but this originally caused performance issues.
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i] = null;
            }
            pages = null;

            return index;
        }

        /// <summary>
        /// Set the wizard navigation area visibility to ensure that the state will work.
        /// </summary>
        /// <param name ="flag">Visibility boolean.</param>
        private void SetWizardVisibility(bool flag)
        {
            if (colWizardArea != null && colWizardAreaSpacer != null)
            {
                if (flag)
                {
                    // Open widths: 52 for the wizard column and 4 for its spacer; a closed state
                    // sets both to 0 so the column takes no space.
                    colWizardArea.Width = new GridLength(52);
                    colWizardAreaSpacer.Width = new GridLength(4);
                    // The arrow is rotated half a turn so it points the other way while the panel
                    // is open.
                    PathWizards.LayoutTransform = new RotateTransform(180);
                    PathWizards.Fill = Brushes.Black;
                    // The Tag string carries the open side to the template; null marks the closed
                    // state.
                    ToggleWizards.Tag = "Left";
                }
                else
                {
                    colWizardArea.Width = new GridLength(0);
                    colWizardAreaSpacer.Width = new GridLength(0);
                    PathWizards.LayoutTransform = null;
                    PathWizards.Fill = Brushes.White;
                    ToggleWizards.Tag = null;
                }
            }
        }

        /// <summary>
        /// Set the wizard page navigation area visibility to ensure that the state will work.
        /// </summary>
        /// <param name ="flag">Visibility boolean.</param>
        private void SetPagesVisibility(bool flag)
        {
            if (rowWizardPageAreaSpacer != null && rowWizardPagesArea != null)
            {
                if (flag)
                {
                    rowWizardPageAreaSpacer.Height = new GridLength(4);
                    // Open heights: 4 for the spacer and 52 for the pages row; 0 hides both.
                    rowWizardPagesArea.Height = new GridLength(52);
                    PathPages.LayoutTransform = new RotateTransform(180);
                    PathPages.Fill = Brushes.Black;
                    TogglePages.Tag = "Bottom";
                }
                else
                {
                    rowWizardPageAreaSpacer.Height = new GridLength(0);
                    rowWizardPagesArea.Height = new GridLength(0);
                    PathPages.LayoutTransform = null;
                    PathPages.Fill = Brushes.White;
                    TogglePages.Tag = null;
                }
            }
        }

        /// <summary>
        /// Set the browser visibility area to ensure that the state will work.
        /// </summary>
        /// <param name ="flag">Visiblity boolean.</param>
        private void SetBrowserVisibility(bool flag)
        {
            if (colObjectBrowserAreaSpacer != null && colObjectBrowserArea != null)
            {
                if (flag)
                {
                    colObjectBrowserAreaSpacer.Width = new GridLength(4);
                    // The browser column opens to 300 with a 4-wide spacer.
                    colObjectBrowserArea.Width = new GridLength(300);
                    PathBrowser.LayoutTransform = new RotateTransform(-180);
                    PathBrowser.Fill = Brushes.Black;
                    ToggleBrowser.Tag = "Right";
                }
                else
                {
                    colObjectBrowserAreaSpacer.Width = new GridLength(0);
                    colObjectBrowserArea.Width = new GridLength(0);
                    PathBrowser.LayoutTransform = null;
                    PathBrowser.Fill = Brushes.White;
                    ToggleBrowser.Tag = null;
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Reports that a wizard is being loaded.
        /// </summary>
        /// <param name="wizardName">Name of the wizard.</param>
        private void ReportWizardInitialize(string wizardName) { }

        /// <summary>
        /// Report that the wizard has been closed.
        /// </summary>
        /// <param name="wizardName">Name of the wizard.</param>
        private void ReportWizardClosed(string wizardName) { }

        /// <summary>
        /// Report that a the cancel button has been clicked.
        /// </summary>
        /// <param name="wizardName">Name of the wizard.</param>
        private void ReportWizardCancelClick(string wizardName) { }

        /// <summary>
        /// Report that a the Finish button has been clicked.
        /// </summary>
        /// <param name="wizardName">Name of the wizard.</param>
        private void ReportWizardFinishClick(string wizardName) { }

        #endregion

        /// <summary>
        /// Show all the balloons for the errors.
        /// </summary>
        private void ShowAllK2Errors()
        {
            if (_k2Errors.Count > 0)
            {
                foreach (K2Error item in _k2Errors)
                {
                    // Only balloons whose ShowState is set are shown again, so closed ones stay
                    // hidden.
                    if (item.ShowState)
                        item.Show();
                }
            }
        }
        /// <summary>
        /// Hide all the balloons for the errors.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "In most cases, this can be remedied around code-analysis rule 'AvoidExcessiveColumnNumbers' where several classes are grouped together during development and each class could represent a different part of a class architecture.  The cyclomatic complexity is not as bad as it seems as the toolbox logic is the cause of the majority of the reported issues.")]
        internal void HideAllK2Errors()
        {
            // The list is null after Dispose, so calls made after disposal return quietly.
            if (_k2Errors == null) { return; }
            if (_k2Errors.Count > 0)
            {
                foreach (K2Error item in _k2Errors)
                {
                    if (item != null)
                    {
                        item.Hide();
                    }
                }
            }

        }

        /// <summary>
        /// Refresh the wizard page area based on the current wizard page.
        /// </summary>
        private void RefreshWizardPageArea()
        {
            if (PageArea != null)
            {
                // The page area is rebuilt from scratch each time; only visible pages are listed,
                // and the current page is reselected.
                PageArea.Items.Clear();
                if (_currentWizard != null)
                {
                    foreach (IWizardPage page in _currentWizard.Pages)
                    {
                        if (page.Visible)
                            PageArea.Items.Add(new WizardPageAreaItem(page));
                    }

                    PageArea.CurrentPage = _currentWizard.CurrentPage;
                }
            }
        }

        /// <summary>
        /// Refresh the wizard area based on the current wizard list..
        /// </summary>
        private void RefreshWizardArea()
        {
            if (WizardArea != null)
            {
                // Every wizard is listed here, enabled or not, unlike the Loaded handler, which
                // lists only enabled ones.
                WizardArea.Items.Clear();
                if (_wizards.Count > 0)
                {
                    foreach (WizardItem wizard in _wizards)
                    {
                        this.WizardArea.Items.Add(new WizardAreaItem(wizard.Wizard));
                    }
                }
            }
        }

        /// <summary>
        /// Run the wizard as a modal dialog.
        /// </summary>
        public void Run()
        {
            // Run does nothing when no wizard was added; otherwise it falls back to the first
            // wizard when none is current.
            if (_wizards.Count > 0)
            {
                if (_currentWizard == null)
                    this.CurrentWizard = _wizards[0].Wizard;

                // ShowDialog blocks until the host closes; Result is meaningful only afterwards.
                this.ShowDialog();
            }
        }

        /// <summary>
        /// Gets or sets the background of the wizard window title bar.
        /// </summary>
        public Brush TitleBarBackground
        {
            get { return (Brush)GetValue(TitleBarBackgroundProperty); }
            set { SetValue(TitleBarBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the owner parent window used for the host.
        /// </summary>
        public Window ParentWindow
        {
            get { return this.Owner; }
            set { this.Owner = value; }
        }

        /// <summary>
        /// Gets or sets a flag to determine whether the object browser is visible.
        /// </summary>
        public bool IsObjectBrowserAreaVisible
        {
            get { return ((bool)GetValue(IsObjectBrowserAreaVisibleProperty)); }
            set { SetValue(IsObjectBrowserAreaVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a flag to determine whether the wizards item control is visible.
        /// </summary>
        public bool IsWizardAreaVisible
        {
            get { return ((bool)GetValue(IsWizardAreaVisibleProperty)); }
            set { SetValue(IsWizardAreaVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a flag to determine whether the wizard pages item control is visible.
        /// </summary>
        public bool IsWizardPageAreaVisible
        {
            get { return ((bool)GetValue(IsWizardPageAreaVisibleProperty)); }
            set { SetValue(IsWizardPageAreaVisibleProperty, value); }
        }

        #region Internal Dependency Properties

        internal bool ShowAdvancedText
        {
            get { return (bool)GetValue(ShowAdvancedTextProperty); }
            set { SetValue(ShowAdvancedTextProperty, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose of wizard host resources.
        /// </summary>
        ~WizardHost()
        {
            //make sure unmanaged code gets disposed.
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose of wizard host resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose runs its body only once; further calls return at once.
            if (_isDisposed)
                return;

            this.Dispose(true);
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Releases the resources used by the wizard host.
        /// </summary>
        /// <param name="disposing">Whether managed resources should be released as well.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed objects are touched only on the disposing path; the finalizer path only
            // clears fields.
            if (disposing)
            {
                //This causes cross-thread violations, but we need to release this so we can GC the wizard host when complete.
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
                // Clearing the owner handle lets the host be collected once the owner is gone.
                helper.Owner = IntPtr.Zero;

                //remove our initial window loaded event handler.
                this.Loaded -= new RoutedEventHandler(WizardHost_Loaded);

                //remove dependency events.
                DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(IsWizardAreaVisibleProperty, typeof(WizardHost));
                if (descriptor != null)
                {
                    descriptor.RemoveValueChanged(this, _wizardAreaVisibleEvent);
                    _wizardAreaVisibleEvent = null;
                }

                descriptor = DependencyPropertyDescriptor.FromProperty(IsObjectBrowserAreaVisibleProperty, typeof(WizardHost));
                if (descriptor != null)
                {
                    descriptor.RemoveValueChanged(this, _browserAreaVisibleEvent);
                    _browserAreaVisibleEvent = null;
                }

                descriptor = DependencyPropertyDescriptor.FromProperty(IsWizardPageAreaVisibleProperty, typeof(WizardHost));
                if (descriptor != null)
                {
                    descriptor.RemoveValueChanged(this, _pagesAreaVisibleEvent);
                    _pagesAreaVisibleEvent = null;
                }

                //remove our title bar mouse event handles.
                if (DragMoveArea != null)
                    DragMoveArea.MouseLeftButtonDown -= new MouseButtonEventHandler(DragMoveArea_MouseLeftButtonDown);

                if (CloseButton != null)
                    CloseButton.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(CloseButton_PreviewMouseLeftButtonUp);

                //dispose our wizards; and unregister events.
                if (_wizards != null)
                {
                    foreach (WizardItem item in _wizards)
                    {
                        // Only PropertyWizard instances had page handlers attached, so only they
                        // need them removed.
                        if (item.Wizard is WizardFramework.PropertyWizard)
                        {
                            WizardFramework.PropertyWizard ireference = (WizardFramework.PropertyWizard)item.Wizard;
                            ireference.Pages.CollectionChanged -= new EventHandler<WizardFramework.WizardPageCollectionArgs>(Pages_CollectionChanged);
                            //unregister each of the pages on our page area.
                            foreach (SourceCode.Framework.IWizardPage page in (System.Collections.CollectionBase)ireference.Pages)
                            {
                                page.VisibilityChanged -= new EventHandler(Page_VisibilityChanged);
                            }
                        }

                        item.Wizard.WizardModeChanged -= new EventHandler(WizardModeChanged);
                        // Each WizardItem is disposed here, after its handlers are detached.
                        item.Dispose();
                    }

                    _wizards.Clear();
                }

                if (_objectBrowserTreeView != null)
                    ((IDisposable)_objectBrowserTreeView).Dispose();

                if (ObjectBrowserContentHolder != null)
                {
                    ObjectBrowserContentHolder.Child = null;
                }

                if (WizardArea != null)
                {
                    WizardArea.WizardClicked -= new EventHandler(WizardArea_WizardClicked);
                    WizardArea.Dispose();
                    WizardArea = null;
                }
                if (PageArea != null)
                {
                    PageArea.Dispose();
                    PageArea.PageClicked -= new EventHandler(PageArea_PageClicked);
                    PageArea = null;
                }

                if (ButtonArea != null)
                {
                    ButtonArea.InfoButtonClicked -= new EventHandler(ButtonArea_InfoButtonClicked);
                    ButtonArea.Dispose();
                }
                if (_back != null)
                    _back.Click -= new RoutedEventHandler(Back_Click);

                if (_next != null)
                    _next.Click -= new RoutedEventHandler(Next_Click);

                if (_finish != null)
                    _finish.Click -= new RoutedEventHandler(Finish_Click);

                if (_cancel != null)
                    _cancel.Click -= new RoutedEventHandler(Cancel_Click);

                if (_k2Errors != null)
                {
                    foreach (K2Error error in _k2Errors)
                    {
                        error.Dispose();
                    }
                    _k2Errors.Clear();
                }

                if (_pageRefreshTimer != null)
                {
                    _pageRefreshTimer.Stop();
                    _pageRefreshTimer.Tick -= new EventHandler(_pageRefreshTimer_Tick);
                }

                if (_customLayoutData != null)
                    _customLayoutData.Clear();

                _back = null;
                _cancel = null;
                _finish = null;
                _next = null;

                //visuals
                ToggleWizardsBrush = null;
                TogglePagesBrush = null;
                ToggleBrowserBrush = null;
                ObjectBrowserContentHolder = null;

                ButtonArea = null;
                CloseButton = null;
                DragMoveArea = null;
                this.Content = null;
                ToggleBrowser = null;
                ToggleWizards = null;
                TogglePages = null;
                PathBrowser = null;
                PathPages = null;
                PathWizards = null;
                colWizardAreaSpacer = null;
                colWizardArea = null;
                colObjectBrowserArea = null;
                colObjectBrowserAreaSpacer = null;
                rowWizardPageAreaSpacer = null;
                rowWizardPagesArea = null;
                _browserAreaVisibleEvent = null;
                _pagesAreaVisibleEvent = null;
            }

            // These fields are cleared on both paths, so the host is unusable after either Dispose
            // or finalization.
            _customLayoutData = null;
            _pageRefreshTimer = null;
            _context = null;
            _objectBrowserTreeView = null;
            _k2Errors = null;
            _windowHandle = IntPtr.Zero;
            _wizards = null;
            _currentWizard = null;
            _serviceProvider = null;
        }

        /// <summary>
        /// Gets a flag to detemine whether our <see cref="WizardHost"/> is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Adds a wizard to the wizard host.
        /// </summary>
        /// <param name="propertyWizard">IPropertyWizard.</param>
        /// <param name="wizardParent">Wizard initialize arguments or direct context.</param>
        public void AddWizard(IPropertyWizard propertyWizard, object wizardParent)
        {
            WizardInitializeArgs args = null;

            if (wizardParent is WizardInitializeArgs)
                args = (WizardInitializeArgs)wizardParent;
            else
                args = new WizardInitializeArgs(wizardParent);

            // The first wizard whose arguments yield a provider fixes _serviceProvider; wizards
            // added later never replace it.
            if (_serviceProvider == null && args.Parent != null)
                _serviceProvider = FindServiceProvider(args.Parent);

            // The wizard is executed against this host before it is stored and wired, so Execute
            // runs before any page events reach the host.
            propertyWizard.Execute(this);

            WizardItem item = new WizardItem(propertyWizard, args);
            item.Wizard.WizardModeChanged += new EventHandler(WizardModeChanged);
            _wizards.Add(item);

            // Only the concrete PropertyWizard exposes a page collection with change events; other
            // IPropertyWizard implementations get no page wiring.
            if (item.Wizard is WizardFramework.PropertyWizard)
            {
                WizardFramework.PropertyWizard wizard = (WizardFramework.PropertyWizard)item.Wizard;
                wizard.Pages.CollectionChanged += new EventHandler<WizardFramework.WizardPageCollectionArgs>(Pages_CollectionChanged);

                //wire up our pages.
                foreach (var page in propertyWizard.Pages)
                {
                    page.VisibilityChanged += new EventHandler(Page_VisibilityChanged);
                }
            }

            // The wizard list in the UI is rebuilt only once there is more than one wizard; a
            // single wizard is added to it by the Loaded handler.
            if (_wizards.Count > 1)
                this.RefreshWizardArea();
        }

        /// <summary>
        /// Determines whether the wizard host will allow the user to Show and Hide the Object Browser by setting this.IsObjectBrowserAreaVisible = true;
        /// </summary>
        public bool AllowUserToShowHideObjectBrowser
        {
            get { return _allowUserToShowHideObjectBrowser; }
            set { _allowUserToShowHideObjectBrowser = value; }
        }

        /// <summary>
        /// Determines whether the wizard host will allow the user to Show and Hide Wizard Pages by setting this.IsWizardPageAreaVisible = true.
        /// </summary>
        public bool AllowUserToShowHideWizardPages
        {
            get { return _allowUserToShowHideWizardPages; }
            set { _allowUserToShowHideWizardPages = value; }
        }

        /// <summary>
        /// Determines whether the wizard host will allow the user to Show and Hide the Wizard Area by setting this.IsWizardAreaVisible = true.
        /// </summary>
        public bool AllowUserToShowHideWizards
        {
            get { return _allowUserToShowHideWizards; }
            set { _allowUserToShowHideWizards = value; }
        }

        private bool _allowUserToShowHideObjectBrowser;
        private bool _allowUserToShowHideWizardPages;
        private bool _allowUserToShowHideWizards;

        /// <summary>
        /// Gets the window object of this wizard host.
        /// </summary>
        public object AvalonWindowObject
        {
            get { return this; }
        }

        /// <summary>
        /// Cancels the wizard and closes the host.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void CancelWizard()
        {
            //Check with the user as to whether or not we should close the wizard.
            if (K2MessageBox.ShowMessage(this, DesignerFramework.Properties.Resources.MessageWarning, DesignerFramework.Properties.Resources.MessageCancelWizard, null, ModalWindowIconTypes.Warning, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.No)
            {
                return;
            }

            //Toggle an hour-glass.
            this.Cursor = Cursors.Wait;

            try
            {
                if (_currentWizard != null)
                {
                    // The wizard may refuse to cancel; the host then stays open and nothing else
                    // happens.
                    if (_currentWizard.Cancel(this))
                    {
                        this.Close(false);
                    }
                }
                else
                {
                    this.Close(false);
                }
            }
            catch (Exception ex)
            {
                // On an exception the host stays open and the error, with source and stack trace,
                // is shown to the user.
                K2MessageBox.ShowMessage(this, DesignerFramework.Properties.Resources.MessageError, DesignerFramework.Properties.Resources.MessageException + ex.Message, ex.Source + "\r\n\r\n" + ex.StackTrace, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
                return;
            }
            finally
            {
                //Toggle a selection arrow.
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Change the mouse cursor to the wait cursor.
        /// </summary>
        public void ChangeMouseCursorToWaiting()
        {
            this.Cursor = Cursors.Wait;
        }

        /// <summary>
        /// Closes the wizard.
        /// </summary>
        /// <param name="commitChanges">Whether or not to commit changes.</param>
        public void Close(bool commitChanges)
        {
            // Result records whether changes were committed before the window closes, so callers
            // can read it after ShowDialog returns.
            if (commitChanges)
                _result = WizardHostResults.Completed;
            else
                _result = WizardHostResults.Cancelled;

            this.Close();
        }

        /// <summary>
        /// Gets or sets the current wizard.
        /// </summary>
        public IPropertyWizard CurrentWizard
        {
            get { return _currentWizard; }
            set
            {
                // Assigning the wizard that is already current does nothing, so it is not
                // deactivated and reactivated.
                if (_currentWizard != value)
                {
                    if (_currentWizard != null)
                    {
                        // The outgoing wizard is deactivated before the field changes, so it never
                        // sees itself replaced while still active.
                        _currentWizard.Deactivated();
                    }
                    _currentWizard = value;
                    // A null value throws here, since the new wizard is used without a null check.
                    if (_currentWizard.Definition != null && _currentWizard is IWizard)
                    {
                        IWizard w = ((IWizard)_currentWizard);
                        if (w.Definition != null && w.Definition.RegisteredItem != null)
                            this.Title = ((SourceCode.Configuration.PropertyWizardElement)w.Definition.RegisteredItem).Text;
                    }
                    _currentWizard.Activated();

                    // The startup page is used only while it is visible; otherwise the first entry
                    // of Pages is used, even if that page is hidden.
                    if (_currentWizard.StartupPage != null && _currentWizard.StartupPage.Visible)
                    {
                        _currentWizard.CurrentPage = _currentWizard.StartupPage;
                    }
                    else if (_currentWizard != null && _currentWizard.Pages != null && _currentWizard.Pages.Length > 0)
                    {
                        _currentWizard.CurrentPage = _currentWizard.Pages[0];
                    }

                    this.RefreshWizardPageArea();

                    // The page is activated before it is shown, so Activate runs before ShowPage
                    // calls AfterPageDisplayed.
                    if (_currentWizard.CurrentPage != null)
                    {
                        _currentWizard.CurrentPage.Activate();
                        ShowPage(_currentWizard.CurrentPage);
                    }

                    // Before the template is applied WizardArea is null, so the selection is left
                    // for the Loaded handler to apply.
                    if (this.WizardArea != null)
                        this.WizardArea.CurrentWizard = _currentWizard;
                    else
                        _pendingSelectWizard = true;

                    this.UpdateTitle(_currentWizard);
                }
            }
        }

        /// <summary>
        /// Gets or sets custom layout data.
        /// </summary>
        public List<PersistableContainerObject> CustomLayoutData
        {
            get { return _customLayoutData; }
            set { _customLayoutData = value; }
        }

        /// <summary>
        /// Disables key preview in our wizard.
        /// </summary>
        public void DisableKeyPreview()
        {
            _previewKeys = false;
        }

        /// <summary>
        /// Enables key preview in our wizard.
        /// </summary>
        public void EnableKeyPreview()
        {
            _previewKeys = true;
        }

        /// <summary>
        /// Gets or sets the behaviour when the finish button is clicked.
        /// </summary>
        public WizardHostFinishBehaviour FinishButtonBehaviour
        {
            get { return _finishButtonBehaviour; }
            set { _finishButtonBehaviour = value; }
        }

        /// <summary>
        /// Finish the wizard using the defined data in each of the wizard pages.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void FinishWizard()
        {
            // The button area is disabled for the whole finish operation to block repeat clicks;
            // it is re-enabled after the try block on every path that does not throw past it.
            ButtonArea.IsEnabled = false;
            // Captured before Finish runs, so the error path can show the page the user was on
            // even if the wizard moved its current page.
            var currentPage = _currentWizard.CurrentPage;

            //Toggle an hour-glass.
            this.Cursor = Cursors.Wait;

            try
            {
                if (_currentWizard.Finish(this))
                {
                    // Any other FinishButtonBehaviour value leaves the window open and does not
                    // re-show the page after a successful finish.
                    if (_finishButtonBehaviour == WizardHostFinishBehaviour.CloseWizardWhenComplete)
                    {
                        this.Close(true);
                    }
                    else if (_finishButtonBehaviour == WizardHostFinishBehaviour.StayOpenAndChainToNextWizard)
                    {
                        // Chaining closes the host only when no later wizard is enabled; otherwise
                        // the next wizard's page is shown.
                        if (!GotoNextWizard())
                        {
                            this.Close(true);
                        }
                        else
                        {
                            this.ShowPage(_currentWizard.CurrentPage);
                        }
                    }
                }
                else
                {
                    // A refused finish re-shows the current page, which may be the page with the
                    // validation problem.
                    this.ShowPage(_currentWizard.CurrentPage);
                }
            }
            catch (SourceCode.Framework.Exceptions.RenameException)
            {
                //nop
            }
            catch (Exception ex)
            {
                K2MessageBox.ShowMessage(this, DesignerFramework.Properties.Resources.MessageError, DesignerFramework.Properties.Resources.MessageException + ex.Message, ex.Source + "\r\n\r\n" + ex.StackTrace, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
                ShowPage(currentPage);
            }
            finally
            {
                //Toggle a selection arrow.
                this.Cursor = Cursors.Arrow;
            }

            ButtonArea.IsEnabled = true;
        }

        /// <summary>
        /// Retrieves the context of the object browser.
        /// </summary>
        /// <returns>Object browser context.</returns>
        public object GetObjectBrowserContext()
        {
            return _context;
        }

        /// <summary>
        /// Retrieves the collection of wizards for host.
        /// </summary>
        /// <returns>List of <see cref="SourceCode.Framework.IPropertyWizard"/> items.</returns>
        public List<SourceCode.Framework.IPropertyWizard> GetWizards()
        {
            // Returns a new list, so callers can change it without affecting the host's wizard
            // list.
            List<SourceCode.Framework.IPropertyWizard> wizards = new List<IPropertyWizard>(_wizards.Count);
            foreach (WizardItem item in _wizards)
            {
                wizards.Add(item.Wizard);
            }
            return wizards;
        }

        /// <summary>
        /// Show the next wizard if enabled in our wizards list.
        /// </summary>
        /// <returns>Whether or not the next wizard was made visible.</returns>
        public bool GotoNextWizard()
        {
            // Looks for the next enabled wizard after the current one; returns false when the
            // current wizard is last, is not in the list, or every later wizard is disabled.
            List<SourceCode.Framework.IPropertyWizard> wizards = GetWizards();
            for (int i = 0; i < wizards.Count; i++)
            {
                if (wizards[i] == _currentWizard)
                {
                    for (int i2 = i + 1; i2 < wizards.Count; i2++)
                    {
                        if(wizards[i2].Enabled)
                        {
                            this.CurrentWizard = wizards[i2];
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Show the previous wizard.
        /// </summary>
        /// <returns>Whether or not the previous wizard was made visible.</returns>
        public bool GotoPreviousWizard()
        {
            // The mirror of GotoNextWizard: searches backwards from the current wizard for an
            // enabled one.
            List<SourceCode.Framework.IPropertyWizard> wizards = GetWizards();
            for (int i = wizards.Count - 1; i >= 0; i--)
            {
                if (wizards[i] == _currentWizard)
                {
                    for (int i2 = i - 1; i2 >= 0; i2--)
                    {
                        if (wizards[i2].Enabled)
                        {
                            this.CurrentWizard = wizards[i2];
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Show the wizard passed in.
        /// </summary>
        /// <param name="wizard">Specified Wizard.</param>
        /// <param name="page">Specified Page.</param>
        /// <returns>Whether or not the wizard was shown.</returns>
        public bool GotoWizard(IPropertyWizard wizard, IWizardPage page)
        {
            // A disabled wizard is never shown, and its CurrentPage is left untouched.
            if (!wizard.Enabled)
                return false;

            try
            {
                this.CurrentWizard = wizard;
                if (page != null)
                {
                    wizard.CurrentPage = page;
                    page.Activate();
                    ShowPage(page);
                }
            }
            catch
            {
                // Any exception while switching wizards is reported only as a false return.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Show the wizard passed in.
        /// </summary>
        /// <param name="wizard">Specified Wizard.</param>
        /// <returns>Whether or not the wizard was shown.</returns>
        public bool GotoWizard(IPropertyWizard wizard)
        {
            if (!wizard.Enabled)
                return false;

            try
            {
                this.CurrentWizard = wizard;
                // Called again after the setter so the title and advanced-text flag are refreshed
                // even when the wizard was already current and the setter did nothing.
                UpdateTitle(wizard);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hide a K2 Error
        /// </summary>
        /// <param name="applyToControl">The control that the K2 error was applied to.</param>
        public void HideK2Error(object applyToControl)
        {
            if (_k2Errors == null)
                return;

            if (applyToControl != null)
            {
                foreach (K2Error error in _k2Errors)
                {
                    // Only the first balloon for the control is closed; the loop stops there.
                    if (error != null && error.PlacementControl != null && error.PlacementControl == applyToControl)
                    {
                        error.Close();
                        return;
                    }
                }
            }
        }

        public void HideObjectBrowser()
        {
            IsObjectBrowserAreaVisible = false;
        }

        public void HideWizardPages()
        {
            IsWizardPageAreaVisible = false;
        }

        public void HideWizards()
        {
            IsWizardAreaVisible = false;
        }

        /// <summary>
        /// We have to access this method when updating our object browser context, otherwise everything gets crazy with authoring many objects.
        /// </summary>
        /// <param name ="parent">The object browser context.</param>
        public void Initialize(object parent)
        {
            _context = parent;

            // An existing provider is kept; the parent is searched only when none is set yet.
            if (_serviceProvider == null)
                _serviceProvider = FindServiceProvider(parent);

            if (_serviceProvider != null)
            {
                //Get our browser.
                IContextBrowserService contextBrowserService = _serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                if (contextBrowserService != null)
                {
                    contextBrowserService.Context = parent;
                }
                // The browser is created once; later calls only update the service's context. This
                // needs the browser service, so nothing is created without one.
                if (_objectBrowserTreeView == null && contextBrowserService != null)
                {
                    _objectBrowserTreeView = contextBrowserService.CreateContextBrowser(_context, _serviceProvider);
                    _objectBrowserTreeView.UseVisualStudioMenu = false;
                }
            }
        }


        /// <summary>
        /// Inserts a wizard in the wizard host.
        /// </summary>
        /// <param name="insertBeforeIndex">Index to insert the wizard.</param>
        /// <param name="propertyWizard"><see cref="IPropertyWizard"/>.</param>
        /// <param name="wizardParent">Wizard initialize arguments or direct context.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void InsertWizard(int insertBeforeIndex, IPropertyWizard propertyWizard, object wizardParent)
        {
            propertyWizard.Execute(this);

            WizardInitializeArgs args = null;
            if (wizardParent is WizardInitializeArgs)
                args = (WizardInitializeArgs)wizardParent;
            else
                args = new WizardInitializeArgs(wizardParent);

            if (_serviceProvider == null && args.Parent != null)
                _serviceProvider = FindServiceProvider(args.Parent);

            propertyWizard.WizardModeChanged += new EventHandler(WizardModeChanged);
            // List.Insert throws ArgumentOutOfRangeException when the index is negative or greater
            // than the count.
            _wizards.Insert(insertBeforeIndex, new WizardItem(propertyWizard, args));

            if (propertyWizard is WizardFramework.PropertyWizard)
            {
                WizardFramework.PropertyWizard wizard = (WizardFramework.PropertyWizard)propertyWizard;
                // Unlike AddWizard, pages that already exist get no visibility handler here, only
                // the collection-changed handler.
                wizard.Pages.CollectionChanged += new EventHandler<WizardFramework.WizardPageCollectionArgs>(Pages_CollectionChanged);
            }

            if (_wizards.Count > 1)
                this.RefreshWizardArea();
        }

        /// <summary>
        /// Remove a wizard from the host.
        /// </summary>
        /// <param name ="propertyWizard"><see cref="IPropertyWizard"/>.</param>
        public void RemoveWizard(IPropertyWizard propertyWizard)
        {
            propertyWizard.WizardModeChanged -= new EventHandler(WizardModeChanged);
            for (int i = 0; i < _wizards.Count; i++)
            {
                // Only the first matching entry is removed; its WizardItem is not disposed here.
                if (_wizards[i].Wizard.Equals(propertyWizard))
                {
                    _wizards.RemoveAt(i);
                    break;
                }
            }

            this.RefreshWizardArea();
        }

        /// <summary>
        /// Reset the host mouse cursor to the selection arrow.
        /// </summary>
        public void ResetMouseCursor()
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Get the result of the property wizards.
        /// </summary>
        public WizardHostResults Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Gets a <see cref="IServiceProvider"/>.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
        }

        /// <summary>
        /// Shows a control with a popup balloon tooltip error display.
        /// </summary>
        /// <param name="applyToControl">Control that will have the tooltip error message balloon.</param>
        /// <param name="ErrorMessage">Error message.</param>
        /// <param name="Title">Error title.</param>
        public void ShowK2Error(object applyToControl, string ErrorMessage, string Title)
        {
            bool hasError = false;

            // There is at most one balloon per control; a repeat call reuses and re-shows the
            // existing one with the new text.
            foreach (K2Error error in _k2Errors)
            {
                if (error.PlacementControl == applyToControl)
                {
                    error.ErrorMessage = ErrorMessage;
                    error.Header = Title;
                    error.Show();
                    hasError = true;
                    break;
                }
            }

            if (!hasError)
            {
                // The control is cast with "as", so a value that is not a UIElement gives the
                // balloon a null placement.
                K2Error newError = new K2Error(applyToControl as UIElement);
                newError.ErrorMessage = ErrorMessage;
                newError.Header = Title;
                newError.Show();
                _k2Errors.Add(newError);
            }
        }

        /// <summary>
        /// Shows a control with a popup balloon tooltip error display.
        /// </summary>
        /// <param name="applyToControl">Control that will have the tooltip error message balloon.</param>
        /// <param name="ErrorMessage">Error message.</param>
        public void ShowK2Error(object applyToControl, string ErrorMessage)
        {
            ShowK2Error(applyToControl, ErrorMessage, WizardHostResources.K2ErrorDefaultTitle);
        }

        /// <summary>
        /// Show a window in a modal dialog window.
        /// </summary>
        /// <param name ="content">Content to show in a popup window.</param>
        /// <param name ="showWindow">switch to show or hide the window</param>
        /// <returns>
        /// <see cref='SourceCode.Framework.IModalWindow">IModalWindow</see>
        /// </returns>
        [Obsolete("Should use the IWizardService instead")]
        public SourceCode.Framework.IModalWindow ShowModalWindow(object content, bool showWindow)
        {
            return this.ShowModalWindow(content, System.Drawing.Size.Empty, showWindow);
        }

        /// <summary>
        /// Show a window in a modal dialog window.
        /// </summary>
        /// <param name ="content">Content to show in a popup window.</param>
        /// <param name ="size">Size of the content window.</param>
        /// <param name ="showWindow">switch to show or hide the window</param>
        /// <returns>
        /// <see cref='SourceCode.Framework.IModalWindow">IModalWindow</see>
        /// </returns>
        [Obsolete("Should use the IWizardService instead")]
        public SourceCode.Framework.IModalWindow ShowModalWindow(object content, System.Drawing.Size size, bool showWindow)
        {
            ModalWindow modalWindow = new ModalWindow(this);
            // An empty size means the modal window sizes to its content; any other size fixes
            // width and height.
            if (size.IsEmpty)
                modalWindow.SizeToContent = SizeToContent.WidthAndHeight;
            else
            {
                modalWindow.SizeToContent = SizeToContent.Manual;
                modalWindow.Width = size.Width;
                modalWindow.Height = size.Height;
            }
            // window_Loaded resets the cursor and unhooks itself, so a reused window does not
            // stack handlers.
            modalWindow.Loaded += new RoutedEventHandler(window_Loaded);
            modalWindow.Content = content;

            if (showWindow)
                modalWindow.ShowDialog();

            return modalWindow;
        }

        /// <summary>
        /// Show a wizard window using wizard pages
        /// </summary>
        /// <param name="pages">Wizard pages to show.</param>
        /// <param name="size">Size of the content window.</param>
        /// <param name="showWindow">switch to show or hide the window</param>
        /// <returns>
        /// <see cref='SourceCode.Framework.IModalWindow">IModalWindow</see>
        /// </returns>
        [Obsolete("Should use the IWizardService instead")]
        public SourceCode.Framework.IModalWindow ShowModalWindow(SourceCode.Framework.IWizardPage[] pages, System.Drawing.Size size, bool showWindow)
        {
            ModalWindow modalWindow = new ModalWindow(this);
            if (size.IsEmpty)
                modalWindow.SizeToContent = SizeToContent.WidthAndHeight;
            else
            {
                modalWindow.SizeToContent = SizeToContent.Manual;
                modalWindow.Width = size.Width;
                modalWindow.Height = size.Height;
            }
            modalWindow.Loaded += new RoutedEventHandler(window_Loaded);
            modalWindow.Closed += new EventHandler(window_Closed);
            modalWindow.SetPages(new List<SourceCode.Framework.IWizardPage>(pages));
            
            if (showWindow)
                modalWindow.ShowDialog();

            return modalWindow;
        }

        /// <summary>
        /// Both handlers are removed when the page-based modal window closes.
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Loaded -= new RoutedEventHandler(window_Loaded);
            window.Closed -= new EventHandler(window_Closed);
        }

        [Obsolete("Should use the IWizardService instead")]
        public SourceCode.Framework.IModalWindow ShowModalWindow(object content)
        {
            return this.ShowModalWindow(content, System.Drawing.Size.Empty, true);
        }

        [Obsolete("Should use the IWizardService instead")]
        public SourceCode.Framework.IModalWindow ShowModalWindow(object content, System.Drawing.Size size)
        {
            return this.ShowModalWindow(content, size, true);
        }

        [Obsolete("Should use the IWizardService instead")]
        public SourceCode.Framework.IModalWindow ShowModalWindow(SourceCode.Framework.IWizardPage[] pages, System.Drawing.Size size)
        {
            return this.ShowModalWindow(pages, size, true);
        }

        /// <summary>
        /// Go to the next wizard page.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void ShowNextPage()
        {
            this.Cursor = Cursors.Wait;
            IWizardPage currentPage = null;
            try
            {
                currentPage = _currentWizard.CurrentPage;
                if (_currentWizard.Next(this))
                    ShowPage(_currentWizard.CurrentPage);
                else
                    ShowAllK2Errors();
            }
            catch (Exception ex)
            {
                K2MessageBox.ShowMessage(this, DesignerFramework.Properties.Resources.MessageError, DesignerFramework.Properties.Resources.MessageException + ex.Message, ex.Source + "\r\n\r\n" + ex.StackTrace, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
                // After an exception the wizard is put back on the page it was on, so the wizard
                // and the displayed page stay in step.
                _currentWizard.CurrentPage = currentPage;
                ShowPage(currentPage);
            }
            finally
            {
                //Toggle a selection arrow.
                this.Cursor = Cursors.Arrow;
            }
        }

        public void ShowObjectBrowser()
        {
            IsObjectBrowserAreaVisible = true;
        }

        /// <summary>
        /// Go to the previous wizard page.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void ShowPreviousPage()
        {
            this.Cursor = Cursors.Wait;
            IWizardPage currentPage = null;
            try
            {
                currentPage = _currentWizard.CurrentPage;
                if (_currentWizard.Back(this))
                {
                    ShowPage(_currentWizard.CurrentPage);
                }
                else
                    ShowAllK2Errors();
            }
            catch (Exception ex)
            {
                K2MessageBox.ShowMessage(this, DesignerFramework.Properties.Resources.MessageError, DesignerFramework.Properties.Resources.MessageException + ex.Message, ex.Source + "\r\n\r\n" + ex.StackTrace, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
                // Unlike ShowNextPage, the wizard's own CurrentPage is not reset here; only the
                // page that was current is shown again.
                ShowPage(currentPage);
            }
            finally
            {
                //Toggle a selection arrow.
                this.Cursor = Cursors.Arrow;
            }
        }

        public void ShowWizardPages()
        {
            IsWizardPageAreaVisible = true;
        }

        public void ShowWizards()
        {
            IsWizardAreaVisible = true;
        }

        /// <summary>
        /// Updates the context of the object browser.
        /// </summary>
        /// <param name="newContext">The new object browser context.</param>
        public void UpdateObjectBrowserContext(object newContext)
        {
            _context = newContext;
            // The old browser is disposed before the new one is built, so only one browser holds
            // the context at a time.
            if (_objectBrowserTreeView != null)
            {
                ((IDisposable)_objectBrowserTreeView).Dispose();
                _objectBrowserTreeView = null;
            }

            IServiceProvider serviceProvider = WizardService.FindServiceProvider(_context);
            // When the context is an object array and no provider was found through it, the first
            // element is tried on its own.
            if (serviceProvider == null && _context.GetType() == typeof(Object[]) && (_context as Object[]).Length > 0)
                serviceProvider = WizardService.FindServiceProvider((_context as Object[])[0]);

            // This dereference needs a provider; a context that yields none creates no browser.
            if (serviceProvider == null)
                return;

            IContextBrowserService browserService = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
            if (browserService == null)
                return;

            browserService.Context = newContext;
            // The new browser replaces the holder's child immediately, which needs the template to
            // have been applied.
            _objectBrowserTreeView = browserService.CreateContextBrowser(_context, serviceProvider);
            _objectBrowserTreeView.UseVisualStudioMenu = false;
            ObjectBrowserContentHolder.Child = (_objectBrowserTreeView as FrameworkElement);
        }

        /// <summary>
        /// Gets the wizard host window handle.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return _windowHandle; }
        }

        #endregion
    }
}
