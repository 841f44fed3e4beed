/*
 * Read-only description of a service type: identifiers, names, assembly location, type name and
 * configuration.
 */
#region Imports

using System;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface IServiceType
	{
		string AssemblyLocation { get; }
		string ConfigForm { get; }
		string ConfigData { get; }
		string Description { get; }
		string DisplayName { get; }
		Guid Guid { get; }
		string Name { get; }
		string TypeFullName { get; }
	}
}
