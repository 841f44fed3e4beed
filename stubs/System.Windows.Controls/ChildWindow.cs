// Stand-in (see the project file): Silverlight's modal child window. Show opens it over the
// application's main window, setting DialogResult closes it; Closing may cancel the close.
using System;
using System.ComponentModel;

namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        private Window _window;
        private bool? _dialogResult;

        public string Title { get; set; }

        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        public void Show()
        {
            _window = new Window { Title = Title, Content = this, SizeToContent = SizeToContent.WidthAndHeight };
            if (Application.Current != null && Application.Current.MainWindow != _window)
                _window.Owner = Application.Current.MainWindow;
            // Window.Show is modeless, so the main window still takes input, while Silverlight's
            // ChildWindow blocks the application behind an overlay until it closes.
            _window.Show();
        }

        public void Close()
        {
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel)
                return;
            if (_window != null)
            {
                _window.Content = null;
                _window.Close();
                _window = null;
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
