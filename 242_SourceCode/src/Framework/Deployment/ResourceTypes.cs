namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// Resource groups supported by <see cref="DeploymentPackage"/>.
    /// </summary>
    public enum ResourceGroups
    {
        /// <summary>
        /// The <see cref="ResourceTypes.Processes"/> resource group.
        /// </summary>
        Processes,
        /// <summary>
        /// The <see cref="ResourceTypes.Notifications"/> resource group.
        /// </summary>
        Notifications,
        /// <summary>
        /// The <see cref="ResourceTypes.SmartObjects"/> resource group.
        /// </summary>
        SmartObjects,
        /// <summary>
        /// The <see cref="ResourceTypes.Associations"/> resource group.
        /// </summary>
        Associations,
        /// <summary>
        /// The <see cref="ResourceTypes.WorkflowSmartObjects"/> resource group.
        /// </summary>
        WorkflowSmartObjects,
        /// <summary>
        /// The <see cref="ResourceTypes.WorkflowReportingSmartObjects"/> resource group.
        /// </summary>
        WorkflowReportingSmartObjects,
        /// <summary>
        /// The <see cref="ResourceTypes.Views"/> resource group.
        /// </summary>
        Views,
        Service,
        AdditionalResources,
        WorkflowService,
        WorkflowReportingService,
        NotificationService
    }

    /// <summary>
    /// Defines the type of deployable content available within a <see cref="DeploymentResource"/>.
    /// </summary>
    public enum ResourceValueTypes
    {
        /// <summary>
        /// Represents the <see cref="DeploymentResource.FilePath"/> value of a <see cref="DeploymentResource"/>.
        /// </summary>
        FilePath,
        /// <summary>
        /// Represents the <see cref="DeploymentResource.Content"/> value of a <see cref="DeploymentResource"/>.
        /// </summary>
        Content
    }
}
