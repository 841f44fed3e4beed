using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using SourceCode.MigrationTool.Common;

namespace SourceCode.MigrationTool
{
    /// <summary>
    /// Registers the logging service that the pages and the core share, then opens the shell
    /// window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Ioc.Default.ConfigureServices(new ServiceCollection()
                .AddSingleton<ILoggingService, LoggingService>()
                .BuildServiceProvider());
            MainWindow = new ShellWindow();
            MainWindow.Show();
        }
    }
}
