/*
 * Lists the user service method names. Group membership changes come in single and plural forms,
 * such as AddUserToGroup and AddUsersToGroup, each a distinct value.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class UserMethod
    {
        public const string GetUser = "GetUser";

        public const string RemoveUserFromGroup = "RemoveUserFromGroup";

        public const string RemoveUsersFromGroup = "RemoveUsersFromGroup";

        public const string GetUsers = "GetUsers";

        public const string GetUsersByIds = "GetUsersByIds";

        public const string GetGroupsForUser = "GetGroupsForUser";

        public const string AddUserToGroup = "AddUserToGroup";

        public const string AddUsersToGroup = "AddUsersToGroup";
    }
}
