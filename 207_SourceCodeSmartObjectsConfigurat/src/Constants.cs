namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Specifies the SmartObjectService configuration names
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Gets the smart objects runtime configuration section name.
        /// </summary>
        public const string SmartObjectsRuntimeConfigurationSectionName = "sourcecode.smartobjects.runtime";

        /// <summary>
        /// Gets the name of the smart broker DB connection string
        /// </summary>
        public const string SmartBrokerDBConnectionStringName = "SmartBrokerDB";
    }
}
