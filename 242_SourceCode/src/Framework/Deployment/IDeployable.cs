namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// Provides an interface for any class which can be included for deployment.
    /// </summary>
    public interface IDeployable
    {
        /// <summary>
        /// Populates a DeploymentPackage object for delivery to a target.
        /// </summary>
        /// <param name="package">An instance of a DeploymentPackage class.</param>
        void PrepareForDeployment(DeploymentPackage package);
    }
}
