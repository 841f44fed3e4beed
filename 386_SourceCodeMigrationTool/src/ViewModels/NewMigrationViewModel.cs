/*
 * Drives the migration progress page. StartMigration and the two retry actions each build an
 * Execute from the configured server connection, call Migrate on a background task with a mode
 * string, and register that task with TaskManager. Progress comes back as messenger messages,
 * handled on the UI thread. Site messages add or update rows in RunLogItems, matched by site URL.
 * End-of-run messages set AfterMigration, enable CanFinish or CanRetry, and clear TaskManager's
 * tasks. ILoggingService output is appended to MigrationStatus. MigrationType has to be set before
 * StartMigrationNow or StartMigration is used, because it selects the mode passed to Migrate.
 */
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.Core;
using SourceCode.MigrationTool.Helpers;
using SourceCode.MigrationTool.Properties;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SourceCode.MigrationTool.ViewModels
{
    internal class NewMigrationViewModel : ObservableObject, IPageBase
    {
        private ICommand? _startMigrationCommand;
        private ICommand? _retryAllCommand;
        private ICommand? _retryCommand;
        private ICommand? _finishCommand;
        /// <summary>
        /// Shows the resource label until StartMigration replaces it with "Processing..." and log
        /// lines.
        /// </summary>
        private string _migrationStatus = Resources.Label_ScanResultMigration;
        private ILoggingService? _loggingService;
        private string? _afterMigration;
        private string? _migrationType;
        private string? _retryAllVisibility = "Collapsed";
        private string? _siteUrl;
        private bool _canRetry;
        private bool _canFinish;
        private ObservableCollection<MigrationRunModel> _runLogItems = new ObservableCollection<MigrationRunModel>();

        public string Title => "Migrating";
        public IPageBase? ParentPage { get; set; }
        public string? MigrationStatus
        {
            get => _migrationStatus;
            set
            {
                _migrationStatus = value;
                OnPropertyChanged(nameof(MigrationStatus));
            }
        }
        public string? AfterMigration
        {
            get => _afterMigration;
            set
            {
                _afterMigration = value;
                OnPropertyChanged(nameof(AfterMigration));
            }
        }
        /// <summary>
        /// A write-only trigger: assigning true starts a migration straight away, and assigning
        /// false does nothing.
        /// </summary>
        public bool StartMigrationNow
        {
            set
            {
                if (value)
                {
                    StartMigration();
                }
            }
        }

        public string? RetryAllVisibility
        {
            get => _retryAllVisibility;
            set
            {
                _retryAllVisibility = value;
                OnPropertyChanged(nameof(RetryAllVisibility));
            }
        }
        /// <summary>
        /// Write-only. StartMigration accepts only "New" or "Resume" here.
        /// </summary>
        public string? MigrationType
        {
            set
            {
                _migrationType = value;
            }

        }
        public string? SiteUrl
        {
            get
            {
                return _siteUrl;
            }
            set
            {
                _siteUrl = value;
            }
        }

        public ObservableCollection<MigrationRunModel> RunLogItems
        {
            get
            {
                return _runLogItems;
            }
            set
            {
                _runLogItems = value;
                OnPropertyChanged(nameof(RunLogItems));
            }
        }
        public ICommand StartMigrationCommand
        {
            get
            {
                if (_startMigrationCommand == null)
                {
                    _startMigrationCommand = new RelayCommand((param) => StartMigration(), (param) => true);
                }
                return _startMigrationCommand;
            }
        }

        /// <summary>
        /// Asking WPF to re-query command state after each change lets the two retry commands,
        /// whose predicates read this flag, enable or disable themselves.
        /// </summary>
        public bool CanRetry
        {
            get
            {
                return _canRetry;
            }
            set
            {
                _canRetry = value;
                OnPropertyChanged(nameof(CanRetry));
                CommandManager.InvalidateRequerySuggested();
            }
        }
        public ICommand RetryAllCommand
        {
            get
            {
                if (_retryAllCommand == null)
                {
                    _retryAllCommand = new RelayCommand((param) => RetryAllAction(), (param) => CanRetry);
                }
                return _retryAllCommand;
            }
        }

        public ICommand RetryCommand
        {
            get
            {
                if (_retryCommand == null)
                {
                    _retryCommand = new RelayCommand((param) => RetryAction(), (param) => CanRetry);
                }
                return _retryCommand;
            }
        }

        /// <summary>
        /// Re-queries command state for the same reason as CanRetry, because FinishCommand's
        /// predicate reads this flag.
        /// </summary>
        public bool CanFinish
        {
            get
            {
                return _canFinish;
            }
            set
            {
                _canFinish = value;
                OnPropertyChanged(nameof(CanFinish));
                CommandManager.InvalidateRequerySuggested();
            }
        }
        public ICommand FinishCommand
        {
            get
            {
                if (_finishCommand == null)
                {
                    _finishCommand = new RelayCommand((param) => FinishAction(), (param) => CanFinish);
                }
                return _finishCommand;
            }
        }
        /// <summary>
        /// Returns to the shared home view model instance, so the home page keeps its own state.
        /// </summary>
        private void FinishAction()
        {
            var wnd = (ShellWindow)Application.Current.MainWindow;
            wnd.NavigateToPage(wnd.Context.GetVMInstance<HomeViewModel>());
        }


        public NewMigrationViewModel()
        {
            var loggingService = Ioc.Default.GetService<ILoggingService>();
            // With no logging service registered, the constructor returns here. CanRetry and
            // CanFinish keep their default false values, and none of the message handlers below
            // are registered.
            if (loggingService == null) return;

            _loggingService = loggingService;
            loggingService.LogReceived += (sender, e) =>
            {
                MigrationStatus += e.Message + "\n";
            };
            CanRetry = false;
            CanFinish = false;
            WeakReferenceMessenger.Default.Register<SiteMigrationStartedMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A row is added for every start message. Later messages update the first row
                    // whose SiteURL matches.
                    RunLogItems.Add(new MigrationRunModel { SiteURL = message.SiteUrl, Status = "Started" });
                    CanRetry = false;
                });
            });
            WeakReferenceMessenger.Default.Register<SiteMigrationCompletedMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Setting Status on an item does not make the collection report a change, so
                    // the property is announced again to refresh bindings. If no row matches the
                    // URL, only the notification is raised.
                    var status = RunLogItems.FirstOrDefault(x => x.SiteURL == message.SiteUrl);
                    if (status != null) { status.Status = "Completed"; }
                    OnPropertyChanged(nameof(RunLogItems));
                });
            });
            WeakReferenceMessenger.Default.Register<AllMigrationSuccessfulMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AfterMigration = "All artifacts migrated successfully";
                    CanFinish = true;
                    TaskManager.Instance.ClearTasks();
                });
            });
            // A failed run enables both Finish and Retry, so the user can either leave the page or
            // try again.
            WeakReferenceMessenger.Default.Register<MigrationFailedMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AfterMigration = "There was an error migrating your artifacts";
                    CanFinish = true;
                    CanRetry = true;
                    TaskManager.Instance.ClearTasks();
                });
            });

            WeakReferenceMessenger.Default.Register<SiteMigrationErrorMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // An error on one site marks that row "Error", clears the tracked tasks and
                    // allows a retry. CanFinish is left as it was.
                    var status = RunLogItems.FirstOrDefault(x => x.SiteURL == message.SiteUrl);
                    if (status != null) { status.Status = "Error"; }
                    OnPropertyChanged(nameof(RunLogItems));
                    TaskManager.Instance.ClearTasks();
                    CanRetry = true;
                });
            });
            // A connection error enables only Finish, because no retry is offered for it.
            WeakReferenceMessenger.Default.Register<ScanConnectionErrorMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CanFinish = true;
                    TaskManager.Instance.ClearTasks();
                });
            });
            WeakReferenceMessenger.Default.Register<SiteMigrationRecoverMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var status = RunLogItems.FirstOrDefault(x => x.SiteURL == message.SiteUrl);
                    if (status != null) { status.Status = "Recover"; }
                    CanRetry = false;
                    OnPropertyChanged(nameof(RunLogItems));

                });
            });

            WeakReferenceMessenger.Default.Register<MigrationSPFXappMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AfterMigration = "The SPFx app has not been added to the Appcatalog. Please add and try again";
                    CanFinish = true;
                    CanRetry = true;
                    TaskManager.Instance.ClearTasks();
                });
            });
            WeakReferenceMessenger.Default.Register<StartRetryMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CanRetry = false;
                });
            });
        }
        /// <summary>
        /// Both flags are cleared first, so neither command can start a second run while this one
        /// is running. The rows are cleared because start messages from the new run add them again.
        /// </summary>
        private void RetryAllAction()
        {
            CanRetry = false;
            CanFinish = false;
            Task coreTask = default;
            Execute coreOperations = new(ConfigurationManager.AppSettings["serverConnection"], CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default, WeakReferenceMessenger.Default);
            // retryAllTest is set to false on this fresh instance before Migrate runs in
            // "RetryAll" mode.
            coreOperations.retryAllTest = false;
            RunLogItems.Clear();
            coreTask = Task.Run(() =>
            {
                coreOperations.Migrate(null, "RetryAll");
            });
            AfterMigration = "";
            TaskManager.Instance.AddTask(coreTask, "RetryAll");
        }

        /// <summary>
        /// Same sequence as RetryAllAction, but it also sets retryTest to false and sitesArr to
        /// null before running Migrate in "Retry" mode.
        /// </summary>
        internal void RetryAction()
        {
            CanFinish = false;
            CanRetry = false;
            Task coreTask = default;
            Execute coreOperations = new(ConfigurationManager.AppSettings["serverConnection"], CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default, WeakReferenceMessenger.Default);
            coreOperations.retryTest = false;
            coreOperations.sitesArr = null;
            RunLogItems.Clear();
            coreTask = Task.Run(() =>
            {
                coreOperations.Migrate(null, "Retry");
            });
            AfterMigration = "";
            TaskManager.Instance.AddTask(coreTask, "Retry");
        }

        public void StartMigration()
        {
            // Replaces all earlier log text. Lines logged during this run are appended after
            // "Processing...".
            MigrationStatus = "Processing...\n";
            CanFinish = false;
            Execute coreOperations = new Execute(ConfigurationManager.AppSettings["serverConnection"], CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default, WeakReferenceMessenger.Default);
            Task coreTask = default;
            // "New" starts a fresh run and "Resume" continues an earlier one. Each passes its mode
            // string to Migrate on a background task.
            if (_migrationType == "New")
            {
                coreTask = Task.Run(() =>
                {
                    coreOperations.Migrate(null, "StartMigration");
                });
            }
            else if (_migrationType == "Resume")
            {
                coreTask = Task.Run(() =>
                {
                    coreOperations.Migrate(null, "ResumeMigration");
                });
            }
            // The task is tracked as "Migration" until a success, failure, error or
            // connection-error message clears the tracked tasks.
            TaskManager.Instance.AddTask(coreTask, "Migration");
            Task.WaitAll();
            ((ShellWindow)Application.Current.MainWindow).Context.GetVMInstance<HomeViewModel>().NewMigrationActive = "Normal";
        }
    }
}
