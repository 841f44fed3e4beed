/*
 * Code-behind with two handlers. Home navigates the shell window to the HomeViewModel instance
 * that its context supplies. Logs opens the Logs folder under the application's base directory,
 * creating it first if absent, just as NewScan does.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceCode.MigrationTool.UserControls
{
    public partial class ViewScan : UserControl
    {
        public ViewScan()
        {
            InitializeComponent();
        }

        private void ButtonHome_OnClick(object sender, RoutedEventArgs e)
        {
            var shellWindow = (ShellWindow)Application.Current.MainWindow;
            // The view model comes from the shell context's GetVMInstance rather than being
            // constructed here.
            var home = shellWindow.Context.GetVMInstance<ViewModels.HomeViewModel>();
            shellWindow.NavigateToPage(home);
        }

        private void ButtonLogs_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finally block clears this override whether or not the folder creation or
                // process launch succeeds.
                Mouse.OverrideCursor = Cursors.Wait;
                var logsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(logsDir))
                {
                    Directory.CreateDirectory(logsDir);
                }

                // Shell execution with the "open" verb lets the system open the directory path in
                // its default handler.
                var psi = new ProcessStartInfo
                {
                    FileName = logsDir,
                    UseShellExecute = true,
                    Verb = "open"
                };
                Process.Start(psi);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
