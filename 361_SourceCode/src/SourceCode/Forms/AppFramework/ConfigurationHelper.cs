/*
 * Exposes a lazily created, replaceable configuration source and a case-insensitive app-setting
 * lookup over it.
 */
using System;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework
{
    public class ConfigurationHelper
    {
        private static IConfigurationManager _configManager;

        public static IConfigurationManager ConfigManager
        {
            get
            {
                if (_configManager == null)
                {
                    _configManager = new ConfigurationManagerProvider();
                }

                return _configManager;
            }
            // A null value makes the next get build a fresh ConfigurationManagerProvider.
            internal set
            {
                _configManager = value;
            }
        }

        /// <summary>
        /// Uses the first key that matches case-insensitively, so "timeout" finds "Timeout" = "30"
        /// and returns "30"; a missing key, or a value of null or empty, returns defaultValue.
        /// </summary>
        public static string GetConfigurationString(string key, string defaultValue)
        {
            string value = defaultValue;

            foreach (string appSettingKey in ConfigManager.AppSettings.AllKeys)
            {
                if (appSettingKey.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    string appSettingValue = ConfigManager.AppSettings[appSettingKey];

                    if (string.IsNullOrEmpty(appSettingValue))
                    {
                        // Keep default value.
                        break;
                    }

                    value = appSettingValue;
                    break;
                }
            }

            return value;
        }
    }
}
