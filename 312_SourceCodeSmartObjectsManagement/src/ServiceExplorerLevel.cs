namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// How deep the service explorer reads the registered services.
    /// </summary>
    public enum ServiceExplorerLevel
    {
        /// <summary>
        /// The service types with their instances.
        /// </summary>
        Instances
    }
}
