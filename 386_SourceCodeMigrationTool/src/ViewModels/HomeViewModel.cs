/*
 * Holds the home page's display state: which of the scan and migration entries is marked "Active"
 * or "Normal", the last-scan and last-migration labels, the button captions, and whether the
 * server version is supported. GetHistory reads the newest scan log and run log from the SQLite
 * store and sets these properties. Each property setter raises a change notification so bound
 * views refresh. The constructor also subscribes to VersionCheckMessage, which another page sends
 * after a server connection is saved, and answers it by running the version check against the
 * configured server connection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.Core;
using SourceCode.MigrationTool.Helpers;
using SourceCode.MigrationTool.Properties;
using System;
using System.Configuration;
using System.Linq;
using System.Windows;

namespace SourceCode.MigrationTool.ViewModels
{
    internal class HomeViewModel : ObservableObject, IPageBase
    {
        private bool _canMigrate;
        /// <summary>
        /// Backs NewMigrationActive. It stays null until CanMigrate is set to true or GetHistory
        /// runs.
        /// </summary>
        private string? _activeState;
        private string _activeStateScan;
        private string _lastScanText;
        private string _lastMigrationText;
        private string _scanButtonText;
        private string _migrationButtonText;
        private bool _isVersionCompatible;
        private string _isVersionCompatibleText;
        public string Title => string.Empty;

        public IPageBase? ParentPage { get; set; }

        public HomeViewModel()
        {
            // The scan entry starts as the active choice and the labels show placeholder history,
            // so the page has sensible values before GetHistory supplies real ones.
            _activeStateScan = "Active";
            _lastScanText = string.Format(Resources.Label_LastScanText, "No scan history");
            _lastMigrationText = string.Format(Resources.Label_LastMigrationText, "No migration history");
            _scanButtonText = "Start scan";
            _migrationButtonText = Resources.ButtonTextNewMigration;
            IsVersionCompatibleText = "";
            // The messenger holds this instance weakly, so the subscription does not keep the view
            // model alive. The message carries no data and only triggers a fresh check.
            WeakReferenceMessenger.Default.Register<VersionCheckMessage>(this, (recipient, message) =>
            {
                // Invoke runs the check on the UI thread and blocks the sending thread until it
                // finishes, so the bound properties below change on the thread that owns the view.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A new Execute is built from the "serverConnection" app setting on every
                    // check, so each check uses the connection saved most recently.
                    Execute FindSiteTitle = new(ConfigurationManager.AppSettings["serverConnection"], CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default, WeakReferenceMessenger.Default);
                    if (FindSiteTitle is not null)
                    {
                        try
                        {
                            // A false result and any exception from the check are handled the same
                            // way: the flag is cleared and the upgrade text is shown.
                            IsVersionCompatible = FindSiteTitle.CheckServerVersionSuported();
                            if (!IsVersionCompatible)
                            {
                                IsVersionCompatibleText = "Your CALRELIO Cloud version is not compatible for this tool. Upgrade to version 21 or higher";
                            }
                        }
                        catch
                        {
                            IsVersionCompatible = false;
                            IsVersionCompatibleText = "Your CALRELIO Cloud version is not compatible for this tool. Upgrade to version 21 or higher";
                        }
                    }
                });
            });

        }

        public bool IsVersionCompatible
        {
            get
            {
                return _isVersionCompatible;
            }

            set
            {
                _isVersionCompatible = value;
                OnPropertyChanged(nameof(IsVersionCompatible));
            }
        }

        public string IsVersionCompatibleText
        {
            get
            {
                return _isVersionCompatibleText;
            }

            set
            {
                _isVersionCompatibleText = value;
                OnPropertyChanged(nameof(IsVersionCompatibleText));
            }
        }

        public bool CanMigrate
        {
            get
            {
                return _canMigrate;
            }

            // Setting true also marks the migration entry "Active" and the scan entry "Normal".
            // Setting false leaves both entries unchanged, so callers that clear it set the
            // entries themselves, as GetHistory does.
            set
            {
                _canMigrate = value;
                if (_canMigrate)
                {
                    NewMigrationActive = "Active";
                    NewScanActive = "Normal";
                }
                OnPropertyChanged(nameof(CanMigrate));
            }
        }

        public string? NewMigrationActive
        {
            get
            {
                return _activeState;
            }

            set
            {
                _activeState = value;
                OnPropertyChanged(nameof(NewMigrationActive));
            }
        }

        public string NewScanActive
        {
            get
            {
                return _activeStateScan;
            }

            set
            {
                _activeStateScan = value;
                OnPropertyChanged(nameof(NewScanActive));
            }
        }

        public string LastScanText
        {
            get
            {
                return _lastScanText;
            }

            set
            {
                _lastScanText = value;
                OnPropertyChanged(nameof(LastScanText));
            }
        }

        public string LastMigrationText
        {
            get
            {
                return _lastMigrationText;
            }

            set
            {
                _lastMigrationText = value;
                OnPropertyChanged(nameof(LastMigrationText));
            }
        }

        public string ScanButtonText
        {
            get
            {
                return _scanButtonText;
            }

            set
            {
                _scanButtonText = value;
                OnPropertyChanged(nameof(ScanButtonText));
            }
        }

        public string MigrationButtonText
        {
            get
            {
                return _migrationButtonText;
            }

            set
            {
                _migrationButtonText = value;
                OnPropertyChanged(nameof(MigrationButtonText));
            }
        }

        /// <summary>
        /// Returns the formatted time of the newest scan, the formatted time of the newest run, and
        /// the status of each, in that order. Each item is null when its log is empty. Scan history
        /// is applied first and run history second. A run with status "Done" sets
        /// NewMigrationActive back to "Normal" even when a completed scan has just set it to
        /// "Active".
        /// </summary>
        public Tuple<string, string, string, string> GetHistory()
        {
            string? scanHistoryString = null;
            string? migrationHistoryString = null;

            var LastScanLog = SqliteDataBaseAccess.GetScanLogs();

            if (LastScanLog.Count > 0)
            {
                var x = LastScanLog.LastOrDefault();
                if (x != null)
                {
                    // Only a scan with status "Completed" enables migration. Any other status,
                    // such as an unfinished scan, disables migration and offers a new scan
                    // instead.
                    if (x.Status == "Completed")
                    {
                        CanMigrate = true;
                        NewMigrationActive = "Active";
                        ScanButtonText = Resources.ButtonTextRestartScan;
                    }
                    else
                    {
                        CanMigrate = false;
                        NewMigrationActive = "Normal";
                        NewScanActive = "Active";
                        ScanButtonText = Resources.ButtonTextNewScan;
                    }
                    // ScanTime is parsed with the current culture's rules and shown as a
                    // four-digit year, two-digit month and day separated by slashes, then 24-hour
                    // time. A null or unparseable value throws here.
                    scanHistoryString = DateTime.Parse(x.ScanTime!).ToString("yyyy/MM/dd HH:mm:ss");
                    LastScanText = string.Format(Resources.Label_LastScanText, scanHistoryString);
                }

            }

            // The last entry in the returned list is treated as the newest run.
            var LastRunLog = SqliteDataBaseAccess.GetRunLogs();

            if (LastRunLog.Count > 0)
            {
                var x = LastRunLog.LastOrDefault();
                if (x != null)
                {
                    migrationHistoryString = DateTime.Parse(x.DateTime!).ToString("yyyy/MM/dd HH:mm:ss");
                    LastMigrationText = string.Format(Resources.Label_LastMigrationText, migrationHistoryString);
                    if (x.Status == "Done")
                    {
                        NewMigrationActive = "Normal";
                    }
                    // The migration button caption changes once any run exists, whatever that
                    // run's status is.
                    MigrationButtonText = Resources.ButtonTextRestartMigration;
                }

            }

            // LastOrDefault is called again on both lists so the statuses are null rather than
            // throwing when a log is empty.
            return Tuple.Create(scanHistoryString, migrationHistoryString, LastScanLog.LastOrDefault()?.Status, LastRunLog.LastOrDefault()?.Status);
        }
    }
}
