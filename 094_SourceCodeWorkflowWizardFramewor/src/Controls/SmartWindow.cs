/*
 * Wraps a K2InputWindow as a modal dialog that hosts a SmartContent editor for an ISmartFormat and
 * an optional context object. The constructor sets the header and hooks the window's events. The
 * SmartContent is built only when the window loads, so Data is available only after Show has
 * opened the dialog. OK validates and saves the content before raising OkClick, while Cancel just
 * forwards CancelClick, and both pass this wrapper as sender. Dispose unhooks the window events.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    internal class SmartWindow : IDisposable
    {
        #region Members

        private K2InputWindow _window;
        private SmartContent _content;
        private ISmartFormat _smart;
        private object _context;
        private TextPointer _insertPointer;

        #endregion Members

        public event RoutedEventHandler OkClick;
        public event RoutedEventHandler CancelClick;

        public SmartWindow(ISmartFormat smart)
            : this(smart, null)
        {
        }

        public SmartWindow(ISmartFormat smart, object context)
        {
            _context = context;
            _smart = smart;
            // The header starts as the resource text and gains " - " plus the design-time value of
            // a "Name" local when one exists, e.g. "<header> - Approval".
            _window = new K2InputWindow() { Header = Resources.SmartContentHeader };
            try
            {
                foreach (String local in _smart.Properties.Locals.Keys)
                {
                    if (local == "Name")
                    {
                        _window.Header += " - " + ((K2FieldPart)_smart.Properties.Locals[local].Value).DesignTimeValue;
                        break;
                    }
                }
            }
            catch
            {
                // Any failure, such as a Name value that is not a K2FieldPart, drops the suffix
                // and restores the plain header.
                _window.Header = Resources.SmartContentHeader;
            }

            _window.SizeToContent = SizeToContent.WidthAndHeight;
            _window.OkClick += new RoutedEventHandler(_window_OkClick);
            _window.CancelClick += new RoutedEventHandler(_window_CancelClick);
            _window.Loaded += new RoutedEventHandler(_window_Loaded);
            _window.Activated += _window_Activated;
        }

        void _window_Activated(object sender, EventArgs e)
        {
        }

        void _window_Loaded(object sender, RoutedEventArgs e)
        {
            // The content is built on Loaded because the native handle read through
            // WindowInteropHelper exists only once the window has been shown; SmartContent gets it
            // as its parent handle.
            _content = new SmartContent(_smart, _context);
            WindowInteropHelper helper = new WindowInteropHelper(_window);
            _content.ParentHandle = helper.Handle;
            _window.Content = _content;
        }

        void _window_OkClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber, OK does nothing: the data is neither validated nor saved.
            if (OkClick != null)
            {
                // Invalid data is not saved and OkClick is not raised.
                if (_content.ValidData())
                {
                    _content.SaveData();
                    OkClick(this, e);
                }
            }
        }

        void _window_CancelClick(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null)
            {
                CancelClick(this, e);
            }
        }

        #region Properties

        public K2FieldPart Data
        {
            // Reads from the content created on Loaded, so before the window has loaded _content
            // is null and this throws.
            get { return _content.Data; }
        }

        public String Header
        {
            get { return _window.Header; }
            set { _window.Header = value; }
        }

        public TextPointer InsertPosition
        {
            get { return _insertPointer; }
            set { _insertPointer = value; }
        }

        public Window ParentWindow
        {
            get { return (Window)_window.Owner; }
            set { _window.Owner = value; }
        }

        #endregion Properties

        #region Methods

        public void Show()
        {
            // ShowDialog blocks the caller until the window closes.
            _window.ShowDialog();
        }

        public void Close()
        {
            _window.Close();
        }

        #endregion Methods

        ~SmartWindow()
        {
            // From the finalizer only the disposed check runs, since unhooking events needs
            // disposing to be true.
            OnDispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            OnDispose(true);
            GC.SuppressFinalize(this);
            // The flag is set after OnDispose so that the first call still unhooks the events;
            // later calls return at once.
            _isDisposed = true;
        }

        protected virtual void OnDispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _window.Activated -= _window_Activated;
                // Removing a fresh delegate works because delegates compare equal by target and
                // method.
                _window.OkClick -= new RoutedEventHandler(_window_OkClick);
                _window.CancelClick -= new RoutedEventHandler(_window_CancelClick);
                _window.Loaded -= _window_Loaded;
            }
        }

        private bool _isDisposed = false;

        public bool IsDisposed
        {
            get { return _isDisposed; }
            // Setting this back to false lets a later Dispose unhook the events again.
            set { _isDisposed = value; }
        }

        #endregion IDisposable Members
    }
}
