/*
 * Enumeration of three named values: Simple, Advanced and Outbound.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum SmartObjectMode
	{
		Simple,
		Advanced,
		Outbound,
	}
}
