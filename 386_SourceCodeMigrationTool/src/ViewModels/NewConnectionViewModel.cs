/*
 * Backs the new-connection page. Its command opens the main window's edit-server dialog. If the
 * user confirms the dialog, it shows the status bar, navigates to the home page and sends
 * VersionCheckMessage, which HomeViewModel answers by checking the saved server's version.
 */
using SourceCode.MigrationTool.Helpers;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using SourceCode.MigrationTool.Common;

namespace SourceCode.MigrationTool.ViewModels
{
    internal class NewConnectionViewModel : ObservableObject, IPageBase
    {
        private RelayCommand? editServerCommand;

        public string Title => "New Connection";

        public IPageBase? ParentPage { get; set; }

        public System.Windows.Input.ICommand EditServerCommand
        {
            get
            {
                // The command is created once on first access and stays available at all times.
                if (editServerCommand == null)
                {
                    editServerCommand = new RelayCommand(c => ExecuteEditServerCommand());
                }
                return editServerCommand;
            }
        }

        private void ExecuteEditServerCommand()
        {
            // Launch the modal dialog for adding an additional server
            if (((ShellWindow)Application.Current.MainWindow).Context.EditServer(false) == true)
            {
                ((ShellWindow)Application.Current.MainWindow).Context.StatusBarVisibility = Visibility.Visible;
                // Only a true result continues. The comparison with true also covers a null dialog
                // result, which ends the same way as false.
                ShellWindow wnd = (ShellWindow)Application.Current.MainWindow;
                // navigate to home-page
                wnd.NavigateToPage(wnd.Context.GetVMInstance<HomeViewModel>());
                // Sent after navigation, so the home view model that handles the version check is
                // already the page being shown.
                WeakReferenceMessenger.Default.Send(new VersionCheckMessage());
            }
        }

        public NewConnectionViewModel()
        {
        }
    }
}
