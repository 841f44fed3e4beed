/*
 * Shows a modal wait window while a caller-supplied action runs on a background thread, then hands
 * any error back to the caller. The static ShowDialog builds the window from an AsyncWindowSetup,
 * stores the action and blocks until the window closes. The Loaded handler starts the action
 * asynchronously, and the completion callback records any exception and closes the window through
 * the dispatcher. Once the dialog returns, a recorded exception is rethrown on the calling thread.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public partial class AsyncWindow
    {
        static AsyncWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AsyncWindow), new FrameworkPropertyMetadata(typeof(AsyncWindow)));
        }

        public AsyncWindow()
        {
            this.InitializeComponent();

            this.Loaded += this.AsyncWindow_Loaded;

            this.SpinnerGifImage.Bitmap = SourceCode.Workflow.WizardFramework.Resources.K2Spinner;
        }

        private Action<AsyncWindow> _startWork;
        private Exception _exceptionResult;

        private void AsyncWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // With no work set, the window closes as soon as it loads.
            if (this._startWork == null)
            {
                Close();
                return;
            }
            // The action runs on a thread-pool thread and receives this window, so it must go
            // through the Dispatcher to touch the window's controls.
            this._startWork.BeginInvoke(this, EndInvoke, null);
        }
        /// <summary>
        /// Runs on the worker thread; EndInvoke rethrows whatever the action threw, and that
        /// exception is kept for ShowDialog.
        /// </summary>
        private void EndInvoke(IAsyncResult result)
        {
            try
            {
                this._startWork.EndInvoke(result);
            }
            catch (Exception exception)
            {
                _exceptionResult = exception;
            }

            // Close is marshalled to the UI thread, which ends the blocking wnd.ShowDialog call.
            this.Dispatcher.Invoke(new Action(this.Close));
        }

        public static void ShowDialog(Window window, AsyncWindowSetup setup)
        {
            AsyncWindow.ShowDialog(window, IntPtr.Zero, setup);
        }
        public static void ShowDialog(IntPtr window, AsyncWindowSetup setup)
        {
            AsyncWindow.ShowDialog(null, window, setup);
        }
        private static void ShowDialog(Window window, IntPtr windowPtr, AsyncWindowSetup setup)
        {
            if (setup.StartWork == null)
                return;

            AsyncWindow wnd = new AsyncWindow();
            // A WPF owner takes precedence; otherwise a native handle is attached as owner through
            // WindowInteropHelper.
            if (window != null)
            {
                wnd.Owner = window;
            }
            else if (windowPtr != IntPtr.Zero)
            {
                WindowInteropHelper helper = new WindowInteropHelper(wnd);
                helper.Owner = windowPtr;
            }
            wnd.Title = setup.Title;
            wnd.DescriptionLabel.Content = setup.Description;
            wnd._startWork = setup.StartWork;
            wnd.ShowDialog();

            // Errors always surface as TargetInvocationException, wrapping the original unless it
            // already is one.
            if (wnd._exceptionResult != null)
            {
                if (wnd._exceptionResult is System.Reflection.TargetInvocationException)
                    throw wnd._exceptionResult;

                throw new System.Reflection.TargetInvocationException(wnd._exceptionResult);
            }
        }
    }

    public struct AsyncWindowSetup
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public Action<AsyncWindow> StartWork { get; set; }
    }
}
