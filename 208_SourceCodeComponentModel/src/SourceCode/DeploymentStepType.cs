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
        Chain,
        /// <summary>
        /// The names the deployment gives the first two: the items of a cycle are visited one by
        /// one, those of a batch together.
        /// </summary>
        VisitItemsOneByOne = Cycle,
        VisitItemsTogether = Batch
    }
}
