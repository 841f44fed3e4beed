/*
 * Exposes a read-only collection of setting keys to implementers.
 */
#region Imports

using System.Collections.Generic;

#endregion
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface ISettingKeyContainer
	{
		IReadOnlyCollection<ISettingKey> SettingKeys { get; }
	}
}
