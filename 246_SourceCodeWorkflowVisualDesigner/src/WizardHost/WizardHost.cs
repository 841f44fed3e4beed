/*
 * Lays out a wizard host on one canvas, which becomes the content of the window it is given. The
 * wizard strip sits on the left, the page strip across the top, the main page area below it, and
 * an optional object browser on the right that widens the host. The host keeps an ordered list of
 * property wizards with one current wizard. Setting CurrentWizard deactivates the old wizard,
 * activates the new one, refreshes the page strip and highlights the wizard in the strip. The
 * static RunWizard builds a borderless window and a host, runs one wizard modally and then commits
 * or cancels a designer transaction according to Result. Error overlays are kept one per control
 * and are reused until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// The designer's wizard host: the main area with the current page and its buttons, the page
    /// strip above it, the wizard strip beside them and the object browser, laid out on one canvas
    /// that fills the window it is given.
    /// </summary>
    public class WizardHost : Canvas, IWizardHostService, IK2ErrorController, IDisposable
    {
        /// <summary>
        /// One layout data instance is shared by every host in the process.
        /// </summary>
        private static readonly WizardHostLayoutData _layoutData = new WizardHostLayoutData();

        private Window _window;
        private WizardHostMainArea _mainArea;
        private WizardHostPageArea _pageArea;
        private WizardHostWizardArea _wizardArea;
        private WizardHostObjectBrowserArea _objectBrowserArea;
        private Canvas _pageMover;
        /// <summary>
        /// The order of this list is the order of the wizard strip and the order GotoNextWizard
        /// walks.
        /// </summary>
        private readonly List<IPropertyWizard> _wizards = new List<IPropertyWizard>();
        /// <summary>
        /// Holds at most one K2Error per placement control, because ShowK2Error reuses an existing
        /// entry; entries leave the list only in Dispose.
        /// </summary>
        private readonly List<K2Error> _k2errList = new List<K2Error>();
        private IPropertyWizard _currentWizard;
        private IServiceProvider _serviceProvider;
        private Process _parentProcess;
        /// <summary>
        /// Starts as Cancelled, so a window closed without Close(result), or a Run that shows
        /// nothing, reports Cancelled.
        /// </summary>
        private WizardHostResults _result = WizardHostResults.Cancelled;
        private List<PersistableContainerObject> _customLayoutData = new List<PersistableContainerObject>();

        public WizardHost(Window window)
        {
            _window = window;
            // The main area is built with an empty Size; the host's own size is taken from the
            // areas afterwards.
            _mainArea = new WizardHostMainArea(this, new Size());
            _pageArea = new WizardHostPageArea(this);
            _wizardArea = new WizardHostWizardArea(this);
            _pageMover = new Canvas();
            _pageMover.Visibility = Visibility.Collapsed;

            // The page strip sits over the main area, and the wizard strip to their left.
            Canvas.SetLeft(_pageArea, _wizardArea.Width + 5);
            Canvas.SetLeft(_mainArea, _wizardArea.Width);
            Canvas.SetTop(_mainArea, _pageArea.Height);
            Children.Add(_wizardArea);
            Children.Add(_pageArea);
            Children.Add(_mainArea);
            Children.Add(_pageMover);
            // The host is as wide as the wizard strip plus the main area and as tall as the main
            // area plus the page strip; RunWizard copies these values to its window.
            this.Width = _wizardArea.Width + _mainArea.Width;
            this.Height = _mainArea.Height + _pageArea.Height;

            // A null window is allowed; the host is then only laid out, and Run shows nothing.
            if (_window != null)
                _window.Content = this;
        }

        internal static WizardHostLayoutData LayoutData
        {
            get { return _layoutData; }
        }

        /// <summary>
        /// Keeps the Tab key within the content once it is laid out, and gives its first stop the focus.
        /// </summary>
        internal static void StartCheckingTabstops(FrameworkElement content, FrameworkElement host)
        {
            if (content == null)
                return;
            KeyboardNavigation.SetTabNavigation(content, KeyboardNavigationMode.Cycle);
            if (host != null)
                KeyboardNavigation.SetControlTabNavigation(host, KeyboardNavigationMode.Cycle);
            // Focus is moved at Loaded priority so it runs after the content has been laid out;
            // moving focus earlier could find no focusable element yet.
            content.Dispatcher.BeginInvoke(new Action(() => content.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        #region Areas and state

        internal Window Window
        {
            get { return _window; }
        }

        internal IntPtr ParentWindowHandle
        {
            // This is the owner window's handle, which RunWizard sets; it is zero when there is no
            // window or no owner.
            get { return _window == null ? IntPtr.Zero : new WindowInteropHelper(_window).Owner; }
        }

        internal Process ParentProcess
        {
            get { return _parentProcess; }
        }

        internal WizardHostMainArea MainArea
        {
            get { return _mainArea; }
        }

        internal WizardHostPageArea PageArea
        {
            get { return _pageArea; }
        }

        internal WizardHostWizardArea WizardArea
        {
            get { return _wizardArea; }
        }

        internal Canvas PageMover
        {
            get { return _pageMover; }
        }

        internal bool IsStillShowingPage { get; set; }

        internal bool IsObjectBrowserVisible
        {
            get { return _objectBrowserArea != null && _objectBrowserArea.Visibility == Visibility.Visible; }
        }

        public WizardHostResults Result
        {
            get { return _result; }
        }

        #endregion

        #region Running

        /// <summary>
        /// Takes the process the wizards are run against from their parent object.
        /// </summary>
        public void Initialize(object parent)
        {
            // The process always comes from the parent, but it becomes the service provider only
            // when none was set; RunWizard assigns its provider first, so that provider is kept.
            _parentProcess = FindProcess(parent);
            if (_serviceProvider == null)
                _serviceProvider = _parentProcess;
        }

        /// <summary>
        /// Shows the host modally on the first wizard, when it has any.
        /// </summary>
        public void Run()
        {
            // With no wizards, Run returns without showing the window and Result stays Cancelled.
            if (_wizards.Count == 0)
                return;
            // A wizard already chosen through CurrentWizard or GotoWizard is kept; otherwise the
            // first wizard is used, even if it is disabled.
            if (_currentWizard == null)
                this.CurrentWizard = _wizards[0];
            if (_window != null)
                _window.ShowDialog();
        }

        /// <summary>
        /// Runs one wizard in a host window of its own, owned by the given window, against the parent
        /// object. When mustCanConfigureInstance is set and the wizard cannot configure the parent, nothing
        /// is shown; the changes are grouped in one designer transaction when createTransaction is set
        /// and the service provider has a designer host, kept when the wizard is finished.
        /// </summary>
        public static WizardHostResults RunWizard(IntPtr parentHandle, IPropertyWizard wizard, WizardInitializeArgs args, IServiceProvider serviceProvider, object parent, string transactionMessage,
            bool createTransaction, bool mustCanConfigureInstance, bool initialize, bool showObjectBrowser, bool showWizardArea, bool showPageArea)
        {
            // Short-circuiting means args is read here only when mustCanConfigureInstance is set.
            if (mustCanConfigureInstance && !wizard.CanConfigureInstance(args.Parent))
                return WizardHostResults.Cancelled;

            System.ComponentModel.Design.IDesignerHost designerHost = serviceProvider == null ? null
                : serviceProvider.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as System.ComponentModel.Design.IDesignerHost;
            // The transaction is opened before any window exists, with "Run Wizard" as its
            // description when no message is given.
            System.ComponentModel.Design.DesignerTransaction transaction = createTransaction && designerHost != null
                ? designerHost.CreateTransaction(string.IsNullOrEmpty(transactionMessage) ? "Run Wizard" : transactionMessage) : null;

            // The window has no chrome, a transparent background and no taskbar button; its owner
            // is set through the interop handle so it belongs to the native parent window.
            Window window = new Window();
            window.WindowStyle = WindowStyle.None;
            window.AllowsTransparency = true;
            window.Background = System.Windows.Media.Brushes.Transparent;
            window.ShowInTaskbar = false;
            new WindowInteropHelper(window).Owner = parentHandle;
            WizardHostResults result = WizardHostResults.Cancelled;
            try
            {
                // The host is disposed when the using block ends, before the finally block, so the
                // result is copied out first.
                using (WizardHost host = new WizardHost(window))
                {
                    host._serviceProvider = serviceProvider;
                    host.Initialize(parent);
                    // The window is sized from the host before the object browser is added;
                    // ShowObjectBrowser then widens the window itself.
                    window.Width = host.Width;
                    window.Height = host.Height;
                    if (initialize)
                        wizard.Initialize(args);
                    // Execute receives the host before the wizard is added to it, and AddWizard
                    // refreshes the wizard strip.
                    wizard.Execute(host);
                    host.AddWizard(wizard, parent);
                    if (showObjectBrowser)
                        host.ShowObjectBrowser();
                    host._wizardArea.Visibility = showWizardArea ? Visibility.Visible : Visibility.Collapsed;
                    host._pageArea.Visibility = showPageArea ? Visibility.Visible : Visibility.Collapsed;
                    // Run blocks in ShowDialog until Close sets the result and closes the window.
                    host.Run();
                    result = host.Result;
                }
            }
            finally
            {
                if (transaction != null)
                {
                    // Only Finish commits the transaction. Close(true) yields OK, so it still
                    // cancels the transaction, and so does any other result.
                    if (result == WizardHostResults.Finish)
                        transaction.Commit();
                    else
                        transaction.Cancel();
                }
            }
            return result;
        }

        internal bool IsOKToClose()
        {
            // Returns true only for Yes; No or any other outcome keeps the host open.
            return ModalWindow.ShowMessage(_window, WizardHostResources.Message_Warning, WizardHostResources.Message_CloseWizard,
                ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes;
        }

        internal void Close(WizardHostResults result)
        {
            // The result is stored before the window closes, so it can be read once ShowDialog
            // returns; error overlays are hidden so none stay on screen.
            _result = result;
            HideAllK2Errors();
            if (_window != null)
                _window.Close();
        }

        /// <summary>
        /// Moves to the next enabled wizard; false when the current one is the last.
        /// </summary>
        internal bool GotoNextWizard()
        {
            // IndexOf gives -1 when there is no current wizard, so the search then starts at 0.
            // With A current, B disabled and C enabled, the host moves to C and returns true.
            for (int i = _wizards.IndexOf(_currentWizard) + 1; i < _wizards.Count; i++)
            {
                if (_wizards[i].Enabled)
                {
                    this.CurrentWizard = _wizards[i];
                    return true;
                }
            }
            return false;
        }

        internal void PrepareTabStops()
        {
            StartCheckingTabstops(_mainArea.PageContainer, this);
        }

        internal void DoFocus()
        {
            _mainArea.DoFocus();
        }

        internal void HideAllK2Errors()
        {
            foreach (K2Error item in _k2errList)
                item.Hide();
        }

        private static Process FindProcess(object item)
        {
            // Wizard arguments are unwrapped to their parent, executable items are walked up
            // through their parents, and any other persistable object is searched up through its
            // containers; anything else, including null, gives null.
            if (item is WizardInitializeArgs)
                item = ((WizardInitializeArgs)item).Parent;
            if (item is ExecutableItem)
                return FindProcess(((ExecutableItem)item).Parent);
            if (item is Process)
                return (Process)item;
            PersistableObject persistable = item as PersistableObject;
            return persistable == null ? null : persistable.FindContainerOfType<Process>();
        }

        #endregion

        #region IWizardHostService

        public IntPtr WindowHandle
        {
            // WindowInteropHelper.Handle is zero until the window has been shown.
            get { return _window == null ? IntPtr.Zero : new WindowInteropHelper(_window).Handle; }
        }

        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
        }

        public object AvalonWindowObject
        {
            get { return _window; }
        }

        public WizardHostFinishBehaviour FinishButtonBehaviour { get; set; }

        public IPropertyWizard CurrentWizard
        {
            get { return _currentWizard; }
            set
            {
                // Setting the same wizard or null does nothing, so this setter cannot clear the
                // current wizard.
                if (_currentWizard == value || value == null)
                    return;
                // The old wizard is deactivated before the field changes, and the new one is
                // activated before its pages are shown.
                if (_currentWizard != null)
                    _currentWizard.Deactivated();
                _currentWizard = value;
                _currentWizard.Activated();
                // The wizard opens on its startup page while that is visible, else on its first visible page.
                IWizardPage startupPage = _currentWizard.StartupPage;
                if (startupPage != null && startupPage.Visible)
                {
                    _currentWizard.CurrentPage = startupPage;
                    _pageArea.RefreshPages(false);
                    _pageArea.ShowPage(startupPage);
                }
                else
                    _pageArea.RefreshPages(true);
                _wizardArea.HighlightCurrentWizard();
            }
        }

        public List<PersistableContainerObject> CustomLayoutData
        {
            get { return _customLayoutData; }
        }

        public void ShowNextPage()
        {
            _mainArea.NextClicked();
        }

        public void ShowPreviousPage()
        {
            _mainArea.PreviousClicked();
        }

        public void Close(bool commitChanges)
        {
            // true maps to OK rather than Finish, so under RunWizard it does not commit the
            // transaction.
            Close(commitChanges ? WizardHostResults.OK : WizardHostResults.Cancelled);
        }

        public void ChangeMouseCursorToWaiting()
        {
            this.Cursor = Cursors.Wait;
        }

        public void ResetMouseCursor()
        {
            this.Cursor = Cursors.Arrow;
        }

        public void AddWizard(IPropertyWizard propertyWizard, object wizardParent)
        {
            InsertWizard(_wizards.Count, propertyWizard, wizardParent);
        }

        public void InsertWizard(int insertBeforeIndex, IPropertyWizard propertyWizard, object wizardParent)
        {
            // When no provider is set yet, the process found from the first wizard's parent
            // supplies it.
            if (_serviceProvider == null)
                _serviceProvider = FindProcess(wizardParent);
            _wizards.Insert(insertBeforeIndex, propertyWizard);
            // Inserting refreshes the strip but never changes the current wizard, even when it is
            // inserted before it.
            _wizardArea.RefreshWizards();
        }

        public bool GotoWizard(IPropertyWizard wizard)
        {
            // An unknown or disabled wizard is refused, and the current wizard stays as it was.
            if (!_wizards.Contains(wizard) || !wizard.Enabled)
                return false;
            this.CurrentWizard = wizard;
            return true;
        }

        public void ShowWizards()
        {
            _wizardArea.Visibility = Visibility.Visible;
            _wizardArea.RefreshWizards();
            _wizardArea.HighlightCurrentWizard();
        }

        public List<IPropertyWizard> GetWizards()
        {
            // Returns a copy, so callers cannot change the host's list or its order.
            return new List<IPropertyWizard>(_wizards);
        }

        public void ShowObjectBrowser()
        {
            // The browser is created and placed at the right edge only once. For example, an
            // 800-wide host with a 250-wide browser places it at 800 and grows to 1050; later
            // calls only make it visible again.
            if (_objectBrowserArea == null)
            {
                _objectBrowserArea = new WizardHostObjectBrowserArea(this);
                Canvas.SetLeft(_objectBrowserArea, this.Width);
                Children.Add(_objectBrowserArea);
                this.Width += _objectBrowserArea.Width;
                if (_window != null)
                    _window.Width = this.Width;
            }
            _objectBrowserArea.Visibility = Visibility.Visible;
        }

        public object GetObjectBrowserContext()
        {
            return _objectBrowserArea == null ? null : _objectBrowserArea.GetObjectBrowserContext();
        }

        public void UpdateObjectBrowserContext(object newContext)
        {
            if (_objectBrowserArea != null)
                _objectBrowserArea.UpdateObjectBrowserContext(newContext);
        }

        public IModalWindow ShowModalWindow(IWizardPage[] pages, System.Drawing.Size size, bool showWindow)
        {
            // The System.Drawing size is converted to a WPF Size, and the modal window is opened
            // over the host's window.
            return ModalWindow.ShowModalWindow(_window, pages, new Size(size.Width, size.Height), showWindow);
        }

        #endregion

        #region IK2ErrorController

        public void ShowK2Error(object applyToControl, string ErrorMessage)
        {
            ShowK2Error(applyToControl, ErrorMessage, WizardHostResources.Message_Error);
        }

        public void ShowK2Error(object applyToControl, string ErrorMessage, string Title)
        {
            // The first operand is typed object, so == compares references: an entry matches only
            // the same control instance.
            K2Error k2error = _k2errList.Find(item => item.PlacementControl == applyToControl);
            if (k2error == null)
            {
                // A target that is not a Control gives the overlay a null placement control.
                k2error = new K2Error(applyToControl as Control);
                _k2errList.Add(k2error);
            }
            k2error.ErrorMessage = ErrorMessage;
            k2error.Header = Title;
            k2error.Show();
        }

        public void HideK2Error(object applyToControl)
        {
            K2Error k2error = _k2errList.Find(item => item.PlacementControl == applyToControl);
            // The overlay is closed but stays in the list, so HasK2Error still reports it and a
            // later ShowK2Error reuses it.
            if (k2error != null)
                k2error.Close();
        }

        public bool HasK2Error(object control)
        {
            // True for any control that has had an error shown since the host was created,
            // including errors that were hidden afterwards.
            return _k2errList.Exists(item => item.PlacementControl == control);
        }

        #endregion

        public void Dispose()
        {
            // Every overlay and area is disposed and the wizard list is emptied; the window
            // reference is dropped without closing the window.
            foreach (K2Error item in _k2errList)
                item.Dispose();
            _k2errList.Clear();
            if (_objectBrowserArea != null)
                _objectBrowserArea.Dispose();
            _mainArea.Dispose();
            _pageArea.Dispose();
            _wizardArea.Dispose();
            _wizards.Clear();
            _currentWizard = null;
            _window = null;
        }
    }
}
