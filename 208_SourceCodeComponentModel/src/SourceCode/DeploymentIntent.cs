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
        Analyze
    }
}
