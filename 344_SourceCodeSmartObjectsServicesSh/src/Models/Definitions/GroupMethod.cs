/*
 * Lists the group service object method names, matched as exact strings. Some values differ from
 * their constant names: IsUserInAnyGroup is IsUserInAnyOneGroup, and GetGroupTitlesByIds is
 * GetGroupTitlesForIds. Most single-group operations have a plain form and a ById form.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class GroupMethod
    {
        // Public methods
        // Create Group
        public const string CreateGroup = "CreateGroup";

        // GetGroup
        public const string GetGroup = "GetGroup";

        public const string GetGroupById = "GetGroupById";

        // IsUserInAgroup
        public const string IsUserInAnyGroup = "IsUserInAnyOneGroup";

        // UpdateGroup
        public const string UpdateGroup = "UpdateGroup";

        public const string UpdateGroupById = "UpdateGroupById";

        // DeleteGroup
        public const string DeleteGroup = "DeleteGroup";

        public const string DeleteGroupById = "DeleteGroupById";

        // GetUsersInaGroup
        public const string GetUsersForGroup = "GetUsersForGroup";

        /// <summary>
        /// GetMembersForGroup and GetUsersForGroup are distinct values, and each has its own ById
        /// form.
        /// </summary>
        public const string GetMembersForGroup = "GetMembersForGroup";

        // GetMembersForGroupById
        public const string GetMembersForGroupById = "GetMembersForGroupById";

        // GetGroups
        public const string GetGroups = "GetGroups";

        public const string GetUsersForGroupById = "GetUsersForGroupById";

        // GetGroupTitleById
        public const string GetGroupTitlesByIds = "GetGroupTitlesForIds";

        // GetSharePointPrincipals
        public const string GetPrincipals = "GetPrincipals";

        public const string GetGroupsForSite = "GetGroupsForSite";
    }
}
