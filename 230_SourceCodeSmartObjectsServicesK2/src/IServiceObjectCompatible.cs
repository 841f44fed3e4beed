namespace SourceCode.SmartObjects.Services.K2GenericSettings
{
    /// <summary>
    /// Service Objects that are compatible with the service type primary partition.
    /// </summary>
    internal interface IServiceObjectCompatible
    {
        /// <summary>
        /// Execute the service object method.
        /// </summary>
        /// <param name="service">The service class implementing the external source.</param>
        /// <param name="serviceObject">The service object.</param>
        void Execute(K2GenericSettingsService service, SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject serviceObject);

        /// <summary>
        /// Returns the description used to publish this object's properties and methods to the
        /// service.
        /// </summary>
        K2GenericSettingsServiceObject DescribeObject();
    }
}
