using System;

namespace SourceCode.KO
{
	/// <summary>
	/// Throughput limits of a process set, or of the server when ServerDefault is set.
	/// </summary>
	public interface IProcSetThreshold
	{
		int ProcInstCountLimit { get; }
		TimeSpan ProcInstCountDuration { get; }
		int ActInstCountLimit { get; }
		TimeSpan ActInstCountDuration { get; }
		bool ServerDefault { get; }
	}
}
