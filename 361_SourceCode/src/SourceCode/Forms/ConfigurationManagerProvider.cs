using System.Collections.Specialized;
using System.Configuration;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms
{
    /// <summary>
    /// Default configuration manager provider.
    /// </summary>
    public class ConfigurationManagerProvider : IConfigurationManager
    {
        /// <summary>
        /// App Settings
        /// </summary>
        public NameValueCollection AppSettings
        {
            // Reads the live application settings on every access; nothing is cached here.
            get { return ConfigurationManager.AppSettings; }
        }
    }
}
