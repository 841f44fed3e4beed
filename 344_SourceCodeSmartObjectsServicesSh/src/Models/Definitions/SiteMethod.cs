/*
 * Lists the site service object method names, matched exactly. CreateSite equals
 * SiteCollectionMethod.CreateSite, and GetRecycleBinItems equals the RecycleBinMethod value, so
 * those strings are shared.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class SiteMethod
    {
        public const string CreateSite = "CreateSite";

        public const string GetSite = "GetSite";

        public const string GetSites = "GetSites";

        public const string GetSubSite = "GetSubSite";

        public const string UpdateSite = "UpdateSite";

        public const string AddGroupOrUserPermissionToSite = "AddGroupOrUserPermissionToSite";

        public const string RemoveUserOrGroupPermissionFromSite = "RemoveUserOrGroupPermissionFromSite";

        /// <summary>
        /// The site permission names mix forms: GroupOrUser for adding, UserOrGroup for removing,
        /// and a plural Permissions for stop and delete.
        /// </summary>
        public const string StopInheritingPermissionsFromSite = "StopInheritingPermissionsFromSite";

        public const string DeleteUniquePermissionsFromSite = "DeleteUniquePermissionsFromSite";

        public const string DeleteSubSite = "DeleteSubSite";

        public const string DeleteRecycleBinItems = "DeleteRecycleBinItems";

        public const string GetSubSites = "GetSubSites";

        public const string GetRecycleBinItems = "GetRecycleBinItems";
    }
}
