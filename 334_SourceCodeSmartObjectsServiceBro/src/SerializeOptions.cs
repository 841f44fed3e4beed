/*
 * Flags enumeration in which Default is zero and one option uses bit 1.
 */
#region Imports

using System;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	[Flags]
	public enum SerializeOptions
	{
		Default = 0,
		IncludeExecutionBlocksCompact = 1
	}
}
