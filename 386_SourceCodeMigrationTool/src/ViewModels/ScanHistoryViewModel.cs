/*
 * View model for the scan history page. It holds the scan log entries read from the SQLite store
 * when it is constructed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SourceCode.MigrationTool.Core;
using SourceCode.MigrationTool.Common;
using System.Collections.Generic;

namespace SourceCode.MigrationTool.ViewModels
{
    internal class ScanHistoryViewModel : ObservableObject, IPageBase
    {
        public string Title => "Scan history";
        public IPageBase ParentPage { get; set; }

        private List<ScanModel> _scanItems;
        public List<ScanModel> ScanItems
        {
            get
            {
                return _scanItems;
            }
            set
            {
                _scanItems = value;
                OnPropertyChanged(nameof(ScanItems));
            }
        }

        public ScanHistoryViewModel() 
        {
            _scanItems = new List<ScanModel>();
            // The logs are read only here; later changes appear only if ScanItems is reassigned,
            // since its setter raises the change notification.
            ScanItems = SqliteDataBaseAccess.GetScanLogs();

        }
    }
}
