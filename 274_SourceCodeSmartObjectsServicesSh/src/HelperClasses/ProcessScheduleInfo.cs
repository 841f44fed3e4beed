/*
 * Plain property bag for a scheduled process: its name and full process name, description,
 * recurrence pattern, enabled flag, last run date kept as text, and counts of successful and
 * failed runs.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.HelperClasses
{
	class ProcessScheduleInfo
	{
		public string Description { get; set; }
		public bool Enabled { get; set; }
		public int FailedCount { get; set; }
		public int ID { get; set; }
		public string LastRunDate { get; set; }
		public string Name { get; set; }
		public string ProcessFullName { get; set; }
		public string RecurrencePattern { get; set; }
		public int SuccessfulCount { get; set; }
	}
}
