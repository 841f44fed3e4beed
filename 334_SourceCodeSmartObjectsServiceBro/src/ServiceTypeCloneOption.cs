/*
 * Flags enumeration with None, Config, and All set to every bit.
 */
#region Imports

using System;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	[Flags]
	public enum ServiceTypeCloneOption
	{
		None = 0,
		Config = 1,
		All = ~0
	}
}
