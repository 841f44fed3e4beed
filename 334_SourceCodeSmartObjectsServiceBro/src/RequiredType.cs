/*
 * Three-value enumeration in which Default is explicitly zero.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum RequiredType
	{
		Default = 0,
		Required,
		Optional
	}
}
