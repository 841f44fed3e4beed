using System.Configuration;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.ViewModels;

namespace SourceCode.MigrationTool
{
    /// <summary>
    /// The one window of the tool. It opens on the new connection page until a server is saved,
    /// then on the home page, and shows each page through the data template of its view model.
    /// </summary>
    public partial class ShellWindow : Window
    {
        internal ShellWindowViewModel Context { get; } = new ShellWindowViewModel();

        public ShellWindow()
        {
            InitializeComponent();
            DataContext = Context;

            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["serverConnection"]))
            {
                NavigateToPage(Context.GetVMInstance<NewConnectionViewModel>());
                return;
            }

            Context.StatusBarVisibility = Visibility.Visible;
            NavigateToPage(Context.GetVMInstance<HomeViewModel>());
            WeakReferenceMessenger.Default.Send(new VersionCheckMessage());
        }

        /// <summary>
        /// The home page reads its scan and migration history each time it is shown.
        /// </summary>
        internal void NavigateToPage(IPageBase page)
        {
            if (page is HomeViewModel home)
            {
                home.GetHistory();
            }

            PageTitle.Text = page.Title;
            Page.Content = page;
        }
    }
}
