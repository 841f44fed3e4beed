/*
 * Code-behind for a view with a home button, a logs button and a hidden revert-all button. It
 * navigates back to the shared home page and opens the application's Logs folder. A Ctrl+Shift+K+2
 * chord reveals the revert-all button.
 */
using System;
using System.IO;
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceCode.MigrationTool.UserControls;

public partial class ViewMigration
{
    public ViewMigration()
    {
        InitializeComponent();
        // The chord handler only sees keys while the control has keyboard focus, which the Loaded
        // handler gives it.
        KeyDown += ShowRevertAllButton;
    }

    private void MHUCLoaded(object sender, RoutedEventArgs e)
    {
        this.Focus();
    }

    private void ButtonHome_OnClick(object sender, RoutedEventArgs e)
    {
        var shellWindow = (ShellWindow)Application.Current.MainWindow;
        shellWindow.NavigateToPage(shellWindow.Context.GetVMInstance<HomeViewModel>());
    }

    private void ButtonLogs_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The wait cursor is cleared in the finally block, so it is reset even when creating
            // the folder or starting the shell throws.
            Mouse.OverrideCursor = Cursors.Wait;

            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

            if (!Directory.Exists(filePath))
            {
                // The folder is created first so that opening it works even before any log has
                // been written.
                Directory.CreateDirectory(filePath);
            }

            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true,
                Verb = "open"
            };
            System.Diagnostics.Process.Start(startInfo);
        }
        finally
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
    
    private void ShowRevertAllButton(object sender, KeyEventArgs e)
    {
        // Left Ctrl, left Shift and K must already be held when the top-row 2 key is pressed;
        // right-hand modifiers do not count. Nothing here hides the button again once it is shown.
        if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.K) && e.Key == Key.D2)
        {
            RevertAllButton.Visibility = Visibility.Visible;
        }
    }
}
