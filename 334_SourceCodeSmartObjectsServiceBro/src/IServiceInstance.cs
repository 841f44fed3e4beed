/*
 * Service instance contract: identifiers, name, service keys, plus inherited setting keys.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	#region Imports

	using System;
	using System.Collections.Generic;

	#endregion

	public interface IServiceInstance : ISettingKeyContainer
	{
		Guid Guid { get; }
		string Name { get; }
		Guid ServiceTypeGuid { get; }
		IReadOnlyDictionary<string, string> ServiceKeys { get; }
	}
}
