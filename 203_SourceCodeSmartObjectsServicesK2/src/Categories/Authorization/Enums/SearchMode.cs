namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization.Enums
{
    /// <summary>
    /// User / Group / Role search mode used when searching for Authorization entities
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// All authorization entities.
        /// </summary>
        All,
        /// <summary>
        /// All users or groups.
        /// </summary>
        UsersAndGroups,
        /// <summary>
        /// All users.
        /// </summary>
        Users,
        /// <summary>
        /// All groups.
        /// </summary>
        Groups,
        /// <summary>
        /// All Roles.
        /// </summary>
        Roles,
        /// <summary>
        /// All Claims.
        /// </summary>
        Claims,
    }
}
