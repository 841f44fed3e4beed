/*
 * Sets up the application's lifetime hooks: the constructor subscribes the startup and
 * unhandled-exception handlers before loading the XAML. Startup shows a new MainPage as the root
 * visual. Any unhandled dispatcher exception is reported in an ErrorWindow rather than ending the
 * app. The exit handler unsubscribes both handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Viewflow.SLViewer
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.DispatcherUnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            this.Startup -= this.Application_Startup;
            this.DispatcherUnhandledException -= this.Application_UnhandledException;
        }

        private void Application_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps it from terminating the application, so the
            // error window can show it instead.
            e.Handled = true;
            ErrorWindow errorWindow = new ErrorWindow(e.Exception);
            errorWindow.Show();
        }
    }
}
