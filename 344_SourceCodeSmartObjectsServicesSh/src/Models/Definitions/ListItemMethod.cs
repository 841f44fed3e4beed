/*
 * Lists the method names of the list item service object as string constants, matched exactly. The
 * class brings together item, folder, attachment and version operations. Many values equal those
 * in FolderMethod, AttachmentMethod and DocumentMethod, so the same string names the same
 * operation across service objects. A few values differ from their constant names.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    /// <summary>
    /// Lists SharePoint ListItem service methods supported
    /// </summary>
    public static class ListItemMethod
    {
        // Methods
        public const string AddAttachment = "AddAttachment";

        public const string CreateFolder = "CreateFolder";

        public const string DeleteAllVersions = "DeleteAllVersions";

        public const string DeleteMinorVersions = "DeleteMinorVersions";

        public const string GetAttachment = "GetAttachment";

        public const string GetAttachments = "GetAttachments";

        /// <summary>
        /// The constant is GetAttachmentList, but the value is GetAttachmentsList, the same as
        /// AttachmentMethod.GetAttachmentsList.
        /// </summary>
        public const string GetAttachmentList = "GetAttachmentsList";

        /// <summary>
        /// Same value as ChoiceMethod.GetFieldMetadata, whose constant name uses a lowercase d.
        /// </summary>
        public const string GetFieldMetaData = "GetFieldMetaData";

        public const string GetFolders = "GetFolders";

        public const string GetListItems = "GetListItems";

        /// <summary>
        /// The plain, WithMethodOptions, ForLookup, WithoutLookupValues and ByView forms are five
        /// distinct values for listing items.
        /// </summary>
        public const string GetListItemsWithMethodOptions = "GetListItemsWithMethodOptions";

        public const string GetListItemsForLookup = "GetListItemsForLookup";

        public const string GetListItem = "GetListItem";

        public const string GetSharePointTimeZone = "GetSharePointTimeZone";

        /// <summary>
        /// GetListItemByTitle and GetListItemmByTitle below are distinct strings, so a caller
        /// sending one is not matched by the other.
        /// </summary>
        public const string GetListItemByTitle = "GetListItemByTitle";

        public const string GetListItemmByTitle = "GetListItemmByTitle";

        public const string GetListItemByName = "GetListItemByName";

        public const string GetVersion = "GetVersion";

        public const string GetVersions = "GetVersions";

        public const string CreateListItem = "CreateListItem";

        /// <summary>
        /// Calendar events have their own create and update values, separate from CreateListItem
        /// and UpdateListItem.
        /// </summary>
        public const string CreateCalendarEvent = "CreateCalendarEvent";

        /// <summary>
        /// Item permission values end in ById. The folder permission values have no suffix,
        /// matching FolderMethod.
        /// </summary>
        public const string AddGroupOrUserPermissionToListItemById = "AddGroupOrUserPermissionToListItemById";

        public const string AddGroupOrUserPermissionToFolder = "AddGroupOrUserPermissionToFolder";

        public const string RemoveGroupOrUserPermissionFromListItemById = "RemoveGroupOrUserPermissionFromListItemById";

        public const string RemoveGroupOrUserPermissionFromFolder = "RemoveGroupOrUserPermissionFromFolder";

        public const string StopInheritingPermissionOnListItemById = "StopInheritingPermissionOnListItemById";

        public const string StopInheritingPermissionOnFolder = "StopInheritingPermissionOnFolder";

        public const string DeleteUniquePermissionFromListItemById = "DeleteUniquePermissionFromListItemById";

        public const string DeleteUniquePermissionFromFolder = "DeleteUniquePermissionFromFolder";

        public const string UpdateListItem = "UpdateListItem";

        public const string UpdateCalendarEvent = "UpdateCalendarEvent";

        public const string DeleteListItem = "DeleteListItem";

        public const string RecycleListItem = "RecycleListItem";

        public const string RestoreListItem = "RestoreListItem";

        public const string ApproveContent = "ApproveContent";

        /// <summary>
        /// Copy and Move each come in item, folder and From forms, and each is a separate value.
        /// </summary>
        public const string CopyListItem = "CopyListItem";

        public const string CopyFolder = "CopyFolder";

        public const string MoveListItem = "MoveListItem";

        public const string MoveFolder = "MoveFolder";

        public const string CopyListItemFrom = "CopyListItemFrom";

        public const string MoveListItemFrom = "MoveListItemFrom";

        public const string RenameFolder = "RenameFolder";

        public const string RemoveAttachment = "RemoveAttachment";

        public const string RemoveAllAttachments = "RemoveAllAttachments";

        public const string DeleteFolder = "DeleteFolder";

        public const string RestoreVersion = "RestoreVersion";

        public const string RecycleFolder = "RecycleFolder";

        public const string RestoreFolder = "RestoreFolder";

        /// <summary>
        /// WithoutLookupValues variants exist for the id, name and title getters and for the item
        /// listing.
        /// </summary>
        public const string GetListItemByIdWithoutLookupValues = "GetListItemByIdWithoutLookupValues";
        public const string GetListItemByNameWithoutLookupValues = "GetListItemByNameWithoutLookupValues";
        public const string GetListItemByTitleWithoutLookupValues = "GetListItemByTitleWithoutLookupValues";
        public const string GetListItemsWithoutLookupValues = "GetListItemsWithoutLookupValues";
        public const string GetListItemsByView = "GetListItemsByView";
        public const string RenderListFormDataForLookups = "RenderListFormDataForLookups";

        /// <summary>
        /// These match FolderMethod.GetPermissionsOnFolder and follow the ById form used by the
        /// other item permission values.
        /// </summary>
        public const string GetPermissionsOnFolder = "GetPermissionsOnFolder";
        public const string GetPermissionsOnListItemById = "GetPermissionsOnListItemById";
    }
}
