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
        Instances,

        /// <summary>
        /// The service types with their instances and the instances' environment variables (the broker console's
        /// import form).
        /// </summary>
        Variables,

        /// <summary>
        /// The service instances, each with its service type and the SmartObjects built on it (the broker
        /// console's export form).
        /// </summary>
        ServiceInstanceWithServiceTypeSmartObjects,

        /// <summary>
        /// A service instance read for its own settings only (the smart wizards read its name).
        /// </summary>
        SDOnly
    }
}
