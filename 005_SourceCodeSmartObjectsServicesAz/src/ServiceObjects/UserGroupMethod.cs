namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects
{
    /// <summary>
    /// Simple wrapper for the Methods of the UserGroups Service Object.
    /// </summary>
    public enum UserGroupMethod
    {
        /// <summary>
        /// The member names must match the method names defined on the UserGroups service object.
        /// </summary>
        AddUsersToGroups,
        RemoveUsersFromGroups
    }
}
