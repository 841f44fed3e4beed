/*
 * Names the recycle bin methods. GetRecycleBinItems has the same value as
 * SiteMethod.GetRecycleBinItems, so that string is shared.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class RecycleBinMethod
    {
        public const string GetRecycleBinItem = "GetRecycleBinItem";

        public const string DeleteRecycleBinItem = "DeleteRecycleBinItem";

        public const string GetRecycleBinItems = "GetRecycleBinItems";

        public const string RestoreItem = "RestoreItem";
    }
}
