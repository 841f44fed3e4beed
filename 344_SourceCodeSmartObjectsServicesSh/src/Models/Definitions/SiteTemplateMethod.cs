/*
 * Names the two site template methods, one single and one plural, as exact strings.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class SiteTemplateMethod
    {
        public const string GetSiteTemplate = "GetSiteTemplate";

        public const string GetSiteTemplates = "GetSiteTemplates";
    }
}
