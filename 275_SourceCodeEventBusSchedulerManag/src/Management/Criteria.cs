using System;

namespace SourceCode.EventBus.Scheduler.Management
{
	/// <summary>
	/// What a list request asks of the server.
	/// </summary>
	[Serializable]
	public class Criteria
	{
		public enum SortOrder
		{
			Ascending,
			Descending
		}
	}
}
