/*
 * Lists the list service object method names. Several values add ByTitle, ById or ByIdMethod to
 * the constant name, so incoming names must be matched against the values. The permission names
 * use UserOrGroup, where LibraryMethod uses GroupOrUser.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class ListMethod
    {
        // Methods
        public const string GetLists = "GetLists";

        public const string GetListsForPAndD = "GetListsForPAndD";

        public const string GetListFieldsById = "GetListFieldsById";

        /// <summary>
        /// The value is GetContentTypesByListTitle. Its ById form is GetContentTypesByListId.
        /// </summary>
        public const string GetContentTypes = "GetContentTypesByListTitle";

        // CreateList
        public const string CreateList = "CreateList";

        // UpdateList
        public const string UpdateList = "UpdateList";

        public const string UpdateListById = "UpdateListById";

        // Removing User's or Group's permission from the list
        public const string RemoveUserOrGroupPermissionFromList = "RemoveUserOrGroupPermissionFromListById";

        /// <summary>
        /// The list permission values end in ById, although their constant names do not.
        /// </summary>
        public const string AddUserOrGroupPermissionToList = "AddUserOrGroupPermissionToListById";

        public const string DeleteUniquePermissionsFromList = "DeleteUniquePermissionsFromListById";

        // StopInheritingPermissionsOnList
        public const string StopInheritingPermissionsOnList = "StopInheritingPermissionsOnListById";

        // DeleteList
        public const string DeleteList = "DeleteListByTitle";

        /// <summary>
        /// DeleteList is DeleteListByTitle, so the title form and the ById form are distinct
        /// values.
        /// </summary>
        public const string DeleteListById = "DeleteListById";

        // GetList
        public const string GetList = "GetListByTitle";

        /// <summary>
        /// There are three single-list getters: by title, by name and by id.
        /// GetListWithSpecifiedProperties is a fourth, separate value.
        /// </summary>
        public const string GetListByName = "GetListByName";

        public const string GetListById = "GetListById";

        public const string GetListWithSpecifiedProperties = "GetListWithSpecifiedProperties";

        public const string GetListFieldById = "GetListFieldById";

        public const string GetListFieldByInternalName = "GetListFieldByInternalName";

        public const string GetListForPAndD = "GetListForPAndD";

        public const string GetContentTypesById = "GetContentTypesByListId";

        // RecycleList
        public const string RecycleList = "RecycleListByTitle";

        public const string RecycleListById = "RecycleListById";

        // RestoreList
        public const string RestoreList = "RestoreList";

        public const string IsListSupported = "IsListSupported";

        /// <summary>
        /// The value ends in ByIdMethod.
        /// </summary>
        public const string CheckIfListExists = "CheckIfListExistsByIdMethod";

        public const string GetListItemFieldValuesById = "GetListItemFieldValuesById";

        public const string AddContentTypes = "AddContentTypes";
    }
}
