using System;

namespace SourceCode.EventBus.Scheduler.Eventing
{
	/// <summary>
	/// Raised by the scheduler server each time a schedule runs. The event is static, so the
	/// scheduler event recorders that subscribe to it when they start hear every run, whichever
	/// instance raises it.
	/// </summary>
	public class SchedulerEvents
	{
		public static event EventHandler<ScheduleEventArgs> ScheduleExecute;

		/// <summary>
		/// A recorder's exception reaches the caller, which logs the run as failed.
		/// </summary>
		public void RaiseScheduleExecute(ScheduleEventArgs e)
		{
			EventHandler<ScheduleEventArgs> handler = ScheduleExecute;

			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
