/*
 * Exposes the process's application settings through the IConfigurationManager interface.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace SourceCode.Forms.Utilities
{
	public class ConfigurationManagerProvider : IConfigurationManager
	{
		public NameValueCollection AppSettings => ConfigurationManager.AppSettings;
	}
}
