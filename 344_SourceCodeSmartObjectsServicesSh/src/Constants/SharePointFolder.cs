/*
 * Holds property key strings for a list's root folder and for folders; both classes use the same
 * Name key.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants { 
    public static class SharePointRootFolder {
        public static string Name = "Name";
        public static string ServerRelativeUrl = "ServerRelativeUrl";
        public static string ContentTypeOrder = "ContentTypeOrder";
        public static string Folders = "Folders";
    }

    public static class SharePointFolder {
        public static string Name = "Name";
    }
}
