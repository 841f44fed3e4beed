namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{
    /// <summary>
    /// Authorization requirement for calling a method.
    /// </summary>
    public enum AuthorizationInfo
    {
        /// <summary> ServerAdmin </summary>
        ServerAdmin,
        /// <summary> WorkflowAdmin </summary>
        WorkflowAdmin,
        /// <summary> Everyone </summary>
        Everyone,
        /// <summary> ModifySelfIdentifiedByOOFUserArray </summary>
        ModifySelfIdentifiedByOOFUserArray,
        /// <summary> ModifySelfIdentifiedByFQN </summary>
        ModifySelfIdentifiedByFQN,
        /// <summary> UserWithServiceInstanceOrServiceTypeAccess </summary>
        UserWithServiceInstanceOrServiceTypeAccess
    }
}
