/*
 * Enumeration of six named method kinds, from Read to Execute.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum MethodType
	{
		Read,
		Create,
		Update,
		Delete,
		List,
		Execute,
	}
}
