/*
 * Names site collection create and delete. CreateSite equals SiteMethod.CreateSite.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class SiteCollectionMethod
    {
        public const string CreateSite = "CreateSite";

        public const string DeleteSite = "DeleteSite";
    }
}
