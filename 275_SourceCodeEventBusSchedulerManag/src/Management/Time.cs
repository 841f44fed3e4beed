using System;

namespace SourceCode.EventBus.Scheduler.Management
{
	/// <summary>
	/// A start time of a schedule's recurrence pattern, read as the authoring Time reads it.
	/// </summary>
	[Serializable]
	public class Time : SourceCode.EventBus.Scheduler.Authoring.Time
	{
		public Time(int Hour, int Minute)
			: base(Hour, Minute)
		{
		}

		public Time(string time)
			: base(time)
		{
		}
	}
}
