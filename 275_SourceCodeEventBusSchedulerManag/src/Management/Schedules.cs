using System;
using System.Collections;

namespace SourceCode.EventBus.Scheduler.Management
{
	/// <summary>
	/// One page of schedules, with the count of all the schedules that match.
	/// </summary>
	[Serializable]
	public class Schedules : CollectionBase
	{
		private int _totalCount = -1;

		/// <summary>
		/// -1 until the first row gives the total.
		/// </summary>
		public int TotalCount
		{
			get { return _totalCount; }
			set { _totalCount = value; }
		}

		public Schedule this[int index]
		{
			get { return (Schedule)InnerList[index]; }
		}

		public int Add(Schedule schedule)
		{
			return InnerList.Add(schedule);
		}
	}
}
