/*
 * Lists the library service object method names. Several values differ from their constant names
 * by adding ByTitle, ById or ByIdMethod, so incoming names must be matched against the values.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class LibraryMethod
    {
        // Public methoods

        // GetLibraries
        public const string GetLibraries = "GetLibraries";

        public const string GetLibrariesForPAndD = "GetLibrariesForPAndD";

        /// <summary>
        /// The value is GetContentTypesByLibraryTitle. Its ById form below ends in ByLibraryId.
        /// </summary>
        public const string GetContentTypes = "GetContentTypesByLibraryTitle";

        // UpdateLibrary
        public const string UpdateLibrary = "UpdateLibrary";

        public const string UpdateLibraryById = "UpdateLibraryById";

        // CreateLibrary
        public const string CreateLibrary = "CreateLibrary";

        // Removing User's or Group's permission from the library
        public const string RemoveGroupOrUserPermissionFromLibrary = "RemoveGroupOrUserPermissionFromLibraryById";

        /// <summary>
        /// The library permission values all end in ById, although their constant names do not.
        /// </summary>
        public const string AddGroupOrUserPermissionToLibrary = "AddGroupOrUserPermissionToLibraryById";

        public const string DeleteUniquePermissionFromLibrary = "DeleteUniquePermissionFromLibraryById";

        // StopInheritingPermissionOnLibrary
        public const string StopInheritingPermissionOnLibrary = "StopInheritingPermissionOnLibraryById";

        // DeleteLibrary
        public const string DeleteLibrary = "DeleteLibraryByTitle";

        public const string DeleteLibraryById = "DeleteLibraryById";

        // GetLibrary
        public const string GetLibrary = "GetLibraryByTitle";

        /// <summary>
        /// GetLibrary is GetLibraryByTitle, so the title form and the ById form are distinct
        /// strings.
        /// </summary>
        public const string GetLibraryById = "GetLibraryById";

        public const string GetContentTypesById = "GetContentTypesByLibraryId";

        // RecycleLibrary
        public const string RecycleLibrary = "RecycleLibraryByTitle";

        public const string RecycleLibraryById = "RecycleLibraryById";

        // RestoreLibrary
        public const string RestoreLibrary = "RestoreLibrary";

        public const string IsLibrarySupported = "IsLibrarySupported";

        /// <summary>
        /// The value ends in ByIdMethod, not just ById.
        /// </summary>
        public const string CheckIfLibraryExists = "CheckIfLibraryExistsByIdMethod";
    }
}
