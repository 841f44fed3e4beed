using System;
using System.Configuration;
using System.Xml.Serialization;

namespace SourceCode.EventBus.Configuration
{
    // the client recorder settings element
    public class ClientRecorderConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Creates a new ClientRecorderConfigurationElement.
        /// </summary>
        public ClientRecorderConfigurationElement()
        {
        }

        #region Properties

        /// <summary>
        /// Event queuing setting
        /// </summary>
        [ConfigurationProperty("eventqueuing", IsRequired = true)]
        public string EventQueuing
        {
            // Required attribute; the configuration system throws at load time if it is absent.
            get
            {
                return (string)this["eventqueuing"];
            }
            set
            {
                this["eventqueuing"] = value;
            }
        }

        /// <summary>
        /// Assembly of the event queuing implementation
        /// </summary>
        [ConfigurationProperty("eventqueuingassembly", IsRequired = true)]
        public string EventQueuingAssembly
        {
            // Required alongside EventQueuingType; the pair names an assembly and a type to load.
            get
            {
                return (string)this["eventqueuingassembly"];
            }
            set
            {
                this["eventqueuingassembly"] = value;
            }
        }


        /// <summary>
        /// Type of the event queuing implementation
        /// </summary>
        [ConfigurationProperty("eventqueuingtype", IsRequired = true)]
        public string EventQueuingType
        {
            // Required; expected to be a type name resolvable within EventQueuingAssembly.
            get
            {
                return (string)this["eventqueuingtype"];
            }
            set
            {
                this["eventqueuingtype"] = value;
            }
        }


        /// <summary>
        /// Whether a log is written
        /// </summary>
        [ConfigurationProperty("writelog")]
        public bool WriteLog
        {
            // Optional attribute with no declared default, so an absent value reads as false.
            get
            {
                return (bool)this["writelog"];
            }
            set
            {
                this["writelog"] = value;
            }
        }

        /// <summary>
        /// Path of the log file
        /// </summary>
        [ConfigurationProperty("logfilepath")]
        public string LogFilePath
        {
            // Optional; an absent attribute reads as the default for a string property.
            get
            {
                return (string)this["logfilepath"];
            }
            set
            {
                this["logfilepath"] = value;
            }
        }

        #endregion
    }
}
