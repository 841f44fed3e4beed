/*
 * Enumeration of two named values: Text and Xml.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum XmlMappingType
	{
		Text,
		Xml,
	}
}
