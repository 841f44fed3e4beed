/*
 * Holds one activity's chart row: activity and process names, duration, instance count, process
 * version, preformatted values and per-row maxima.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Charts
{
	public class ActivityInstanceResult
	{
        public string ActName { get; set; }

        public string ActDisplayName { get; set; }

        public string FullProcName { get; set; }

        public int Duration { get; set; }

		public int InstanceCount { get; set; }

		public int ProcessVersion { get; set; }

		public string FormattedDuration { get; set; }

		public string FullName { get; set; }

		public string FullProcActName { get; set; }

		public int FormattedInstances { get; set; }

		public int MaxInstanceCount { get; set; }

		public int MaxDuration { get; set; }

		/// <summary>
		/// Read-only, so it always serializes as the text of false.ToString(), which is "False".
		/// </summary>
		public string NoRecords => false.ToString();
	}
}
