using System.Configuration;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Configuration Element for the SmartObjects Deployment settings
    /// </summary>
    public class DeploymentConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        [ConfigurationProperty("timeout", IsRequired = false)]
        public TimeoutConfigurationElement Timeout
        {
            get
            {
                // The framework creates a default element when the timeout tag is absent, so this
                // is not null in that case.
                return (TimeoutConfigurationElement)this["timeout"];
            }

            set
            {
                this["timeout"] = value;
            }
        }
    }
}
