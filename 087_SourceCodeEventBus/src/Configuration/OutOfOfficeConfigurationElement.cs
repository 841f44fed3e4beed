namespace SourceCode.EventBus.Configuration
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Optional child element of the section. When it is omitted, notifications stay disabled.
    /// </summary>
    public class OutOfOfficeConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Notification Behaviour should be impacted (User > Delegate)
        /// </summary>
        /// <value>
        /// If the NotificationsEnabled property is not specified in the
        /// eventBus config file, False is returned by default.
        /// </value>
        [ConfigurationProperty("notificationsEnabled", DefaultValue = false, IsRequired = false)]
        public bool NotificationsEnabled
        {
            // Falls back to the declared default of false when the attribute is not given.
            get { return (bool)base["notificationsEnabled"]; }
            set { base["notificationsEnabled"] = value; }
        }
    }
}
