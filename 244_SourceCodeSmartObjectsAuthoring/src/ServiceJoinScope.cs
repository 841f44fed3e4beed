using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Represents the state of the joined service data
	/// </summary>
	public enum ServiceJoinScope
	{
		/// <summary>
		/// There is no set join state so the data will not be joined.
		/// </summary>
		none,
		/// <summary>
		/// This service is the Left service of the join. 
		/// </summary>
		left,
		/// <summary>
		/// This service is the Right service of the join. 
		/// </summary>
		right,
		/// <summary>
		/// There is no set left or right service so the data set represents a full outer join of the services. 
		/// </summary>
		full
	}
}
