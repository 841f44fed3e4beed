/*
 * A dialog window with a custom title bar, close glyph, content slot and OK/Cancel buttons that
 * reports user actions through events instead of closing itself. The title bar drags the window.
 * The close glyph hides the window after giving focus back to the parent. Enter and Escape raise
 * OkClick and CancelClick while EnableDefaultButtonAction is true. The parent may be a WPF Owner
 * or a native handle set through WindowHandle, and focus returns to whichever is present.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public partial class K2InputWindow : Window, IDisposable
    {
        /// <summary>
        /// Kept so Dispose can remove the listener registered on the Visibility property
        /// descriptor.
        /// </summary>
        private EventHandler _visibilityChangedEvent;
        /// <summary>
        /// Native parent window; used to give focus back only when no WPF Owner is set.
        /// </summary>
        private IntPtr _windowHandle;
        private bool _isDisposed;

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(System.Runtime.InteropServices.HandleRef hWnd);

        public event RoutedEventHandler OkClick;
        public event RoutedEventHandler CancelClick;
        public event RoutedEventHandler CloseClick;
        public event EventHandler VisibilityChanged;
        private bool _enableDefaultAction = true;

        public K2InputWindow()
        {
            InitializeComponent();
            imgClose.Source = CommonMethods.CreateBitmapFromSource(
                SourceCode.Workflow.WizardFramework.Resources.CloseWizardHost, 
                System.Drawing.Imaging.ImageFormat.Png
                );
            brdTitleBar.MouseLeftButtonDown += new MouseButtonEventHandler(brdTitleBar_MouseLeftButtonDown);
            brdClose.MouseLeftButtonDown += new MouseButtonEventHandler(brdClose_MouseLeftButtonDown);

            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            btnOk.Click += new RoutedEventHandler(btnOk_Click);

            // The property descriptor reports each change to this instance's Visibility value,
            // including a switch between Hidden and Collapsed, and those changes are raised as
            // VisibilityChanged.
            System.ComponentModel.DependencyPropertyDescriptor visibilityNotifyer = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Window.VisibilityProperty, typeof(K2InputWindow));
            if (visibilityNotifyer != null)
            {
                _visibilityChangedEvent = new EventHandler(VisibilityChangedEvent);
                visibilityNotifyer.AddValueChanged(this, _visibilityChangedEvent);
            }
            visibilityNotifyer = null;
        }

        private void VisibilityChangedEvent(object sender, EventArgs e)
        {
            if (VisibilityChanged != null)
                VisibilityChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// DragMove throws when the left button is no longer pressed, so the exception is swallowed
        /// and that click is ignored.
        /// </summary>
        private void brdTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    this.DragMove();
                }
                catch { };
            }
        }

        /// <summary>
        /// The parent is activated before hiding, so focus lands on it rather than elsewhere. The
        /// window is only hidden, so it can be shown again with its content intact. Handled keeps
        /// handlers further up the tree from also reacting to the press.
        /// </summary>
        private void brdClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnsureParentVisibilty();
            this.Visibility = Visibility.Hidden;
            e.Handled = true;
            if (CloseClick != null)
                CloseClick(this, e);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (OkClick != null)
                OkClick(this, e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null)
                CancelClick(this, e);
        }

        /// <summary>
        /// Gives focus back to the parent on close, preferring the WPF Owner over the native
        /// handle.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (Owner != null)
                this.Owner.Activate();
            else if (WindowHandle != IntPtr.Zero)
                CommonMethods.BringWindowToTop(WindowHandle);
            base.OnClosed(e);
        }

        public void EnsureParentVisibilty()
        {
            if (Owner != null)
                Owner.Activate();
            else
            {
                if (WindowHandle != IntPtr.Zero)
                    SetForegroundWindow(new System.Runtime.InteropServices.HandleRef(null, WindowHandle));
            }
        }

        public bool EnableDefaultButtonAction
        {
            get
            {
                return _enableDefaultAction;
            }
            set
            {
                _enableDefaultAction = value;
            }
        }

        /// <summary>
        /// Runs in the preview phase on key release, before the focused control handles the key.
        /// Enter raises OkClick and Escape raises CancelClick, each with new args built from the
        /// key event's routed event; the buttons' own Click events are not raised.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if ((e.Key == Key.Return) && EnableDefaultButtonAction && (OkClick != null))
            {
                RoutedEventArgs eArg = new RoutedEventArgs(e.RoutedEvent);
                OkClick(this, eArg);
            }
            if ((e.Key == Key.Escape) && EnableDefaultButtonAction && (CancelClick != null))
            {
                RoutedEventArgs eArg = new RoutedEventArgs(e.RoutedEvent);
                CancelClick(this, eArg);
            }
            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// The setter makes that native window the owner of this one through WindowInteropHelper,
        /// which keeps this window above it. The WPF Owner property is not set, so the focus code
        /// takes the handle path.
        /// </summary>
        public IntPtr WindowHandle
        {
            get
            {
                return _windowHandle;
            }
            set
            {
                System.Windows.Interop.WindowInteropHelper interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
                interopHelper.Owner = value;
                _windowHandle = value;
                
            }
        }
        
        public string Header
        {
            get { return txbHeader.Text; }
            set { txbHeader.Text = value; }
        }

        /// <summary>
        /// Hides Window.Content: the element is placed in brdContent inside the window's layout
        /// rather than replacing that layout.
        /// </summary>
        public UIElement Content
        {
            get { return brdContent.Child; }
            set { brdContent.Child = value; }
        }

        public bool OkEnabled
        {
            set { btnOk.IsEnabled = value; }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's space in the layout.
        /// </summary>
        public bool OkVisible
        {
            set
            {
                if (value)
                    btnOk.Visibility = Visibility.Visible;
                else
                    btnOk.Visibility = Visibility.Hidden;
            }
        }
        
        public string OkCaption
        {
            get { return btnOk.Content.ToString(); }
            set { btnOk.Content = value; }
        }

        public string CancelCaption
        {
            get { return btnCancel.Content.ToString(); }
            set { btnCancel.Content = value; }
        }

        public bool CancelEnabled
        {
            set { btnCancel.IsEnabled = value; }
        }

        ~K2InputWindow()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, it unhooks the handlers attached in the constructor, removes the
        /// visibility listener and drops the named element references. Both paths clear the three
        /// click events and reset the handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (imgClose != null)
                {
                    imgClose.Source = null;
                }
                if (brdTitleBar != null)
                {
                    brdTitleBar.MouseLeftButtonDown -= brdTitleBar_MouseLeftButtonDown;
                }
                if (brdClose != null)
                {
                    brdClose.MouseLeftButtonDown -= brdClose_MouseLeftButtonDown;
                }
                if (btnCancel != null)
                {
                    btnCancel.Click -= btnCancel_Click;
                }
                if (btnOk != null)
                {
                    btnOk.Click -= btnOk_Click;
                }
                if (_visibilityChangedEvent != null)
                {
                    System.ComponentModel.DependencyPropertyDescriptor visibilityNotifyer = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Window.VisibilityProperty, typeof(K2InputWindow));
                    if (visibilityNotifyer != null)
                    {
                        // A new delegate for the same method on the same instance compares equal
                        // to the registered one, so the removal finds it.
                        _visibilityChangedEvent = new EventHandler(VisibilityChangedEvent);
                        visibilityNotifyer.RemoveValueChanged(this, _visibilityChangedEvent);
                    }
                    visibilityNotifyer = null;
                }
                _visibilityChangedEvent = null;
                Content = null;
                btnOk = null;
                btnCancel = null;
                brdTitleBar = null;
                brdContent = null;
                brdClose = null;
                imgClose = null;
                grdButtonContent = null;
                txbHeader = null;
            }
            OkClick = null;
            CancelClick = null;
            CloseClick = null;
            _windowHandle = IntPtr.Zero;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
    }
}
