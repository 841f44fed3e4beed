/*
 * Enumeration of four named values: None, Left, Right and Full.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum ServiceJoinScope
	{
		None,
		Left,
		Right,
		Full,
	}
}
