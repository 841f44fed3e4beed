/*
 * Reads one named setting from a named plugin's configuration entry, returning an empty string
 * instead of null when the plugin is not configured or the stored value is null or empty.
 */
using SourceCode.Configuration;

namespace SourceCode.Workflow.Plugins
{
    public class ObjectBrowserPluginSetting
    {
        public ObjectBrowserPluginSetting()
        {
        }

        public string GetPluginSettings(string PlugInName, string Setting)
        {
            string settingValue = string.Empty;
            PluginElement pluginElement = ConfigurationManager.Plugins[PlugInName];

            if (pluginElement != null)
            {
                settingValue = pluginElement.Settings[Setting].Value;

                if (string.IsNullOrEmpty(settingValue))
                {
                    settingValue = string.Empty;
                }
            }

            return settingValue;
        }
    }
}
