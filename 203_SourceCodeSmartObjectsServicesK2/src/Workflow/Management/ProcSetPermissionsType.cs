namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    /// <summary>
    /// Identity types for process set permission changes.
    /// </summary>
    public enum ProcSetPermissionsType
    {
        /// <summary>
        /// Identity kinds that process set permission changes can target.
        /// </summary>
        User,
        Group,
        Role
    }
}
