/*
 * Routes WPF dispatcher exceptions to UnhandledException handlers, and subscribes to the
 * dispatcher only when the first handler arrives.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Silverlight's Application raises UnhandledException; WPF's raises DispatcherUnhandledException,
    /// which is handed on here.
    /// </summary>
    public partial class App
    {
        private EventHandler<ApplicationUnhandledExceptionEventArgs> _unhandledException;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException
        {
            add
            {
                // Checked before adding, so further handlers do not attach the dispatcher handler
                // again.
                if (_unhandledException == null)
                    DispatcherUnhandledException += OnDispatcherUnhandledException;
                _unhandledException += value;
            }
            remove { _unhandledException -= value; }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Removing handlers leaves that subscription in place, so an emptied list must be
            // skipped here.
            if (_unhandledException == null)
                return;
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e.Exception, e.Handled);
            _unhandledException(this, args);
            // Whatever the handlers set is copied back; if it is left false, the dispatcher treats
            // the exception as unhandled.
            e.Handled = args.Handled;
        }
    }
}
