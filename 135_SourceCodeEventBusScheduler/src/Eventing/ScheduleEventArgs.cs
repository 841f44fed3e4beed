using System;

namespace SourceCode.EventBus.Scheduler.Eventing
{
	/// <summary>
	/// The schedule that runs: its ID, as text, and its name.
	/// </summary>
	[Serializable]
	public class ScheduleEventArgs : EventArgs
	{
		private string _scheduleID;
		private string _scheduleName;

		public ScheduleEventArgs(string scheduleID, string scheduleName)
		{
			_scheduleID = scheduleID;
			_scheduleName = scheduleName;
		}

		public string ScheduleID
		{
			get { return _scheduleID; }
		}

		public string ScheduleName
		{
			get { return _scheduleName; }
		}
	}
}
