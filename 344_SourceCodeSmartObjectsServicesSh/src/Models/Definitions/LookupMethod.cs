/*
 * Holds the single lookup service method name, GetLookupItems.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class LookupMethod
    {
        public const string GetLookupItems = "GetLookupItems";
    }
}
