/*
 * Lists the folder service object method names. Every value here also appears in ListItemMethod
 * with the same spelling, so both classes name each folder operation with one shared string.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class FolderMethod
    {
        // Methods
        public const string RecycleFolder = "RecycleFolder";

        // RestoreFolder
        public const string RestoreFolder = "RestoreFolder";

        // CopyFolder
        public const string CopyFolder = "CopyFolder";

        // MoveFolder
        public const string MoveFolder = "MoveFolder";

        // GetFolders
        public const string GetFolders = "GetFolders";

        // CreateFolder
        public const string CreateFolder = "CreateFolder";

        // RenameFolder
        public const string RenameFolder = "RenameFolder";

        // DeleteFolder
        public const string DeleteFolder = "DeleteFolder";

        // AddGroupOrUserPermissionToFolder
        public const string AddGroupOrUserPermissionToFolder = "AddGroupOrUserPermissionToFolder";

        /// <summary>
        /// Unlike the document permission methods, the folder permission values have no ById
        /// suffix.
        /// </summary>
        public const string RemoveGroupOrUserPermissionFromFolder = "RemoveGroupOrUserPermissionFromFolder";

        public const string StopInheritingPermissionOnFolder = "StopInheritingPermissionOnFolder";

        public const string DeleteUniquePermissionFromFolder = "DeleteUniquePermissionFromFolder";

        public const string GetPermissionsOnFolder = "GetPermissionsOnFolder";
    }
}
