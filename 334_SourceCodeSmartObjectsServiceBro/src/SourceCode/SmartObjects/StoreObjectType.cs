/*
 * Enumeration with ServiceInstance as zero and SmartObject as one.
 */
namespace SourceCode.SmartObjects
{
	public enum StoreObjectType
	{
		ServiceInstance = 0,
		SmartObject = 1,
	}
}
