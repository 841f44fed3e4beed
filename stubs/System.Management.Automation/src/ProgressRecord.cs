// Stand-in for the progress a PowerShell command reports.
namespace System.Management.Automation
{
    public class ProgressRecord
    {
        public ProgressRecord(int activityId, string activity, string statusDescription)
        {
            ActivityId = activityId;
            Activity = activity;
            StatusDescription = statusDescription;
        }

        public int ActivityId { get; }

        public string Activity { get; set; }

        public string StatusDescription { get; set; }

        public int PercentComplete { get; set; } = -1;

        public ProgressRecordType RecordType { get; set; }
    }
}
