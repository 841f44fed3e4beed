/*
 * Enumeration of three named values: Read, List and Report.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum DefaultMethodType
	{
		Read,
		List,
		Report,
	}
}
