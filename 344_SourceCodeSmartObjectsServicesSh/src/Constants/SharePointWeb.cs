/*
 * Holds the property key strings read from a web, including its child Webs and Lists collections.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {
    public static class SharePointWeb {
        public static string Id = "Id";
        public static string Url = "Url";
        public static string Title = "Title";
        public static string Webs = "Webs";
        public static string Lists = "Lists";
        public static string WebTemplate = "WebTemplate";
    }
}
