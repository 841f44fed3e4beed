/*
 * Code-behind whose single handler opens the Logs folder beside the application's base directory
 * in the system shell. It creates the folder first if it is missing and shows a wait cursor while
 * doing so.
 */
using SourceCode.MigrationTool.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceCode.MigrationTool.UserControls
{
    /// <summary>
    /// Interaction logic for NewScan.xaml
    /// </summary>
    public partial class NewScan : UserControl
    {
        public NewScan()
        {
            InitializeComponent();
        }

        private void ButtonLogs_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finally block resets the override to null, so the normal cursor returns even
                // if creating the folder or starting the process throws.
                Mouse.OverrideCursor = Cursors.Wait;
                var logsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(logsDir))
                {
                    Directory.CreateDirectory(logsDir);
                }

                // UseShellExecute is needed to hand a directory path to the shell rather than run
                // it as an executable.
                var psi = new ProcessStartInfo
                {
                    FileName = logsDir,
                    UseShellExecute = true,
                    Verb = "open"
                };
                _ = Process.Start(psi);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
