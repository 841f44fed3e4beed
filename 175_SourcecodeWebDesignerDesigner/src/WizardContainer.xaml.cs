/*
 * Hosts a list of IWizardControl pages as a dialog. A single page is shown as a popup with OK and
 * Cancel, and several pages as a wizard with Back, Next and Finish. Navigation moves a 1-based
 * _currentPage and skips hidden plugin containers. When the target page's size differs, the frame
 * first animates through StartResize and the SizeTo storyboard, and SizeTo_Completed then shows
 * the page through SetPage. A side slider holds one context browser and one user search control,
 * shared by every page that asks for them; it must roll back before a resize starts. Closing runs
 * page completion checks (possibly asynchronous) and TryFinish, then OnClose on every page, then
 * raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.WizardIcons;

using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{



    public partial class WizardContainer : UserControl, IKeyboardReceiver, IDisposable, IDragDrop, IContextMenu
    {
        /// <summary>
        /// Callback given to a page's BeginAsynchronousIsComplete. The page passes true when the
        /// asynchronous check succeeded, and only then does the wizard go on to the next page,
        /// finish or OK.
        /// </summary>
        public delegate void AsynchronousIsCompleteFinished(bool isComplete);
        public delegate void OnResizeCompletedDelegate();
        /// <summary>
        /// Signature of OnPageInitialized, the handler this container registers through
        /// page.NotifyHostWhenInitialized in WaitForPagesToInitialize.
        /// </summary>
        public delegate void PageInitializationCompleted(IWizardControl page);


        /// <summary>
        /// Pages that already have an initialization callback registered, so that repeated
        /// WaitForPagesToInitialize calls register each page only once. _initializedPages, by
        /// contrast, holds the pages that have actually reported back.
        /// </summary>
        private List<IWizardControl> _initedPages = new List<IWizardControl>();

        private ContextBrowser _contextBrowser;
        private UserSearchControl _search;
        private Panel _dragPanel;
        private Popup _popup;
        private bool _isResizing;
        private bool _isWaitingForSlider;
        /// <summary>
        /// The page whose RequiredWidth and RequiredHeight StartResize animates to. It is stored
        /// because the resize may be deferred until the slider's roll-back animation completes.
        /// </summary>
        private IWizardControl _pageToResize;
        private OnResizeCompletedDelegate _resizeCompletedDelegate;
        private bool _isSliderVisible;
        private bool _isSliding;
        /// <summary>
        /// 1-based position of the shown page in _pages, so every lookup uses _currentPage - 1. It
        /// stays 0 until the first page is added. Insertions and removals before it shift it so
        /// that it keeps pointing at the same page.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Selects how PositionTo_Completed settles the position. True adds the animated X/Y offset
        /// to Margin; false recomputes a vertically centred margin from the current page's height.
        /// </summary>
        private bool _fixPositionToMargin = true;
        private static double _loadingWidth = 250;
        private static double _loadingHeight = 100;
        private bool _isPopup;
        private bool _isPageIDynamicWizardPage;
        private string _headingPrefix = string.Empty;
        private bool _finished;
        private bool _isDisposed;
        private List<IWizardControl> _pages = new List<IWizardControl>();
        private string _contextBrowserUrl = string.Empty;
        /// <summary>
        /// The last page that SetPage activated. Showing the same page again skips the delayed
        /// DoFocus and therefore skips a second OnActivated call.
        /// </summary>
        private IWizardControl _recentlyActivatedPage;
        /// <summary>
        /// True from the start of SetPage until DoFocus runs. CheckButtons does nothing meanwhile,
        /// so buttons stay disabled while a page is being switched in.
        /// </summary>
        private bool _isSettingPage;
        private Button _currentFocusButton;
        /// <summary>
        /// Set when a new page must be shown once the running size animation ends. While it is set,
        /// CurrentContent is usually emptied and ShowContextBrowser refuses to open the slider.
        /// </summary>
        private bool _mustSetPageAfterResize;
        /// <summary>
        /// Set by UserControl_Loaded and required before StartResize starts the SizeTo storyboard.
        /// _isLoaded is the separate flag set by WizardContainer_Loaded.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// While true, CheckButtons leaves button states alone so that a page's own overrides
        /// persist. NextButton_Click, BackButton_Click and ResetButtonStates clear it.
        /// </summary>
        private bool _manualButtonsManagement;
        private bool _cancelInvoked;
        private bool _hasInvokedCancel;
        /// <summary>
        /// Stays false until WizardContainer_Loaded runs. Before that, InvokeCancel and
        /// InvokeFinish only record _cancelInvoked or _finishInvoked, which then stop SetPage,
        /// UserControl_Loaded and DoResize(page).
        /// </summary>
        private bool _canInvokeClose;
        private bool _finishInvoked;
        public event EventHandler Closed;

        private bool _isLoaded;
        private bool _mustShowLoading;
        private string _requiredEventMetaData = string.Empty;
        /// <summary>
        /// Pages taken out by RemovePage, each mapped to the zero-based index it had. AddPage uses
        /// that index to put the page back in the same place.
        /// </summary>
        private Dictionary<IWizardControl, int> _removedPages;
        private bool _allowRuntimeUsers = true;
        private bool _allowOriginator = true;
        private bool _allowManager = true;
        private bool _allowEveryone = false;

        public Dictionary<string, object> AdditionalProperties;

        PopupHeadingDescription _headingDescription;
        Popup _currentHeadingBubble;
        private bool _isMaximized;
        private int _defaultHelpId = -1;
        private bool _isWipedOut;
        private bool _preventRepositioning;
        private bool _isWaitingForPageInits;
        private List<IWizardControl> _initializedPages;
        private bool _allowWizardDrag = true;
        private ContextRuleTemplate _pluginTemplate;
        private ContextTemplatePlugin _pluginData;
        private DestinationTemplate _destinationTemplate;

        public event EventHandler Resized;

        public event EventHandler ContextBrowserDisplayed;

        /// <summary>
        /// The four storyboard Completed handlers hooked here drive the resize, reposition and
        /// slider state machine. Dispose unhooks the same four handlers.
        /// </summary>
        public WizardContainer()
        {
            InitializeComponent();

            OnRollOut.Completed += OnRollOut_Completed;
            OnRollBack.Completed += OnRollBack_Completed;
            SizeTo.Completed += SizeTo_Completed;
            PositionTo.Completed += PositionTo_Completed;
            this.LoadingContent.Text = Sourcecode.WebDesigner.Designer.Resources.WizardControl_LoadingContent;
            IconContainer.Visibility = Visibility.Collapsed;
            this.Loaded += WizardContainer_Loaded;
            LoadingGrid.Visibility = Visibility.Collapsed;
            _removedPages = new Dictionary<IWizardControl, int>();
            MinMaxButton.Visibility = Visibility.Collapsed;
            _initializedPages = new List<IWizardControl>();
        }

        /// <summary>
        /// Runs when the reposition animation ends. Stopping a Silverlight storyboard returns its
        /// targets to their base values, so the final offset is first written into Margin;
        /// otherwise the frame would jump back. In the other branch, with the main application 800
        /// high and a total frame height of 400, middle is 400 - 200 = 200 and the margin becomes
        /// top -200, bottom 200.
        /// </summary>
        void PositionTo_Completed(object sender, EventArgs e)
        {
            if (_fixPositionToMargin)
            {
                Margin = new Thickness(Margin.Left + PositionToX.Value, Margin.Top + PositionToY.Value, 0, 0);
                PositionTo.Stop();
            }
            else
            {
                var middle = (MainApplication.MainApplicationControl.ActualHeight / 2.0) - ((this._pages[_currentPage - 1].RequiredHeight + TopFrame.Height + WizardFrame.Height) / 2.0);
                Margin = new Thickness(Margin.Left, -middle, Margin.Right, middle);
                PositionTo.Stop();
            }
        }

        public void SetPopup(Popup popup)
        {
            _popup = popup;
        }
        public Popup GetPopup()
        {
            return _popup;
        }


        /// <summary>
        /// Window dragging is enabled only on the first Loaded, because Loaded can fire again after
        /// the control is re-parented. A ShowLoading call made before load only sets
        /// _mustShowLoading, and it is replayed here. Waiting for page initialization shows the
        /// initializing text instead of shrinking the frame to the 250 by 100 loading size.
        /// </summary>
        void WizardContainer_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                if (_allowWizardDrag == true)
                {
                    Page.MainPage.EnableWindowDrag(this.WindowDragPanel, this);
                }
            }
            _isLoaded = true;
            if (_mustShowLoading || _isWaitingForPageInits)
            {
                ShowLoading();

                if (_isWaitingForPageInits)
                {
                    LoadingContent.Text = Sourcecode.WebDesigner.Designer.Resources.WizardControl_InitializingContent;
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.WizardControl_InitializingContent;
                }
                else
                {
                    Heading.Text = Sourcecode.WebDesigner.Designer.Resources.WizardControl_Loading;

                    ResizeToHeight.Value = _loadingHeight;
                    ResizeToWidth.Value = _loadingWidth;
                    SizeTo.Begin();
                }
            }
            else
            {
                HideLoading();
            }




            _mustShowLoading = false;

            // From here on, InvokeCancel and InvokeFinish act at once instead of only recording a
            // flag.
            CanInvokeClose();
        }

        #region public void SetIcon(FrameworkElement icon)
        /// <summary>
        /// Replaces whatever icon is shown. A null argument just empties the container; the
        /// UserControl and Image overloads below add their argument without a null check.
        /// </summary>
        public void SetIcon(FrameworkElement icon)
        {
            IconContainer.Children.Clear();
            if (icon != null)
            {
                IconContainer.Children.Add(icon);
            }
        }
        #endregion public void SetIcon(FrameworkElement icon)

        #region public void SetIcon(UserControl icon)
        public void SetIcon(UserControl icon)
        {
            IconContainer.Children.Clear();
            IconContainer.Children.Add(icon);
        }
        #endregion public void SetIcon(UserControl icon)

        #region public void SetIcon(Image icon)
        public void SetIcon(Image icon)
        {
            IconContainer.Children.Clear();
            IconContainer.Children.Add(icon);
        }
        #endregion public void SetIcon(Image icon)

        /// <summary>
        /// Ends a resize. If a page switch was deferred, SetPage runs first. Height is then fixed
        /// to the page height plus the two frame heights, because StartResize set it to NaN. The
        /// optional one-shot callback from DoResize runs next, and Resized is raised last.
        /// </summary>
        void SizeTo_Completed(object sender, EventArgs e)
        {
            _isResizing = false;

            if (_pages != null)
            {
                if (_mustSetPageAfterResize)
                    SetPage();

                _mustSetPageAfterResize = false;

                if (_pages.Count > 0)
                    Height = _pages[_currentPage - 1].RequiredHeight + TopFrame.Height + WizardFrame.Height;

                CheckButtons();

                if (ContextSlider.Visibility == Visibility.Visible)
                    ShowContextBrowser();
            }

            if (_resizeCompletedDelegate != null)
                _resizeCompletedDelegate();

            if (Resized != null)
                Resized(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hides the slider and icon while the frame animates to the page size. A page that wants
        /// an icon gets 83 extra pixels of width, and its content is indented by 83 instead of 4.
        /// Height is set to NaN so the fixed height from the last resize does not hold the frame.
        /// </summary>
        void StartResize()
        {
            Height = double.NaN;
            ContextSlider.Visibility = Visibility.Collapsed;
            IconContainer.Visibility = Visibility.Collapsed;
            _isWaitingForSlider = false;
            _isResizing = true;
            ResizeToHeight.Value = _pageToResize.RequiredHeight;
            ResizeToWidth.Value = _pageToResize.RequiredWidth + (_pageToResize.RequiresIcon ? 83 : 0);

            if (_pageToResize.RequiresIcon)
                CurrentContent.Margin = new Thickness(83, CurrentContent.Margin.Top, CurrentContent.Margin.Right, CurrentContent.Margin.Bottom);
            else
                CurrentContent.Margin = new Thickness(4, CurrentContent.Margin.Top, CurrentContent.Margin.Right, CurrentContent.Margin.Bottom);


            // A frame that is not centred is moved so that it ends up centred on the main page.
            // Example: a main page 1200 wide, a total width of 600 and a current X offset of 100
            // give PositionToX = 600 - 300 - 100 = 200. Any exception thrown while computing the
            // transform is swallowed, and the frame then keeps its position.
            if (HorizontalAlignment != System.Windows.HorizontalAlignment.Center)
            {
                if (_preventRepositioning == false)
                {
                    try
                    {
                        var matrix = (MatrixTransform)TransformToVisual(Page.MainPage);

                        var totalHeight = _pages[_currentPage - 1].RequiredHeight + TopFrame.Height + WizardFrame.Height;
                        var totalWidth = _pages[_currentPage - 1].RequiredWidth + ContextSlider.Width - 65;

                        PositionFromX.Value = 0;
                        PositionFromY.Value = 0;

                        PositionToX.Value = (Page.MainPage.ActualWidth / 2) - (totalWidth / 2) - matrix.Matrix.OffsetX;
                        PositionToY.Value = (Page.MainPage.ActualHeight / 2) - (totalHeight / 2) - matrix.Matrix.OffsetY;
                        _fixPositionToMargin = true;
                        PositionTo.Begin();
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                try
                {
                    var matrix = (MatrixTransform)TransformToVisual(Page.MainPage);
                    // A centred frame moves only on pages after the first, and only when it grows.
                    // Its new top edge is MiddleFrame.Height/2 - newHeight/2 + offsetY. Example:
                    // 150 - 250 + 50 = -50 lies above the top, so the frame is moved down by 50.
                    if (_currentPage > 1 && MiddleFrame.Height < ResizeToHeight.Value)
                    {
                        if (((MiddleFrame.Height / 2) - (ResizeToHeight.Value / 2)) + matrix.Matrix.OffsetY < 0)
                        {
                            //resizing downwards
                            PositionFromX.Value = 0;
                            PositionFromY.Value = 0;

                            PositionToX.Value = 0;
                            PositionToY.Value = -(((MiddleFrame.Height / 2) - (ResizeToHeight.Value / 2)) + matrix.Matrix.OffsetY) * 1.0;
                            _fixPositionToMargin = false;
                            PositionTo.Begin();
                        }
                    }
                }
                catch
                {
                }
            }



            // Before UserControl_Loaded the storyboard is not started; UserControl_Loaded calls
            // DoResize itself once the control is loaded.
            if (_loaded)
                SizeTo.Begin();
        }
        /// <summary>
        /// This overload is ignored once a finish or cancel has been invoked; the two-argument
        /// overload does not check these flags.
        /// </summary>
        public void DoResize(IWizardControl page)
        {
            if (_finishInvoked || _cancelInvoked)
                return;
            DoResize(page, null);
        }

        /// <summary>
        /// A call made while a resize is animating is dropped along with its callback. With the
        /// slider open, DoExpandThing(true) rolls it back first, and OnRollBack_Completed then
        /// starts the resize through _isWaitingForSlider.
        /// </summary>
        public void DoResize(IWizardControl page, OnResizeCompletedDelegate resizeCompletedDelegate)
        {
            if (_isResizing)
                return;

            _resizeCompletedDelegate = resizeCompletedDelegate;

            _pageToResize = page;

            if (_isSliderVisible)
            {
                _isWaitingForSlider = true;
                DoExpandThing(true);
            }
            else
            {
                StartResize();
            }

            UpdateHeading();
        }

        /// <summary>
        /// The second half of a deferred resize: DoResize closes the slider first and sets
        /// _isWaitingForSlider.
        /// </summary>
        void OnRollBack_Completed(object sender, EventArgs e)
        {
            _isSliding = false;
            if (_isWaitingForSlider)
            {
                StartResize();
            }
        }

        /// <summary>
        /// DoExpandThing hides the HTML context browser overlay before sliding. It is shown again
        /// only now that the slider is in place, and only if the slider ended open.
        /// </summary>
        void OnRollOut_Completed(object sender, EventArgs e)
        {
            _isSliding = false;
            if (_contextBrowser != null)
                _contextBrowser.EnsureHtmlContextBrowserVisibility(_isSliderVisible ? Visibility.Visible : Visibility.Collapsed);

            if (ContextBrowserDisplayed != null)
                ContextBrowserDisplayed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Popup-mode completion. TryFinish is called on every page, including pages
        /// SkipWizardControl would skip. The first page that returns false keeps the wizard open,
        /// and later pages are not asked.
        /// </summary>
        private void DoOk()
        {
            foreach (IWizardControl page in _pages)
            {
                if (!page.TryFinish())
                    return;
            }

            _finished = true;
            CloseAll();
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        private void OnOkFinished(bool isComplete)
        {
            if (isComplete)
                DoOk();
        }

        /// <summary>
        /// Does nothing when the page reports incomplete. A page that waits for an asynchronous
        /// check gets OnOkFinished as its callback, and DoOk then runs only when that check reports
        /// true.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (_pages[_currentPage - 1].IsComplete(true))
            {
                if (_pages[_currentPage - 1].WaitForAsynchronousIsComplete())
                {
                    _pages[_currentPage - 1].BeginAsynchronousIsComplete(true, new AsynchronousIsCompleteFinished(OnOkFinished));
                    return;
                }


                DoOk();
            }
        }

        /// <summary>
        /// Subscribers to OnCancelling can keep the wizard open. Otherwise it closes with Finished
        /// left false.
        /// </summary>
        private void PopupCancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (CancelRefused())
                return;
            ForceClose();
        }

        /// <summary>
        /// Raised before a cancel closes the wizard; a page clears CloseWizard to keep it open
        /// (and calls ForceClose once its own clean-up is done).
        /// </summary>
        public event EventHandler<CancelArgs> OnCancelling;

        public class CancelArgs : EventArgs
        {
            public bool CloseWizard { get; set; } = true;
        }

        /// <summary>
        /// All subscribers share one CancelArgs that defaults to closing, so the value left by the
        /// last handler that writes it decides.
        /// </summary>
        private bool CancelRefused()
        {
            var args = new CancelArgs();
            OnCancelling?.Invoke(this, args);
            return !args.CloseWizard;
        }

        /// <summary>
        /// Closes without any completion checks. Finished stays false, so listeners to Closed can
        /// tell this apart from DoOk and DoFinish.
        /// </summary>
        public void ForceClose()
        {
            _finished = false;
            CloseAll();
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The two tab buttons act as a radio pair: exactly one is checked, and its control fills
        /// the slider.
        /// </summary>
        private void ContextBrowserButton_Click(object sender, RoutedEventArgs e)
        {
            UserSearchButton.IsChecked = false;
            ContextBrowserButton.IsChecked = true;
            SliderContent.Content = _contextBrowser;
        }

        private void UserSearchButton_Click(object sender, RoutedEventArgs e)
        {
            UserSearchButton.IsChecked = true;
            ContextBrowserButton.IsChecked = false;
            SliderContent.Content = _search;
        }

        public string HeadingPrefix
        {
            get { return _headingPrefix; }
            set
            {
                _headingPrefix = value;
                UpdateHeading();
            }
        }

        /// <summary>
        /// Only Escape is matched here, and its case does nothing. UserControl_KeyDown handles
        /// Escape by calling InvokeCancel.
        /// </summary>
        public void OnKeyDown(Key key)
        {
            switch (key)
            {
                case Key.Escape:
                    {

                        break;
                    }
            }
        }

        public void AddPage(IWizardControl page)
        {
            AddPage(page, false);
        }

        public void AddPage(IWizardControl page, bool setAsCurrentPage)
        {
            AddPage(page, setAsCurrentPage, false, 0);
        }

        /// <summary>
        /// Adding a page that is already listed does nothing. A page that RemovePage took out is
        /// re-inserted without calling SetDragPanel, SetWizardContainer or the frame logic again,
        /// because it was already set up when first added.
        /// </summary>
        public void AddPage(IWizardControl page, bool setAsCurrentPage, bool useParamIndex, int paramIndex)
        {
            if (_pages.Contains(page))
                return;

            if (_removedPages.ContainsKey(page))
            {
                // The page goes back at its recorded index, or at the caller's index when
                // useParamIndex is set. If the list has since shrunk below that index, it goes at
                // the end. Example: removed at 3 while the list now holds 2 pages, so it is
                // appended.
                int idx = useParamIndex ? paramIndex : _removedPages[page];
                _removedPages.Remove(page);
                // Inserting at or before the current page's zero-based index (_currentPage - 1)
                // pushes the current page down, so _currentPage is raised to keep pointing at it.
                // Example: current 3 (index 2) and restore at index 1 give current 4.
                if (idx <= _pages.Count)
                {
                    _pages.Insert(idx, page);
                    if (idx < _currentPage)
                        _currentPage++;
                }
                else
                    _pages.Add(page);
                CheckButtons();
                return;
            }
            _pages.Add(page);
            page.SetDragPanel(_dragPanel);

            // The new page becomes current only while no page past the first is shown. Example:
            // adding a third page with setAsCurrentPage while current is 1 gives current 3. Once
            // current is above 1, the flag is ignored.
            if (_currentPage <= 1)
            {
                _currentPage = setAsCurrentPage ? _pages.IndexOf(page) + 1 : 1;
            }

            _mustSetPageAfterResize = true;
            CurrentContent.Content = null;
            // Popup mode applies only while exactly one page is listed, and not when that page is
            // a server container with several pages. Adding a second page later switches back to
            // the wizard frame; _isPageIDynamicWizardPage is only ever set here, never cleared.
            if (_pages.Count == 1 && (!(page is ServerWizardContainer) || !(page as ServerWizardContainer).HasMultiplePages))
            {
                if (page is IDynamicWizardPage)
                    _isPageIDynamicWizardPage = true;

                _isPopup = true;
                WizardFrame.Visibility = Visibility.Collapsed;
                PopupFrame.Visibility = Visibility.Visible;
            }
            else
            {
                _isPopup = false;
                WizardFrame.Visibility = Visibility.Visible;
                PopupFrame.Visibility = Visibility.Collapsed;
            }


            // One context browser is created, the first time any listed page requires it, and it
            // takes the URL stored by SetContextBrowserUrl.
            if (_contextBrowser == null)
            {
                foreach (IWizardControl contextPage in _pages)
                {
                    if (contextPage.RequiresContextBrowser)
                    {
                        _contextBrowser = new ContextBrowser(this);
                        _contextBrowser.setContextBrowserUrl(_contextBrowserUrl);
                        break;
                    }
                }
            }

            // The search control is also created once. Whether it shows runtime participants
            // depends on the page being added now, not on the page that required search.
            if (_search == null)
            {
                foreach (IWizardControl searchPage in _pages)
                {
                    if (searchPage.RequiresUsersSearch)
                    {
                        if (page is ClientPeopleControl)
                        {
                            _search = new UserSearchControl(null, (page as ClientPeopleControl).ShowRuntimeParticipants);
                        }
                        else
                        {
                            _search = new UserSearchControl(null);
                        }
                        break;
                    }
                }
            }

            page.SetWizardContainer(this);
            CheckButtons();
        }

        public List<IWizardControl> Pages
        {
            get { return _pages; }
        }

        public bool Finished
        {
            get { return _finished; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Disposes current and removed pages, the context browser and the search control, then
        /// unhooks the storyboards. Afterwards _pages is null; CheckButtons, DoFocus and
        /// OnPageInitialized guard against that.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            _dragPanel = null;

            if (_initializedPages != null)
                _initializedPages.Clear();
            _initializedPages = null;

            CurrentContent.Content = null;
            if (_initedPages != null)
            {
                _initedPages.Clear();
                _initedPages = null;
            }

            if (_pages != null)
            {
                foreach (var page in _pages)
                {
                    if (page is IDisposable)
                        (page as IDisposable).Dispose();
                }
                _pages.Clear();
                _pages = null;
            }
            if (_removedPages != null)
            {
                foreach (var page in _removedPages.Keys)
                {
                    if (page is IDisposable)
                        (page as IDisposable).Dispose();
                }
                _removedPages.Clear();
                _removedPages = null;
            }

            if (_contextBrowser != null)
                _contextBrowser.Dispose();
            _contextBrowser = null;


            _dragPanel = null;
            _pageToResize = null;
            _resizeCompletedDelegate = null;
            if (_search != null)
                _search.Dispose();
            _search = null;
            _pluginTemplate = null;

            OnRollOut.Completed -= OnRollOut_Completed;
            OnRollBack.Completed -= OnRollBack_Completed;
            SizeTo.Completed -= SizeTo_Completed;
            PositionTo.Completed -= PositionTo_Completed;
        }
        /// <summary>
        /// The loop body runs at most once: a skipped current page that is not the first moves back
        /// one step. BeforeBack can veto the move. A different height triggers the resize path,
        /// with SetPage deferred; otherwise the previous page is shown at once. Unlike DoNext, only
        /// height is compared here.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            DisableButtons();

            _manualButtonsManagement = false;

            while (SkipWizardControl(_pages[_currentPage - 1]))
            {
                if (_currentPage - 1 == 0)
                    break;
                _currentPage--;
                break;
            }

            if (_pages[_currentPage - 1].BeforeBack() && _currentPage > 1)
            {
                _pages[_currentPage - 1].OnDeactivated();
                if (_pages[_currentPage - 1].RequiredHeight != _pages[_currentPage - 2].RequiredHeight)
                {
                    _currentPage--;
                    _mustSetPageAfterResize = true;
                    CurrentContent.Content = null;

                    DoResize(_pages[_currentPage - 1]);
                }
                else
                {
                    _currentPage--;
                    SetPage();
                }
            }
            else
            {
                CheckButtons();
            }
        }

        /// <summary>
        /// Recomputes button states, except while a page is being set, while the page controls the
        /// buttons itself, for popups whose page is not dynamic, and when there are no pages. While
        /// pages initialize, only the cancel buttons stay enabled.
        /// </summary>
        public void CheckButtons()
        {
            if (_isSettingPage)
            {
                return;
            }

            if (_manualButtonsManagement)
                return;

        
            if (!_isPageIDynamicWizardPage && _isPopup)
            {
                return;
            }

            if (_pages == null || _pages.Count == 0)
            {
                return;
            }


            if (_isWaitingForPageInits)
            {
                NextButton.IsEnabled = false;
                BackButton.IsEnabled = false;
                FinishButton.IsEnabled = false;
                WizardCancelButton.IsEnabled = true;
                PopupCancelButton.IsEnabled = true;
            }
            else
            {
                WizardCancelButton.IsEnabled = true;
                PopupCancelButton.IsEnabled = true;
                FinishButton.IsEnabled = OKButton.IsEnabled = true;
                // Next is disabled only on the last page, unless that page forces it on.
                if (_currentPage == _pages.Count && !_pages[_currentPage - 1].ForceAllowNextButton())
                    NextButton.IsEnabled = false;
                else
                    NextButton.IsEnabled = true;

                // Finish needs every non-skipped page, not just the current one, to report
                // complete; the single false argument is the same one passed everywhere
                // CheckButtons checks completion.
                if (_currentPage <= _pages.Count)
                {
                    foreach (IWizardControl page in _pages)
                    {
                        if ((!SkipWizardControl(page)) && !page.IsComplete(false))
                        {
                            FinishButton.IsEnabled = false;
                            break;
                        }
                    }
                }
                if (_currentPage > 1 || _pages[_currentPage - 1].ForceAllowBackButton())
                    BackButton.IsEnabled = true;
                else
                    BackButton.IsEnabled = false;

                // Puts focus back on the Next or Finish button that DisableButtons saw focused.
                // Focus is also moved off the info buttons, preferring Next, then Finish, then OK.
                if (_currentFocusButton != null)
                {
                    _currentFocusButton.Focus();
                    _currentFocusButton = null;
                }
                if (WizardInfoButton.IsFocused || PopupInfoButton.IsFocused)
                {
                    if (NextButton.IsEnabled)
                        NextButton.Focus();
                    else if (FinishButton.IsEnabled)
                        FinishButton.Focus();
                    else if (OKButton.IsEnabled)
                        OKButton.Focus();
                }
            }
        }
        /// <summary>
        /// Shows the current page and configures the frame around it. Buttons stay locked through
        /// _isSettingPage until DoFocus runs 200 ms later, or until the end of this method when the
        /// page was already the active one.
        /// </summary>
        private void SetPage()
        {
            // For PluginContainer the DestinationTemplate and CURRENT PAGE may not have been set up
            // if the wizard finished or cancelled - in this case return to avoid unhandled exceptions
            if (_finishInvoked || _cancelInvoked)
                return;
            
            if (_pages == null || _pages.Count <= 0)
                return;
            
            _isSettingPage = true;
            CurrentContent.Content = (FrameworkElement)_pages[_currentPage - 1];

            MinMaxButton.Visibility = Visibility.Collapsed;

            if (!_manualButtonsManagement)
                DisableButtons();

            UpdateHeading();

            // The page's screen Location is estimated from the application size. Example: an
            // application of 1400 by 900 and a page of 500 by 300 with a left margin of 4 give a
            // width of 691 and a height of 364. The point is (587 - 345.5 - 90, 429 - 182) =
            // (151.5, 247).
            var requiredWidth = _pages[_currentPage - 1].RequiredWidth + CurrentContent.Margin.Left + 7 + 180;
            var requiredHeight = 27 + _pages[_currentPage - 1].RequiredHeight + 37;

            

            var point = new Point(((-113 + MainApplication.MainApplicationControl.ActualWidth / 2) - (requiredWidth / 2)) - 90, (-21 + (MainApplication.MainApplicationControl.ActualHeight / 2) - (requiredHeight / 2)));
            _pages[_currentPage - 1].Location = point;

            if (_pages[_currentPage - 1].RequiresIcon == false)
                IconContainer.Visibility = Visibility.Collapsed;
            else
                IconContainer.Visibility = Visibility.Visible;

            // The slider is visible when the page needs search or the context browser. Each tab
            // button is shown only for the feature the page requests.
            if (_pages[_currentPage - 1].RequiresContextBrowser == false && _pages[_currentPage - 1].RequiresUsersSearch == false)
            {
                ContextSlider.Visibility = Visibility.Collapsed;
            }
            else
            {
                UserSearchButton.Visibility = Visibility.Collapsed;
                ContextBrowserButton.Visibility = Visibility.Collapsed;
                ContextSlider.Visibility = Visibility.Visible;

                if (_pages[_currentPage - 1].RequiresUsersSearch)
                {
                    UserSearchButton.Visibility = Visibility.Visible;
                    SliderContent.Content = _search;
                }
                if (_pages[_currentPage - 1].RequiresContextBrowser)
                {
                    if (_contextBrowser == null)
                    {
                        _contextBrowser = new ContextBrowser(this);
                        if (_dragPanel != null)
                            _contextBrowser.SetDragDropPanel(_dragPanel);
                    }

                    // The LoadContextBrowser overload depends on the page. Plugin containers whose
                    // top plugin is an IActivityContextParameter pass its parameter.
                    // SaveProcessControl uses its MainScreenSettingsPlugin's browser type when
                    // that plugin exists, plus the parameter when it is an
                    // IActivityContextParameter. Other pages pass the parameter only when they
                    // implement the interface themselves.
                    if (_pages[_currentPage - 1] is PluginContainer && (_pages[_currentPage - 1] as PluginContainer).TopPlugin is SourceCode.WebDesigner.DesignerPlugin.IActivityContextParameter)
                    {
                        _contextBrowser.LoadContextBrowser(_pages[_currentPage - 1].ContextBrowserType,
                            _pages[_currentPage - 1].ShowDataFieldsInContextBrowser,
                            _pages[_currentPage - 1].ShowReferenceFieldsInContextBrowser,
                            (((PluginContainer)_pages[_currentPage - 1]).TopPlugin as SourceCode.WebDesigner.DesignerPlugin.IActivityContextParameter).ContextBrowserParameter);
                    }
                    else if (_pages[_currentPage - 1] is SaveProcessControl)
                    {
                        if ((_pages[_currentPage - 1] as SaveProcessControl).MainScreenSettingsPlugin != null && (_pages[_currentPage - 1] as SaveProcessControl).MainScreenSettingsPlugin is SourceCode.WebDesigner.DesignerPlugin.IActivityContextParameter)
                        {
                            _contextBrowser.LoadContextBrowser((_pages[_currentPage - 1] as SaveProcessControl).MainScreenSettingsPlugin.ContextBrowserType,
                                _pages[_currentPage - 1].ShowDataFieldsInContextBrowser,
                                _pages[_currentPage - 1].ShowReferenceFieldsInContextBrowser,
                                (((_pages[_currentPage - 1] as SaveProcessControl).MainScreenSettingsPlugin) as SourceCode.WebDesigner.DesignerPlugin.IActivityContextParameter).ContextBrowserParameter);
                        }
                        else if ((_pages[_currentPage - 1] as SaveProcessControl).MainScreenSettingsPlugin != null)
                        {
                            _contextBrowser.LoadContextBrowser((_pages[_currentPage - 1] as SaveProcessControl).MainScreenSettingsPlugin.ContextBrowserType,
                            _pages[_currentPage - 1].ShowDataFieldsInContextBrowser,
                            _pages[_currentPage - 1].ShowReferenceFieldsInContextBrowser);
                        }
                        else
                        {
                            _contextBrowser.LoadContextBrowser(_pages[_currentPage - 1].ContextBrowserType,
                            _pages[_currentPage - 1].ShowDataFieldsInContextBrowser,
                            _pages[_currentPage - 1].ShowReferenceFieldsInContextBrowser);
                        }
                    }
                    else if (_pages[_currentPage - 1] is SourceCode.WebDesigner.DesignerPlugin.IActivityContextParameter)
                    {
                        _contextBrowser.LoadContextBrowser(_pages[_currentPage - 1].ContextBrowserType,
                          _pages[_currentPage - 1].ShowDataFieldsInContextBrowser,
                          _pages[_currentPage - 1].ShowReferenceFieldsInContextBrowser,
                          (_pages[_currentPage - 1] as SourceCode.WebDesigner.DesignerPlugin.IActivityContextParameter).ContextBrowserParameter);
                    }
                    else
                    {
                        _contextBrowser.LoadContextBrowser(_pages[_currentPage - 1].ContextBrowserType,
                            _pages[_currentPage - 1].ShowDataFieldsInContextBrowser,
                            _pages[_currentPage - 1].ShowReferenceFieldsInContextBrowser);
                    }
                    _contextBrowser.SetSilverlightDrag(_pages[_currentPage - 1].ContextBrowserUsesSilverlightDragDrop);
                    // The HTML browser overlay is positioned at the page's Location, 193 pixels
                    // beyond the page's right edge and 15 pixels down.
                    if (_pages[_currentPage - 1].ContextBrowserUsesSilverlightDragDrop == false)
                    {
                        _contextBrowser.EnsureHtmlContextBrowserLocation(_pages[_currentPage - 1].Location, new Point(_pages[_currentPage - 1].RequiredWidth + 193, 15));
                    }
                    ContextBrowserButton.Visibility = Visibility.Visible;
                    SliderContent.Content = _contextBrowser;
                }
            }
            // Tab buttons are hidden again unless the page needs both features. Tabs therefore
            // appear only when there is a choice to make.
            if (!_pages[_currentPage - 1].RequiresContextBrowser || !_pages[_currentPage - 1].RequiresUsersSearch)
            {
                UserSearchButton.Visibility = Visibility.Collapsed;
                ContextBrowserButton.Visibility = Visibility.Collapsed;
            }

            if (_contextBrowser != null)
            {
                if (!string.IsNullOrEmpty(_pages[_currentPage - 1].ContextBrowserHeading))
                    _contextBrowser.Heading.Text = _pages[_currentPage - 1].ContextBrowserHeading;
                else
                    _contextBrowser.Heading.Text = Sourcecode.WebDesigner.Designer.Resources.ContextBrowser_Heading;
            }

            // Without tabs, the slider starts 10 pixels down; with tabs, 26, which leaves room for
            // the buttons.
            if (UserSearchButton.Visibility == Visibility.Collapsed && ContextBrowserButton.Visibility == Visibility.Collapsed)
            {
                ContextSlider.Margin = new Thickness(0, 10, 0, 32);
            }
            else
            {
                ContextSlider.Margin = new Thickness(0, 26, 0, 32);
            }

            // When a page needs both features, this makes the search tab the one initially
            // selected.
            if (_pages[_currentPage - 1].RequiresUsersSearch)
            {
                UserSearchButton_Click(null, null);
            }
            if (_pages[_currentPage - 1].IsMinMaxButtonEnabled)
            {
                MinMaxButton.Visibility = Visibility.Visible;
            }
            else
            {
                MinMaxButton.Visibility = Visibility.Collapsed;
            }
            // First activation of a page is deferred by 200 ms through DoFocus, which calls
            // OnActivated. Re-showing the already active page just releases the buttons.
            if (_recentlyActivatedPage != _pages[_currentPage - 1])
            {
                _recentlyActivatedPage = _pages[_currentPage - 1];
                MainApplication.MainApplicationControl.CallMethodWithDelay(200, DoFocus);
            }
            else
            {
                _isSettingPage = false;
                CheckButtons();
            }
            if (ContextSlider.Visibility == Visibility.Visible)
                ShowContextBrowser();

            // Search defaults are re-applied on every page switch, so values set by
            // SetUserSearchDefaults persist across pages.
            UpdateUserSearchDefaults();
        }

        /// <summary>
        /// The delayed half of SetPage. The dispose check matters because the wizard can close
        /// within the 200 ms delay.
        /// </summary>
        private void DoFocus(params object[] parameters)
        {
            if (!_isDisposed)
            {
                _isSettingPage = false;

                Focus();
                _pages[_currentPage - 1].OnActivated();
                CheckButtons();
            }
        }

        /// <summary>
        /// Remembers which of Next or Finish had focus, for CheckButtons to restore, because
        /// disabling a button loses its focus.
        /// </summary>
        private void DisableButtons()
        {
            if (NextButton.IsFocused)
                _currentFocusButton = NextButton;
            else if (FinishButton.IsFocused)
                _currentFocusButton = FinishButton;

            NextButton.IsEnabled = false;
            BackButton.IsEnabled = false;
            FinishButton.IsEnabled = false;
        }

        /// <summary>
        /// If every later page is skipped, the wizard finishes from the current page instead of
        /// moving. A change in either height or width goes through the animated resize, with
        /// SetPage run by SizeTo_Completed.
        /// </summary>
        private void DoNext()
        {
            DisableButtons();
            _pages[_currentPage - 1].OnDeactivated();
            int prev = _currentPage;
            _currentPage = GetNextPage(_currentPage);
            if (_currentPage == -1)
            {
                _currentPage = prev;
                DoFinish();
                return;
            }

            if (_pages[_currentPage - 1].RequiredHeight != _pages[prev - 1].RequiredHeight || _pages[_currentPage - 1].RequiredWidth != _pages[prev - 1].RequiredWidth)
            {
                _mustSetPageAfterResize = true;
                CurrentContent.Content = null;
                DoResize(_pages[_currentPage - 1]);
            }
            else
            {
                SetPage();
            }
        }

        /// <summary>
        /// Returns the 1-based number of the next page that is not skipped, or -1 if there is none.
        /// Example with 4 pages and current 2: page 3 hidden gives 4; pages 3 and 4 hidden give 5,
        /// which exceeds 4, so -1.
        /// </summary>
        private int GetNextPage(int currentPage)
        {
            int nextPage = currentPage + 1;
            while (nextPage <= _pages.Count && SkipWizardControl(_pages[nextPage - 1]))
                nextPage++;
            return nextPage > _pages.Count ? -1 : nextPage;
        }

        private void OnAsynchronousIsCompleteFinished(bool isFinished)
        {
            if (isFinished)
            {
                DoNext();
            }
        }

        /// <summary>
        /// The page can veto the move in BeforeNext and again in IsComplete(true). An asynchronous
        /// check defers DoNext to OnAsynchronousIsCompleteFinished. Every refusal re-runs
        /// CheckButtons to re-enable the buttons disabled above.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            DisableButtons();

            _manualButtonsManagement = false;

            if (_pages[_currentPage - 1].BeforeNext())
            {
                if (_pages[_currentPage - 1].IsComplete(true))
                {
                    if (_pages[_currentPage - 1].WaitForAsynchronousIsComplete())
                    {
                        _pages[_currentPage - 1].BeginAsynchronousIsComplete(true, new AsynchronousIsCompleteFinished(OnAsynchronousIsCompleteFinished));
                        return;
                    }

                    DoNext();
                }
                else
                    CheckButtons();
            }
            else
                CheckButtons();
        }

        /// <summary>
        /// Wizard-mode completion. While a page controls the buttons manually, TryFinish checks are
        /// skipped entirely. Otherwise each non-skipped page must accept, and the first refusal
        /// keeps the wizard open with the current page still active.
        /// </summary>
        private void DoFinish()
        {
            if (!_manualButtonsManagement)
            {
                foreach (IWizardControl finishPage in _pages)
                {
                    if (SkipWizardControl(finishPage))
                        continue;

                    if (!finishPage.TryFinish())
                        return;
                }
            }

            _pages[_currentPage - 1].OnDeactivated();
            _finished = true;
            CloseAll();
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only a PluginContainer whose ShowPluginContainer is false is skipped; every other page
        /// type always counts.
        /// </summary>
        private static bool SkipWizardControl(IWizardControl control)
        {
            var pc = control as PluginContainer;
            if (pc == null ||
                pc.ShowPluginContainer)
                return false;

            return true;

        }

        private void OnAsynchronousFinishFinished(bool isComplete)
        {
            if (isComplete)
                DoFinish();
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            if (_pages[_currentPage - 1].IsComplete(true))
            {
                if (_pages[_currentPage - 1].WaitForAsynchronousIsComplete())
                {
                    _pages[_currentPage - 1].BeginAsynchronousIsComplete(true, new AsynchronousIsCompleteFinished(OnAsynchronousFinishFinished));
                    return;
                }

                DoFinish();
            }
        }
        /// <summary>
        /// Called on every close path. Pages get OnClose in list order, and the HTML browser
        /// overlay is hidden and emptied.
        /// </summary>
        private void CloseAll()
        {
            foreach (IWizardControl page in _pages)
            {
                page.OnClose();
            }
            if (_contextBrowser != null)
            {
                _contextBrowser.EnsureHtmlContextBrowserVisibility(Visibility.Collapsed);
                _contextBrowser.EnsureHtmlContextBrowserEmpty();
            }
        }

        private void WizardCancelButton_Click(object sender, RoutedEventArgs e)
        {
            PopupCancelButton_Click(sender, e);
        }

        #region public bool IsDivVisible
        /// <summary>
        /// True while the context browser uses its HTML overlay instead of Silverlight drag.
        /// Otherwise the first ServerWizardContainer in the list decides, and with none the result
        /// is false.
        /// </summary>
        public bool IsDivVisible
        {
            get
            {
                //First check if there is an activity context rule frame being displayed.
                if (_contextBrowser != null && _contextBrowser.DoSilverlightDrag == false)
                {
                    return true;
                }
                else
                {
                    foreach (IWizardControl page in _pages)
                    {
                        if (page is ServerWizardContainer)
                        {
                            return (page as ServerWizardContainer).IsDivVisible;
                        }
                    }
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// While pages are still initializing, any drag is ended with no target. Otherwise the page
        /// content gets the first chance to accept the drop, and then the slider content does.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop target = null;

            if (_isWaitingForPageInits)
            {
                Page.MainPage.FinishDragDrop(null);
                return null;
            }
            else
            {
                // Page content
                if (!_isWaitingForPageInits)
                    if (CurrentContent.Content is IDragDrop)
                    {
                        target = (CurrentContent.Content as IDragDrop).OnDragOver(dragData, e);
                        if (target != null)
                            return target;
                    }
                // Context browser
                if (!_isWaitingForPageInits)
                    if (SliderContent.Content is IDragDrop)
                    {
                        target = (SliderContent.Content as IDragDrop).OnDragOver(dragData, e);
                        if (target != null)
                            return target;
                    }
            }

            return null;
        }

        public void OnDragLeave(object dragData, MouseEventArgs e)
        {
            if (!_isWaitingForPageInits)
                if (CurrentContent.Content is IDragDrop)
                {
                    (CurrentContent.Content as IDragDrop).OnDragLeave(dragData, e);
                }
            if (!_isWaitingForPageInits)
                if (SliderContent.Content is IDragDrop)
                {
                    (SliderContent.Content as IDragDrop).OnDragLeave(dragData, e);
                }
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The panel is stored for pages added later and also pushed to the search control, the
        /// context browser and every current page.
        /// </summary>
        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;

            if (_search != null)
                _search.SetDragPanel(panel);

            if (_contextBrowser != null)
                _contextBrowser.SetDragDropPanel(panel);

            if (_pages != null)
            {
                foreach (IWizardControl page in _pages)
                {
                    page.SetDragPanel(_dragPanel);
                }
            }
        }

        /// <summary>
        /// Pages write their settings in list order. Pages removed through RemovePage do not take
        /// part.
        /// </summary>
        internal void ApplyToActivity(Activity activity)
        {
            foreach (IWizardControl page in _pages)
            {
                page.ApplyToActivity(activity);
            }
        }

        private string ToTitleCase(string value)
        {
            string text = value;
            List<char> characters = new List<char>();
            characters.Add(' ');

            return ToTitleCase(text, characters);
        }

        #region private string ToTitleCase(string value, List<char> separators)
        /// <summary>
        /// Upper-cases the first character and each character that follows a separator; other
        /// characters are left as they are. Examples: "process name" becomes "Process Name", and
        /// "rOLE" becomes "ROLE".
        /// </summary>
        private string ToTitleCase(string value, List<char> separators)
        {
            string returnValue = "";

            bool appendAsUpper = true;

            for (int charIndex = 0; charIndex < value.Length; charIndex++)
            {
                string valueChar = value[charIndex].ToString();
                if (appendAsUpper)
                    valueChar = valueChar.ToUpper();

                returnValue += valueChar;
                if (separators.Any(c => c.Equals(value[charIndex])))
                    appendAsUpper = true;
                else
                    appendAsUpper = false;
            }

            return returnValue;
        } 
        #endregion private string ToTitleCase(string value, List<char> separators)



        /// <summary>
        /// Without a heading description, the text is the prefix and page title, or the page
        /// heading (falling back to the first page's heading) and the title. Example: prefix "edit"
        /// and title "general" give "Edit - General". With a description, the heading is built from
        /// tagged text sections so that HighlighHeadingParameter can find each parameter.
        /// </summary>
        public void UpdateHeading()
        {
            if (_headingDescription == null)
            {
                Heading.Visibility = Visibility.Visible;
                HeadingGrid.Visibility = Visibility.Collapsed;
                if (_pages.Count > 0 && _currentPage > 0)
                {
                    string secondHeading = _pages[_currentPage - 1].PageHeading;
                    if (string.IsNullOrEmpty(secondHeading))
                        secondHeading = _pages[0].PageHeading;

                    if (string.IsNullOrEmpty(_headingPrefix) == false)
                        Heading.Text = ToTitleCase(_headingPrefix) + " - " + ToTitleCase(_pages[_currentPage - 1].PageTitle);
                    else if (string.IsNullOrEmpty(secondHeading))
                        Heading.Text = ToTitleCase(_pages[_currentPage - 1].PageTitle);
                    else
                        Heading.Text = ToTitleCase(secondHeading) + " - " + ToTitleCase(_pages[_currentPage - 1].PageTitle);
                }
            }
            else
            {
                HeadingStack.Children.Clear();
                Heading.Visibility = Visibility.Collapsed;
                HeadingGrid.Visibility = Visibility.Visible;

                int count = 0;
                if (!string.IsNullOrEmpty(_headingDescription.ImageName))
                {
                    ServerWizardIcon icon = new ServerWizardIcon(_headingDescription.ImageName, ServerWizardIconSizes.s16);
                    icon.Margin = new Thickness(0, -2, 5, 0);
                    HeadingStack.Children.Add(icon);
                }
               
                AddHeadingSection(_headingDescription.Prefix);
                // Parameter sections are tagged with their index and separated by ", ". Sections
                // that are not parameters are tagged -1 by the one-argument overload.
                foreach (string param in _headingDescription.Parameters)
                {
                    AddHeadingSection(param, count);
                    if (count < _headingDescription.Parameters.Count - 1)
                        AddHeadingSection(", ");
                    count++;
                }
                AddHeadingSection(_headingDescription.Postfix);
            }

            // UpdateLayout runs synchronously so that ActualWidth reflects the new text. A heading
            // that reached its maximum width is treated as truncated: the stack is capped and 20
            // more pixels are given to the grid for the ellipsis.
            HeadingGrid.MaxWidth = MiddleFrame.ActualWidth > 0 ? MiddleFrame.ActualWidth - 32 : 0;

            UpdateLayout();

            if (HeadingGrid.MaxWidth > 0 && HeadingGrid.MaxWidth == HeadingGrid.ActualWidth)
            {
                HeadingStack.MaxWidth = HeadingGrid.MaxWidth;
                HeadingGrid.MaxWidth = HeadingGrid.MaxWidth + 20;
                DotDotDot.Visibility = Visibility.Visible;
            }
        }

        private void AddHeadingSection(string text)
        {
            AddHeadingSection(text, -1);
        }
        private void AddHeadingSection(string text, int paramIndex)
        {
            TextBlock block = new TextBlock()
            {
                FontFamily = new FontFamily("Verdana"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Colors.White),
                FontWeight = FontWeights.Bold,
                Text = ToTitleCase(text),
                Tag = paramIndex.ToString()
            };
            HeadingStack.Children.Add(block);
        }

        /// <summary>
        /// Marks the control loaded so that resizes can animate, then performs the first resize to
        /// the current page. It also gives every page a Location, using the same formula as
        /// SetPage.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_cancelInvoked || _finishInvoked)
                return;

            _loaded = true;
            if (_pages.Count > 0)
            {
                if (_pages[_currentPage - 1].RequiresContextBrowser == false && _pages[_currentPage - 1].RequiresUsersSearch == false)
                {
                    ContextSlider.Visibility = Visibility.Collapsed;
                }
                _isResizing = false;

                DoResize(_pages[_currentPage - 1]);
            }

            foreach (IWizardControl page in _pages)
            {
                var requiredWidth = page.RequiredWidth + CurrentContent.Margin.Left + 7 + 180;
                var requiredHeight = 27 + page.RequiredHeight + 37;

                var location = new Point(((-113 + MainApplication.MainApplicationControl.ActualWidth / 2) - (requiredWidth / 2)) - 90, (-21 + (MainApplication.MainApplicationControl.ActualHeight / 2) - (requiredHeight / 2)));
                page.Location = location;
            }
        }

        /// <summary>
        /// Toggles the slider and ignores calls while a slide animation runs. The hidden offset is
        /// -(Width - 65 + 2); example: a Width of 365 gives -302. The HTML overlay is hidden first
        /// and restored in OnRollOut_Completed.
        /// </summary>
        private void DoExpandThing(bool hideIcon)
        {
            if (_isSliding)
                return;
            _isSliding = true;

            if (_contextBrowser != null)
                _contextBrowser.EnsureHtmlContextBrowserVisibility(Visibility.Collapsed);

            if (_isSliderVisible)
            {
                if (hideIcon)
                    IconContainer.Visibility = Visibility.Collapsed;
                _isSliderVisible = false;
                RollBackStop.Value = -(ContextSlider.Width - 65 + 2);
                OnRollBack.Begin();
                SliderExpandButton.Visibility = Visibility.Visible;
                SliderCollapseButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                _isSliderVisible = true;
                RollOutStart.Value = -(ContextSlider.Width - 65 + 2);
                OnRollOut.Begin();
                SliderExpandButton.Visibility = Visibility.Collapsed;
                SliderCollapseButton.Visibility = Visibility.Visible;
            }
        }

        private void SliderExpandButton_Click(object sender, RoutedEventArgs e)
        {
            DoExpandThing(false);

        }

        private void SliderCollapseButton_Click(object sender, RoutedEventArgs e)
        {
            DoExpandThing(false);
        }

        public string GetStepName()
        {
            foreach (IWizardControl page in _pages)
            {
                if (page is ClientWizardControl)
                {
                    return ((ClientWizardControl)page).NameText.Text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The page content gets the menu first; the context browser sees it only if the page left
        /// it unhandled.
        /// </summary>
        public void OnContextMenu(ContextMenuEventArgs e)
        {
            if (CurrentContent.Content is IContextMenu)
            {
                (CurrentContent.Content as IContextMenu).OnContextMenu(e);
                if (e.Handled)
                    return;

            }
            if (!e.Handled)
                if (_contextBrowser != null)
                    _contextBrowser.OnContextMenu(e);
        }

        /// <summary>
        /// Only ever opens the slider. It refuses before both Loaded handlers have run, during a
        /// resize, and while a page switch is pending, since SizeTo_Completed calls it again
        /// afterwards.
        /// </summary>
        internal void ShowContextBrowser()
        {
            if (_isLoaded == false)
                return;

            if (_isResizing == true)
                return;
            if (_loaded == false)
                return;
            if (_mustSetPageAfterResize)
                return;

            if (_isSliderVisible == false)
                DoExpandThing(false);
        }

        internal void FocusOnNext()
        {
            NextButton.Focus();
        }

        /// <summary>
        /// These setters and OverrideButtonStates switch CheckButtons off until ResetButtonStates
        /// or the next Back or Next click.
        /// </summary>
        public void EnabledFinish()
        {
            _manualButtonsManagement = true;
            this.FinishButton.IsEnabled = true;
        }

        public void DisableNext()
        {
            _manualButtonsManagement = true;
            this.NextButton.IsEnabled = false;
        }

        internal void DisableFinish()
        {
            _manualButtonsManagement = true;
            this.FinishButton.IsEnabled = false;
        }

        internal void EnableNext()
        {
            _manualButtonsManagement = true;
            this.NextButton.IsEnabled = true;
        }
        public void OverrideButtonStates(bool enableBack, bool enabledNext, bool enableFinish, bool enableCancel)
        {
            this.BackButton.IsEnabled = enableBack;
            this.NextButton.IsEnabled = enabledNext;
            this.FinishButton.IsEnabled = OKButton.IsEnabled = enableFinish;
            this.WizardCancelButton.IsEnabled = PopupCancelButton.IsEnabled = enableCancel;
            _manualButtonsManagement = true;
        }

        public void ResetButtonStates()
        {
            _manualButtonsManagement = false;
            CheckButtons();
        }

        internal void ResetManualButtonsManagement()
        {
            _manualButtonsManagement = false;
        }

        /// <summary>
        /// Clicks Next when the wizard frame shows it enabled; otherwise it runs the Finish path,
        /// which is also the path used in popup mode.
        /// </summary>
        public void InvokeNext()
        {
            if (this.WizardFrame.Visibility == System.Windows.Visibility.Visible)
            {
                if (this.NextButton.IsEnabled)
                {
                    this.NextButton_Click(null, null);
                    return;
                }
            }
            this.FinishButton_Click(null, null);
        }

        public void ContinueToNextPage()
        {
            if (this.WizardFrame.Visibility == System.Windows.Visibility.Visible)
            {
                this.NextButton_Click(null, null);
            }
        }

        /// <summary>
        /// Before the control has loaded, the request is only recorded in _cancelInvoked. That flag
        /// blocks later page setup, and the re-entry guard is cleared so a later call can act.
        /// After a successful call, _hasInvokedCancel stays true and further calls are ignored.
        /// </summary>
        public void InvokeCancel()
        {
            if (_hasInvokedCancel)
                return;
            _hasInvokedCancel = true;
            if (_canInvokeClose == false)
            {
                _cancelInvoked = true;
                _hasInvokedCancel = false;
                return;
            }
            // With several pages, the wizard cancel button is used; otherwise, or when that button
            // is disabled, the popup one. Either way the call does nothing when the chosen button
            // is disabled.
            if (_pages.Count > 1 && this.WizardCancelButton.IsEnabled)
            {
                this.WizardCancelButton_Click(null, null);
            }
            else if (this.PopupCancelButton.IsEnabled)
            {
                this.PopupCancelButton_Click(null, null);
            }
        }

        public bool HasInvokedCancel
        {
            get { return _hasInvokedCancel; }
        }

        internal void CanInvokeClose()
        {
            _canInvokeClose = true;
        }

        /// <summary>
        /// Same deferral as InvokeCancel. With several pages the Finish path runs, otherwise the OK
        /// path.
        /// </summary>
        public void InvokeFinish()
        {
            if (_canInvokeClose == false)
            {
                _finishInvoked = true;
                return;
            }
            if (_pages.Count > 1)
            {
                this.FinishButton_Click(null, null);
                return;
            }
            this.OKButton_Click(null, null);
        }

        internal bool FinishInvoked
        {
            get { return _finishInvoked; }
        }

        internal bool CancelInvoked
        {
            get { return _cancelInvoked; }
        }

        internal void SetContextBrowserUrl(string newUrl)
        {
            _contextBrowserUrl = newUrl;
        }

        /// <summary>
        /// Before load, this only records the request for WizardContainer_Loaded. With no pages
        /// yet, the frame shrinks to the fixed 250 by 100 loading size. The page content is hidden
        /// behind the loading grid.
        /// </summary>
        internal void ShowLoading()
        {
            _mustShowLoading = true;

            if (!_isLoaded)
                return;

            LoadingContent.Text = Sourcecode.WebDesigner.Designer.Resources.WizardControl_LoadingContent;
            if (_pages == null || _pages.Count == 0)
            {
                Heading.Text = Sourcecode.WebDesigner.Designer.Resources.WizardControl_Loading;
                ResizeToHeight.Value = _loadingHeight;
                ResizeToWidth.Value = _loadingWidth;
                ContextSlider.Visibility = Visibility.Collapsed;
                SizeTo.Begin();
            }

            DisabledRect.Visibility = Visibility.Visible;
            CurrentContent.Visibility = Visibility.Collapsed;
            LoaderAnimation.StartAnimation();
            LoadingGrid.Visibility = Visibility.Visible;
            MinMaxButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Also re-shows the current page through SetPage, which reopens the slider if the page
        /// uses it.
        /// </summary>
        public void HideLoading()
        {
            _mustShowLoading = false;

            DisabledRect.Visibility = Visibility.Collapsed;
            CurrentContent.Visibility = Visibility.Visible;
            if (_isLoaded)
            {
                LoaderAnimation.StopAnimation(); ;

                LoadingGrid.Visibility = Visibility.Collapsed;
            }
            SetPage();
            if (ContextSlider.Visibility == Visibility.Visible)
                ShowContextBrowser();
        }

        /// <summary>
        /// Single throws unless the root has exactly one EventPageDetails element, and likewise for
        /// the inner elements it reads. Without RequiredEventData, the stored metadata is left
        /// unchanged. Without RequiredEventDataFields, or without an activity whose event name
        /// matches, the result is "&lt;Properties /&gt;". When several activities match, the last
        /// browser call wins.
        /// </summary>
        internal void ProcessPrerequiredEventData(string wizardEventXml)
        {
            XElement doc = XDocument.Parse(wizardEventXml).Root;
            XElement element = doc.Elements().Single(tmp => tmp.Name == "EventPageDetails");
            if (element.Elements().Count(tmp => tmp.Name == "RequiredEventData") > 0)
            {
                string retValue = "<Properties />";
                string eventXml = element.Elements().Single(tmp => tmp.Name == "RequiredEventData").Value;

                if (element.Elements().Count(tmp => tmp.Name == "RequiredEventDataFields") > 0)
                {
                    foreach (Activity act in MainApplication.MainApplicationControl.Process.Activities)
                    {
                        if (act.WizardEventName == eventXml)
                        {
                            string dataFields = element.Elements().Single(tmp => tmp.Name == "RequiredEventDataFields").ToString();
                            string eventDocument = act.WizardEventXml;

                            retValue = (string)HtmlPage.Window.Invoke("GetMetaDataFields", new object[] { dataFields, eventDocument });
                        }
                    }
                }
                _requiredEventMetaData = retValue.ToString();
            }
        }

        public string RequiredEventMetaData
        {
            get
            {
                return _requiredEventMetaData;
            }
        }

        /// <summary>
        /// The current page cannot be removed. Its old index is kept so AddPage can restore it, and
        /// removing a page before the current one shifts the current page back. Example: current 3
        /// and removal at index 0 give current 2.
        /// </summary>
        public void RemovePage(IWizardControl page)
        {
            if (_pages[_currentPage - 1] == page)
                return;


            if (!_pages.Contains(page))
                return;

            int idx = _pages.IndexOf(page);
            _removedPages.Add(page, idx);
            _pages.Remove(page);
            if (idx < _currentPage - 1)
                _currentPage--;
            CheckButtons();
        }

        /// <summary>
        /// Overrides the default user search configuration.
        /// </summary>
        public void SetUserSearchDefaults(bool allowRuntimeUsers, bool allowOriginator, bool allowManager,bool allowEveryone = false)
        {
            _allowManager = allowManager;
            _allowOriginator = allowOriginator;
            _allowRuntimeUsers = allowRuntimeUsers;
            _allowEveryone = allowEveryone;
            UpdateUserSearchDefaults();
        }

        public void UpdateUserSearchDefaults()
        {
            if (_search != null)
            {
                _search.SetDefaults(_allowRuntimeUsers, _allowOriginator, _allowManager,_allowEveryone);
            }
        }

        public void SetUserSearchOptions(IEnumerable<XElement> searchOptions)
        {
            if (_search != null)
            {
                _search.SetSearchOptions(searchOptions);
            }
        }

        public void SetHeading(PopupHeadingDescription headingDescription)
        {
            _headingDescription = headingDescription;
        }

        /// <summary>
        /// Finds the heading section tagged with the index. If the section sits beyond the visible
        /// width, the stack is shifted left by the overflow and clipped. Example: an X offset of
        /// 700, a frame width of 500 and a block 80 wide give 700 - 500 - 80 - 16 = 104. The tip
        /// popup is added to the layout root whether or not a section matched.
        /// </summary>
        public void HighlighHeadingParameter(int idx)
        {
            _currentHeadingBubble = new Popup();
            _currentHeadingBubble.IsOpen = true;
            foreach (var tb in HeadingStack.Children)
            {
                if (tb is TextBlock)
                {
                    TextBlock block = tb as TextBlock;
                    if (block.Tag.ToString() == idx.ToString())
                    {
                        MatrixTransform matrix = block.TransformToVisual(Page.MainPage) as MatrixTransform;

                        if (matrix.Matrix.OffsetX > (MiddleFrame.ActualWidth - 32))
                        {
                            double offset = matrix.Matrix.OffsetX - MiddleFrame.ActualWidth - block.ActualWidth - 16;
                            if (offset > 0)
                            {
                                HeadingStack.Margin = new Thickness(-offset, 0, 0, 0);
                                UpdateLayout();

                                DotDotDot.Visibility = Visibility.Collapsed;

                                matrix = block.TransformToVisual(Page.MainPage) as MatrixTransform;
                                RectangleGeometry rg = new RectangleGeometry();
                                rg.Rect = new System.Windows.Rect(offset, 0, HeadingGrid.MaxWidth - 20, HeadingGrid.ActualHeight);
                                HeadingStack.Clip = rg;

                                HeadingStack.MaxWidth = HeadingGrid.MaxWidth + offset - 32;

                                if (HeadingStack.Children.IndexOf(block) < HeadingStack.Children.Count - 2)
                                    DotDotDot.Visibility = Visibility.Visible;

                            }
                        }
                        _currentHeadingBubble.Margin = new Thickness(matrix.Matrix.OffsetX - 4, matrix.Matrix.OffsetY - 4, 0, 0);


                        _currentHeadingBubble.Child = new PopupParameterTip(block.Text);
                    }
                }

            }
            (Page.MainPage.LayoutRoot).Children.Add(_currentHeadingBubble);
        }

        /// <summary>
        /// Undoes the scroll and clip, rebuilds the heading, and removes the tip popup.
        /// </summary>
        public void HideHeadingParameters()
        {
            HeadingStack.Margin = new Thickness(0);
            HeadingStack.Clip = null;
            UpdateHeading();
            if (_currentHeadingBubble != null)
            {
                (Page.MainPage.LayoutRoot).Children.Remove(_currentHeadingBubble);
                _currentHeadingBubble = null;
            }
        }

        /// <summary>
        /// Forces a resize followed by SetPage, so a page can grow or shrink after changing its
        /// Required size.
        /// </summary>
        public void RefreshCurrentPageSize()
        {
            _mustSetPageAfterResize = true;
            DoResize(_pages[_currentPage - 1]);
        }

        /// <summary>
        /// Maximizing sizes the frame to the parent minus 280 by 80, and the content to that minus
        /// 74 by 40. Example: a parent of 1280 by 800 gives content of 926 by 680. Both directions
        /// let the page adjust its Required size, then resize and re-show it.
        /// </summary>
        private void MinMaxButton_Click(object sender, EventArgs e)
        {
            _isMaximized = !_isMaximized;
            if (_isMaximized)
            {
                Size final = new Size(((FrameworkElement)this.Parent).ActualWidth - 280, ((FrameworkElement)this.Parent).ActualHeight - 80);
                Size content = new Size(final.Width - 74, final.Height - 40);
                _pages[_currentPage - 1].OnPageSizeMaximized(content);
                _mustSetPageAfterResize = true;
                DoResize(_pages[_currentPage - 1]);
            }
            else
            {
                _pages[_currentPage - 1].OnPageSizeRestored();
                _mustSetPageAfterResize = true;
                DoResize(_pages[_currentPage - 1]);

            }
        }

        #region private void ShowInfo()
        /// <summary>
        /// A HelpId of -1 falls back to the value from SetDefaultHelpId. A dynamic page's HelpUrl
        /// takes priority over either id.
        /// </summary>
        private void ShowInfo()
        {
            // Set help id - via IWizardControl.HelpId:
            int helpId = this._pages[this._currentPage - 1].HelpId;
            if (helpId == -1)
                helpId = this._defaultHelpId;


            // Show context sensitive help
            if (this._pages[this._currentPage - 1] is IDynamicWizardPage)
            {
                string url = ((IDynamicWizardPage)this._pages[this._currentPage - 1]).HelpUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    MainApplication.MainApplicationControl.OpenHelp(url);
                    return;
                }
                MainApplication.MainApplicationControl.OpenHelp(helpId);
            }
            else
            {
                MainApplication.MainApplicationControl.OpenHelp(helpId);
            }
        }
        #endregion private void ShowInfo()



        private void WizardInfoButton_Click(object sender, RoutedEventArgs e)
        {
            ShowInfo();
        }

        private void PopupInfoButton_Click(object sender, RoutedEventArgs e)
        {
            ShowInfo();
        }

        /// <summary>
        /// Disables input and lays semi-transparent overlays over each frame region. The content
        /// overlays copy the content margin and the tab overlays copy the tab widths so that they
        /// line up. Unwipeout hides them again; the opacity stays set.
        /// </summary>
        internal void Wipeout()
        {
            this.IsEnabled = false;
            this._isWipedOut = true;

            WipeoutContentTop.Margin = CurrentContent.Margin;
            WipeoutContentBottom.Margin = CurrentContent.Margin;

            WipeoutContextBrowserButton.Width = ContextBrowserButton.ActualWidth;
            WipeoutSearchButton.Width = UserSearchButton.ActualWidth;

            WipeoutMiddle.Visibility = WipeoutPopup.Visibility = WipeoutSlider.Visibility =
                WipeoutContentTop.Visibility = WipeoutContentBottom.Visibility =
                WipeoutTop.Visibility = WipeoutWizard.Visibility = Visibility.Visible;

            WipeoutTop.Opacity = WipeoutWizard.Opacity = WipeoutSlider.Opacity = WipeoutContentBottom.Opacity = WipeoutContentTop.Opacity = WipeoutPopup.Opacity = WipeoutMiddle.Opacity = 0.7;
        }

        internal void Unwipeout()
        {
            IsEnabled = true;
            _isWipedOut = false;

            WipeoutMiddle.Visibility = WipeoutPopup.Visibility = WipeoutSlider.Visibility =
                WipeoutContentTop.Visibility = WipeoutContentBottom.Visibility =
                WipeoutTop.Visibility = WipeoutWizard.Visibility = Visibility.Collapsed;
        }

        internal void SetDefaultHelpId(int newHelpId)
        {
            _defaultHelpId = newHelpId;
        }

        public void SetSearchOptions(IEnumerable<XElement> searchOptions)
        {
            if (_search != null)
            {
                _search.SetSearchOptions(searchOptions);
            }
        }

        public void SetSearchResultProperty(string property)
        {
            if (_search != null)
            {
                _search.SetSearchResultProperty(property);
            }
        }


        /// <summary>
        /// Pins the frame's current on-screen position as a top-left margin, including the popup's
        /// canvas, so that widening the slider does not re-centre it. If that fails, it falls back
        /// to centred alignment. The slider is made 65 wider than the browser, matching the hidden
        /// offset used in DoExpandThing.
        /// </summary>
        internal void ResizeContextBrowser(double width)
        {
            var storedMargin = Margin;

            try{
                var matrix = (MatrixTransform)TransformToVisual(Page.MainPage);
                if (_popup != null)
                {
                    var canvas = (((StackPanel)_popup.Child).Children)[0] as Canvas;
                    if (canvas.VerticalAlignment != VerticalAlignment.Top)
                    {
                        canvas.VerticalAlignment = VerticalAlignment.Top;
                        canvas.HorizontalAlignment = HorizontalAlignment.Left;
                        canvas.Margin = new Thickness(0);
                    }
                }
                VerticalAlignment = VerticalAlignment.Top;
                HorizontalAlignment = HorizontalAlignment.Left;
                Margin = new Thickness(matrix.Matrix.OffsetX, matrix.Matrix.OffsetY, 0, 0);
            }catch
            {
                Margin = storedMargin;
                VerticalAlignment = VerticalAlignment.Center;
                HorizontalAlignment = HorizontalAlignment.Center;
            }
            ContentGrid.Margin = new Thickness(ContentGrid.Margin.Left, ContentGrid.Margin.Top, width + 10, ContentGrid.Margin.Bottom);
            ContextSlider.Width = width + 65;
        }

        internal void PreventRepositioning()
        {
            _preventRepositioning = true;
        }

        internal void DisableWizardDrag()
        {
            _allowWizardDrag = false;
        }

        /// <summary>
        /// Registers the callback once per page and starts the wait only when some page is not yet
        /// registered.
        /// </summary>
        internal void WaitForPagesToInitialize()
        {
            foreach (var page in _pages)
            {
                if (!_initedPages.Contains(page))
                {
                    _isWaitingForPageInits = true;
                    _initedPages.Add(page);
                    page.NotifyHostWhenInitialized(OnPageInitialized);
                }
            }
        }
        /// <summary>
        /// Once every listed page has reported, the wait ends: loading is hidden, the current page
        /// is shown and the buttons are re-enabled.
        /// </summary>
        private void OnPageInitialized(IWizardControl page)
        {
            if (_isDisposed)
                return;

            if (!_initializedPages.Contains(page))
                _initializedPages.Add(page);
            bool allPagesInitialized = true;
            foreach (var p in _pages)
            {
                if (!_initializedPages.Contains(p))
                {
                    _isWaitingForPageInits = true;
                    allPagesInitialized = false;
                    break;
                }
            }

            if (allPagesInitialized)
            {
                _isWaitingForPageInits = false;
                HideLoading();
                CheckButtons();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (!_isWipedOut && e.Key == Key.Escape)
            {
                InvokeCancel();
                e.Handled = true;
            }
        }

        public bool IsWipedOut
        {
            get { return _isWipedOut; }
        }

        internal void WaitForContextBrowserLoad()
        {
        }

        internal void OnContextBrowserLoaded()
        {
        }

        public ContextBrowser ContextBrowser
        {
            get
            {
                return _contextBrowser;
            }
        }

        public IWizardControl CurrentPage
        {
            // With no pages, _currentPage is 0, so the index is -1 and List throws
            // ArgumentOutOfRangeException.
            get { return _pages[_currentPage - 1]; }
        }

        /// <summary>
        /// A context rule template and a destination template are stored in separate fields. Any
        /// other template type is ignored, and then the plugin data is not stored either.
        /// </summary>
        internal void SetPluginInformation(object pluginTemplate, ContextTemplatePlugin pluginData)
        {
            if (pluginTemplate is ContextRuleTemplate)
            {
                this._pluginTemplate = (ContextRuleTemplate)pluginTemplate;
                this._pluginData = pluginData;
                return;
            }
            if (pluginTemplate is DestinationTemplate)
            {
                this._destinationTemplate = (DestinationTemplate)pluginTemplate;
                this._pluginData = pluginData;
            }
        }

        public DestinationTemplate DestinationTemplate
        {
            get { return _destinationTemplate; }
        }

        public ContextRuleTemplate PluginTemplate
        {
            get { return _pluginTemplate; }
        }

        public ContextTemplatePlugin PluginData
        {
            get { return _pluginData; }
        }

        internal void RefreshContextBrowser()
        {
            if (this._contextBrowser != null)
            {
                this._contextBrowser.Refresh();
            }
        }

        /// <summary>
        /// An empty wizard counts as requiring it; otherwise any page needing either the context
        /// browser or user search makes this true.
        /// </summary>
        public bool AnyPageRequiresContextBrowser
        {
            get
            {
                if (_pages.Count == 0)
                    return true;

                foreach (var page in _pages)
                {
                    if (page.RequiresContextBrowser || page.RequiresUsersSearch)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
