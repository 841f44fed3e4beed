using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;

namespace SourceCode.SmartObjects.Services.ExchangeMetadataService
{
    /// <summary>
    /// ExchangeMetadataService class containing the necessary methods to expose Exchange metadata functionality
    /// via a service instance.
    /// </summary>
    public class ExchangeMetadataService : ServiceAssemblyBase
    {
        #region Configuration
        /// <summary>
        /// Exchange EWS URL
        /// </summary>
        public const string ConfigEWSURL = "Exchange EWS URL";
        /// <summary>
        /// Exchange Version
        /// </summary>
        public const string ConfigExchangeVersion = "Exchange Version";
        /// <summary>
        /// Use Autodiscover
        /// </summary>
        public const string ConfigUseAutoDiscover = "Use Auto Discovery";
        /// <summary>
        /// Is Exchange Online
        /// </summary>
        public const string ConfigIsOnlineExchange = "Is Exchange Online";
        #endregion

        /// <summary>
        /// Default Service Constructor
        /// </summary>
        public ExchangeMetadataService()
        {

        }

        #region Extending the Service
        /// <summary>
        /// Overriding the extend method to allow custom modifications
        /// to the service instance.
        /// </summary>
        public override void Extend()
        {
        }
        #endregion

        #region Creating the Service Instance
        /// <summary>
        /// Describes the service instance and its service objects.
        /// </summary>
        public override string DescribeSchema()
        {
            // These names and texts are what the platform shows when the service instance is
            // registered.
            Service.Name = "ExchangeMetadataService";
            Service.MetaData.DisplayName = "Exchange Metadata Service";
            Service.MetaData.Description = "Exchange Metadata related functionality.";

            /// Create a ServiceObject with input \ output properties and methods.
            /// Add service objects to the instance.
            Service.ServiceObjects.Create(new ServiceObject(typeof(Metadata)));

            // The base call must follow the setup above, since it describes whatever was added to
            // Service.
            return base.DescribeSchema();
        }
        #endregion

        #region Configuration Section
        /// <summary>
        /// Get Default Config Section
        /// </summary>
        public override string GetConfigSection()
        {
            // Placeholder URL; the bracketed host is meant to be replaced by the administrator.
            Service.ServiceConfiguration.Add(ConfigEWSURL, "https://[FQDN]/ews/exchange.asmx");
            // The default value makes Metadata pick the 2007 PowerShell helper until this key is
            // changed.
            Service.ServiceConfiguration.Add(ConfigExchangeVersion, "Exchange2007");
            // Boolean settings are stored as the strings "True" and "False".
            Service.ServiceConfiguration.Add(ConfigUseAutoDiscover, "True");
            Service.ServiceConfiguration.Add(ConfigIsOnlineExchange, "False");
            // Keys must be added before the base call, which builds the config section from them.
            return base.GetConfigSection();
        }
        #endregion
    }
}
