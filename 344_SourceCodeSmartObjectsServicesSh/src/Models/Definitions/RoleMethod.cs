/*
 * Lists the role service object method names, each value equal to its constant name. Besides
 * create, get, update and delete, four separate values add users and groups to a role or remove
 * them from it. DeleteRolePermission is distinct from DeleteRole.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class RoleMethod
    {
        // Public method public constants
        public const string CreateRole = "CreateRole";

        public const string GetRole = "GetRole";

        public const string UpdateRole = "UpdateRole";

        public const string DeleteRole = "DeleteRole";

        public const string DeleteRolePermission = "DeleteRolePermission";

        public const string GetRoles = "GetRoles";

        public const string AddUserToRole = "AddUserToRole";

        public const string AddGroupToRole = "AddGroupToRole";

        public const string RemoveUserFromRole = "RemoveUserFromRole";

        public const string RemoveGroupFromRole = "RemoveGroupFromRole";
    }
}
