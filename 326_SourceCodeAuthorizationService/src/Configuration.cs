/*
 * Reads the executable's configuration file into a ConfigurationSettings object and offers helpers
 * that read appSettings entries as strings, booleans or clamped integers. Load creates the
 * settings object, opens the configuration and hands it to that object's Load, which calls back
 * into these helpers. A ConfigurationException is rethrown as is, while any other failure clears
 * Settings and is rethrown as a ConfigurationErrorsException.
 */
using System;
using System.Configuration;
using System.Security.Permissions;
using System.Xml;

namespace SourceCode.Authorization.Service
{
    internal class Configuration
    {
        #region Properties

        /// <summary>
        /// Gets the backing store for the configuration settings.
        /// </summary>
        /// <value>The settings.</value>
        internal ConfigurationSettings Settings { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Loads this instance.
        /// </summary>
        internal void Load()
        {
            try
            {
                // Settings is assigned before loading, so a ConfigurationException leaves this new
                // object in place, while other failures reset it to null below.
                this.Settings = new ConfigurationSettings();

                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                this.Settings.Load(configuration);
            }
            catch (ConfigurationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // This will snag an App.Config XmlException.  Kick it upstairs.
                this.Settings = null;
                // The original exception is kept as the inner exception.
                throw new ConfigurationErrorsException(ex.Message, ex);
            }
        }

        internal static bool GetBool(System.Configuration.Configuration configuration, string key, bool defaultValue)
        {
            bool temp = defaultValue;
            // Passing an empty fallback makes a missing key fail TryParse and yield defaultValue;
            // "True" parses, but "yes" also falls back.
            if (!bool.TryParse(GetString(configuration, key, string.Empty), out temp))
            {
                // A failed TryParse leaves temp false, so the default has to be restored here.
                temp = defaultValue;
            }

            return temp;
        }

        internal static int GetInt32(System.Configuration.Configuration configuration, string key, int defaultValue, int minValue, int maxValue)
        {
            int temp = defaultValue;
            // Parsed values are clamped to the range; "500" with a range of 1 to 100 returns 100,
            // while "abc" returns defaultValue, which is not clamped.
            if (int.TryParse(GetString(configuration, key, string.Empty), out temp))
            {
                if (temp < minValue)
                {
                    temp = minValue;
                }

                if (temp > maxValue)
                {
                    temp = maxValue;
                }
            }
            else
            {
                temp = defaultValue;
            }

            return temp;
        }

        internal static string GetString(System.Configuration.Configuration configuration, string key, string defaultValue)
        {
            string temp = defaultValue;
            // A null configuration, a null AppSettings or an absent key returns defaultValue.
            if ((configuration != null) && (configuration.AppSettings != null))
            {
                KeyValueConfigurationElement elem = configuration.AppSettings.Settings[key];
                if (elem != null)
                {
                    temp = elem.Value;
                }
            }

            return temp;
        }

        #endregion Methods
    }
}
