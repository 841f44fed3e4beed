using CommunityToolkit.Mvvm.ComponentModel;
using SourceCode.MigrationTool.Core;
using SourceCode.MigrationTool.Properties;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.MigrationTool.ViewModels
{
    /// <summary>
    /// Shell view model with an empty title, exposing the post-migration label from resources.
    /// As the shell window's context it keeps one instance of each page, holds the connection
    /// state shown in the status bar, and starts the actions of the home page.
    /// </summary>
    internal class ShellWindowViewModel : ObservableObject, IPageBase
    {
        private readonly Dictionary<Type, IPageBase> _pages = new Dictionary<Type, IPageBase>();
        private string _connectionStatus;
        private Visibility _statusBarVisibility = Visibility.Collapsed;

        public string Title => string.Empty;

        public IPageBase ParentPage { get; set; }

        public string PostMigrationText => Resources.Label_PostMigration;

        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }

        public Visibility StatusBarVisibility
        {
            get => _statusBarVisibility;
            set
            {
                _statusBarVisibility = value;
                OnPropertyChanged(nameof(StatusBarVisibility));
            }
        }

        public T GetVMInstance<T>() where T : IPageBase, new()
        {
            if (!_pages.TryGetValue(typeof(T), out IPageBase page))
            {
                page = new T();
                _pages[typeof(T)] = page;
            }
            return (T)page;
        }

        /// <summary>
        /// Opens the server on the connection string and closes it again; a failure throws.
        /// </summary>
        public void TestConnection(string connectionString)
        {
            SmartObjectClientServer server = new SmartObjectClientServer();
            server.CreateConnection();
            server.Connection.Open(connectionString);
            server.Connection.Close();
            ConnectionStatus = "Connected";
        }

        /// <summary>
        /// Asks for the server's connection string in a modal dialog, tests it and saves it as the
        /// serverConnection setting. Returns true once a working server is saved.
        /// </summary>
        public bool? EditServer(bool edit)
        {
            TextBox connectionString = new TextBox { MinWidth = 400, Text = edit ? ConfigurationManager.AppSettings["serverConnection"] : "Host=localhost;Port=5555;Integrated=True;IsPrimaryLogin=True;Authenticate=True" };
            Button ok = new Button { Content = "OK", IsDefault = true };
            Window dialog = new Window { Title = "Server", Owner = Application.Current.MainWindow, SizeToContent = SizeToContent.WidthAndHeight, Content = new StackPanel { Children = { connectionString, ok } } };
            ok.Click += (sender, e) => dialog.DialogResult = true;
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            try
            {
                TestConnection(connectionString.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Connection to server failed with error: {ex.Message}", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings.Remove("serverConnection");
            configuration.AppSettings.Settings.Add("serverConnection", connectionString.Text);
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            return true;
        }

        /// <summary>
        /// The new action of a home page section: a scan starts at once; a migration resumes when
        /// the last run was left Started, and is new otherwise.
        /// </summary>
        public void StartAction(string action)
        {
            ShellWindow shellWindow = (ShellWindow)Application.Current.MainWindow;
            if (action == "scan")
            {
                NewScanViewModel scan = GetVMInstance<NewScanViewModel>();
                shellWindow.NavigateToPage(scan);
                scan.StartScanNow = true;
                return;
            }

            string lastRunStatus = GetVMInstance<HomeViewModel>().GetHistory().Item4;
            NewMigrationViewModel migration = GetVMInstance<NewMigrationViewModel>();
            migration.MigrationType = lastRunStatus == Execute.SiteMigrationStarted ? "Resume" : "New";
            shellWindow.NavigateToPage(migration);
            migration.StartMigrationNow = true;
        }

        /// <summary>
        /// The view action of a home page section: the history pages read their logs when made, so
        /// each visit gets a new one.
        /// </summary>
        public void ViewAction(string action)
        {
            ShellWindow shellWindow = (ShellWindow)Application.Current.MainWindow;
            shellWindow.NavigateToPage(action == "scan" ? new ScanHistoryViewModel() : (IPageBase)new MigrationHistoryViewModel());
        }
    }
}
