namespace SourceCode.SmartObjects.Services.Endpoints.WCFService
{
    /// <summary>
    /// Represents the constants used by the WCF Service Endpoint.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Represents the bearer token scheme name.
        /// </summary>
        public const string Bearer = "Bearer";

        /// <summary>
        /// Represents the name of the generic service folder for the assembly types.
        /// </summary>
        public const string ProxyAssemblyTypesFolder = "ProxyAssemblyTypesFolder";

        /// <summary>
        /// Defines the endpoint broker name.
        /// </summary>
        public const string BrokerName = "WCFServiceBroker";
    }
}
