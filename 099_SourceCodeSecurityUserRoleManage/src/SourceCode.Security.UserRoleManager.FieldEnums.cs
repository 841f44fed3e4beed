/*
 * Enumerates the numbered user-role fields a filter can target, and the two sort directions.
 */
namespace SourceCode.Security.UserRoleManager.Management {

    public enum UserRoleFields
    {
                    UserName=1,
                    RoleStatus=2,
                    Type=3,
    }

    public enum CriteriaSortOrder
    {
        Ascending,
        Descending
    }
}
