using System.Configuration;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Configuration Element for a timeout setting
    /// </summary>
    public class TimeoutConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the hours.
        /// </summary>
        [ConfigurationProperty("hours", IsRequired = false)]
        public int Hours
        {
            get
            {
                // Each part defaults to 0 when omitted, so a timeout tag with only minutes="5"
                // reads as 0 hours, 5 minutes and 0 seconds.
                return (int)this["hours"];
            }
            set
            {
                this["hours"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the minutes.
        /// </summary>
        [ConfigurationProperty("minutes", IsRequired = false)]
        public int Minutes
        {
            get
            {
                return (int)this["minutes"];
            }
            set
            {
                this["minutes"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the seconds.
        /// </summary>
        [ConfigurationProperty("seconds", IsRequired = false)]
        public int Seconds
        {
            get
            {
                return (int)this["seconds"];
            }
            set
            {
                this["seconds"] = value;
            }
        }
    }
}
