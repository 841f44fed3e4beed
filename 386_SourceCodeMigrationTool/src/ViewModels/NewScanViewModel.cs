/*
 * View model for the scanning page. A scan runs through Execute.GetScanResult on a thread-pool
 * task, started by StartScanNow or StartScanCommand, and the task is registered with TaskManager.
 * Lines from the logging service are appended to ScanStatus as they arrive. Error and success
 * messages from the weak-reference messenger set AfterScanStatus, enable Finish and clear the task
 * list. A success also enables migration here and on the shared home view model. These handlers
 * are attached only when an ILoggingService resolves from the IoC container.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.Core;
using SourceCode.MigrationTool.Helpers;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SourceCode.MigrationTool.ViewModels
{
    internal class NewScanViewModel : ObservableObject, IPageBase
    {
        private string _scanStatus = "Click Scan to start scanning this environment";

        private ICommand _startScanCommand;
        private ICommand _finishCommand;
        /// <summary>
        /// This is a plain field that FinishCommand reads for CanExecute, so every change must be
        /// followed by CommandManager.InvalidateRequerySuggested before the button state updates.
        /// </summary>
        public bool _canMigrate;
        public bool _canFinish;
        private string _afterscanStatus;
        public string Title => "Scanning";

        public IPageBase ParentPage { get; set; }

        public string ScanStatus
        {
            get => _scanStatus;
            set
            {
                if (value != _scanStatus)
                {
                    _scanStatus = value;
                    OnPropertyChanged(nameof(ScanStatus));
                }
            }
        }

        public string AfterScanStatus
        {
            get => _afterscanStatus;
            set
            {
                if (value != _afterscanStatus)
                {
                    _afterscanStatus = value;
                    OnPropertyChanged(nameof(AfterScanStatus));
                }
            }
        }


        /// <summary>
        /// This property is a write-only trigger that stores no value: setting true starts a scan,
        /// so setting it true again starts another one, and false does nothing.
        /// </summary>
        public bool StartScanNow
        {
            set
            {
                if (value) GetScanResult();
            }
        }

        public bool CanMigrate
        {
            get { return _canMigrate; }
            set
            {
                if (_canMigrate != value)
                {
                    _canMigrate = value;
                    OnPropertyChanged(nameof(CanMigrate));
                }
            }
        }


        public ICommand StartScanCommand
        {
            get
            {
                if (_startScanCommand == null)
                {
                    // CanExecute always returns true, so the button stays enabled whether or not a
                    // scan is running.
                    _startScanCommand = new RelayCommand(param => this.GetScanResult(),
                        param => true);
                }
                return _startScanCommand;
            }
        }

        public ICommand FinishCommand
        {
            get
            {
                if (_finishCommand == null)
                {
                    // Finish stays disabled from the start of a scan until an error or success
                    // message sets _canFinish.
                    _finishCommand = new RelayCommand(param => this.NavigateHome(),
                        param => _canFinish);
                }
                return _finishCommand;
            }
        }


        public NewScanViewModel()
        {
            var loggingService = Ioc.Default.GetService<ILoggingService>();
            // Without a registered logging service, neither message nor log line is handled, so a
            // scan never updates the statuses or enables Finish.
            if (loggingService != null)
            {
                WeakReferenceMessenger.Default.Register<ScanConnectionErrorMessage>(this, (recipient, message) =>
                {
                    // The message can arrive from the scan task's thread, so the bound properties
                    // and the command requery are run on the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        AfterScanStatus = "Scan Stopped...";
                        _canFinish = true;
                        TaskManager.Instance.ClearTasks();
                        CommandManager.InvalidateRequerySuggested();
                    });
                });

                WeakReferenceMessenger.Default.Register<ScanSuccessfulMessage>(this, (recipient, message) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _canFinish = true;
                        AfterScanStatus = "Scan Successful";
                        CommandManager.InvalidateRequerySuggested();
                        TaskManager.Instance.ClearTasks();
                        // The home page is taken from the shell's page cache, so the flag is set
                        // on the same instance the user navigates back to.
                        CanMigrate = true;
                        ((ShellWindow)Application.Current.MainWindow).Context.GetVMInstance<HomeViewModel>().CanMigrate = true;
                    });
                });

                loggingService.LogReceived += (sender, e) =>
                {
                    // Each log line becomes one line of the status text, and every append raises a
                    // change for the whole string.
                    ScanStatus += e.Message + "\n";
                };
            }

        }

        private void GetScanResult()
        {
            // The previous scan's log is replaced, and Finish is blocked until this run reports
            // back.
            ScanStatus = "Processing...\n";
            _canFinish = false;

            Task task = null;

            // The connection string is read from the serverConnection app setting on each scan, so
            // a newly saved server applies to the next scan.
            Execute coreOperations = new Execute(
                ConfigurationManager.AppSettings["serverConnection"], Ioc.Default, WeakReferenceMessenger.Default);

            task = Task.Run(() => coreOperations.GetScanResult());

            // The task is tracked under this name until either result message clears the task
            // list.
            TaskManager.Instance.AddTask(task, "GetScanResult");
        }

        private void NavigateHome()
        {
            var shellWindow = (ShellWindow)Application.Current.MainWindow;
            shellWindow.NavigateToPage(shellWindow.Context.GetVMInstance<HomeViewModel>());
        }
    }
}
