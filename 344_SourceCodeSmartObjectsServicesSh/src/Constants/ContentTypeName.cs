/*
 * Holds two shared content type name strings as static fields.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {

    public static class ContentTypeName {
        public static string Folder = "Folder";
        public static string Default = "default";
    }
}
