/*
 * Hosts a WPF element inside a Windows Forms control. On first use it creates an HwndSource child
 * window parented to the control's handle, and that window's root visual is a Border holding the
 * element. Setting View puts the element into the Border and sizes it, and every size change
 * resizes both the element and the child window to the client area. Service requests go to the
 * constructor's provider until Dispose clears it. Dispose detaches the element and root visual
 * before disposing the HwndSource.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SourceCode.VisualStudio
{
    // Summary:
    //     ContentHolder class to facilitate the display of various WPF components into the hosted windows VisualStudio toolbox containers
    internal class ContentHolder : Control, System.IServiceProvider
    {
        HwndSource _hwndSource;
        System.IServiceProvider _provider;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        public ContentHolder(System.IServiceProvider provider)
        {
            _provider = provider;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_hwndSource != null)
                {
                    if (_hwndSource.RootVisual != null && View != null)
                    {
                        RootVisual.Child = null;
                        _hwndSource.RootVisual = null;
                    }
                    _hwndSource.Dispose();
                    _hwndSource = null;
                }
                _provider = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnAutoSizeChanged(EventArgs e)
        {
            base.OnAutoSizeChanged(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            EnsureDisplay();
        }
        /// <summary>
        /// Does nothing until a View exists and the client area has nonzero width and height.
        /// Reading View builds the HwndSource if needed. For example, a 300 by 200 client area
        /// gives the element 300 by 200, runs layout, then moves the child window to 0,0 with size
        /// 300 by 200 (flags 0).
        /// </summary>
        private void EnsureDisplay()
        {
            if (View != null && ClientRectangle.Width != 0 && ClientRectangle.Height != 0)
            {
                int height = ClientRectangle.Height;
                int width = ClientRectangle.Width;
                View.Width = width;
                View.Height = height;
                View.UpdateLayout();
                IntPtr ptr = SetWindowPos(_hwndSource.Handle, IntPtr.Zero, 0, 0, width, height, 0);
            }
        }

        /// <summary>
        /// Built lazily. Reading this.Handle forces the control's own window handle to exist first.
        /// The child window starts visible at 1 by 1 and gets its real size from EnsureDisplay.
        /// </summary>
        HwndSource HwndSource
        {
            get
            {
                if (_hwndSource == null)
                {
                    HwndSourceParameters param = new HwndSourceParameters("ContentHolder");
                    param.ParentWindow = this.Handle;
                    param.WindowStyle = NativeMethods.WS_VISIBLE | NativeMethods.WS_CHILD;
                    param.SetPosition(0, 0);
                    param.SetSize(1, 1);

                    _hwndSource = new HwndSource(param);

                    System.Windows.Controls.Border host = new System.Windows.Controls.Border();
                    host.Background = System.Windows.SystemColors.ControlBrush;
                    _hwndSource.RootVisual = host;
                }

                return _hwndSource;
            }
        }

        /// <summary>
        /// Installs a fresh Border whenever the root visual is null, so callers always get one. The
        /// cast assumes no other code set a different root visual.
        /// </summary>
        private System.Windows.Controls.Border RootVisual
        {
            get
            {
                if (HwndSource.RootVisual == null)
                {
                    System.Windows.Controls.Border host = new System.Windows.Controls.Border();
                    host.Background = System.Windows.SystemColors.ControlBrush;
                    HwndSource.RootVisual = host;
                }

                return (System.Windows.Controls.Border)HwndSource.RootVisual;
            }
        }

        internal System.Windows.FrameworkElement View
        {
            get
            {
                return (System.Windows.FrameworkElement)RootVisual.Child;
            }
            // Assigning null clears the Border's child, and EnsureDisplay then skips sizing.
            set
            {
                RootVisual.Child = value;
                EnsureDisplay();
            }
        }

        #region IServiceProvider Members

        /// <summary>
        /// Returns null after Dispose or when the constructor received a null provider.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (_provider != null)
                return _provider.GetService(serviceType);
            return null;
        }

        #endregion
    }
}
