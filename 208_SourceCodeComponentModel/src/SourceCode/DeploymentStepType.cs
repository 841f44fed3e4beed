namespace SourceCode
{
    /// <summary>
    /// Type of <see cref="DeploymentStep"/>.
    /// </summary>
    public enum DeploymentStepType
    {
        /// <summary>
        /// Batch is zero, so an unset step type means Batch.
        /// </summary>
        Batch,
        Cycle,
        Chain
    }
}
