/*
 * Byte-backed flags; All equals Update | Delete, which is 0x3.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	using System;

	[Flags]
	public enum SmartObjectAssociationProtectedState : byte
	{
		None = 0,
		Update = 0x1,
		Delete = 0x2,
		All = Update | Delete
	}
}
