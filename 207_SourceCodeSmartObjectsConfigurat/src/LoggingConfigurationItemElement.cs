using System.Configuration;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Configuration Element for one SmartObjects logging item
    /// </summary>
    public class LoggingConfigurationItemElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets whether the item is logged ("yes" or "no").
        /// </summary>
        [ConfigurationProperty("log", IsRequired = false, DefaultValue = "no")]
        public string Log
        {
            get
            {
                return (string)this["log"];
            }
            set
            {
                this["log"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the path of the log file.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = false)]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
            set
            {
                this["path"] = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the log file is overwritten ("yes" or "no").
        /// </summary>
        [ConfigurationProperty("overwrite", IsRequired = false, DefaultValue = "no")]
        public string Overwrite
        {
            get
            {
                return (string)this["overwrite"];
            }
            set
            {
                this["overwrite"] = value;
            }
        }
    }
}
