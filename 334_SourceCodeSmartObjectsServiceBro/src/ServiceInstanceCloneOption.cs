/*
 * Bit flags, one bit per option, that can be combined with OR. All is ~0, with every bit set, so
 * it includes each defined flag.
 */
#region Imports

using System;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	[Flags]
	public enum ServiceInstanceCloneOption
	{
		None = 0,
		ServiceTypeGuid = 1,
		ServiceType = 2,
		ServiceTypeName = 4,
		Config = 8,
		HasPassword = 16,
		Password = 32,
		Folders = 64,
		ServiceExtend = 128,
		ServiceMetadata = 256,
		WebServiceMetadataStream = 512,
		All = ~0,
	}
}
