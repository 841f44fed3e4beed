/*
 * Builds a borderless, transparent WPF dialog that hosts either one FrameworkElement or a sequence
 * of wizard pages. It draws its own caption, close glyph, rounded frame and bottom button strip on
 * canvases placed at absolute coordinates. Callers start with the static ShowModalWindow factories
 * or the ShowMessage helpers. The constructors run Init, which sizes everything from the content,
 * creates the Window, wires its events and, when asked, calls Show, whose ShowDialog blocks until
 * the dialog closes. Mouse clicks, Enter, Escape and InvokeButtonClick all reach the same click
 * handlers, which raise a cancellable event, may validate and change pages, and end in Close,
 * which commits or cancels an optional designer transaction. Error popups, an optional resizable
 * context browser column and the page list with its saved enabled states live in shared fields,
 * and Dispose detaches handlers and clears those fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.ComponentModel;

using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// There are two states. MiniWizard is set by the page constructors; it turns on standard
    /// navigation and creates the button strip inside Init. ModalWindow is set by the content
    /// constructors; it shows one element and has no buttons until CreateButtonArea is called.
    /// </summary>
    public class ModalWindow : IModalWindow, IDisposable, IK2ErrorController
    {
        /// <summary>
        /// Raised from Close after the underlying Window has closed, and ShowMessage reads
        /// MostRecentButtonClicked here to get its result. A window that closes some other way,
        /// such as Alt+F4 when no button pair vetoes it, does not raise this event.
        /// </summary>
        public event EventHandler WindowClosed;
        /// <summary>
        /// Raised by Show just before ShowDialog, so handlers run before the window appears and
        /// before Show blocks.
        /// </summary>
        public event EventHandler WindowShowed;
        /// <summary>
        /// Raised once, from the first Loaded event of the Window, after WindowHandle holds the
        /// native handle.
        /// </summary>
        public event EventHandler WindowLoaded;
        /// <summary>
        /// Raised first in Close, before error popups are hidden, the transaction is settled and
        /// the Window is closed.
        /// </summary>
        public event EventHandler BeforeClosed;
        /// <summary>
        /// Raised by the CurrentPage setter once the new page is in the container, and before that
        /// page's SetPluginContext runs.
        /// </summary>
        public event EventHandler CurrentPageChanged;
        /// <summary>
        /// Each button event gets a fresh ModalWindowButtonClickEventArgs. A handler that sets
        /// Cancelled stops the rest of that button's action, such as changing the page or calling
        /// Close. RetryClicked has no action after it, so its Cancelled flag has no effect.
        /// </summary>
        public event EventHandler<ModalWindowButtonClickEventArgs> OKClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> YesClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> NoClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> CancelClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> FinishClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> DoneClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> NextClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> BackClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> ResetClicked;
        public event EventHandler<ModalWindowButtonClickEventArgs> RetryClicked;

        /// <summary>
        /// Opened by EnabledUndoTransaction. Close(true) commits it and Close(false) cancels it,
        /// and both set the field back to null. The Closed handler cancels a transaction that is
        /// still set when the window closes by another path.
        /// </summary>
        private DesignerTransaction _currentTransaction;
        /// <summary>
        /// Width of the context browser column. ShowObjectBrowser adds it to the dialog width, and
        /// dragging the resize strip changes it by the same delta as the window.
        /// </summary>
        private double _objectBrowserWidth = 260.0;
        /// <summary>
        /// The borderless Window created in Init. Its Content is _host, and every size calculation
        /// keeps it 20 larger than _host.
        /// </summary>
        private Window _window = null;
        /// <summary>
        /// Optional WPF owner. When it is null, the owner becomes _parentWindowHandle or, failing
        /// that, KPREditor.ParentWindowHandle.
        /// </summary>
        private Window _parentWindow = null;
        /// <summary>
        /// Help provider for the info button. One constructor passes it in; otherwise the first
        /// info click fetches it from a parent WizardHost.
        /// </summary>
        private SourceCode.Framework.IHelpService _helpservice;
        /// <summary>
        /// Height of the bottom button strip. Init adds it to the MiniWizard height at once, and
        /// the public CreateButtonArea(true) adds it later for content dialogs.
        /// </summary>
        private readonly double ButtonAreaHeight = 35.0;

        /// <summary>
        /// Set by Show before ShowDialog. While it is true, Show does nothing, and Close does not
        /// reset it.
        /// </summary>
        private bool _isVisible = false;
        /// <summary>
        /// The last button whose click handler ran, whether by mouse, Enter, Escape,
        /// InvokeButtonClick or the close glyph. It stays None until the first such handler runs.
        /// </summary>
        private ModalWindowButtonTypes _mostRecentButtonPressed = ModalWindowButtonTypes.None;
        /// <summary>
        /// _rectBorder is the white rounded frame with an outer glow, and _borderCaption is the
        /// transparent top strip that starts window dragging. Both are kept as wide as _host.
        /// </summary>
        private Rectangle _rectBorder = new Rectangle();
        private Border _borderCaption = new Border();
        private FrameworkElement _content;
        /// <summary>
        /// The canvas that holds every visual piece at absolute positions. Each constructor creates
        /// it first, and Init places it at (10,10) inside the window.
        /// </summary>
        private ModalWindowCanvas _host;
        private Header _header;
        /// <summary>
        /// Size of _host's drawing area: the content size plus 8 wide and 45 high of chrome, plus 2
        /// more wide and ButtonAreaHeight more high in MiniWizard state. The Window is kept 20
        /// larger in each direction.
        /// </summary>
        private Size _size;
        /// <summary>
        /// Wizard pages in display order. InsertPage and RemovePage replace the array instead of
        /// editing it in place.
        /// </summary>
        private IWizardPage[] _pages;
        private IWizardPage _currentPage;
        /// <summary>
        /// Fixed by the constructor. Pages, InsertPage and RemovePage throw unless it is
        /// MiniWizard.
        /// </summary>
        private ModalWindowStates _state;
        private Canvas _buttonArea;
        /// <summary>
        /// Smallest size the user can drag the window to. It is reset to the current size each time
        /// code grows the window.
        /// </summary>
        private Size _windowMinimumSize;
        private IntPtr _parentWindowHandle = IntPtr.Zero;
        /// <summary>
        /// When false, the PreviewKeyUp handler ignores both Enter and Escape.
        /// </summary>
        private bool _isDefaultButtonBehaviourEnabled = true;

        // Wizard standard buttons
        private WizardButtonCanvas _buttonOK = null;
        private WizardButtonCanvas _buttonYes = null;
        private WizardButtonCanvas _buttonNo = null;
        private WizardButtonCanvas _buttonCancel = null;
        private WizardButtonCanvas _buttonFinish = null;
        private WizardButtonCanvas _buttonDone = null;
        private WizardButtonCanvas _buttonNext = null;
        private WizardButtonCanvas _buttonBack = null;
        private WizardButtonCanvas _buttonReset = null;
        private WizardButtonCanvas _buttonRetry = null;

        /// <summary>
        /// Close glyph at the top right. Clicking it runs the No handler if a No button exists,
        /// otherwise the Cancel handler.
        /// </summary>
        private Canvas _closeButton;

        /// <summary>
        /// True until Close runs. While it is true, the Closing handler may veto close requests
        /// that did not come from Close.
        /// </summary>
        private bool _isClosedByAltF4 = true;

        /// <summary>
        /// Turns on validation, page navigation and automatic button updates in the click handlers.
        /// Init sets it for MiniWizard, and the Enable and Disable methods switch it.
        /// </summary>
        private bool _useStandardWizardFunctionality = false;
        /// <summary>
        /// A four-pixel strip at the right edge, created by ShowObjectBrowser. Dragging it widens
        /// or narrows the dialog together with the browser column.
        /// </summary>
        private Canvas _resizeCanvas;

        /// <summary>
        /// A one-shot 50 ms WinForms timer. LocationChanged starts it, and its tick restores the
        /// error popups and stops it again.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Popups from ShowK2Error, at most one per target control, matched by reference. Entries
        /// stay in the list until Dispose clears it.
        /// </summary>
        private List<K2Error> _k2errList;
        private bool _firstActivated = true;
        /// <summary>
        /// Limits the Loaded work to the first Loaded event, and keeps LocationChanged from
        /// touching popups or the timer before that.
        /// </summary>
        private bool _hasLoaded = false;
        private double _windowTop;
        private double _windowLeft;

        private Canvas _objectBrowserContainer;
        private IContextBrowser _objectBrowser;
        private Rectangle _objectBrowserRect;

        private Canvas _currentPageContainer;
        private Rectangle _currentPageBorder;
        private IntPtr _previousObjectBrowserWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Native handle of _window, read in the Loaded handler. It is IntPtr.Zero before that and
        /// after Dispose.
        /// </summary>
        private IntPtr _myWindowHandle = IntPtr.Zero;

        // Dialog Result
        private object _dialogResult;

        private Image _infoButton = null;
        private System.Windows.Media.ImageSource _infoButtonNormalState;
        private System.Windows.Media.ImageSource _infoButtonHighlightedState;

        /// <summary>
        /// Pointer position and window size when a resize drag starts. Each MouseMove computes the
        /// width from these rather than from the previous move, so the width follows the total drag
        /// distance.
        /// </summary>
        private Point _resizeDownLocation = new Point();
        private Size _originalWindowSize;
        /// <summary>
        /// Set on mouse down over the resize strip, and cleared by the next MouseMove that finds
        /// the left button released.
        /// </summary>
        private bool _isResizing = false;

        /// <summary>
        /// Running sum of button widths, plus one pixel for each button, used by SetButtonLocation
        /// to stack buttons leftwards from the strip's right edge.
        /// </summary>
        private double _buttonOffsets;

        /// <summary>
        /// Read by the timer tick, which restores popups only while both values are zero.
        /// </summary>
        private double _deltaX;
        private double _deltaY;

        /// <summary>
        /// Set by SetWizardState. While it is true, UpdateStandardWizardButtons shows Finish
        /// instead of Next on every page.
        /// </summary>
        private bool _finishWizard;

        /// <summary>
        /// Enabled flags of the non-current pages, saved by SetWizardState(true) and written back
        /// by SetWizardState(false). It is created on first use.
        /// </summary>
        private Dictionary<IWizardPage, bool> _pageEnabledState;

        // Implementing ShowModalWindow for all standard modes in which the modal window can be used
        // Wizard mode
        public static IModalWindow ShowModalWindow(Window parentWindow, IWizardPage[] pages, Size size, bool showWindow)
        {
            // With showWindow true the constructor calls Show, and Show blocks in ShowDialog, so
            // this returns only after the dialog has closed. Pass false to configure the returned
            // window and then call Show yourself, as ShowMessage does.
            return new ModalWindow(parentWindow, System.IntPtr.Zero, pages, size, showWindow);
        }
        public static IModalWindow ShowModalWindow(Window parentWindow, IWizardPage[] pages, Size size)
        {
            // Same as the overload above with showWindow true, so the call returns only after the
            // dialog has closed.
            return new ModalWindow(parentWindow, System.IntPtr.Zero, pages, size, true);
        }
        // Modal content mode
        public static IModalWindow ShowModalWindow(Window parentWindow, FrameworkElement content, Size size, bool showWindow)
        {
            // Content mode: the element is shown alone, with no button strip until
            // CreateButtonArea is called. A null element makes the constructor throw.
            return new ModalWindow(parentWindow, System.IntPtr.Zero, content, size, showWindow);
        }
        public static IModalWindow ShowModalWindow(Window parentWindow, FrameworkElement content, Size size)
        {
            return new ModalWindow(parentWindow, System.IntPtr.Zero, content, size, true);
        }

        #region Overloads with parentwindowhandle

        // Implementing ShowModalWindow for all standard modes in which the modal window can be used
        // Wizard mode
        public static IModalWindow ShowModalWindow(IntPtr parentWindowHandle, IWizardPage[] pages, Size size, bool showWindow, SourceCode.Framework.IHelpService helpservice)
        {
            // Handle-based overload for callers without a WPF Window. The handle becomes the
            // native owner, and the help service is stored before the window is shown.
            return new ModalWindow(null, parentWindowHandle, pages, size, showWindow, helpservice);
        }
        public static IModalWindow ShowModalWindow(IntPtr parentWindowHandle, IWizardPage[] pages, Size size, bool showWindow)
        {
            return new ModalWindow(null, parentWindowHandle, pages, size, showWindow);
        }
        public static IModalWindow ShowModalWindow(IntPtr parentWindowHandle, IWizardPage[] pages, Size size)
        {
            return new ModalWindow(null, parentWindowHandle, pages, size, true);
        }
        // Modal content mode
        public static IModalWindow ShowModalWindow(IntPtr parentWindowHandle, FrameworkElement content, Size size, bool showWindow)
        {
            // Handle-owned dialog showing a single element. ShowMessage uses this overload when it
            // has no WPF owner.
            return new ModalWindow(null, parentWindowHandle, content, size, showWindow);
        }
        public static IModalWindow ShowModalWindow(IntPtr parentWindowHandle, FrameworkElement content, Size size)
        {
            return new ModalWindow(null, parentWindowHandle, content, size, true);
        }
        #endregion


        private ModalWindow()
        {
            // Only creates the host. No Window, layout or event wiring exists for an instance
            // built this way.
            this._host = new ModalWindowCanvas(this);
        }

        /// <summary>
        /// Chains with showWindow false so that _helpservice is stored before Show blocks in
        /// ShowDialog. Only then is Show called, if requested.
        /// </summary>
        internal ModalWindow(Window parentWindow, IntPtr parentWindowHandle, IWizardPage[] pages, Size size, bool showWindow, SourceCode.Framework.IHelpService helpservice) : this(parentWindow, parentWindowHandle, pages, size, false)
        {
            this._helpservice = helpservice;
            if (showWindow)
            {
                this.Show();
            }
        }

        internal ModalWindow(Window parentWindow, IntPtr parentWindowHandle, IWizardPage[] pages, Size size, bool showWindow)
        {
            this._host = new ModalWindowCanvas(this);   // run constructor part at the start of the every constructor, otherwise will crash with a setter
            this._state = ModalWindowStates.MiniWizard;
            this._pages = pages;
            // The first page becomes current. An empty array fails here with an index error. A
            // first page that is not a FrameworkElement reaches Init as null, and Init reads its
            // Width at once.
            _currentPage = _pages[0];
            Init(parentWindow, parentWindowHandle, _pages[0] as FrameworkElement, size, showWindow);
        }

        internal ModalWindow(Window parentWindow, IntPtr parentWindowHandle, FrameworkElement content, Size size, bool showWindow)
        {
            // Checked before anything else, because Init reads content.Width, content.Height and
            // content.Parent.
            if (content == null)
                throw new Exception("Content can not be null. Content must be a FrameworkElement object.");

            this._host = new ModalWindowCanvas(this);   // run constructor part at the start of the every constructor, otherwise will crash with a setter
            this._state = ModalWindowStates.ModalWindow;
            Init(parentWindow, parentWindowHandle, content, size, showWindow);
        }

        /// <summary>
        /// The four-argument variants behave like the two above with showWindow true.
        /// </summary>
        internal ModalWindow(Window parentWindow, IntPtr parentWindowHandle, IWizardPage[] pages, Size size)
        {
            this._host = new ModalWindowCanvas(this);   // run constructor part at the start of the every constructor, otherwise will crash with a setter
            this._state = ModalWindowStates.MiniWizard;
            this._pages = pages;
            _currentPage = _pages[0];
            Init(parentWindow, parentWindowHandle, _pages[0] as FrameworkElement, size, true);
        }

        internal ModalWindow(Window parentWindow, IntPtr parentWindowHandle, FrameworkElement content, Size size)
        {
            if (content == null)
                throw new Exception("Content can not be null. Content must be a FrameworkElement object.");

            this._host = new ModalWindowCanvas(this);   // run constructor part at the start of the every constructor, otherwise will crash with a setter
            this._state = ModalWindowStates.ModalWindow;
            Init(parentWindow, parentWindowHandle, content, size, true);
        }

        #region ObjectBrowser
        /// <summary>
        /// Widens the dialog with a right-hand column holding a context browser, which the
        /// IContextBrowserService from serviceProvider creates, plus a resize strip. It needs
        /// _window, _header and _closeButton from Init, and each call adds new elements and widens
        /// the dialog again.
        /// </summary>
        public void ShowObjectBrowser(object context, IServiceProvider serviceProvider)
        {
            // A constant true, so both positioning blocks below always run.
            bool repositioned = true;

            // Example: with _size.Width 410 in MiniWizard state, 260 + 8 is added, giving 678. A
            // content dialog adds 4 more, because standard behaviour is off there.
            _size.Width += _objectBrowserWidth + 8.0 + (_useStandardWizardFunctionality ? 0 : 4);

            this._objectBrowserContainer = new Canvas();
            // The container is 9 wider than the column and 36 shorter than the dialog, so it fits
            // below the caption. With _size.Height 380 it measures 269 by 344, and the clip gives
            // it rounded corners of radius 4.
            this._objectBrowserContainer.Width = _objectBrowserWidth + (9.0);
            this._objectBrowserContainer.Height = _size.Height - 36.0;
            this._objectBrowserContainer.Clip = new RectangleGeometry(new Rect(0.0, 0.0, _objectBrowserContainer.Width, _objectBrowserContainer.Height), 4.0, 4.0);
            try
            {
                // Without a provider, or without the service, _objectBrowser stays null and the
                // column shows only its frame rectangle.
                if (serviceProvider != null)
                {
                    IContextBrowserService contextBrowserService = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                    if (contextBrowserService != null)
                    {
                        this._objectBrowser = contextBrowserService.CreateContextBrowser(context, serviceProvider);
                        // Sized 5 narrower and 6 shorter than the container and placed at (3,3),
                        // giving 264 by 338 in a 269 by 344 container. Its own clip rounds the
                        // corners to match the frame drawn over it.
                        this._objectBrowser.Width = _objectBrowserContainer.Width - 5;
                        this._objectBrowser.Height = _objectBrowserContainer.Height - 6;
                        (_objectBrowser as FrameworkElement).Clip = new RectangleGeometry(new Rect(0.0, 0.0, _objectBrowser.Width, _objectBrowser.Height), 4.0, 4.0);
                        Canvas.SetTop(_objectBrowser as FrameworkElement, 3);
                        Canvas.SetLeft(_objectBrowser as FrameworkElement, 3);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating or sizing the browser is reported in an error
                // message. The browser is dropped and replaced by rotated red text, and the dialog
                // still opens with the column.
                _objectBrowser = null;
                ShowMessage(_window, ModalWindowIconTypes.Error, WizardHostResources.Message_Error, WizardHostResources.Message_ErrorLoadingObjectBrowser + "\r\n" + ex.Message, ModalWindowButtonTypes.OK);

                TextBlock l = new TextBlock();
                l.Text = WizardHostResources.UnableToShowObjectBrowser;
                l.Foreground = System.Windows.Media.Brushes.Red;
                l.FontSize = 20;
                l.FontFamily = new System.Windows.Media.FontFamily("Arial");
                l.LayoutTransform = new RotateTransform(90);
                Canvas.SetLeft(l, 70);
                Canvas.SetTop(l, 40);
                _objectBrowserContainer.Children.Add(l);
            }
                        
            // Grey rounded frame with the same size and offset as the browser. It is added to the
            // container after the browser, so it paints on top.
            this._objectBrowserRect = new Rectangle();
            this._objectBrowserRect.Width = _objectBrowserContainer.Width - 5;
            this._objectBrowserRect.Height = _objectBrowserContainer.Height - 6;
            this._objectBrowserRect.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 179, 179));
            this._objectBrowserRect.RadiusX = 4.0;
            this._objectBrowserRect.RadiusY = 4.0;
            Canvas.SetLeft(_objectBrowserRect, 3);
            Canvas.SetTop(_objectBrowserRect, 3);

            // A full-height strip whose drag resizes the dialog. MouseMove and MouseLeftButtonUp
            // are handled on the whole window, so the drag continues when the pointer leaves the
            // strip.
            _resizeCanvas = new Canvas();
            _resizeCanvas.Height = _window.Height;
            _resizeCanvas.Width = 4;
            _resizeCanvas.Background = Brushes.Transparent;
            _resizeCanvas.Cursor = Cursors.SizeWE;
            _resizeCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(_resizeCanvas_MouseLeftButtonDown);
            _window.MouseMove += new MouseEventHandler(_window_MouseMove);
            _window.MouseLeftButtonUp += new MouseButtonEventHandler(_window_MouseLeftButtonUp);

            if (_objectBrowser != null)
            {
                this._objectBrowserContainer.Children.Add(_objectBrowser as FrameworkElement);
            }

            this._objectBrowserContainer.Children.Add(_objectBrowserRect);

            // The strip is a child of _host, not of the container, so its Left is measured from
            // the host's origin.
            this._host.Children.Add(_resizeCanvas);

            this._host.Width = _size.Width;

            if (repositioned)
            {
                // Column left is the host width minus 260 minus 12; for a 678-wide host that is
                // 406. A top of 36 places it just below the caption.
                Canvas.SetLeft(_objectBrowserContainer, _host.Width - _objectBrowserWidth - 12);
                Canvas.SetTop(_objectBrowserContainer, 36);
            }

            // The close glyph, frame, caption strip and header are stretched or moved to the new
            // host width.
            Canvas.SetLeft(_closeButton, _host.Width - 11 - _closeButton.Width);

            _rectBorder.Width = _host.Width;
            _borderCaption.Width = _host.Width;
            _header.SetWidth(_host.Width - 10);

            // The window stays 20 wider than the host, and its new size becomes the minimum, so
            // the resize strip can only widen the dialog beyond this.
            _window.Width = _size.Width + 20;
            _windowMinimumSize = new Size(_window.Width, _window.Height);
            _window.MinWidth = _window.Width;
            _window.MinHeight = _window.Height;

            // Strip left in host coordinates. For a 698-wide window it is 675, three pixels inside
            // the right edge of the 678-wide host.
            Canvas.SetLeft(_resizeCanvas, _window.Width - 23);

            if (repositioned)
            {
                // The dialog is centred again on the primary screen's working area, because it has
                // just grown wider.
                _window.Left = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2) - (_window.Width / 2.0);
                _window.Top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 2) - (_window.Height / 2.0);
            }

            // A second lookup of the service copies its SelectedPath into the new browser, but
            // only when that path has at least one entry.
            if (_objectBrowser != null && serviceProvider != null)
            {
                IContextBrowserService contextBrowserService = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                if (contextBrowserService != null)
                {
                    if (contextBrowserService.SelectedPath != null && contextBrowserService.SelectedPath.Count > 0)
                    {
                        this._objectBrowser.SetSelectedPath(contextBrowserService.SelectedPath);
                    }
                }
            }

            // Added last, so the column draws above everything already in the host.
            this._host.Children.Add(_objectBrowserContainer);
        }
        #endregion

        /// <summary>
        /// Maps Enter and Escape to the dialog buttons on key release. PreviewKeyUp tunnels from
        /// the window down, so the window sees the key before the focused control's own KeyUp
        /// handlers.
        /// </summary>
        private void _window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (_isDefaultButtonBehaviourEnabled)
            {
                // Enter is left alone while a Button has focus.
                if (e.Key == Key.Return && !(Keyboard.FocusedElement is Button))
                {
                    // A text box that accepts Return keeps Enter for itself, so the dialog does
                    // nothing. K2TextBoxBase is checked first through its TextBoxBase side.
                    if (Keyboard.FocusedElement is K2TextBoxBase && ((TextBoxBase)(Keyboard.FocusedElement as K2TextBoxBase)).AcceptsReturn)
                    {
                        return;
                    }

                    if (Keyboard.FocusedElement is TextBoxBase && (Keyboard.FocusedElement as TextBoxBase).AcceptsReturn)
                    {
                        return;
                    }

                    // When one of the dialog buttons has focus, Enter runs that button's handler
                    // through InvokeButtonClick and marks the key handled.
                    if (_buttonBack != null && _buttonBack.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Back);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonCancel != null && _buttonCancel.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Cancel);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonDone != null && _buttonDone.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Done);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonFinish != null && _buttonFinish.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Finish);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonNext != null && _buttonNext.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Next);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonNo != null && _buttonNo.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.No);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonOK != null && _buttonOK.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.OK);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonYes != null && _buttonYes.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Yes);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonReset != null && _buttonReset.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Reset);
                        e.Handled = true;
                        return;
                    }
                    if (_buttonRetry != null && _buttonRetry.IsFocused)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Retry);
                        e.Handled = true;
                        return;
                    }

                    // We don't want an enter key to invoke a button handler when we are typing inside a textbox
                    bool CTRLKeyDown = false;
                    // The three checks below return early only when Ctrl is not held.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        CTRLKeyDown = true;
                    }

                    if (Keyboard.FocusedElement is K2TextBox && (Keyboard.FocusedElement as K2TextBox).AcceptsReturn && CTRLKeyDown == false)
                    {
                        return;
                    }

                    if (Keyboard.FocusedElement is TextBox && (Keyboard.FocusedElement as TextBox).AcceptsReturn && CTRLKeyDown == false)
                    {
                        return;
                    }

                    if (Keyboard.FocusedElement is RichTextBox && (Keyboard.FocusedElement as RichTextBox).AcceptsReturn && CTRLKeyDown == false)
                    {
                        return;
                    }                    

                    // Otherwise Enter triggers the default button chosen by
                    // CheckDefaultButtonClicked and is marked handled, even when no button
                    // qualifies.
                    CheckDefaultButtonClicked();
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape prefers Cancel, then No. It falls back to OK only when the button
                    // strip holds exactly one child. With none of these it is still marked
                    // handled.
                    if (_buttonCancel != null)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.Cancel);
                    }
                    else if (_buttonNo != null)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.No);
                    }
                    else if (_buttonArea != null && _buttonArea.Children != null && _buttonArea.Children.Count == 1 && _buttonOK != null)
                    {
                        InvokeButtonClick(ModalWindowButtonTypes.OK);
                    }
                    e.Handled = true;
                }
            }

        }

        /// <summary>
        /// Runs the first enabled button in the order Next, Finish, OK, Yes; with none enabled
        /// nothing happens. Example: on a middle wizard page Next is shown and enabled, so Enter
        /// advances the page. On the last page Next is hidden, so Finish is chosen.
        /// </summary>
        private void CheckDefaultButtonClicked()
        {
            if (_buttonNext != null && _buttonNext.IsEnabled)
            {
                InvokeButtonClick(ModalWindowButtonTypes.Next);
            }
            else if (_buttonFinish != null && _buttonFinish.IsEnabled)
            {
                InvokeButtonClick(ModalWindowButtonTypes.Finish);
            }
            else if (_buttonOK != null && _buttonOK.IsEnabled)
            {
                InvokeButtonClick(ModalWindowButtonTypes.OK);
            }
            else if (_buttonYes != null && _buttonYes.IsEnabled)
            {
                InvokeButtonClick(ModalWindowButtonTypes.Yes);
            }
        }

        #region ObjectBrowser resizing
        /// <summary>
        /// Starts a width drag. It records the starting window size and pointer position and
        /// captures the mouse to the window, so moves outside the strip still arrive.
        /// </summary>
        void _resizeCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _originalWindowSize = new Size(_window.Width, _window.Height);
            _resizeDownLocation = e.GetPosition(_window);
            _isResizing = true;
            Mouse.Capture(_window);
        }

        /// <summary>
        /// Ends the drag by restoring the cursor and releasing capture. _isResizing is cleared
        /// later, by the next MouseMove.
        /// </summary>
        void _window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _window.Cursor = Cursors.Arrow;
            Mouse.Capture(null);
        }

        /// <summary>
        /// While the drag is live, the new width is the start width plus the horizontal pointer
        /// distance, clamped to _windowMinimumSize. The same delta is added to _size, the browser
        /// column, the host and the chrome. Example: a 698-wide window dragged 30 pixels right
        /// becomes 728, _size.Width goes from 678 to 708, and the column from 260 to 290.
        /// </summary>
        void _window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _isResizing)
            {
                _window.Cursor = Cursors.SizeWE;

                Point point = e.GetPosition(_window);

                double previousWindowWidth = _window.Width;
                _window.Width = _originalWindowSize.Width + (point.X - _resizeDownLocation.X);
                // deltaWidth is measured against the width before this move, so successive moves
                // add up to the total drag. Dragging left past the minimum yields exactly the
                // negative delta that returns the window to it.
                double deltaWidth = _window.Width - previousWindowWidth;
                if (_window.Width < this._windowMinimumSize.Width)
                {
                    _window.Width = this._windowMinimumSize.Width;
                    deltaWidth = _window.Width - previousWindowWidth;
                }
                _size.Width += deltaWidth;
                // Derived from _size again, so the window stays 20 wider than the host after the
                // clamp.
                _window.Width = _size.Width + 20;
                this._objectBrowserWidth += deltaWidth;
                this._objectBrowserContainer.Width = _objectBrowserWidth + (9.0);
                this._objectBrowserContainer.Clip = new RectangleGeometry(new Rect(0.0, 0.0, _objectBrowserContainer.Width, _objectBrowserContainer.Height), 4.0, 4.0);

                if (_objectBrowser != null)
                {
                    _objectBrowser.Width = _objectBrowserContainer.Width - 5;
                    (_objectBrowser as FrameworkElement).Clip = new RectangleGeometry(new Rect(0.0, 0.0, _objectBrowser.Width, _objectBrowser.Height), 4.0, 4.0);
                }

                this._objectBrowserRect.Width = _objectBrowserContainer.Width - 5;

                this._host.Width += deltaWidth;

                // On resize the close glyph sits 11 pixels from the host's right edge; Init places
                // it at 13.
                Canvas.SetLeft(_closeButton, _host.Width - 11 - _closeButton.Width);

                _rectBorder.Width = _host.Width;
                _borderCaption.Width = _host.Width;
                _header.SetWidth(_host.Width - 10);

                // The strip keeps its position three pixels inside the host's right edge.
                Canvas.SetLeft(_resizeCanvas, _window.Width - 23);
            }
            else
            {
                _isResizing = false;
            }
        }
        #endregion        

        /// <summary>
        /// Sets the window title
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle(string title)
        {
            // Writes the caption through Header.UpdateText with false, whereas the Header property
            // writes Caption directly.
            _header.UpdateText(title, false);
        }

        /// <summary>
        /// Initializes components
        /// </summary>
        /// <param name="parentWindow">The parent window</param>
        /// <param name="parentWindowHandle">Alternative to parentWindow, used when parentWindow is null, can be used when calling from an unmanaged (i.e. Windows Forms) designer.</param>
        /// <param name="content"></param>
        /// <param name="size"></param>
        /// <param name="showWindow"></param>
        private void Init(Window parentWindow, IntPtr parentWindowHandle, FrameworkElement content, Size size, bool showWindow)
        {
            // Both info button images are built up front, so the MouseEnter and MouseLeave
            // handlers only swap the Source.
            this._infoButtonNormalState = CommonMethods.CreateBitmapSourceFromBitmap(WizardHostResources.InfoButtonNormal);
            this._infoButtonHighlightedState = CommonMethods.CreateBitmapSourceFromBitmap(WizardHostResources.InfoButton);
            this._infoButton = new Image();
            this._infoButton.Width = 30;
            this._infoButton.Height = 30;
            this._infoButton.Source = _infoButtonNormalState;
            this._infoButton.MouseEnter += new MouseEventHandler(_infoButton_MouseEnter);
            this._infoButton.MouseLeave += new MouseEventHandler(_infoButton_MouseLeave);
            this._infoButton.MouseLeftButtonUp += new MouseButtonEventHandler(_infoButton_MouseLeftButtonUp);

            // The requested size is raised to the content's own Width and Height when those are
            // larger. For an element whose Width is unset, Width is NaN, every comparison with it
            // is false, and the requested size is kept.
            if (size.Width < content.Width)
            {
                size.Width = content.Width;
            }
            if (size.Height < content.Height)
            {
                size.Height = content.Height;
            }

            // Example: content of 400 by 300 in MiniWizard state gives 410 by 380, that is 400+8+2
            // and 300+45+35. A content dialog of the same size gives 408 by 345.
            this._size = new Size(
                size.Width + 8 + (_state == ModalWindowStates.MiniWizard ? 2 : 0),
                size.Height + 45 + (_state == ModalWindowStates.MiniWizard ? this.ButtonAreaHeight : 0));

            // A floor of 50 in each direction keeps the chrome drawable for tiny or zero sizes.
            if (_size.Width < 50)
            {
                _size.Width = 50;
            }
            if (_size.Height < 50)
            {
                _size.Height = 50;
            }

            // The window is centred on the primary screen's working area, whichever screen the
            // owner is on.
            Point windowLocation = new Point(
                (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2) - (_size.Width / 2.0),
                (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 2) - (_size.Height / 2.0));

            this._content = content;
            this._parentWindow = parentWindow;
            this._parentWindowHandle = parentWindowHandle;
            // The host is 3 taller than _size, so 380 becomes 383, and sits at (10,10) inside the
            // window.
            this._host.Width = _size.Width;
            this._host.Height = _size.Height + 3;
            Canvas.SetLeft(_host, 10);
            Canvas.SetTop(_host, 10);

            _rectBorder.Width = _host.Width;
            _rectBorder.Height = _host.Height;
            _rectBorder.RadiusX = 5;
            _rectBorder.RadiusY = 5;
            _rectBorder.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 179, 179));
            // A 7-pixel grey outer glow is drawn around the white frame.
            _rectBorder.BitmapEffect = new OuterGlowBitmapEffect();
            (_rectBorder.BitmapEffect as OuterGlowBitmapEffect).GlowColor = System.Windows.Media.Color.FromRgb(179, 179, 179);
            (_rectBorder.BitmapEffect as OuterGlowBitmapEffect).GlowSize = 7;
            _rectBorder.Fill = System.Windows.Media.Brushes.White;

            // A transparent brush is still hit-testable in WPF, so clicks anywhere in the top 26
            // pixels start a window drag.
            _borderCaption.Background = System.Windows.Media.Brushes.Transparent;
            _borderCaption.CornerRadius = new CornerRadius(5, 5, 0, 0);
            _borderCaption.Height = 26;
            _borderCaption.Width = _host.Width;
            _borderCaption.MouseLeftButtonDown += new MouseButtonEventHandler(borderCaption_MouseLeftButtonDown);
            _borderCaption.VerticalAlignment = VerticalAlignment.Top;

            // The header starts with an empty caption; SetTitle or the Header property fills it in
            // later.
            _header = new Header("");
            _header.SetWidth(_host.Width - 11);
            _header.MouseLeftButtonDown += new MouseButtonEventHandler(borderCaption_MouseLeftButtonDown);
            Canvas.SetLeft(_header, 5);
            Canvas.SetTop(_header, 5);

            // The close glyph sits 12 pixels from the top and 13 from the host's right edge, with
            // a hand cursor.
            _closeButton = GetCloseWizardhostButton();
            _closeButton.Cursor = Cursors.Hand;
            _closeButton.MouseLeftButtonUp += new MouseButtonEventHandler(_closeButton_MouseLeftButtonUp);
            Canvas.SetTop(_closeButton, 12);
            Canvas.SetLeft(_closeButton, _host.Width - 13 - _closeButton.Width);

            _currentPageContainer = new Canvas();            

            _host.Children.Add(_borderCaption);
            _host.Children.Add(_rectBorder);
            _host.Children.Add(_header);
            // A WPF element can have only one logical parent, so content still inside a Panel is
            // detached before it is added here.
            if (_content.Parent != null)
            {
                (_content.Parent as Panel).Children.Remove(_content);
            }
            // The content sits at index 0 of _currentPageContainer and the page border is added
            // after it. This is why the CurrentPage setter inserts new pages at index 0.
            _currentPageContainer.Children.Add(_content);
            _host.Children.Add(_currentPageContainer);

            _host.Children.Add(_closeButton);

            // The page border uses the caller's size, not _size, and sits at (3,39), the same
            // place as the content.
            _currentPageBorder = new Rectangle();
            _currentPageBorder.Width = size.Width;
            _currentPageBorder.Height = size.Height;
            _currentPageBorder.RadiusX = 4;
            _currentPageBorder.RadiusY = 4;
            _currentPageBorder.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 179, 179));
            Canvas.SetTop(_currentPageBorder, 39);
            Canvas.SetLeft(_currentPageBorder, 3);
            Canvas.SetLeft(_currentPageContainer, 2);

            _currentPageContainer.Children.Add(_currentPageBorder);
            

            // The clip starts at y 37 and is 2 taller than the page, so the border's stroke stays
            // visible. For example, a 400 by 300 page gets the clip (3,37,400,302).
            _currentPageContainer.Clip = new RectangleGeometry(new Rect(3, 37, size.Width, size.Height + 2), 4.0, 4.0);

            Canvas.SetTop(_content, 39);
            Canvas.SetLeft(_content, 3);
            // The content is clipped to the host width minus 6 and the host height minus 60 in
            // MiniWizard state, or minus 30 otherwise. With a 410 by 383 host that gives 404 by
            // 323.
            _content.Clip = new RectangleGeometry(new Rect(0, 0, (_host.Width - 6), _host.Height - (_state == ModalWindowStates.MiniWizard ? 60 : 30)));

            // Only MiniWizard turns on standard behaviour and builds the button strip here. The
            // window is not grown, because _size already includes ButtonAreaHeight.
            if (this._state == ModalWindowStates.MiniWizard)
            {
                this._useStandardWizardFunctionality = true;
                CreateButtonArea(false, false);
            }

            // AllowsTransparency needs WindowStyle.None, so there is no system caption; the host's
            // own caption, frame and glyph take its place.
            this._window = new Window();
            if (_window.AllowsTransparency == false)
            {
                _window.AllowsTransparency = true;
            }
            _window.WindowStyle = WindowStyle.None;
            _window.Background = Brushes.Transparent;
            // The 20-pixel surplus leaves a 10-pixel band around the host at (10,10), wider than
            // the 7-pixel glow.
            _window.Width = _size.Width + 20;
            _window.Height = _size.Height + 20;
            _windowMinimumSize = new Size(_window.Width, _window.Height);
            _window.Left = windowLocation.X;
            _window.Top = windowLocation.Y;
            _window.MinWidth = _window.Width;
            _window.MinHeight = _window.Height;

            _window.Content = _host;
            _window.ShowInTaskbar = false;
            
            if (showWindow == false)
            {
                this._isVisible = false;
            }
            // Builds the first wizard button set. It returns at once for content dialogs, whose
            // standard behaviour is off.
            UpdateStandardWizardButtons();

            _hasLoaded = false;
            _k2errList = new List<K2Error>();
            // The timer is created stopped. Only LocationChanged starts it, and its tick stops it
            // again.
            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 50;
            _timer.Stop();
            _timer.Tick += new EventHandler(_timer_Tick);

            // Loaded captures the handle. Activated, Deactivated, StateChanged and LocationChanged
            // show or hide the error popups. Closing may veto a close, and Closed settles a
            // leftover transaction and reactivates the owner.
            _window.Loaded += new RoutedEventHandler(_window_Loaded);
            _window.LocationChanged += new EventHandler(_window_LocationChanged);
            _window.StateChanged += new EventHandler(_window_StateChanged);
            _window.Closed += new EventHandler(_window_Closed);
            _window.Deactivated += new EventHandler(_window_Deactivated);
            _window.Activated += new EventHandler(_window_Activated);
            _window.PreviewKeyUp += new KeyEventHandler(_window_PreviewKeyUp);
            _window.Closing += new System.ComponentModel.CancelEventHandler(_window_Closing);

            // The owner is chosen in order: the WPF parent's handle, then the given native handle,
            // then KPREditor.ParentWindowHandle. Setting it through WindowInteropHelper works for
            // both WPF and native owners.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(_window);
            if (_parentWindow != null)
            {
                WindowInteropHelper parentWindowInterop = new WindowInteropHelper(_parentWindow);
                windowInteropHelper.Owner = parentWindowInterop.Handle;
            }
            else if (parentWindowHandle != System.IntPtr.Zero)
            {
                windowInteropHelper.Owner = parentWindowHandle;
            }
            else
            {
                windowInteropHelper.Owner = KPREditor.ParentWindowHandle;
            }

            // With showWindow true, Init ends in ShowDialog and does not return until the dialog
            // has closed.
            if (showWindow)
            {
                this.Show();
            }
        }

        void _infoButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The help service is looked up lazily, only when none was supplied and the WPF
            // owner's content is a WizardHost with a service provider. Once found, it is kept for
            // later clicks.
            if ((_helpservice == null) && (_parentWindow != null) && (_parentWindow.Content is WizardHost))
            {
                WizardHost wizardHost = _parentWindow.Content as WizardHost;
                if (((IWizardHostService)wizardHost).ServiceProvider != null)
                {
                    _helpservice = ((IWizardHostService)wizardHost).ServiceProvider.GetService(typeof(SourceCode.Framework.IHelpService)) as SourceCode.Framework.IHelpService;
                }
            }
            if (_helpservice != null)
            {
                // Help is shown for the current page's PageHelpIndex. The info button is added to
                // the strip only in MiniWizard state, so a current page exists whenever this
                // handler runs.
                _helpservice.ShowHelpForID(_currentPage.PageHelpIndex, true);
            }
        }

        void _infoButton_MouseLeave(object sender, MouseEventArgs e)
        {
            _infoButton.Cursor = Cursors.Arrow;
            _infoButton.Source = _infoButtonNormalState;
        }

        /// <summary>
        /// Hovering swaps in the highlighted image and a hand cursor, and MouseLeave restores both.
        /// </summary>
        void _infoButton_MouseEnter(object sender, MouseEventArgs e)
        {
            _infoButton.Cursor = Cursors.Hand;
            _infoButton.Source = _infoButtonHighlightedState;
        }

        /// <summary>
        /// Runs for every close request. Close clears _isClosedByAltF4 first, so only closes from
        /// elsewhere, such as Alt+F4, reach the check.
        /// </summary>
        void _window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_isClosedByAltF4)
            {
                // Such a close is cancelled while the buttons include Yes with No, OK with Cancel,
                // or Yes with Cancel, so the dialog ends only through Close. A lone OK, or OK with
                // No, lets it close, and then WindowClosed is not raised.
                if (_buttonYes != null && _buttonNo != null || (_buttonOK != null && _buttonCancel != null || _buttonYes != null && _buttonCancel != null))
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Creates a standard Wizard Host button area containing buttons for the modal window's (wizard) state and functionality
        /// </summary>
        public void CreateButtonArea(bool updateWindowSize)
        {
            // Public form: when updateWindowSize is true it grows the window by ButtonAreaHeight
            // and centres it again.
            this.CreateButtonArea(updateWindowSize, true);
        }
        /// <summary>
        /// Builds the strip canvas, places it 5 pixels above the bottom of the host and lays out
        /// whatever buttons already exist. Each call creates and adds a new strip.
        /// </summary>
        private void CreateButtonArea(bool updateWindowSize, bool centerWindow)
        {
            if (updateWindowSize)
            {
                // Every element whose height follows the dialog grows by the same 35, and the new
                // window size becomes the minimum.
                _size.Height += ButtonAreaHeight;
                if (_resizeCanvas != null)
                {
                    _resizeCanvas.Height += ButtonAreaHeight;
                }
                _host.Height += ButtonAreaHeight;
                _rectBorder.Height += ButtonAreaHeight;
                _window.Height += ButtonAreaHeight;
                _windowMinimumSize = new Size(_window.Width, _window.Height);
                _window.MinWidth = _window.Width;
                _window.MinHeight = _window.Height;
                if (centerWindow)
                {
                    _window.Left = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2) - (_window.Width / 2.0);
                    _window.Top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 2) - (_window.Height / 2.0);
                }
            }

            _buttonArea = new Canvas();
            // The strip is the host width minus 10 wide, with its top at the host height minus 40.
            // For a 410 by 383 host it is 400 wide at y 343, with rounded corners from its clip.
            _buttonArea.Width = _host.Width - 10;
            _buttonArea.Height = ButtonAreaHeight;
            _buttonArea.Clip = new RectangleGeometry(new Rect(0.0, 0.0, _buttonArea.Width, _buttonArea.Height), 5.0, 5.0);

            if (_state == ModalWindowStates.MiniWizard)
            {
                _buttonArea.Children.Add(_infoButton);

                Canvas.SetLeft(_infoButton, 3);
                Canvas.SetTop(_infoButton, 3);

                // The info button is added before the border rectangle, so the maximum ZIndex
                // keeps it drawn on top.
                Canvas.SetZIndex(_infoButton, Int32.MaxValue);
            }

            Canvas.SetLeft(_buttonArea, 5);
            Canvas.SetTop(_buttonArea, _host.Height - ButtonAreaHeight - 5);

            // The gradient border is a child of the strip too, so the strip's child count includes
            // it alongside the buttons, and the info button in MiniWizard state.
            // SetDefaultButtonFocus and the Escape handler count these children.
            Rectangle buttonAreaBorder = new Rectangle();
            buttonAreaBorder.Width = _buttonArea.Width;
            buttonAreaBorder.Height = ButtonAreaHeight;
            buttonAreaBorder.RadiusX = 4;
            buttonAreaBorder.RadiusY = 4;
            buttonAreaBorder.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 179, 179));
            buttonAreaBorder.Fill = new LinearGradientBrush(System.Windows.Media.Color.FromRgb(244, 244, 244), System.Windows.Media.Color.FromRgb(225, 226, 225), 90.0);
            _buttonArea.Children.Add(buttonAreaBorder);

            _host.Children.Add(_buttonArea);
            this.UpdateButtonLayout();
        }

        /// <summary>
        /// Zero until the Loaded handler runs. ShowMessage uses it as the owner of the nested
        /// details message.
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                return _myWindowHandle;
            }
        }

        private void _closeButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Calls the handlers directly rather than through InvokeButtonClick, so it works even
            // when neither a No nor a Cancel button exists. Either way Close(false) follows unless
            // a handler cancels.
            if (_buttonNo != null)
            {
                this._buttonNo_Click(sender, e);
            }
            else
            {
                this._buttonCancel_Click(sender, e);
            }
        }
        private Canvas GetCloseWizardhostButton()
        {
            // A 15 by 15 canvas painted with the resource image and rotated 90 degrees. BeginInit
            // and EndInit group the property sets into one initialisation.
            Canvas closeWizardHostButton = new Canvas();
            closeWizardHostButton.BeginInit();
            closeWizardHostButton.Width = 15;
            closeWizardHostButton.Height = 15;
            closeWizardHostButton.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.CloseWizardHost));
            closeWizardHostButton.LayoutTransform = new RotateTransform(90);
            closeWizardHostButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(WizardHostResources.Tooltip_CloseMiniWizard);
            closeWizardHostButton.EndInit();
            return closeWizardHostButton;
        }

        public void DisableStandardWizardBehaviour()
        {
            // Only the flag changes here. The buttons stay as they are until a Back, Next or Done
            // click, or SetWizardState, calls UpdateStandardWizardButtons.
            this._useStandardWizardFunctionality = false;
        }
        public void EnableStandardWizardBehaviour()
        {
            // Once this is on, the click handlers use _pages and the current page, so it only
            // makes sense when pages exist.
            this._useStandardWizardFunctionality = true;
        }

        /// <summary>
        /// Enables a standart button and changes its state from disabled to enabled - only some button types are supported
        /// </summary>
        /// <param name="buttonType"></param>
        public void EnableButton(ModalWindowButtonTypes buttonType)
        {
            // Previous is treated as Back. None and any type without a case return at default, and
            // a button that is not shown is ignored. Only IsEnabled changes, and
            // CheckDefaultButtonClicked uses it to choose the Enter target.
            switch (buttonType)
            {
                case ModalWindowButtonTypes.Back:
                    if (_buttonBack != null)
                    {
                        _buttonBack.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.Cancel:
                    if (_buttonCancel != null)
                    {
                        _buttonCancel.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.No:
                    if (_buttonNo != null)
                    {
                        _buttonNo.IsEnabled = true;
                    }
                    break;
                default:
                    return;

                case ModalWindowButtonTypes.Done:
                    if (_buttonDone != null)
                    {
                        _buttonDone.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.Finish:
                    if (_buttonFinish != null)
                    {
                        _buttonFinish.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.Next:
                    if (_buttonNext != null)
                    {
                        _buttonNext.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.OK:
                    if (_buttonOK != null)
                    {
                        _buttonOK.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.Yes:
                    if (_buttonYes != null)
                    {
                        _buttonYes.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.Previous:
                    if (_buttonBack != null)
                    {
                        _buttonBack.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.Reset:
                    if (_buttonReset != null)
                    {
                        _buttonReset.IsEnabled = true;
                    }
                    break;
                case ModalWindowButtonTypes.Retry:
                    if (_buttonRetry != null)
                    {
                        _buttonRetry.IsEnabled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Disables a standardbutton and change its state from enabled to disabled - only some button types are supported
        /// </summary>
        /// <param name="buttonType"></param>
        public void DisableButton(ModalWindowButtonTypes buttonType)
        {
            // Mirrors EnableButton. A disabled Next lets Enter fall through to Finish, OK or Yes.
            // UpdateStandardWizardButtons sets Back's state again from the current page, which
            // overrides a call made here.
            switch (buttonType)
            {
                case ModalWindowButtonTypes.Back:
                    if (_buttonBack != null)
                    {
                        _buttonBack.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.Cancel:
                    if (_buttonCancel != null)
                    {
                        _buttonCancel.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.No:
                    if (_buttonNo != null)
                    {
                        _buttonNo.IsEnabled = false;
                    }
                    break;
                default:
                    return;

                case ModalWindowButtonTypes.Done:
                    if (_buttonDone != null)
                    {
                        _buttonDone.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.Finish:
                    if (_buttonFinish != null)
                    {
                        _buttonFinish.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.Next:
                    if (_buttonNext != null)
                    {
                        _buttonNext.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.OK:
                    if (_buttonOK != null)
                    {
                        _buttonOK.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.Yes:
                    if (_buttonYes != null)
                    {
                        _buttonYes.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.Previous:
                    if (_buttonBack != null)
                    {
                        _buttonBack.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.Reset:
                    if (_buttonReset != null)
                    {
                        _buttonReset.IsEnabled = false;
                    }
                    break;
                case ModalWindowButtonTypes.Retry:
                    if (_buttonRetry != null)
                    {
                        _buttonRetry.IsEnabled = false;
                    }
                    break;
            }
        }

        #region Window Movement
        /// <summary>
        /// Special windows caption area event handling for the custom modal window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void borderCaption_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down. That holds here, because both the caption
            // strip and the header call this from MouseLeftButtonDown.
            this._window.DragMove();
        }
        #endregion

        /// <summary>
        /// Gets or sets the currently displayed page in the modal window. This property can only be accessed when the modal window
        /// is in the Miniwizard state.
        /// A new page can be displayed by assigning a new page to the CurrentPage property.
        /// </summary>
        public IWizardPage CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                // Assigning the current page again does nothing. The setter only swaps the
                // visuals. It does not validate, call Deactivate or Activate, hide popups or
                // refresh the buttons; the click handlers do that around it.
                if (value != _currentPage)
                {
                    // The old page is removed and the new one is inserted at index 0, below the
                    // page border rectangle, with the same position and clip as in Init.
                    _currentPageContainer.Children.Remove(_content);

                    _currentPage = value;
                    _content = _currentPage as FrameworkElement;

                    _currentPageContainer.Children.Insert(0, _content);

                    Canvas.SetTop(_content, 39);
                    Canvas.SetLeft(_content, 3);
                    _content.Clip = new RectangleGeometry(new Rect(0, 0, (_host.Width - 6), _host.Height - (_state == ModalWindowStates.MiniWizard ? 60 : 30)));
                    if (CurrentPageChanged != null)
                        CurrentPageChanged(this, EventArgs.Empty);

                    // Runs after the CurrentPageChanged handlers. WizardHost then starts its
                    // tab-stop check on the new content.
                    _currentPage.SetPluginContext();
                    WizardHost.StartCheckingTabstops(_content, _host);

                    // Focus moves with a Next traversal that starts from the button strip.
                    this._buttonArea.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }


        /// <summary>
        /// Goes to the next page, if there is one. If there are no more pages,
        /// the last page remains as the CurrentPage.
        /// </summary>
        public void GoNextPage()
        {
            // Unlike the Next button, this does not skip disabled pages, raise NextClicked or
            // refresh the buttons, and it moves only when the current page passes Validate.
            // Example: with pages A, B, C and B current, it moves to C even if C is disabled. On
            // the last page nothing changes.
            if (_currentPage.Validate())
            {
                for (int i = 0; i < _pages.Length; i++)
                {
                    if (_pages[i] == _currentPage && i < (_pages.Length - 1))
                    {
                        CurrentPage = _pages[i + 1];
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Go to the previous page, if there is one.
        /// </summary>
        public void GoPreviousPage()
        {
            // Moves to the page just before the current one, without Validate and without skipping
            // disabled pages. On the first page, or when the current page is not in _pages,
            // nothing changes.
            for (int i = 0; i < _pages.Length; i++)
            {
                if (_pages[i] == _currentPage && i > 0)
                {
                    CurrentPage = _pages[i - 1];
                    return;
                }
            }
        }

        /// <summary>
        /// goes to the very first page of the wizard
        /// </summary>
        public void GoFirstPage()
        {
            // Jumps straight to the first page, with no validation, Activate or button refresh.
            if (_currentPage != _pages[0])
            {
                CurrentPage = _pages[0];
            }
        }

        /// <summary>
        /// hides a standard button in the modal window's button area
        /// </summary>
        /// <param name="buttonType">The button to hide</param>
        public void HideButton(ModalWindowButtonTypes buttonType)
        {
            // The strip must exist; in content mode that means CreateButtonArea has already been
            // called.
            if (this._buttonArea == null)
            {
                throw new Exception("Please initialize buttons by calling CreateButtonArea once.");
            }

            switch (buttonType)
            {
                case ModalWindowButtonTypes.OK:
                    // The button is removed and its field set to null, so a later ShowButton
                    // builds a new instance. Previous has no case and is ignored. The remaining
                    // buttons are not repositioned here; the next ShowButton does that.
                    if (this._buttonArea.Children.Contains(this._buttonOK))
                    {
                        this._buttonArea.Children.Remove(this._buttonOK);
                        this._buttonOK = null;
                    }
                    break;
                case ModalWindowButtonTypes.Yes:
                    if (this._buttonArea.Children.Contains(this._buttonYes))
                    {
                        this._buttonArea.Children.Remove(this._buttonYes);
                        this._buttonYes = null;
                    }
                    break;
                case ModalWindowButtonTypes.Cancel:
                    if (this._buttonArea.Children.Contains(this._buttonCancel))
                    {
                        this._buttonArea.Children.Remove(this._buttonCancel);
                        this._buttonCancel = null;
                    }
                    break;
                case ModalWindowButtonTypes.No:
                    if (this._buttonArea.Children.Contains(this._buttonNo))
                    {
                        this._buttonArea.Children.Remove(this._buttonNo);
                        this._buttonNo = null;
                    }
                    break;
                case ModalWindowButtonTypes.Finish:
                    if (this._buttonArea.Children.Contains(this._buttonFinish))
                    {
                        this._buttonArea.Children.Remove(this._buttonFinish);
                        this._buttonFinish = null;
                    }
                    break;
                case ModalWindowButtonTypes.Done:
                    if (this._buttonArea.Children.Contains(this._buttonDone))
                    {
                        this._buttonArea.Children.Remove(this._buttonDone);
                        this._buttonDone = null;
                    }
                    break;
                case ModalWindowButtonTypes.Next:
                    if (this._buttonArea.Children.Contains(this._buttonNext))
                    {
                        this._buttonArea.Children.Remove(this._buttonNext);
                        this._buttonNext = null;
                    }
                    break;
                case ModalWindowButtonTypes.Back:
                    if (this._buttonArea.Children.Contains(this._buttonBack))
                    {
                        this._buttonArea.Children.Remove(this._buttonBack);
                        this._buttonBack = null;
                    }
                    break;
                case ModalWindowButtonTypes.Reset:
                    if (this._buttonArea.Children.Contains(this._buttonReset))
                    {
                        this._buttonArea.Children.Remove(this._buttonReset);
                        this._buttonReset = null;
                    }
                    break;
                case ModalWindowButtonTypes.Retry:
                    if (this._buttonArea.Children.Contains(this._buttonRetry))
                    {
                        this._buttonArea.Children.Remove(this._buttonRetry);
                        this._buttonRetry = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows a standard button in the modal window's button area
        /// </summary>
        /// <param name="buttonType">The button to show</param>
        public void ShowButton(ModalWindowButtonTypes buttonType)
        {
            // The strip must exist, as in HideButton. Any button type may be shown in either
            // state.
            if (this._buttonArea == null)
            {
                throw new Exception("Please initialize buttons by calling CreateButtonArea once.");
            }

            switch (buttonType)
            {
                case ModalWindowButtonTypes.OK:
                    // Created lazily with its resource label, a Click handler and a hand cursor.
                    // An existing instance is reused.
                    if (this._buttonOK == null)
                    {
                        this._buttonOK = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_OK, double.NaN, WizardButtonStyles.AllRounds);
                        this._buttonOK.Click += new RoutedEventHandler(_buttonOK_Click);
                        this._buttonOK.Cursor = Cursors.Hand;
                    }
                    this._buttonOK.Focusable = true;
                    // Remove and then Add move the button to the end of Children. Its position
                    // does not depend on that order, because UpdateButtonLayout places buttons by
                    // type.
                    _buttonArea.Children.Remove(_buttonOK);
                    if (!this._buttonArea.Children.Contains(_buttonOK))
                    {
                        this._buttonArea.Children.Add(_buttonOK);
                    }
                    break;
                case ModalWindowButtonTypes.Yes:
                    if (this._buttonYes == null)
                    {
                        _buttonYes = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Yes, double.NaN, WizardButtonStyles.AllRounds);
                        _buttonYes.Click += new RoutedEventHandler(_buttonYES_Click);
                        _buttonYes.Cursor = Cursors.Hand;
                    }
                    this._buttonYes.Focusable = true;
                    _buttonArea.Children.Remove(_buttonYes);
                    if (!this._buttonArea.Children.Contains(_buttonYes))
                    {
                        _buttonArea.Children.Add(_buttonYes);
                    }
                    break;
                case ModalWindowButtonTypes.No:
                    if (this._buttonNo == null)
                    {
                        _buttonNo = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_No, double.NaN, WizardButtonStyles.AllRounds);
                        _buttonNo.Click += new RoutedEventHandler(_buttonNo_Click);
                        _buttonNo.Cursor = Cursors.Hand;
                    }
                    this._buttonNo.Focusable = true;
                    _buttonArea.Children.Remove(_buttonNo);
                    if (!this._buttonArea.Children.Contains(_buttonNo))
                    {
                        _buttonArea.Children.Add(_buttonNo);
                    }
                    break;
                case ModalWindowButtonTypes.Cancel:
                    if (this._buttonCancel == null)
                    {
                        _buttonCancel = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Cancel, double.NaN, WizardButtonStyles.AllRounds);
                        _buttonCancel.Click += new RoutedEventHandler(_buttonCancel_Click);
                        _buttonCancel.Cursor = Cursors.Hand;
                    }
                    this._buttonCancel.Focusable = true;
                    _buttonArea.Children.Remove(_buttonCancel);
                    if (!this._buttonArea.Children.Contains(_buttonCancel))
                    {
                        _buttonArea.Children.Add(_buttonCancel);
                    }
                    break;
                case ModalWindowButtonTypes.Finish:
                    if (this._buttonFinish == null)
                    {
                        _buttonFinish = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Finish, double.NaN, WizardButtonStyles.AllRounds);
                        _buttonFinish.Click += new RoutedEventHandler(_buttonFinish_Click);
                        _buttonFinish.Cursor = Cursors.Hand;
                    }
                    this._buttonFinish.Focusable = true;
                    _buttonArea.Children.Remove(_buttonFinish);
                    if (!this._buttonArea.Children.Contains(_buttonFinish))
                    {
                        _buttonArea.Children.Add(_buttonFinish);
                    }
                    break;
                case ModalWindowButtonTypes.Done:
                    if (this._buttonDone == null)
                    {
                        _buttonDone = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Done, double.NaN, WizardButtonStyles.AllRounds);
                        _buttonDone.Click += new RoutedEventHandler(_buttonDone_Click);
                        _buttonDone.Cursor = Cursors.Hand;
                    }
                    this._buttonDone.Focusable = true;
                    _buttonArea.Children.Remove(_buttonDone);
                    if (!this._buttonArea.Children.Contains(_buttonDone))
                    {
                        _buttonArea.Children.Add(_buttonDone);
                    }
                    break;
                case ModalWindowButtonTypes.Next:
                    if (this._buttonNext == null)
                    {
                        _buttonNext = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Next, double.NaN, WizardButtonStyles.AllRounds);
                        // Next carries an arrow icon on its right, and Back carries one on its
                        // left.
                        _buttonNext.AddIcon(WizardHostMainArea.GetNextButtonIcon(), WizardButtonIconLocations.Right);
                        _buttonNext.Click += new RoutedEventHandler(_buttonNext_Click);
                        _buttonNext.Cursor = Cursors.Hand;
                    }
                    this._buttonNext.Focusable = true;
                    _buttonArea.Children.Remove(_buttonNext);
                    if (!this._buttonArea.Children.Contains(_buttonNext))
                    {
                        _buttonArea.Children.Add(_buttonNext);
                    }
                    break;
                case ModalWindowButtonTypes.Back:
                    if (this._buttonBack == null)
                    {
                        _buttonBack = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Back, double.NaN, WizardButtonStyles.AllRounds);
                        _buttonBack.AddIcon(WizardHostMainArea.GetPreviousButtonIcon(), WizardButtonIconLocations.Left);
                        _buttonBack.Click += new RoutedEventHandler(_buttonBack_Click);
                        _buttonBack.Cursor = Cursors.Hand;
                    }
                    this._buttonBack.Focusable = true;
                    _buttonArea.Children.Remove(_buttonBack);
                    if (!this._buttonArea.Children.Contains(_buttonBack))
                    {
                        _buttonArea.Children.Add(_buttonBack);
                    }
                    break;
                case ModalWindowButtonTypes.Reset:
                    if (this._buttonReset == null)
                    {
                        _buttonReset = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Reset, double.NaN,WizardButtonStyles.AllRounds);                        
                        _buttonReset.Click += new RoutedEventHandler(_buttonReset_Click);
                        _buttonReset.Cursor = Cursors.Hand;
                    }
                    this._buttonReset.Focusable = true;
                    _buttonArea.Children.Remove(_buttonReset);
                    if (!this._buttonArea.Children.Contains(_buttonReset))
                    {
                        _buttonArea.Children.Add(_buttonReset);
                    }
                    break;
                case ModalWindowButtonTypes.Retry:
                    if (this._buttonRetry == null)
                    {
                        _buttonRetry = KPREditorsContainer.CreateWizardButton(WizardHostResources.MiniWizardButton_Retry, double.NaN, WizardButtonStyles.AllRounds);
                        _buttonRetry.Click += new RoutedEventHandler(_buttonRetry_Click);
                        _buttonRetry.Cursor = Cursors.Hand;
                    }
                    this._buttonRetry.Focusable = true;
                    _buttonArea.Children.Remove(_buttonRetry);
                    if (!this._buttonArea.Children.Contains(_buttonRetry))
                    {
                        _buttonArea.Children.Add(_buttonRetry);
                    }
                    break;
            }

            // Every button is repositioned and restyled after each call, whichever type was shown.
            this.UpdateButtonLayout();
        }
        #region Standard Button Eventhandling
        /// <summary>
        /// BackClicked is raised first, in either mode, and may cancel. In standard mode the
        /// handler then looks for the nearest enabled page before the current one. Example: with
        /// pages A, B, C, B disabled and C current, the index starts at 2, steps to 1, skips B and
        /// lands on A. When no enabled page comes earlier, the page stays where it is.
        /// </summary>
        void _buttonBack_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Back;

            if (BackClicked != null)
            {
                ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                BackClicked(this, eventargs);
                if (eventargs.Cancelled)
                {
                    return;
                }                
            }
            
            if (_useStandardWizardFunctionality)
            {
                
                for (int i = 0; i < _pages.Length; i++)
                {
                    if (_pages[i] == _currentPage)
                    {
                        if (i > 0)
                        {
                            // The loop variable doubles as the search index, so the break that
                            // follows ends the outer loop.
                            i--;
                            while (i >= 0 && _pages[i].Enabled == false)
                            {
                                i--;
                            }
                            if (i >= 0 && _pages[i].Enabled)
                            {
                                if (_pages[i] != this.CurrentPage)
                                {
                                    // Popups are hidden, the old page is deactivated, the new page
                                    // is set and then activated, in that order.
                                    this.HideAllK2Errors();
                                    this.CurrentPage.Deactivate();
                                    this.CurrentPage = _pages[i];
                                    this.CurrentPage.Activate();
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
                // Runs in standard mode even when nothing moved, so Back's enabled state and Next
                // or Finish match the current page.
                this.UpdateStandardWizardButtons();
            }
        }
        /// <summary>
        /// In standard mode the current page must pass Validate before NextClicked is raised; then
        /// the nearest enabled later page becomes current. Example: with pages A, B, C, D, C
        /// disabled and B current, it moves to D. Without standard mode, only NextClicked is raised
        /// and the caller changes pages.
        /// </summary>
        void _buttonNext_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Next;

            if (_useStandardWizardFunctionality)
            {
                if (_currentPage.Validate())
                {
                    if (NextClicked != null)
                    {
                        ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                        NextClicked(this, eventargs);
                        if (eventargs.Cancelled)
                        {
                            return;
                        }
                    }

                    for (int i = 0; i < _pages.Length; i++)
                    {
                        if (_pages[i] == _currentPage)
                        {
                            if (i < (_pages.Length - 1))
                            {
                                i++;
                                // When no enabled page follows, i runs past the end, which also
                                // ends the outer loop.
                                while (i < _pages.Length && _pages[i].Enabled == false)
                                {
                                    i++;
                                }
                                if (i < _pages.Length && _pages[i].Enabled)
                                {
                                    if (this.CurrentPage != _pages[i])
                                    {
                                        this.HideAllK2Errors();
                                        this.CurrentPage.Deactivate();
                                        this.CurrentPage = _pages[i];
                                        this.CurrentPage.Activate();
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                // Runs even when Validate fails, so the button set always reflects the current
                // page.
                this.UpdateStandardWizardButtons();
            }
            else
            {
                if (NextClicked != null)
                {
                    ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                    NextClicked(this, eventargs);
                    if (eventargs.Cancelled)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Like Next, but it steps to the page directly after the current one, disabled or not, and
        /// wraps from the last page to the first. Error popups are not hidden here. Example: with
        /// pages A, B, C and C current, A becomes current.
        /// </summary>
        void _buttonDone_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Done;

            if (_useStandardWizardFunctionality)
            {
                if (_currentPage.Validate())
                {
                    if (DoneClicked != null)
                    {
                        ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                        DoneClicked(this, eventargs);
                        if (eventargs.Cancelled)
                        {
                            return;
                        }
                    }

                    for (int i = 0; i < _pages.Length; i++)
                    {
                        if (_pages[i] == _currentPage)
                        {
                            if (i < _pages.Length - 1)
                            {
                                if (this.CurrentPage != _pages[i + 1])
                                {
                                    this.CurrentPage.Deactivate();
                                    this.CurrentPage = _pages[i + 1];
                                    this.CurrentPage.Activate();
                                }
                                break;
                            }
                            else if (i == _pages.Length - 1)
                            {
                                if (this.CurrentPage != _pages[0])
                                {
                                    this.CurrentPage.Deactivate();
                                    this.CurrentPage = _pages[0];
                                    this.CurrentPage.Activate();
                                }
                                break;
                            }
                        }
                    }
                }
                this.UpdateStandardWizardButtons();
            }
            else
            {
                if (DoneClicked != null)
                {
                    ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                    DoneClicked(this, eventargs);
                    if (eventargs.Cancelled)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// In standard mode the page must pass Validate, and FinishClicked may cancel. Then the
        /// page is deactivated and Close(true) commits any transaction. Without standard mode,
        /// Validate and Deactivate are skipped.
        /// </summary>
        void _buttonFinish_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Finish;

            if (_useStandardWizardFunctionality)
            {
                if (this.CurrentPage.Validate())
                {
                    if (FinishClicked != null)
                    {
                        ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                        FinishClicked(this, eventargs);
                        if (eventargs.Cancelled)
                        {
                            return;
                        }
                    }
                    this.CurrentPage.Deactivate();
                    this.Close(true);
                }
            }
            else
            {
                if (FinishClicked != null)
                {
                    ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                    FinishClicked(this, eventargs);
                    if (eventargs.Cancelled)
                    {
                        return;
                    }
                }
                this.Close(true);
            }
        }
        /// <summary>
        /// No never validates. Unless a handler cancels, Close(false) cancels any open transaction.
        /// </summary>
        void _buttonNo_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.No;

            if (NoClicked != null)
            {
                ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                NoClicked(this, eventargs);
                if (eventargs.Cancelled)
                {
                    return;
                }
            }
            this.Close(false);
        }
        /// <summary>
        /// Same flow as No, with CancelClicked.
        /// </summary>
        void _buttonCancel_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Cancel;

            if (CancelClicked != null)
            {
                ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                CancelClicked(this, eventargs);
                if (eventargs.Cancelled)
                {
                    return;
                }
            }
            this.Close(false);
        }
        /// <summary>
        /// Same flow as Finish, with YesClicked.
        /// </summary>
        void _buttonYES_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Yes;

            if (_useStandardWizardFunctionality)
            {
                if (this.CurrentPage.Validate())
                {
                    if (YesClicked != null)
                    {
                        ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                        YesClicked(this, eventargs);
                        if (eventargs.Cancelled)
                        {
                            return;
                        }
                    }
                    this.CurrentPage.Deactivate();
                    this.Close(true);
                }
            }
            else
            {
                if (YesClicked != null)
                {
                    ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                    YesClicked(this, eventargs);
                    if (eventargs.Cancelled)
                    {
                        return;
                    }
                }
                this.Close(true);
            }
        }
        /// <summary>
        /// Same flow as Finish, with OKClicked.
        /// </summary>
        void _buttonOK_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.OK;

            if (_useStandardWizardFunctionality)
            {
                if (this.CurrentPage.Validate())
                {
                    if (OKClicked != null)
                    {
                        ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                        OKClicked(this, eventargs);
                        if (eventargs.Cancelled)
                        {
                            return;
                        }
                    }
                    this.CurrentPage.Deactivate();
                    this.Close(true);
                }
            }
            else
            {
                if (OKClicked != null)
                {
                    ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                    OKClicked(this, eventargs);
                    if (eventargs.Cancelled)
                    {
                        return;
                    }
                }
                this.Close(true);
            }
        }
        /// <summary>
        /// Unless cancelled, it deactivates the current page and closes with commit, in either
        /// mode. It therefore needs a current page.
        /// </summary>
        void _buttonReset_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Reset;

            if (ResetClicked != null)
            {
                ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                ResetClicked(this, eventargs);
                if (eventargs.Cancelled)
                {
                    return;
                }
            }
            this.CurrentPage.Deactivate();
            this.Close(true);
        }
        /// <summary>
        /// Only records the click and raises RetryClicked. The window stays open, and Cancelled is
        /// not read.
        /// </summary>
        void _buttonRetry_Click(object sender, EventArgs e)
        {
            _mostRecentButtonPressed = ModalWindowButtonTypes.Retry;

            if (RetryClicked != null)
            {
                ModalWindowButtonClickEventArgs eventargs = new ModalWindowButtonClickEventArgs();
                RetryClicked(this, eventargs);
            }
        }
        #endregion
        /// <summary>
        /// Places a button to the left of those already placed, 3 pixels from the strip's top.
        /// Example: in a 400-wide strip an 80-wide first button gets left 319 (offset 81), and a
        /// 90-wide second one gets left 228 (offset 172).
        /// </summary>
        private void SetButtonLocation(WizardButtonCanvas button, int index)
        {
            _buttonOffsets += button.Width + 1;
            Canvas.SetLeft(button, _buttonArea.Width - this._buttonOffsets);
            Canvas.SetTop(button, 3);       
        }
                
        /// <summary>
        /// Lays out buttons right to left in the fixed order Cancel, No, OK, Yes, Finish, Done,
        /// Next, Back, Reset, Retry, so Cancel is rightmost. Example: a wizard with Cancel, Next
        /// and Back reads Back, Next, Cancel from left to right.
        /// </summary>
        private void UpdateButtonLayout()
        {
            int buttonCount = 1;
            _buttonOffsets = 0.0;

            if (_buttonCancel != null)
            {
                SetButtonLocation(_buttonCancel, buttonCount);
                buttonCount++;
            }
            if (_buttonNo != null)
            {
                SetButtonLocation(_buttonNo, buttonCount);
                buttonCount++;
            }
            if (_buttonOK != null)
            {
                SetButtonLocation(_buttonOK, buttonCount);
                buttonCount++;
            }
            if (_buttonYes != null)
            {
                SetButtonLocation(_buttonYes, buttonCount);
                buttonCount++;
            }
            if (_buttonFinish != null)
            {
                SetButtonLocation(_buttonFinish, buttonCount);
                buttonCount++;
            }
            if (_buttonDone != null)
            {
                SetButtonLocation(_buttonDone, buttonCount);
                buttonCount++;
            }
            if (_buttonNext != null)
            {
                SetButtonLocation(_buttonNext, buttonCount);
                buttonCount++;
            }
            if (_buttonBack != null)
            {
                SetButtonLocation(_buttonBack, buttonCount);
                buttonCount++;
            }
            if (_buttonReset != null)
            {
                SetButtonLocation(_buttonReset, buttonCount);
                buttonCount++;
            }
            if (_buttonRetry != null)
            {
                SetButtonLocation(_buttonRetry, buttonCount);
                buttonCount++;
            }

            // Tab indexes count down from -10 in the same order, so the leftmost button has the
            // lowest index. In the wizard example, Tab visits Back, then Next, then Cancel.
            buttonCount = -10;
            if (_buttonCancel != null)
            {
                _buttonCancel.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonNo != null)
            {
                _buttonNo.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonOK != null)
            {
                _buttonOK.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonYes != null)
            {
                _buttonYes.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonFinish != null)
            {
                _buttonFinish.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonDone != null)
            {
                _buttonDone.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonNext != null)
            {
                _buttonNext.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonBack != null)
            {
                _buttonBack.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonReset != null)
            {
                _buttonReset.TabIndex = buttonCount;
                buttonCount--;
            }
            if (_buttonRetry != null)
            {
                _buttonRetry.TabIndex = buttonCount;
                buttonCount--;
            }

            // Every WizardButtonCanvas in the strip is insertion-sorted by Canvas.Left, ascending.
            // The scan stops at the first entry that is not left of the new one, or appends after
            // the last. buttonCount then holds the number of buttons in the strip.
            List<WizardButtonCanvas> sortedButtonList = new List<WizardButtonCanvas>();
            buttonCount = 0;
            foreach (FrameworkElement element in this._buttonArea.Children)
            {
                if (element is WizardButtonCanvas)
                {
                    buttonCount++;
                    if (sortedButtonList.Count == 0)
                    {
                        sortedButtonList.Add(element as WizardButtonCanvas);
                    }
                    else
                    {
                        WizardButtonCanvas bt = sortedButtonList[0];
                        uint index = 0;
                        while (index < sortedButtonList.Count - 1 && Canvas.GetLeft(bt) < Canvas.GetLeft(element))
                        {
                            index++;
                            bt = sortedButtonList[(int)index];
                        }
                        if (Canvas.GetLeft(bt) < Canvas.GetLeft(element))
                        {
                            sortedButtonList.Add(element as WizardButtonCanvas);
                        }
                        else
                        {
                            sortedButtonList.Insert((int)index, element as WizardButtonCanvas);
                        }
                    }
                }
            }

            // Edge styling: with two buttons, the left one becomes LeftRounded and the right one
            // RightRounded. With three or more, the inner ones become NoRounds. A single button
            // keeps its current style.
            bool filled = false;
            int count = 0;
            double correctLeftBy = 0.0;

            foreach (FrameworkElement element in sortedButtonList)
            {
                if (element is WizardButtonCanvas)
                {
                    count++;
                    if (buttonCount == 2)
                    {
                        if (filled)
                        {
                            correctLeftBy += 2.0;
                            // When ChangeStyle reports a change, the whole layout is computed
                            // again from the top and this pass ends, so positions are computed
                            // with the final styles. The recursion relies on ChangeStyle returning
                            // false for a style a button already has.
                            if ((element as WizardButtonCanvas).ChangeStyle(WizardButtonStyles.RightRounded))
                            {
                                UpdateButtonLayout();
                                return;
                            }
                        }
                        else
                        {
                            correctLeftBy += 2.0;
                            filled = true;
                            if ((element as WizardButtonCanvas).ChangeStyle(WizardButtonStyles.LeftRounded))
                            {
                                UpdateButtonLayout();
                                return;
                            }
                        }

                    }
                    else if (buttonCount > 2)
                    {
                        if (filled)
                        {
                            if (count < buttonCount)
                            {
                                if ((element as WizardButtonCanvas).ChangeStyle(WizardButtonStyles.NoRounds))
                                {
                                    UpdateButtonLayout();
                                    return;
                                }
                            }
                            else
                            {
                                correctLeftBy += 2.0;
                                if ((element as WizardButtonCanvas).ChangeStyle(WizardButtonStyles.RightRounded))
                                {
                                    UpdateButtonLayout();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            correctLeftBy += 2.0;
                            filled = true;
                            if ((element as WizardButtonCanvas).ChangeStyle(WizardButtonStyles.LeftRounded))
                            {
                                UpdateButtonLayout();
                                return;
                            }
                        }
                    }
                }
            }
            // Each rounded outer end adds 2, so with two or more buttons the group moves right by
            // 4 pixels. Example: lefts 137, 228 and 319 become 141, 232 and 323.
            if (correctLeftBy > 0)
            {
                foreach (FrameworkElement element in sortedButtonList)
                {
                    if (element is WizardButtonCanvas)
                    {
                        Canvas.SetLeft(element, Canvas.GetLeft(element) + correctLeftBy);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if on last enabled page
        /// </summary>
        /// <returns>True if on last page</returns>
        private bool IsOnLastEnabledPage()
        {
            // index holds the current page's position and is reset to -1 whenever an enabled page
            // follows it. Example: with pages A, B, C and B current, a disabled C gives true and
            // an enabled C gives false. A current page that is not in _pages gives false, and so
            // does a dialog without standard behaviour.
            if (_useStandardWizardFunctionality == false)
                return false;

            int index = -1;
            int counter = -1;
            foreach (IWizardPage page in _pages)
            {
                counter++;
                if (page == CurrentPage)
                    index = counter;
                else if (index > -1 && page != CurrentPage && page.Enabled)
                    index = -1;
            }

            if (index == -1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Rebuilds the button set from scratch. A single-page wizard gets OK and Cancel; a longer
        /// one gets Back, then Next or Finish, then Cancel. An empty page array leaves the buttons
        /// unchanged.
        /// </summary>
        private void UpdateStandardWizardButtons()
        {
            if (_useStandardWizardFunctionality)
            {
                if (_pages.Length == 1)
                {
                    this.HideButton(ModalWindowButtonTypes.No);
                    this.HideButton(ModalWindowButtonTypes.Yes);
                    this.HideButton(ModalWindowButtonTypes.Back);

                    this.ShowButton(ModalWindowButtonTypes.OK);
                    this.ShowButton(ModalWindowButtonTypes.Cancel);
                    this.HideButton(ModalWindowButtonTypes.Done);
                    this.HideButton(ModalWindowButtonTypes.Finish);
                    this.HideButton(ModalWindowButtonTypes.Next);
                    this.HideButton(ModalWindowButtonTypes.Previous);

                    this.HideButton(ModalWindowButtonTypes.Reset);
                    this.HideButton(ModalWindowButtonTypes.Retry);
                }
                else if (_pages.Length != 0)
                {
                    this.HideButton(ModalWindowButtonTypes.No);
                    this.HideButton(ModalWindowButtonTypes.Yes);
                    this.ShowButton(ModalWindowButtonTypes.Back);
                    this.HideButton(ModalWindowButtonTypes.Done);
                    this.HideButton(ModalWindowButtonTypes.Finish);
                    this.HideButton(ModalWindowButtonTypes.Next);

                    this.HideButton(ModalWindowButtonTypes.OK);
                    this.HideButton(ModalWindowButtonTypes.Previous);

                    this.HideButton(ModalWindowButtonTypes.Reset);
                    this.HideButton(ModalWindowButtonTypes.Retry);
                    
                    // Back appears on every page of a multi-page wizard, but is enabled only away
                    // from the first page.
                    this._buttonBack.IsEnabled = false;
                    if (_currentPage != _pages[0])
                    {
                        this._buttonBack.IsEnabled = true;
                    }

                    // && binds tighter than ||, so Next appears when the page is neither the last
                    // nor the last enabled, or whenever _finishWizard is false. The next test then
                    // swaps in Finish on the last page, on the last enabled page, or when
                    // _finishWizard is set. Net effect: Finish in those cases and Next everywhere
                    // else.
                    if (_currentPage != _pages[_pages.Length - 1] && !IsOnLastEnabledPage() || !_finishWizard)
                    {
                        this.HideButton(ModalWindowButtonTypes.Finish);
                        this.ShowButton(ModalWindowButtonTypes.Next);
                    }

                    if (_currentPage == _pages[_pages.Length - 1] || IsOnLastEnabledPage() || _finishWizard)
                    {
                        this.HideButton(ModalWindowButtonTypes.Next);
                        this.ShowButton(ModalWindowButtonTypes.Finish);
                    }
                    // Cancel is shown last, and its ShowButton call runs the final layout pass.
                    this.ShowButton(ModalWindowButtonTypes.Cancel);
                }
            }
        }
        public void Show()
        {
            // Runs once per instance: it raises WindowShowed, activates the current page in
            // standard mode, starts the tab-stop check, then blocks in ShowDialog until the window
            // closes. Exceptions, including any from ShowDialog, are shown through
            // Utilities.DisplayError instead of being thrown.
            try
            {
                if (_isVisible == false)
                {
                    _isVisible = true;

                    _window.ShowInTaskbar = false;
                    if (WindowShowed != null)
                        this.WindowShowed(this, EventArgs.Empty);

                    if(CurrentPage != null && _useStandardWizardFunctionality)
                        CurrentPage.Activate();

                    WizardHost.StartCheckingTabstops(_currentPageContainer, _host);
                    
                    _window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }


        /// <summary>
        /// Returns true if the window was shown in a non-modal state, false if it was not shown in a non-modal state.
        /// </summary>
        public bool IsVisible
        {
            // Becomes true when Show starts, and Close does not reset it.
            get
            {
                return _isVisible;
            }
        }
        public object Content
        {
            // The element currently hosted: the constructor's content, or the current page after
            // navigation.
            get
            {
                return _content;
            }
        }
        public string Header
        {
            // Reads and writes Caption directly, whereas SetTitle goes through UpdateText.
            get
            {
                return _header.Caption;
            }
            set
            {
                _header.Caption = value;
            }
        }

        public void Close()
        {
            // Closes and commits any open transaction.
            Close(true);
        }

        /// <summary>
        /// Closing sequence: raise BeforeClosed, hide popups, hand the context browser back to the
        /// owner, settle the transaction, close the Window, raise WindowClosed, focus the WPF
        /// owner. Any exception is displayed and swallowed, so the steps after the failing one are
        /// skipped.
        /// </summary>
        public void Close(bool commitTransaction)
        {
            // Cleared first, so the Closing handler does not veto this close.
            this._isClosedByAltF4 = false;
            try
            {
                if (this.BeforeClosed != null)
                {
                    this.BeforeClosed(this, EventArgs.Empty);
                }

                this.HideAllK2Errors();

                // Loaded gave the browser this window as its parent; it gets the owner's handle
                // back before this window goes away.
                if (_objectBrowser != null)
                {
                    if (_parentWindow != null)
                    {
                        WindowInteropHelper parentWindowInterop = new WindowInteropHelper(_parentWindow);
                        _objectBrowser.SetParentWindowHandle(parentWindowInterop.Handle);
                    }
                    else if (_parentWindowHandle != IntPtr.Zero)
                    {
                        _objectBrowser.SetParentWindowHandle(_parentWindowHandle);
                    }
                }

                // Commits for OK, Yes, Finish, Reset and Close(); cancels for No, Cancel and the
                // close glyph. The field is set to null, so the Closed handler finds nothing left
                // to cancel.
                if (_currentTransaction != null)
                {
                    if (commitTransaction)
                    {
                        _currentTransaction.Commit();
                        _currentTransaction = null;
                    }
                    else
                    {
                        _currentTransaction.Cancel();
                        _currentTransaction = null;
                    }
                }

                _window.Close();

                if (this.WindowClosed != null)
                {
                    this.WindowClosed(this, EventArgs.Empty);
                }
                if (_parentWindow != null)
                {
                    _parentWindow.Focus();
                }
                
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        public bool IsDefaultButtonBehaviourEnabled
        {
            get
            {
                return _isDefaultButtonBehaviourEnabled;
            }
            set
            {
                _isDefaultButtonBehaviourEnabled = value;
            }
        }


        #region IDisposable Members

        ~ModalWindow()
        {
            // Calls Dispose(false), which skips detaching handlers and disposing members and only
            // clears fields.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from running Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, event handlers are detached and the buttons still referenced, the
        /// timer and the context browser are disposed. In both cases the fields and event delegates
        /// are set to null, so after Dispose the instance cannot be shown or closed again.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release all eventhandlers, so that the garbage collector can collect the window
                if (_window != null)
                {
                    // Each -= with a new delegate removes the matching handler, because delegates
                    // to the same method on the same target compare equal.
                    _window.MouseMove -= new MouseEventHandler(_window_MouseMove);
                    _window.MouseLeftButtonUp -= new MouseButtonEventHandler(_window_MouseLeftButtonUp);
                    _window.Loaded -= new RoutedEventHandler(_window_Loaded);
                    _window.LocationChanged -= new EventHandler(_window_LocationChanged);
                    _window.StateChanged -= new EventHandler(_window_StateChanged);
                    _window.Closed -= new EventHandler(_window_Closed);
                    _window.Deactivated -= new EventHandler(_window_Deactivated);
                    _window.Activated -= new EventHandler(_window_Activated);
                    _window.PreviewKeyDown -= new KeyEventHandler(_window_PreviewKeyUp);
                    _window.Closing -= new System.ComponentModel.CancelEventHandler(_window_Closing);
                }
                if (_infoButton != null)
                {
                    _infoButton.MouseEnter -= new MouseEventHandler(_infoButton_MouseEnter);
                    _infoButton.MouseLeave -= new MouseEventHandler(_infoButton_MouseLeave);
                    _infoButton.MouseLeftButtonUp -= new MouseButtonEventHandler(_infoButton_MouseLeftButtonUp);
                }
                if (_header != null)
                {
                    _header.MouseLeftButtonDown -= new MouseButtonEventHandler(borderCaption_MouseLeftButtonDown);
                }
                if (_closeButton != null)
                {
                    _closeButton.MouseLeftButtonUp -= new MouseButtonEventHandler(_closeButton_MouseLeftButtonUp);
                }
                if (_borderCaption != null)
                {
                    _borderCaption.MouseLeftButtonDown -= new MouseButtonEventHandler(borderCaption_MouseLeftButtonDown);
                }
                if (_resizeCanvas != null)
                {
                    _resizeCanvas.MouseLeftButtonDown -= new MouseButtonEventHandler(_resizeCanvas_MouseLeftButtonDown);
                }

                if (_buttonOK != null)
                {
                    _buttonOK.Click -= new RoutedEventHandler(_buttonOK_Click);
                    _buttonOK.Dispose();
                }
                if (_buttonCancel != null)
                {
                    _buttonCancel.Click -= new RoutedEventHandler(_buttonCancel_Click);
                    _buttonCancel.Dispose();
                }
                if (_buttonFinish != null)
                {
                    _buttonFinish.Click -= new RoutedEventHandler(_buttonFinish_Click);
                    _buttonFinish.Dispose();
                }
                if (_buttonDone != null)
                {
                    _buttonDone.Click -= new RoutedEventHandler(_buttonDone_Click);
                    _buttonDone.Dispose();
                }
                if (_buttonNext != null)
                {
                    _buttonNext.Click -= new RoutedEventHandler(_buttonNext_Click);
                    _buttonNext.Dispose();
                }
                if (_buttonBack != null)
                {
                    _buttonBack.Click -= new RoutedEventHandler(_buttonBack_Click);
                    _buttonBack.Dispose();
                }
                if (_buttonYes != null)
                {
                    _buttonYes.Click -= new RoutedEventHandler(_buttonYES_Click);
                    _buttonYes.Dispose();
                }
                if (_buttonNo != null)
                {
                    _buttonNo.Click -= new RoutedEventHandler(_buttonNo_Click);
                    _buttonNo.Dispose();
                }
                if (_buttonReset != null)
                {
                    _buttonReset.Click -= new RoutedEventHandler(_buttonReset_Click);
                    _buttonReset.Dispose();
                }
                if (_buttonRetry != null)
                {
                    _buttonRetry.Click -= new RoutedEventHandler(_buttonRetry_Click);
                    _buttonRetry.Dispose();
                }
                if (_timer != null)
                {
                    _timer.Tick -= new EventHandler(_timer_Tick);
                    _timer.Dispose();
                }
                if (_k2errList != null)
                {
                    _k2errList.Clear();
                }
                if (_objectBrowser != null)
                {
                    (_objectBrowser as IDisposable).Dispose();
                }

            }
            // These resets run both for Dispose and for the finalizer.
            _timer = null;
            _k2errList = null;

            _objectBrowserContainer = null;
            _objectBrowserRect = null;
            _currentPageContainer = null;
            _currentPageBorder = null;
            _objectBrowser = null;

            // Dialog Result
            _dialogResult = null;

            _infoButtonNormalState = null;
            _infoButtonHighlightedState = null;
            _infoButton = null;

            _myWindowHandle = IntPtr.Zero;

            WindowClosed = null;
            WindowShowed = null;
            WindowLoaded = null;
            BeforeClosed = null;
            CurrentPageChanged = null;
            OKClicked = null;
            YesClicked = null;
            NoClicked = null;
            CancelClicked = null;
            FinishClicked = null;
            DoneClicked = null;
            NextClicked = null;
            BackClicked = null;
            ResetClicked = null;
            RetryClicked = null;
            _currentTransaction = null;

            _window = null;
            _parentWindow = null;
            _helpservice = null;

            _borderCaption = null;
            _header = null;
            _pages = null;
            _currentPage = null;
            _buttonArea = null;
            _rectBorder = null;
            
            _closeButton = null;

            _resizeCanvas = null;
            _content = null;
        }

        #endregion

        #region K2Errors
        void ShowAllK2Errors()
        {
            // Shows again only the popups whose ShowState is set. It runs when the window is
            // activated.
            if (_k2errList.Count > 0)
            {
                foreach (K2Error item in _k2errList)
                {
                    if (item.ShowState)
                    {
                        item.Show();
                    }
                }
            }
        }
        void HideAllK2Errors()
        {
            // Hides every listed popup. It runs on deactivation, window state changes, moves, Back
            // and Next page changes, and Close.
            if (_k2errList.Count > 0)
            {
                foreach (K2Error item in _k2errList)
                {
                    item.Hide();
                }
            }
        }

        /// <summary>
        /// Hides a K2Error window which is appliedto a certain FrameworkElement
        /// </summary>
        /// <param name="applyToControl"></param>
        public void HideK2Error(object applyToControl)
        {
            // Closes the first popup whose PlacementControl is the same object. Its entry stays in
            // _k2errList, so HasK2Error still reports it and ShowK2Error finds it again.
            foreach (K2Error item in _k2errList)
            {
                if (item.PlacementControl == applyToControl)
                {
                    item.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Shows an existing K2Error window, or creates a new K2Error window which will be applied over the specified control
        /// </summary>
        /// <param name="applyToControl"></param>
        /// <param name="ErrorMessage"></param>
        public void ShowK2Error(object applyToControl, string ErrorMessage)
        {
            // Finds an existing popup for the control by reference and updates its text; otherwise
            // it creates one over the control, cast to Control, and lists it. This overload always
            // uses the header Error.
            bool errorFound = false;
            foreach (K2Error item in _k2errList)
            {
                if (item.PlacementControl == applyToControl)
                {
                    item.ErrorMessage = ErrorMessage;
                    item.Header = "Error";
                    item.Show();
                    errorFound = true;
                    break;
                }
            }
            if (!errorFound)
            {
                K2Error k2error = new K2Error(applyToControl as System.Windows.Controls.Control);
                k2error.ErrorMessage = ErrorMessage;
                k2error.Header = "Error";
                k2error.Show();
                _k2errList.Add(k2error);
            }
        }
        /// <summary>
        /// Shows an existing K2Error window, or creates a new K2Error window which will be applied over the specified control
        /// </summary>
        /// <param name="applyToControl"></param>
        /// <param name="ErrorMessage"></param>
        public void ShowK2Error(object applyToControl, string ErrorMessage, string Title)
        {
            // Same as the overload above, but with a header supplied by the caller.
            bool errorFound = false;
            foreach (K2Error item in _k2errList)
            {
                if (item.PlacementControl == applyToControl)
                {
                    item.ErrorMessage = ErrorMessage;
                    item.Header = Title;
                    item.Show();
                    errorFound = true;
                    break;
                }
            }
            if (!errorFound)
            {
                K2Error k2error = new K2Error(applyToControl as System.Windows.Controls.Control);
                k2error.ErrorMessage = ErrorMessage;
                k2error.Header = Title;
                k2error.Show();
                _k2errList.Add(k2error);
            }
        }
        /// <summary>
        /// Returns true if the modal window is currently showing a K2Error for the provided control
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool HasK2Error(object control)
        {
            // True when any listed popup targets the control, whether it is shown, hidden or
            // closed.
            foreach (K2Error item in _k2errList)
            {
                if (item.PlacementControl == control)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        void _timer_Tick(object sender, EventArgs e)
        {
            // Fires once after a move. With both deltas zero, each popup is shown or hidden
            // according to its ShowState, and then the timer stops until the next LocationChanged.
            if (_deltaX == 0 && _deltaY == 0)
            {
                foreach (K2Error item in _k2errList)
                {
                    if (item.ShowState)
                    {
                        item.Show();
                    }
                    else
                    {
                        item.Hide();
                    }
                }
            }
            _timer.Stop();
        }

        #region WindowEvents
        void _window_Activated(object sender, EventArgs e)
        {
            // Activation brings back the popups marked to show, and deactivation hides them all.
            this.ShowAllK2Errors();
        }
        void _window_Deactivated(object sender, EventArgs e)
        {
            this.HideAllK2Errors();
        }

        /// <summary>
        /// Runs after every close. A transaction still set here means the window closed without
        /// Close, so it is cancelled; one that is set but already cancelled raises an exception.
        /// The owner is then reactivated, either as a WPF window or through its native handle.
        /// </summary>
        void _window_Closed(object sender, EventArgs e)
        {
            if (_currentTransaction != null)
            {
                if (!_currentTransaction.Canceled)
                {
                    _currentTransaction.Cancel();
                }
                else
                {
                    throw new Exception("Invalid transaction exists in ModalWindow (_window_Closed())");
                }
            }

            this.HideAllK2Errors();
            if (_parentWindow != null)
            {
                _parentWindow.Activate();
            }
            else
            {
                if (_parentWindowHandle != System.IntPtr.Zero)
                {
                    CommonMethods.BringWindowToTop(_parentWindowHandle);
                }
            }
        }

        void _window_StateChanged(object sender, EventArgs e)
        {
            this.HideAllK2Errors();
        }

        /// <summary>
        /// Ignored before Loaded. After that, every move hides the popups and starts the timer that
        /// restores them.
        /// </summary>
        void _window_LocationChanged(object sender, EventArgs e)
        {
            if (_hasLoaded)
            {
                this.HideAllK2Errors();

                _timer.Start();
            }
        }

        void _window_Loaded(object sender, RoutedEventArgs e)
        {
            // First Loaded only: stores the native handle and position, moves the context browser
            // under this window, then raises WindowLoaded.
            if (!_hasLoaded)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(_window);
                _myWindowHandle = windowInteropHelper.Handle;
                _windowLeft = _window.Left;
                _windowTop = _window.Top;

                if (_objectBrowser != null)
                {
                    _previousObjectBrowserWindowHandle = _objectBrowser.WindowHandle;
                    _objectBrowser.SetParentWindowHandle(windowInteropHelper.Handle);
                }

                _hasLoaded = true;                

                if (this.WindowLoaded != null)
                {
                    WindowLoaded(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        public void InvokeButtonClick(ModalWindowButtonTypes buttonType)
        {
            // Runs a button's handler as if it were clicked, so events, validation and closing
            // follow the normal path. Asking for a button that is not shown throws
            // InvalidOperationException. Previous maps to Back, and types without a case, such as
            // Retry and None, do nothing.
            switch (buttonType)
            {
                case ModalWindowButtonTypes.Back:
                    if (this._buttonBack != null) this._buttonBack_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.Cancel:
                    if (this._buttonCancel != null) this._buttonCancel_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.No:
                    if (this._buttonNo != null) this._buttonNo_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.Done:
                    if (this._buttonDone != null) this._buttonDone_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.Finish:
                    if (this._buttonFinish != null) this._buttonFinish_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.Next:
                    if (this._buttonNext != null) this._buttonNext_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.OK:
                    if (this._buttonOK != null) this._buttonOK_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.Yes:
                    if (this._buttonYes != null) this._buttonYES_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.Previous:
                    if (this._buttonBack != null) this._buttonBack_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                case ModalWindowButtonTypes.Reset:
                    if (this._buttonReset != null) this._buttonReset_Click(this, EventArgs.Empty);
                    else throw new InvalidOperationException(Resources.ModalWindowUnableToInvokeButtonClick);
                    break;
                default:
                    break;
            }
        }

        public ModalWindowButtonTypes MostRecentButtonClicked
        {
            // ShowMessage reads this in its WindowClosed handler to find the button that ended the
            // dialog.
            get { return _mostRecentButtonPressed; }
        }

        /// <summary>
        /// Holds the dialog results after closing the window
        /// </summary>
        public object DialogResult
        {
            // Plain storage for callers. Within this class only Dispose touches it, clearing it.
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
            }
        }

        #region 'Show Message' windows
        public void EnabledUndoTransaction(IServiceProvider provider)
        {
            // Opens a designer transaction through the provider's IDesignerHost, so changes made
            // while the dialog is open can be committed or cancelled together on close. Without an
            // IDesignerHost nothing is opened.
            IDesignerHost designerHost = (IDesignerHost)provider.GetService(typeof(IDesignerHost));
            if (designerHost != null)
            {
                _currentTransaction = designerHost.CreateTransaction(WizardHostResources.UndoMessage_DialogChanges);
            }
        }
        // Wrapper methods
        /// <summary>
        /// Show a message window with an error, warning or information image and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Predefined images for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parentWindow, string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            // Every public ShowMessage overload forwards to the private eight-argument
            // ShowMessage. The unused owner becomes null or IntPtr.Zero, the icon becomes None or
            // null, and a missing additionalInfo becomes an empty string.
            return ModalWindow.ShowMessage(parentWindow, System.IntPtr.Zero, ModalWindowIconTypes.None, null, title, message, "", buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error, warning or information image and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Predefined images for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            // With no owner, the handle is IntPtr.Zero and the dialog's owner falls back to
            // KPREditor.ParentWindowHandle.
            return ModalWindow.ShowMessage(System.IntPtr.Zero, title, message, buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error, warning or information image and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Predefined images for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(null, parentWindowHandle, ModalWindowIconTypes.None, null, title, message, "", buttonTypes);
        }


        /// <summary>
        /// Show a message window with an error, warning or information image and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Predefined images for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(ModalWindowIconTypes icon, string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(System.IntPtr.Zero, icon, title, message, buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error, warning or information image and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Predefined images for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            // A predefined icon type loads its XAML icon; None shows no icon.
            return ModalWindow.ShowMessage(null, parentWindowHandle, icon, null, title, message, "", buttonTypes);
        }

        /// <summary>
        /// Show a message window with an error/warning/information image or with a custom provided icon, title and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Custom icon for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(System.IntPtr parentWindowHandle, Image icon, string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            // Passes type None, so the custom Image is the one drawn; a null Image shows no icon.
            return ModalWindow.ShowMessage(null, parentWindowHandle, ModalWindowIconTypes.None, icon, title, message, "", buttonTypes);
        }


        /// <summary>
        /// Show a message window with an error/warning/information image or with a custom provided icon, title and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Custom icon for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parentWindow, Image icon, string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(parentWindow, System.IntPtr.Zero, ModalWindowIconTypes.None, icon, title, message, "", buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error/warning/information image or with a custom provided icon, title and the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="icon">Custom icon for use with error messages - </param>
        /// <param name="message"></param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parentWindow, ModalWindowIconTypes icon, string title, string message, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(parentWindow, System.IntPtr.Zero, icon, null, title, message, "", buttonTypes);
        }

        /// <summary>
        /// Show a message window with the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="message"></param>
        /// <param name="additionalInfo">Additional error information displayed to the user in a compressed format</param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parentWindow, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            // A non-empty additionalInfo adds a View details link that opens the text in a second
            // message.
            return ModalWindow.ShowMessage(parentWindow, System.IntPtr.Zero, ModalWindowIconTypes.None, null, title, message, additionalInfo, buttonTypes);
        }
        /// <summary>
        /// Show a message window with the specified buttons
        /// </summary>
        /// <param name="title">The title of the message window</param>
        /// <param name="message"></param>
        /// <param name="additionalInfo">Additional error information displayed to the user in a compressed format</param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(null, parentWindowHandle, ModalWindowIconTypes.None, null, title, message, additionalInfo, buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error window/warning or information image and the specified buttons
        /// </summary>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <param name="additionalInfo">Additional error information displayed to the user in a compressed format</param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(ModalWindowIconTypes icon, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(System.IntPtr.Zero, icon, title, message, additionalInfo, buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error window/warning or information image and the specified buttons
        /// </summary>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <param name="additionalInfo">Additional error information displayed to the user in a compressed format</param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(null, parentWindowHandle, icon, null, title, message, additionalInfo, buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error window/warning or information image and the specified buttons
        /// </summary>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <param name="additionalInfo">Additional error information displayed to the user in a compressed format</param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, Image icon, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(null, parentWindowHandle, ModalWindowIconTypes.None, icon, title, message, additionalInfo, buttonTypes);
        }

        /// <summary>
        /// Show a message window with an error/warning/information image or with a custom provided icon, title and the specified buttons
        /// </summary>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <param name="additionalInfo">Additional error information displayed to the user in a compressed format</param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parentWindow, Image icon, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(parentWindow, System.IntPtr.Zero, ModalWindowIconTypes.None, icon, title, message, additionalInfo, buttonTypes);
        }
        /// <summary>
        /// Show a message window with an error/warning/information image or with a custom provided icon, title and the specified buttons
        /// </summary>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <param name="additionalInfo">Additional error information displayed to the user in a compressed format</param>
        /// <param name="buttonTypes"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parentWindow, ModalWindowIconTypes icon, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            return ModalWindow.ShowMessage(parentWindow, System.IntPtr.Zero, icon, null, title, message, additionalInfo, buttonTypes);
        }

        #region Internal code of the Message window
        private sealed class MessageState
        {
            /// <summary>
            /// Holds the values shared by ShowMessage and its lambdas: the result written on close,
            /// and the details link with its text.
            /// </summary>
            public SourceCode.Framework.ModalWindowButtonTypes result;
            public System.Windows.Controls.TextBlock additionalLabel;
            public string additionalInfo;
        }

        private static FrameworkElement GetModalWindowIcon(ModalWindowIconTypes iconType)
        {
            // Loads the XAML icon for a predefined type. None, or any other value, returns null.
            FrameworkElement icon = null;
            switch (iconType)
            {
                case ModalWindowIconTypes.Error:
                    icon = KPREditorsContainer.GetXAMLObject(WizardHostResources.Error);                    
                    break;
                case ModalWindowIconTypes.Information:
                    icon = KPREditorsContainer.GetXAMLObject(WizardHostResources.Information);
                    break;
                case ModalWindowIconTypes.Warning:
                    icon = KPREditorsContainer.GetXAMLObject(WizardHostResources.Warning);
                    break;
                case ModalWindowIconTypes.Question:
                    icon = KPREditorsContainer.GetXAMLObject(WizardHostResources.Question);
                    break;
                case ModalWindowIconTypes.None:
                    break;
            }
            return icon;
        }

        /// <summary>
        /// Processes all UI messages currently in the message queue.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents(System.Windows.Threading.Dispatcher dispatcher)
        {
            // Create new nested message loop.
            System.Windows.Threading.DispatcherFrame nestedFrame = new System.Windows.Threading.DispatcherFrame();

            // Dispatch a callback to the current message queue, when getting called,
            // this callback will end the nested message loop.
            // note that the priority of this callback should be lower than the that of UI event messages.
            dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(DoEventsExitFrame),
                nestedFrame);

            // pump the nested message loop, the nested message loop will
            // immediately process the messages left inside the message queue.
            System.Windows.Threading.Dispatcher.PushFrame(nestedFrame);
        }

        // Stops the passed frame from executing.
        // Executing = false will cause the message dispatcher to stop.
        private static object DoEventsExitFrame(object f)
        {
            ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
            return null;
        }

        private static ModalWindowButtonTypes ShowMessage(Window parentWindow, IntPtr parentWindowHandle, ModalWindowIconTypes iconType, Image icon, string title, string message, string additionalInfo, params ModalWindowButtonTypes[] buttonTypes)
        {
            // Builds a message dialog on a content-mode ModalWindow, shows it modally and returns
            // the button that closed it. It returns Cancel when the dialog closed without
            // WindowClosed firing.
            MessageState messageState = new MessageState();
            messageState.additionalInfo = additionalInfo;
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // Pending UI messages are processed before the dialog is built, and again after it
            // closes.
            DoEvents(dispatcher);

            Canvas borderStackPanel = new Canvas();
            
            // A read-only TextBox with no border shows the text, and unlike a TextBlock it lets
            // the user select it.
            TextBox messageText = new TextBox();
            messageText.FontFamily = new System.Windows.Media.FontFamily("Arial");
            messageText.Background = System.Windows.Media.Brushes.Transparent;
            messageText.BorderBrush = null;
            messageText.IsReadOnly = true;
            messageText.FontSize = 12;

            messageText.Text = message;
            Canvas.SetLeft(messageText, 5);
            Canvas.SetTop(messageText, 5);
            borderStackPanel.Children.Add(messageText);
                        
            messageState.additionalLabel = null;
            // The link is created only for non-empty details, and its presence adds 20 to the
            // heights computed below.
            if (!string.IsNullOrEmpty(messageState.additionalInfo))
            {
                messageState.additionalLabel = new TextBlock();
                messageState.additionalLabel.FontFamily = new System.Windows.Media.FontFamily("Arial");
                messageState.additionalLabel.Background = System.Windows.Media.Brushes.Transparent;
                messageState.additionalLabel.FontSize = 10;
                messageState.additionalLabel.Text = WizardHostResources.Label_ViewDetails;
                messageState.additionalLabel.Cursor = Cursors.Hand;
                messageState.additionalLabel.TextDecorations.Add(new TextDecoration(TextDecorationLocation.Underline, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1), 0, TextDecorationUnit.Pixel, TextDecorationUnit.Pixel));
                borderStackPanel.Children.Add(messageState.additionalLabel);
            }

            double add = 0.0;
            double minHeightIcon = 0;
            Image image = null;
            bool hasIconInFront = false;

            // A predefined icon type wins over a custom Image, which is used only with type None.
            // add is the icon width plus 10 and moves the text right by add minus 5, so a 32-wide
            // icon moves the text from 5 to 42.
            if (iconType != ModalWindowIconTypes.None || icon != null)
            {
                switch (iconType)
                {
                    case ModalWindowIconTypes.Error:
                    case ModalWindowIconTypes.Information:
                    case ModalWindowIconTypes.Warning:
                    case ModalWindowIconTypes.Question:
                        FrameworkElement predefinedIcon = GetModalWindowIcon(iconType);

                        borderStackPanel.Children.Add(predefinedIcon);
                        add = predefinedIcon.Width + 10;
                        minHeightIcon = predefinedIcon.Height;
                        hasIconInFront = true;
                        Canvas.SetLeft(predefinedIcon, 5);
                        Canvas.SetTop(predefinedIcon, 5);
                        break;
                    case ModalWindowIconTypes.None:
                        image = icon;
                        add = image.Source.Width + 10;
                        minHeightIcon = image.Source.Height;
                        borderStackPanel.Children.Add(image);
                        hasIconInFront = true;
                        Canvas.SetLeft(image, 5);
                        Canvas.SetTop(image, 5);
                        break;
                }
            }

            if (hasIconInFront)
            {
                Canvas.SetLeft(messageText, Canvas.GetLeft(messageText) + (add - 5));
            }

            // FormattedText measures the message in the TextBox's font so the panel can be sized
            // before layout runs.
            FormattedText txt = new FormattedText(message, System.Globalization.CultureInfo.CurrentCulture, messageText.FlowDirection, (new Typeface(messageText.FontFamily, messageText.FontStyle, messageText.FontWeight, messageText.FontStretch)), messageText.FontSize, messageText.Foreground);
            ScrollViewer scrollView = new ScrollViewer();

            scrollView.Content = borderStackPanel;
            scrollView.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            scrollView.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;

            // When the measured width plus 15 is at most 200, the panel is 200 wide. Below 360 it
            // is the text width plus 20. From 360 on, the text wraps at 360, the panel is 400 wide
            // and a vertical scroll bar may appear. Each case adds the icon's add. Example: a 250
            // by 15 message without icon or details gives a 270 by 48 panel.
            if ((txt.Width + 15) > 200)
            {
                if (txt.Width < 360)
                {
                    borderStackPanel.Width = (txt.Width + 20) + add;
                    borderStackPanel.Height = txt.Height + 33 + (string.IsNullOrEmpty(messageState.additionalInfo) ? 0 : 20);

                }
                else
                {
                    // Setting MaxTextWidth makes txt.Height report the wrapped height.
                    txt.MaxTextWidth = 360;
                    borderStackPanel.Width = 400 + add;
                    messageText.MaxWidth = 360;
                    messageText.TextWrapping = TextWrapping.Wrap;
                    borderStackPanel.Height = txt.Height + 33 + (string.IsNullOrEmpty(messageState.additionalInfo) ? 0 : 20);
                    scrollView.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                }
            }
            else
            {
                borderStackPanel.Width = 200 + add;
                borderStackPanel.Height = txt.Height + 33 + (string.IsNullOrEmpty(messageState.additionalInfo) ? 0 : 20);
            }

            // The panel is at least 13 taller than the icon, so a 32-high icon gives 45.
            if (borderStackPanel.Height < minHeightIcon + 13)
            {
                borderStackPanel.Height = minHeightIcon + 13;
            }

            // The visible height is capped at 500, or 520 with a details link, and taller content
            // scrolls.
            if (borderStackPanel.Height > (500 + (string.IsNullOrEmpty(messageState.additionalInfo) ? 0 : 20)))
            {
                scrollView.Height = 500 + (string.IsNullOrEmpty(messageState.additionalInfo) ? 0 : 20);
            }
            else
            {
                scrollView.Height = borderStackPanel.Height;
            }
            scrollView.Width = borderStackPanel.Width;

            if (messageState.additionalLabel != null)
            {
                // The link sits 25 above the panel's bottom and 20 from its right edge, using the
                // link's own measured width.
                Canvas.SetTop(messageState.additionalLabel, borderStackPanel.Height - 25);
                txt = new FormattedText(WizardHostResources.Label_ViewDetails, System.Globalization.CultureInfo.CurrentCulture, messageState.additionalLabel.FlowDirection, (new Typeface(messageState.additionalLabel.FontFamily, messageState.additionalLabel.FontStyle, messageState.additionalLabel.FontWeight, messageState.additionalLabel.FontStretch)), messageState.additionalLabel.FontSize, messageState.additionalLabel.Foreground);
                Canvas.SetLeft(messageState.additionalLabel, borderStackPanel.Width - txt.Width - 20);
            }

            Canvas test = new Canvas();
            test.Children.Add(scrollView);

            // Default result for a dialog that closes without going through Close, for example by
            // Alt+F4 with a lone OK button.
            messageState.result = ModalWindowButtonTypes.Cancel;

            IModalWindow sm1;
            if (parentWindow != null)
            {
                // showWindow is false, so buttons, title and handlers can be set before Show
                // blocks.
                sm1 = ModalWindow.ShowModalWindow(parentWindow, test, new Size(scrollView.Width, scrollView.Height), false);
            }
            else
            {
                sm1 = ModalWindow.ShowModalWindow(parentWindowHandle, test, new Size(scrollView.Width, scrollView.Height), false);
            }
            ModalWindow smwin1 = (sm1 as ModalWindow);

            try
            {                
                // Content dialogs have no button strip, so it is created here, growing the window
                // by 35, and then each requested button is shown. With no button types, the dialog
                // has only the close glyph.
                smwin1.CreateButtonArea(true);                
                foreach (ModalWindowButtonTypes type in buttonTypes)
                {
                    smwin1.ShowButton(type);
                }
                // Close raises WindowClosed, which copies the last clicked button into the shared
                // state. The close glyph counts as No or Cancel.
                smwin1.WindowClosed += (s, mx) =>
                {
                    messageState.result = sm1.MostRecentButtonClicked;
                };
                smwin1.SetTitle(title);
                smwin1.HideContentBorder();
                bool hasSetParent = false;
                // The link handler is attached on the first WindowShowed only. Clicking the link
                // opens a nested OK message owned by this dialog's handle.
                smwin1.WindowShowed += (s, se) =>
                {
                    if (!hasSetParent)
                    {
                        hasSetParent = true;
                        if (messageState.additionalLabel != null)
                        {
                            (messageState.additionalLabel as TextBlock).MouseLeftButtonUp += (i, j) =>
                            {
                                ModalWindow.ShowMessage(sm1.WindowHandle, WizardHostResources.Label_ViewDetails, messageState.additionalInfo, ModalWindowButtonTypes.OK);
                            };
                        }
                    }
                };
                smwin1.SetDefaultButtonFocus();
                // Show blocks in ShowDialog. The finally block disposes the window after it
                // closes, or if setup throws.
                smwin1.Show();
            }
            finally
            {
                if (smwin1 != null)
                {
                    (smwin1 as IDisposable).Dispose();
                }
            }

            DoEvents(dispatcher);

            return messageState.result;
        }
        #endregion
        #endregion
        internal void SetDefaultButtonFocus()
        {
            // Focuses Yes only when the strip has exactly two children and both Yes and No exist.
            // The strip's border rectangle counts as one of the children.
            if (_buttonArea.Children.Count == 2 && _buttonYes != null && _buttonNo != null)
            {
                _buttonYes.Focus();
            }
        }

        internal void HideContentBorder()
        {
            // Removes the grey page frame. ShowMessage uses this so the message has no inner
            // border.
            _currentPageContainer.Children.Remove(_currentPageBorder);
        }
        /// <summary>
        /// Changes the mouse cursor to the windows waiting symbol
        /// </summary>
        public void ChangeMouseCursorToWaiting()
        {
            // Captures the mouse so all mouse input goes to the window until ResetMouseCursor
            // releases it. Calls to the two methods should be paired.
            Mouse.Capture(this._window);
            _window.Cursor = Cursors.Wait;
        }
        /// <summary>
        /// Resets the mouse cursor to the windows default mouse cursor
        /// </summary>
        public void ResetMouseCursor()
        {
            Mouse.Capture(null);
            _window.Cursor = Cursors.Arrow;
        }
        public object AvalonWindowObject
        {
            // Exposes the underlying WPF Window, which is null after Dispose.
            get { return _window; }
        }

        #region Wizard Host Functionality

        public IWizardPage[] Pages
        {
            get
            {
                // Throws for content dialogs. Otherwise it returns the live array that InsertPage
                // and RemovePage replace.
                if (this._state != ModalWindowStates.MiniWizard)
                {
                    throw new Exception("Can not access the Pages collection if the modal window is not run as a miniwizard.");
                }
                return this._pages;
            }
        }
        public void InsertPage(int index, IWizardPage page)
        {
            if (this._state != ModalWindowStates.MiniWizard)
            {
                throw new Exception("Can not use the InsertPage method if the modal window is not run as a miniwizard.");
            }
            // The page goes before the item currently at index, or at the end when index equals
            // the length. Example: inserting P into A, B, C at 1 gives A, P, B, C, and at 3 gives
            // A, B, C, P. Any other index leaves the last slot null. The current page and buttons
            // are not changed.
            IWizardPage[] newPages = new IWizardPage[this._pages.GetLength(0) + 1];
            int newPagesIndex = 0;
            foreach (IWizardPage item in this._pages)
            {
                if (newPagesIndex == index)
                {
                    newPages[newPagesIndex] = page;
                    newPagesIndex++;
                }
                newPages[newPagesIndex] = item;
                newPagesIndex++;
            }
            if (newPagesIndex == index)
            {
                newPages[newPagesIndex] = page;
            }
            this._pages = newPages;
        }
        public void RemovePage(IWizardPage page)
        {
            if (this._state != ModalWindowStates.MiniWizard)
            {
                throw new Exception("Can not use the RemovePage method if the modal window is not run as a miniwizard.");
            }
            // The new array has one slot fewer, so page must occur in _pages exactly once; it is
            // matched by reference. Example: removing B from A, B, C gives A, C. The current page
            // and buttons are not changed.
            IWizardPage[] newPages = new IWizardPage[this._pages.GetLength(0) - 1];
            int newPagesIndex = 0;
            foreach (IWizardPage item in this._pages)
            {
                if (item != page)
                {
                    newPages[newPagesIndex] = item;
                    newPagesIndex++;
                }
            }
            this._pages = newPages;
        }

        public void SetWizardState(bool finished)
        {
            // true disables every page except the current one, recording each page's previous
            // flag, so the current page counts as the last enabled page and Finish appears. false
            // writes the recorded flags back. Back navigation then finds no enabled page either.
            _finishWizard = finished;
            if (_pageEnabledState == null)
                _pageEnabledState = new Dictionary<IWizardPage, bool>();

            if (finished)
            {
                _pageEnabledState.Clear();
                // The current page is matched with Equals and left untouched. A page that equals
                // it is not recorded, so the false branch does not change it.
                foreach (IWizardPage item in _pages)
                {
                    if (!item.Equals(CurrentPage))
                    {
                        _pageEnabledState.Add(item, item.Enabled);
                        item.Enabled = false;
                    }
                }
            }
            else
            {
                foreach (var item in _pageEnabledState)
                {
                    item.Key.Enabled = item.Value;
                }
            }
            UpdateStandardWizardButtons();
        }
        #endregion
    }
}
