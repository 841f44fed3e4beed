/*
 * Gathers the property key strings used to read a list, from its identity and base type to its
 * flags and child collections, so every caller uses the same spelling.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {

    public static class SharePointList {
        /// <summary>
        /// Several keys here, such as Id, Title, Hidden and Fields, have the same text as keys in
        /// the web, field and content type classes, so one value can serve each of them.
        /// </summary>
        public static string Id = "Id";
        public static string Created = "Created";
        public static string Title = "Title";
        public static string BaseType = "BaseType";    // Via BaseTemplate
        public static string BaseTemplate = "BaseTemplate";    // Via BaseTemplate
        public static string ContentTypesEnabled = "ContentTypesEnabled";
        public static string EnableAttachments = "EnableAttachments";
        public static string EnableFolderCreation = "EnableFolderCreation";
        public static string EnableVersioning = "EnableVersioning";
        public static string EnableMinorVersions = "EnableMinorVersions";
        public static string EnableModeration = "EnableModeration";
        public static string EntityTypeName = "EntityTypeName";
        public static string ImageUrl = "ImageUrl";
        public static string RootFolder = "RootFolder";
        public static string SchemaXml = "SchemaXml";
        public static string ParentWebUrl = "ParentWebUrl";
        public static string Hidden = "Hidden";
        public static string AllowContentTypes = "AllowContentTypes";
        public static string Fields = "Fields";
        public static string ContentTypes = "ContentTypes";
        public static string Forms = "Forms";
    }
}
