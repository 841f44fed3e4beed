/*
 * Backs the migration history page. It lists run logs from the SQLite store and offers a single
 * command that reverts all migrations. StartRevertAll disables the command and starts the revert
 * on a background task registered with TaskManager. The outcome arrives later as RevertMessage or
 * RevertFailedMessage. The handlers for those messages enable the command again, reload the run
 * logs and clear TaskManager's tasks. Log lines from ILoggingService are appended to
 * MigrationStatus as they arrive.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.Core;
using SourceCode.MigrationTool.Helpers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SourceCode.MigrationTool.ViewModels
{
    internal class MigrationHistoryViewModel : ObservableObject, IPageBase
    {
        private List<MigrationRunModel> _runLogItems;
        ICommand? _startRevertAllCommand;
        private string? _revertStatuse;

        private string _migrationStatus = string.Empty;
        /// <summary>
        /// Starts true so the revert command is available when the page opens. It is false only
        /// while a revert is running.
        /// </summary>
        private bool _reverting = true;
        private ILoggingService? _loggingService;
        private string _revertingVisibility = "Collapsed";
        private System.Windows.GridLength _secondRowHeight;

        public string Title => "Migration history";
        public IPageBase? ParentPage { get; set; }

        /// <summary>
        /// Replaced as a whole list rather than changed in place, so the change notification makes
        /// bindings pick up the reloaded logs.
        /// </summary>
        public List<MigrationRunModel> RunLogItems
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

        public string MigrationStatus
        {
            get => _migrationStatus;
            set
            {
                _migrationStatus = value;
                OnPropertyChanged(nameof(MigrationStatus));
            }
        }
        public bool Reverting
        {
            get => _reverting;
            set
            {
                _reverting = value;
                OnPropertyChanged(nameof(Reverting));
            }
        }

        public string RevertingVisibility
        {
            get => _revertingVisibility;
            set
            {
                _revertingVisibility = value;
                OnPropertyChanged(nameof(RevertingVisibility));
            }
        }

        public ICommand StartRevertAllCommand
        {
            get
            {
                if (_startRevertAllCommand == null)
                {
                    // The command is created once on first access. Its can-execute predicate reads
                    // Reverting, so it is unavailable while a revert is running.
                    _startRevertAllCommand = new RelayCommand((param) => StartRevertAll(), (param) => Reverting);
                }
                return _startRevertAllCommand;
            }
        }


        public string? RevertStatus
        {

            get
            {
                return _revertStatuse;
            }

            set
            {
                _revertStatuse = value;
                OnPropertyChanged(nameof(RevertStatus));
            }
        }

        public GridLength SecondRowHeight
        {
            get
            {
                return _secondRowHeight;
            }
            set
            {
                // Notifies only on a real change. The row starts at 1 pixel and becomes 1 star
                // when a revert starts.
                if (_secondRowHeight != value)
                {
                    _secondRowHeight = value;
                    OnPropertyChanged(nameof(SecondRowHeight));
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its errors. The catch covers only the
        /// setup below, because failures inside the background task are reported through the revert
        /// messages.
        /// </summary>
        private async void StartRevertAll()
        {
            RevertStatus = "Reverting in progress";
            Reverting = false;
            // Yields back to the dispatcher so the status text and disabled command can be
            // processed before the revert work is set up.
            await Task.Delay(1);
            try
            {
                SecondRowHeight = new System.Windows.GridLength(1, GridUnitType.Star);
                Task coreTask = default;
                Execute coreOperations = new(ConfigurationManager.AppSettings["serverConnection"], CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default, WeakReferenceMessenger.Default);
                // ExecuteRecoverAll runs off the UI thread. TaskManager tracks the task under the
                // name "RevertAll" until a result message clears it.
                coreTask = Task.Run(() =>
                {
                    coreOperations.ExecuteRecoverAll();
                });
                TaskManager.Instance.AddTask(coreTask, "RevertAll");
            }
            catch (Exception e)
            {
                RevertStatus = "Error occurred: " + e.Message;
            }
        }
        public MigrationHistoryViewModel()
        {
            // The log row starts at 1 pixel and widens only when a revert begins.
            SecondRowHeight = new System.Windows.GridLength(1);

            GetRunLogs();
            var loggingService = Ioc.Default.GetService<ILoggingService>();
            // With no logging service registered, the constructor returns here. The log
            // subscription and both revert message handlers are then never set up, so Reverting
            // would stay false after a revert is started.
            if (loggingService == null) return;

            _loggingService = loggingService;
            loggingService.LogReceived += (sender, e) =>
            {
                // Each message is appended with a newline, so MigrationStatus grows for the
                // lifetime of this view model.
                MigrationStatus = MigrationStatus + e.Message + "\n";
            };
            WeakReferenceMessenger.Default.Register<RevertFailedMessage>(this, (recipient, message) =>
            {
                // Revert results are posted from the background task. Invoke moves the property
                // changes onto the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Reverting = true;
                    RevertStatus = "Revert failed";
                    GetRunLogs();
                    TaskManager.Instance.ClearTasks();                    
                });
            });
            WeakReferenceMessenger.Default.Register<RevertMessage>(this, (recipient, message) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Reverting = true;
                    RevertStatus = "Reverting completed successfully";
                    GetRunLogs();
                    TaskManager.Instance.ClearTasks();                    
                });
            });
        }

        private void GetRunLogs()
        {
            RunLogItems = SqliteDataBaseAccess.GetRunLogs();
        }
    }
}
