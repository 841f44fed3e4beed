/*
 * Code-behind for the new-migration view. It shows the migration grid, opens the application's
 * Logs folder in the shell, and reveals a hidden retry-all button on a key chord. It works the
 * same way as the migration history view.
 */
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.Helpers;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceCode.MigrationTool.UserControls;

public partial class NewMigration : UserControl
{
    public NewMigration()
    {
        InitializeComponent();
        MigrationGrid.Visibility = Visibility.Visible;
        KeyDown += ShowRetryAll;
    }
    
    private void UCLoaded(object sender, RoutedEventArgs e)
    {
        // Focus lets the KeyDown handler registered in the constructor receive keys.
        this.Focus();
    }
    
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        MigrationGrid.Visibility = Visibility.Visible;
    }
    
    private void ButtonLogs_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The wait cursor is reset in the finally block even if folder creation or the shell
            // launch fails.
            Mouse.OverrideCursor = Cursors.Wait;

            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true,
                Verb = "open"
            };
            // With UseShellExecute and the open verb, a folder path is opened by the shell's file
            // browser rather than run as a program.
            System.Diagnostics.Process.Start(startInfo);
        }
        finally
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
    
    private void ShowRetryAll(object sender, KeyEventArgs e)
    {
        // This fires only when left Ctrl, left Shift and K are held and the top-row 2 is the key
        // just pressed.
        if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.K) && e.Key == Key.D2)
        {
            RetryAllButton.Visibility = Visibility.Visible;
        }
    }
}
