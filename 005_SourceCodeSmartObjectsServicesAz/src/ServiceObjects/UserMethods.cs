namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects
{
    /// <summary>
    /// Simple wrapper for the Methods of the User Service Object.
    /// </summary>
    public enum UserMethods
    {
        /// <summary>
        /// The member names must match the method names defined on the User service object.
        /// </summary>
        Create,
        Get,
        Update,
        Delete,
        GetList,
        AssignManager,
        GetManager,
        GetDirectReports,
        GetUsersInGroup,
        AllocateLicense,
        DeallocateLicense
    }
}
