using System;

namespace SourceCode.EventBus.Scheduler.Management
{
	/// <summary>
	/// A schedule as the management server lists it: the authoring schedule, with the recurrence
	/// types its readers switch on.
	/// </summary>
	[Serializable]
	public class Schedule : SourceCode.EventBus.Scheduler.Authoring.Schedule
	{
		/// <summary>
		/// The values of RecurrenceTypeID, as the authoring RecurrenceType numbers them.
		/// </summary>
		public enum RecurrenceType
		{
			Interval = SourceCode.EventBus.Scheduler.Authoring.RecurrenceType.Interval,
			Daily = SourceCode.EventBus.Scheduler.Authoring.RecurrenceType.Daily,
			Weekly = SourceCode.EventBus.Scheduler.Authoring.RecurrenceType.Weekly,
			Monthly = SourceCode.EventBus.Scheduler.Authoring.RecurrenceType.Monthly,
			Yearly = SourceCode.EventBus.Scheduler.Authoring.RecurrenceType.Yearly,
		}

		public Schedule(int recurrencyTypeID)
			: base(recurrencyTypeID)
		{
		}
	}
}
