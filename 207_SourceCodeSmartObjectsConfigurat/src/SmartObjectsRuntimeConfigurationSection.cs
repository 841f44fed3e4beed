using System;
using System.Configuration;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Specifies the SmartObjectService runtime environment configuration
    /// </summary>
    public class SmartObjectsRuntimeConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Gets or sets the service broker path.
        /// </summary>
        [ConfigurationProperty("servicebrokerpath", IsRequired = true)]
        public string ServiceBrokerPath
        {
            get
            {
                // The section fails to load if this attribute is missing, since it is marked
                // required.
                return (string)this["servicebrokerpath"];
            }
            set
            {
                this["servicebrokerpath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the smart object dependency class id.
        /// </summary>
        [ConfigurationProperty("smartObjectDependencyClassId", IsRequired = true)]
        public Guid SmartObjectDependencyClassId
        {
            get
            {
                // The configuration system converts the attribute text to a Guid, so a malformed
                // value fails while the section loads rather than here.
                return (Guid)this["smartObjectDependencyClassId"];
            }
            set
            {
                this["smartObjectDependencyClassId"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the smart object services dependency class id.
        /// </summary>
        [ConfigurationProperty("smartObjectServicesDependencyClassId", IsRequired = true)]
        public Guid SmartObjectServicesDependencyClassId
        {
            get
            {
                return (Guid)this["smartObjectServicesDependencyClassId"];
            }
            set
            {
                this["smartObjectServicesDependencyClassId"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the smart object services type dependency class id.
        /// </summary>
        [ConfigurationProperty("smartObjectServicesTypeDependencyClassId", IsRequired = true)]
        public Guid SmartObjectServicesTypeDependencyClassId
        {
            get
            {
                return (Guid)this["smartObjectServicesTypeDependencyClassId"];
            }
            set
            {
                this["smartObjectServicesTypeDependencyClassId"] = value;
            }
        }



        /// <summary>
        /// Gets or sets the command timeout in seconds.
        /// </summary>
        [ConfigurationProperty("commandtimeout", IsRequired = false)]
        public Int32? CommandTimeout
        {
            get
            {
                // A nullable type lets callers tell an omitted timeout from an explicit value, in
                // seconds.
                return (Int32?)this["commandtimeout"];
            }
            set
            {
                this["commandtimeout"] = value;
            }
        }


        /// <summary>
        /// Gets the service EventRecorder configuration element 
        /// </summary>
        [ConfigurationProperty("eventrecorders", IsRequired = false)]
        public EventRecorderConfigurationElementCollection EventRecorders
        {
            get
            {
                // Read-only: recorders come only from the file, and an absent tag gives an empty
                // collection.
                return (EventRecorderConfigurationElementCollection)this["eventrecorders"];
            }
        }

        /// <summary>
        /// Gets or sets the service EventRecorder buffer size
        /// </summary>
        [ConfigurationProperty("bufferrecords", IsRequired = true)]
        public Int32 BufferRecords
        {
            get
            {
                // Required, so the section fails to load without it even when no event recorders
                // are listed.
                return (Int32)this["bufferrecords"];
            }
            set
            {
                this["bufferrecords"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the service logging setting.
        /// </summary>
        [ConfigurationProperty("logging", IsRequired = false)]
        public LoggingConfigurationElement Logging
        {
            get
            {
                return (LoggingConfigurationElement)this["logging"];
            }
            set
            {
                this["logging"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the deployment config element.
        /// </summary>
        [ConfigurationProperty("deployment", IsRequired = false)]
        public DeploymentConfigurationElement Deployment
        {
            get
            {
                return (DeploymentConfigurationElement)this["deployment"];
            }
            set
            {
                this["deployment"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Allow Exponent flag, this will allow exponents in numeric values
        /// </summary>
        [ConfigurationProperty("allowexponent", IsRequired = false)]
        public Boolean AllowExponent
        {
            get
            {
                // Convert.ToBoolean maps an absent value to false.
                return Convert.ToBoolean(this["allowexponent"]);
            }
            set
            {
                this["allowexponent"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the service store cache duration seconds.
        /// </summary>
        [ConfigurationProperty("storecachedurationseconds", IsRequired = false, DefaultValue = 300)]
        public Int32 StoreCacheDurationSeconds
        {
            get
            {
                // Defaults to 300 seconds, i.e. five minutes, when the attribute is omitted.
                return Convert.ToInt32(this["storecachedurationseconds"]);
            }
            set
            {
                this["storecachedurationseconds"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the service AppDomainProxy timeout value.
        /// </summary>
        [ConfigurationProperty("appdomainproxytimeout", IsRequired = false, DefaultValue = 0d)]
        public Double AppDomainProxyTimeout
        {
            get
            {
                // Defaults to 0 when omitted, and the value is read as a double rather than an
                // integer.
                return Convert.ToDouble(this["appdomainproxytimeout"]);
            }
            set
            {
                this["appdomainproxytimeout"] = value;
            }
        }

        /// <summary>
        /// Gets service setting which allows smart object author to turn on/off decimal precision on decimal values
        /// </summary>
        [ConfigurationProperty("disabledecimalprecision", IsRequired = false)]
        public Boolean DisableDecimalPrecision
        {
            get
            {
                // Read-only: this can only be set in the configuration file, and it is false when
                // omitted.
                return System.Convert.ToBoolean(base["disabledecimalprecision"]);
            }
        }

        /// <summary>
        /// Gets service setting which converts termination characters (\n \r \t) before search filters are evaluated 
        /// </summary>
        [ConfigurationProperty("filterconvertnewline", IsRequired = false)]
        public Boolean FilterConvertNewline
        {
            get
            {
                // Read-only, and false when omitted, so newline conversion stays off unless it is
                // turned on in the file.
                return System.Convert.ToBoolean(base["filterconvertnewline"]);
            }
        }
    }
}
