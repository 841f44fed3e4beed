namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    /// <summary>
    /// What type of entities to return from a search
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// Return all entities
        /// </summary>
        All,
        /// <summary>
        /// Return only users
        /// </summary>
        Users,
        /// <summary>
        /// Return only groups
        /// </summary>
        Groups,
        /// <summary>
        /// Return only roles
        /// </summary>
        Roles,
        /// <summary>
        /// Return only users and groups
        /// </summary>
        UsersAndGroups,
        /// <summary>
        /// Return only users, groups and roles
        /// </summary>
        UsersGroupsAndRoles,
    }
}
