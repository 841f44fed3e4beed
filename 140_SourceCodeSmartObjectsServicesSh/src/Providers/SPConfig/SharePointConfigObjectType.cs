/*
 * SharePoint object kinds that configuration applies to: content type, field, list and site.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    public enum SharePointConfigObjectType
    {
        ContentType,
        Field,
        List,
        Site
    }
}
