namespace SourceCode
{
    /// <summary>
    /// Intent for a model item for the deployment action.
    /// </summary>
    public enum DeploymentIntent
    {
        /// <summary>
        /// Create is zero, so an unset DeploymentIntent means Create, not None.
        /// </summary>
        Create,
        Update,
        None,
        /// <summary>
        /// The deployment only analyzes the items.
        /// </summary>
        Analyze,
        // The names the management controls (part 113) use, each with its own value.
        DeployAsNewOnly = 4,
        DeployAsSelectivelyOverwriteOnly = 5,
        DeployNewAndInvalidButMergeOthers = 6,
        New = 7,
        NewPackage = 8,
        Overwrite = 9,
        SynchronizeWithExisting = 10,
    }
}
