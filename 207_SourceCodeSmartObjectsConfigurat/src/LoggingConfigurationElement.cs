using System.Configuration;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Configuration Element for the SmartObjects Logging
    /// </summary>
    public class LoggingConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the service authentication logging setting.
        /// </summary>
        [ConfigurationProperty("serviceauthentication", IsRequired = false)]
        public LoggingConfigurationItemElement ServiceAuthentication
        {
            get
            {
                // An absent tag yields a default-valued element rather than null, so callers can
                // read its settings without a null check.
                return (LoggingConfigurationItemElement)this["serviceauthentication"];
            }
            set
            {
                this["serviceauthentication"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the timestamping setting.
        /// </summary>
        [ConfigurationProperty("timestamping", IsRequired = false)]
        public LoggingConfigurationItemElement TimeStamping
        {
            get
            {
                return (LoggingConfigurationItemElement)this["timestamping"];
            }
            set
            {
                this["timestamping"] = value;
            }
        }
        #region Broker Package Logging


        /// <summary>
        /// Gets or sets the configuration item for logging inbound broker packages.
        /// </summary>
        [ConfigurationProperty("brokerpackagein", IsRequired = false)]
        public LoggingConfigurationItemElement BrokerPackageIn
        {
            get
            {
                // Inbound and outbound broker package logging are configured independently of each
                // other.
                return (LoggingConfigurationItemElement)this["brokerpackagein"];
            }
            set
            {
                this["brokerpackagein"] = value;
            }
        }


        /// <summary>
        /// Gets or sets the configuration item for logging outbound broker packages.
        /// </summary>
        [ConfigurationProperty("brokerpackageout", IsRequired = false)]
        public LoggingConfigurationItemElement BrokerPackageOut
        {
            get
            {
                return (LoggingConfigurationItemElement)this["brokerpackageout"];
            }
            set
            {
                this["brokerpackageout"] = value;
            }
        }
        #endregion

        #region Service Package Logging

        /// <summary>
        /// Gets or sets the configuration item for logging inbound service packages.
        /// </summary>
        [ConfigurationProperty("servicepackagein", IsRequired = false)]
        public LoggingConfigurationItemElement ServicePackageIn
        {
            get
            {
                // Inbound and outbound service package logging are configured independently of
                // each other.
                return (LoggingConfigurationItemElement)this["servicepackagein"];
            }
            set
            {
                this["servicepackagein"] = value;
            }
        }


        /// <summary>
        /// Gets or sets the configuration item for logging outbound service packages.
        /// </summary>
        [ConfigurationProperty("servicepackageout", IsRequired = false)]
        public LoggingConfigurationItemElement ServicePackageOut
        {
            get
            {
                return (LoggingConfigurationItemElement)this["servicepackageout"];
            }
            set
            {
                this["servicepackageout"] = value;
            }
        }
        #endregion




    }
}
