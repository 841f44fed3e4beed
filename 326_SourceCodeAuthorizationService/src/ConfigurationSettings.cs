using System.Configuration;

namespace SourceCode.Authorization.Service
{
    /// <summary>
    /// The configuration settings.
    /// </summary>
    internal class ConfigurationSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSettings"/> class.
        /// </summary>
        internal ConfigurationSettings()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether error will be logged.
        /// </summary>
        internal bool ErrorLoggingEnabled { get; set; }

        #region Methods

        /// <summary>
        /// Loads this instance.
        /// </summary>
        internal void Load(System.Configuration.Configuration configuration)
        {
            // Logging stays on unless the key holds text that parses as false, case-insensitively;
            // a missing or misspelled value keeps it enabled.
            this.ErrorLoggingEnabled = Configuration.GetBool(
                configuration,
                "SourceCode.Authorization.Service.ErrorLoggingEnabled",
                true);
        }

        #endregion Methods
    }
}
