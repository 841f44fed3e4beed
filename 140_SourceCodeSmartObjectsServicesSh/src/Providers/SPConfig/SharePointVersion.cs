/*
 * SharePoint versions; SharePoint2010 and Client14 share Version14's value, so all three compare
 * equal.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    public enum SharePointVersion
    {
        Version14,
        Version15,
        Version15Compatibility,
        Version16,
        Unknown,
        SharePoint2010 = Version14,
        Client14 = Version14
    }
}
