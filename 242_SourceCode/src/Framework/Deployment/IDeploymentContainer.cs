namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// Provides facilities for all entities which will be deployed in terms of user interface.
    /// </summary>
    public interface IDeploymentContainer
    {
        /// <summary>
        /// Performs preparation and then deployment.
        /// </summary>
        /// <returns>Returns the results of the deployment.</returns>
        DeploymentResults Deploy();

        /// <summary>
        /// Performs only deployment.
        /// </summary>
        /// <param name="package">The preparation package from which to deploy.</param>
        /// <returns>Returns the results of the deployment.</returns>
        DeploymentResults Deploy(DeploymentPackage package);

        /// <summary>
        /// Creates a <see cref="DeploymentPackage"/> containing all relevant data required for deployment target.
        /// </summary>
        /// <returns>Returns a <see cref="DeploymentPackage"/>.</returns>
        DeploymentPackage CreateDeploymentPackage();

        /// <summary>
        /// Populates a <see cref="DeploymentPackage"/> containing all relevant data required for deployment target.
        /// </summary>
        /// <param name="package">The package to populate.</param>
        void CreateDeploymentPackage(DeploymentPackage package);
    }
}
