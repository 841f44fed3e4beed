/*
 * Reads one appSettings entry by key from the application configuration for IConfigurationProvider
 * callers; a missing key yields null.
 */
using SourceCode.Viewflow.HTML5Viewer.Web.Interfaces;
using System.Configuration;

namespace SourceCode.Viewflow.HTML5Viewer.Web.Identity
{
    internal class ConfigurationProvider : IConfigurationProvider
    {
        string IConfigurationProvider.ConfigurationAppSettingsValue(string value)
        {
            return ConfigurationManager.AppSettings[value];
        }
    }
}
