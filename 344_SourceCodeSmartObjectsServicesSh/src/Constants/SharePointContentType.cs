/*
 * Names the content type property keys (id, name, flags, fields) as shared strings so every lookup
 * uses one spelling.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {

    public static class SharePointContentType {
        public static string Id = "Id";
        public static string StringId = "StringId";
        public static string Name = "Name";
        public static string ReadOnly = "ReadOnly";
        public static string Hidden = "Hidden";
        public static string Fields = "Fields";
    }
}
