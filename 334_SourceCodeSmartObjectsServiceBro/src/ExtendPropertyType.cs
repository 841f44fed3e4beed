/*
 * Enumeration of five named values, ending with Default.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum ExtendPropertyType
	{
		Defined,
		UniqueIdAuto,
		UniqueAuto,
		UniqueId,
		Default,
	}
}
