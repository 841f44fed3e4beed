namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects
{
    /// <summary>
    /// Simple wrapper for the Methods of the Group Service Object.
    /// </summary>
    public enum GroupMethods
    {
        /// <summary>
        /// The member names must match the method names defined on the Group service object.
        /// </summary>
        Create,
        Get,
        Update,
        Delete,
        GetList,
        GetGroupsForUser
    }
}
