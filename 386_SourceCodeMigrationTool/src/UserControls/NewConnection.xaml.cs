/*
 * Code-behind whose one helper sends the shell window to a newly built HomeViewModel that has no
 * parent page.
 */
using CommunityToolkit.Mvvm.Messaging;
using SourceCode.MigrationTool.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SourceCode.MigrationTool.UserControls
{
    public partial class NewConnection : UserControl
    {
        public NewConnection()
        {
            InitializeComponent();
        }

        private void NavigateToHome()
        {
            var shellWindow = (ShellWindow)Application.Current.MainWindow;

            // Each call builds a new HomeViewModel rather than fetching one from the shell context
            // as ViewScan does.
            var page = new HomeViewModel() { ParentPage = null };
            shellWindow.NavigateToPage(page);
        }
    }
}
