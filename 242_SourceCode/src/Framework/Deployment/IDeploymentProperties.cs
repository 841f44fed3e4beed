namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// Provides access to metadata for an entity that has been enabled for deployment.
    /// </summary>
    public interface IDeploymentProperties
    {
        /// <summary>
        /// Sets the value of a metadata property by name.
        /// </summary>
        /// <param name="name">The name of the property to set.</param>
        /// <param name="value">The value to set.</param>
        void SetProperty(string name, string value);

        /// <summary>
        /// Gets the value of a metadata property by name.
        /// </summary>
        /// <param name="name">The name of the property to get.</param>
        /// <returns>Returns the value of the metadata property.</returns>
        string GetProperty(string name);
    }
}
