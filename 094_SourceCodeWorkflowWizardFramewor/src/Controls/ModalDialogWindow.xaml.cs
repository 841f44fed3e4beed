/*
 * Code-behind for a modal window with a draggable title bar, a close glyph, a content border and
 * OK and Cancel buttons. Button clicks and the Return and Escape keys only raise OkClick or
 * CancelClick with args naming the button. The window does not hide or close itself on those, so
 * the subscriber decides. The close glyph hides the window itself before raising CloseClick.
 * WindowHandle makes a native window the owner, which is brought back to the front on close or
 * hide, and Dispose detaches the handlers and drops references to the named parts.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using SourceCode.Workflow.WizardFramework;
using System.ComponentModel;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows.Controls;
using System.Drawing.Imaging;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public partial class ModalDialogWindow : Window
    {
        public delegate void ModalWindowEventHandler(object sender, ModalWindowEventArgs e);

        public ModalDialogWindow()
        {
            InitializeComponent();

			imgClose.Source = CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.WizardFramework.Resources.CloseWizardHost, ImageFormat.Png);

            brdTitleBar.MouseLeftButtonDown += brdTitleBar_MouseLeftButtonDown;
            brdClose.MouseLeftButtonDown += brdClose_MouseLeftButtonDown;
            btnCancel.Click += btnCancel_Click;
            btnOk.Click += btnOk_Click;

            // Visibility has no CLR change event, so a property descriptor watches it; the stored
            // delegate re-raises the change as VisibilityChanged.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(ModalDialogWindow));
            if (descriptor != null)
            {
                this._visibilityChangedEvent = new System.EventHandler(this.VisibilityChangedEvent);
                descriptor.AddValueChanged(this, this._visibilityChangedEvent);
            }
        }

        private EventHandler _visibilityChangedEvent;
        private void VisibilityChangedEvent(object sender, EventArgs e)
        {
            if (this.VisibilityChanged != null)
                this.VisibilityChanged(this, EventArgs.Empty);
        }

        public event ModalWindowEventHandler OkClick;
        public event ModalWindowEventHandler CancelClick;
        public event ModalWindowEventHandler CloseClick;
        public event EventHandler VisibilityChanged;

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(System.Runtime.InteropServices.HandleRef hWnd);

        /// <summary>
        /// DragMove throws InvalidOperationException unless the left button is down; the state
        /// check and the catch keep such a click from escaping the handler.
        /// </summary>
        private void brdTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    DragMove();
                }
                catch { }
            }
        }

        /// <summary>
        /// Restores the parent first, then hides this window and marks the click handled;
        /// CloseClick reports Cancel as the button.
        /// </summary>
        private void brdClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnsureParentVisibilty();
            Visibility = System.Windows.Visibility.Hidden;
            e.Handled = true;
            if (CloseClick != null)
                CloseClick(this, new ModalWindowEventArgs { modalwindowButton = ModalWindowButton.Cancel });
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (OkClick != null)
                OkClick(this, new ModalWindowEventArgs { modalwindowButton = ModalWindowButton.Ok });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null)
                CancelClick(this, new ModalWindowEventArgs { modalwindowButton = ModalWindowButton.Cancel });
        }

        /// <summary>
        /// A WPF Owner takes precedence; otherwise the native handle given through WindowHandle is
        /// brought to the top, and a zero handle is skipped.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }
            else if (_windowHandle != IntPtr.Zero)
            {
                CommonMethods.BringWindowToTop(_windowHandle);
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Same choice as OnClosed, but uses Win32 SetForegroundWindow; with no Owner and a zero
        /// handle nothing happens.
        /// </summary>
        public void EnsureParentVisibilty()
        {
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }
            else
            {
                if (this.WindowHandle != IntPtr.Zero)
                {
                    SetForegroundWindow(new HandleRef(null, this.WindowHandle));
                }
            }
        }

        private bool _enableDefaultAction = true;
        /// <summary>
        /// Works on key-up in the tunnelling preview phase, so the window sees the key before child
        /// controls do. With EnableDefaultButtonAction false, Return and Escape do nothing here.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            ModalWindowEventArgs args = new ModalWindowEventArgs();

            if (e.Key == Key.Return && this.EnableDefaultButtonAction && this.OkClick != null)
            {
                args.modalwindowButton = ModalWindowButton.Ok;
                this.OkClick(this, args);
            }

            if (e.Key == Key.Escape && this.EnableDefaultButtonAction && this.CancelClick != null)
            {
                args.modalwindowButton = ModalWindowButton.Cancel;
                this.CancelClick(this, args);
            }

            base.OnPreviewKeyUp(e);
        }

        #region PUblic Properties
        public bool EnableDefaultButtonAction
        {
            get { return _enableDefaultAction; }

            set { this._enableDefaultAction = value; }
        }

        private IntPtr _windowHandle = IntPtr.Zero;

        /// <summary>
        /// Setting it assigns the native owner through WindowInteropHelper, which keeps this window
        /// above that one, and stores the handle for later activation.
        /// </summary>
        public IntPtr WindowHandle
        {
            set
            {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                helper.Owner = value;
                _windowHandle = value;
            }

            get { return _windowHandle; }
        }

        public string Header
        {
            get
            {
                return txbHeader.Text;
            }
            set { txbHeader.Text = value; }
        }

        /// <summary>
        /// Hides Window.Content so assigned content goes into the brdContent border rather than
        /// replacing the window's XAML layout.
        /// </summary>
        public new UIElement Content
        {
            set { brdContent.Child = value; }
            get { return brdContent.Child; }
        }

        public bool OkEnabled
        {
            set { btnOk.IsEnabled = value; }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the OK button still takes up its space when
        /// invisible.
        /// </summary>
        public bool OkVisible
        {
            set { btnOk.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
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

        #endregion

        #region IDisposable

        private bool _isDisposed = false;

        /// <summary>
        /// The finalizer runs only the unmanaged branch of Dispose, which clears the three button
        /// events and the handle.
        /// </summary>
        ~ModalDialogWindow()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// A second call does nothing because of the _isDisposed check; SuppressFinalize stops the
        /// finalizer once the managed cleanup has run.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, unhooks the handlers wired in the constructor and nulls the named
        /// parts. In both modes the three button events and the window handle are cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
			if (disposing)
			{
				if (imgClose != null)
					imgClose.Source = null;

				if (brdTitleBar != null)
					brdTitleBar.MouseLeftButtonDown -= brdTitleBar_MouseLeftButtonDown;

				if (brdClose != null)
					brdClose.MouseLeftButtonDown -= brdClose_MouseLeftButtonDown;

				if (btnCancel != null)
					btnCancel.Click -= btnCancel_Click;

				if (btnOk != null)
					btnOk.Click -= btnOk_Click;

				if (_visibilityChangedEvent != null)
				{
					DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(ModalDialogWindow));
					if (descriptor != null)
					{
						this._visibilityChangedEvent = new System.EventHandler(this.VisibilityChangedEvent);
						descriptor.RemoveValueChanged(this, this._visibilityChangedEvent);
					}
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

        /// <summary>
        /// Gets if this object has been disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }

    /// <summary>
    /// EventArgs Class for all events
    /// </summary>
    public class ModalWindowEventArgs : EventArgs
    {
		public ModalWindowEventArgs()
		{
			// Stays null until a handler sets it to Ok or Cancel.
			this.modalwindowButton = null;
		}

        public ModalWindowButton? modalwindowButton { get; set; }
    }
}
