using CommunityToolkit.Mvvm.ComponentModel;

namespace SourceCode.MigrationTool.Common
{
    /// <summary>
    /// Only Status raises change notifications; setting RunID, SiteURL or DateTime after binding
    /// leaves the view showing old values.
    /// </summary>
    public class MigrationRunModel : ObservableObject
    {
        public string RunID { get; set; } // Unique identifier for the migration run
        public string SiteURL { get; set; } // URL of the site where the migration is running
        public string DateTime { get; set; } // Date of the migration run

        private string _status; // Status of the migration run
        public string Status
        {
            get => _status;
            set
            {
                // Notifies even when the value is unchanged, so bound views refresh on every
                // assignment.
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
    }
}
