/*
 * Two extended-property kinds: ExtendType is 0 and Name is 1.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
	public enum ExtendPropertyType
	{
		ExtendType,
        Name
	}
}
