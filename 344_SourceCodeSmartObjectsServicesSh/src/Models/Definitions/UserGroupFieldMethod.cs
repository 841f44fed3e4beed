/*
 * Holds the single user and group field method name, Search.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class UserGroupFieldMethod
    {
        public const string Search = "Search";
    }
}
