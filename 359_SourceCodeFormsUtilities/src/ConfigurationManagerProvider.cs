using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// <see cref="IConfigurationManager"/> implementation to get Web.config app settings
    /// via the <see cref="ConfigurationManager"/>.
    /// </summary>
    public class ConfigurationManagerProvider : IConfigurationManager
    {
        /// <summary>
        /// Gets the <see cref="NameValueCollection"/> object containing app settings from Web.config.
        /// </summary>
        public NameValueCollection AppSettings => ConfigurationManager.AppSettings;
    }
}
