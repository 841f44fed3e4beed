// Stand-in (see the project file): Silverlight's host content, the plug-in's area in the page, here
// the application's main window.
namespace System.Windows.Interop
{
    public class Content
    {
        private readonly Application _application;

        public Content(Application application)
        {
            _application = application;
        }

        public double ActualWidth
        {
            get { return _application.MainWindow == null ? 0 : _application.MainWindow.ActualWidth; }
        }

        public double ActualHeight
        {
            get { return _application.MainWindow == null ? 0 : _application.MainWindow.ActualHeight; }
        }

        public bool IsFullScreen
        {
            get { return _application.MainWindow != null && _application.MainWindow.WindowStyle == WindowStyle.None && _application.MainWindow.WindowState == WindowState.Maximized; }
            // The setter applies full screen at any time, while Silverlight honours the request
            // only from a user-initiated event handler and otherwise ignores it.
            set
            {
                Window window = _application.MainWindow;
                if (window == null)
                    return;
                window.WindowStyle = value ? WindowStyle.None : WindowStyle.SingleBorderWindow;
                window.WindowState = value ? WindowState.Maximized : WindowState.Normal;
            }
        }
    }
}
