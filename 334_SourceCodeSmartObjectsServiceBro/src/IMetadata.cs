/*
 * Shared display name, description and read-only service key lookup.
 */
#region Imports

using System.Collections.Generic;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface IMetadata
	{
		string DisplayName { get; }
		string Description { get; }
		IReadOnlyDictionary<string, string> ServiceKeys { get; }
	}
}
