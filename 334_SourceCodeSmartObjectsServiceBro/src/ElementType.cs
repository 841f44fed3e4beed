/*
 * Enumeration of two named values: Property and Parameter.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum ElementType
	{
		Property,
		Parameter,
	}
}
