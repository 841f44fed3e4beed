using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Represents how the data from the joined services is combined.
	/// </summary>
	public enum ServiceJoinType
	{
		/// <summary>
		/// Results in dataset containing rows where it matches data in both services. Does not include non joined rows.
		/// </summary>
		inner,
		/// <summary>
		/// Results in dataset containg data in full, data in both services will be included, including non joined rows.
		/// </summary>
		outer
	}
}
