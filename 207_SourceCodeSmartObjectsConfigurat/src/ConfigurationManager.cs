using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Xml.Linq;
using SourceCode.SmartObjects.Configuration.Properties;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Gets SmartObjectService environment-wide configuration settings
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// Gets the SmartObjectService runtime configuration settings
        /// </summary>
        public static SmartObjectsRuntimeConfigurationSection SmartObjectsRuntimeConfiguration
        {
            get
            {
                // Throws when the section is missing from the configuration file, and the cast in
                // GetSection<T> throws InvalidCastException if it is registered with another
                // handler type.
                return GetSection<SmartObjectsRuntimeConfigurationSection>(Constants.SmartObjectsRuntimeConfigurationSectionName);
            }
        }

        /// <summary>
        /// Gets the SmartBrokerDB connection string
        /// </summary>
        public static string SmartBrokerDBConnectionString
        {
            get
            {
                // Throws rather than returning null when no connection string of this name is
                // configured.
                return GetConnectionString(Constants.SmartBrokerDBConnectionStringName);
            }
        }

        /// <summary>
        /// Gets application settings.
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings;
            }
        }

        /// <summary>
        /// Gets the private bin path configuration
        /// </summary>
        public static string PrivatePath
        {
            get
            {
                // Any failure while reading or parsing the runtime element is swallowed, so
                // callers get an empty string instead of an exception.
                try
                {
                    // grab out the runtime element
                    var desc = XDocument.Parse(System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection("runtime").SectionInformation.GetRawXml()).Descendants();

                    // check all the descendants for the probing element
                    foreach (var element in desc)
                    {
                        // if the probing element is found return its private path
                        if (element.Name.LocalName == "probing")
                        {
                            // return just the private path element
                            return element.Attribute("privatePath").Value;
                        }
                    }
                }
                catch
                {
                }
                // Empty also results when there is no probing element or it has no privatePath
                // attribute, because the null Attribute result throws inside the try.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a collection of connection strings.
        /// </summary>
        public static ConnectionStringSettingsCollection ConnectionStrings
        {
            get
            {
                return System.Configuration.ConfigurationManager.ConnectionStrings;
            }
        }

        /// <summary>
        /// Gets the specified configuration section.
        /// </summary>
        /// <param name="sectionName">The section name.</param>
        /// <exception cref="System.Exception">Failed to find configuration section;name</exception>
        /// <returns>object</returns>
        public static object GetSection(string sectionName)
        {
            // The standard manager caches sections after the first read, so a changed file is only
            // seen after RefreshSection.
            object section = System.Configuration.ConfigurationManager.GetSection(sectionName);
            if (section == null)
            {
                // A plain Exception is thrown, so callers cannot catch a missing section apart
                // from other failures by type.
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.ConfigurationSectionNotConfiguredException, sectionName));
            }
            return section;
        }

        /// <summary>
        /// Gets the specified configuration section.
        /// </summary>
        /// <typeparam name="T">The configuration section type</typeparam>
        /// <param name="sectionName">The section name.</param>
        /// <exception cref="System.Exception">Failed to find configuration section;name</exception>
        /// <returns>T</returns>
        public static T GetSection<T>(string sectionName)
        {
            // A direct cast, not "as", so a wrong T fails loudly instead of yielding null.
            return (T)GetSection(sectionName);
        }

        /// <summary>
        /// Gets a specific connection string.
        /// </summary>
        /// <param name="name">The name of the connection string.</param>
        /// <returns>connection string</returns>
        /// <exception cref="System.Exception">Failed to find connection string;name</exception>
        public static string GetConnectionString(string name)
        {
            // The collection indexer returns null for an unknown name, which is the case this
            // check turns into a descriptive exception.
            if (ConnectionStrings[name] == null)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.ConnectionStingNotConfiguredException, name));
            }
            return ConnectionStrings[name].ConnectionString;
        }

        /// <summary>
        /// Refreshes the named section so the next time that it retrieved it is re-read from the configuration file.
        /// </summary>
        /// <param name="sectionName">The section name.</param>
        public static void RefreshSection(string sectionName)
        {
            // Whitespace-only names are rejected along with null and empty, though the exception
            // type is always ArgumentNullException.
            if (string.IsNullOrWhiteSpace(sectionName))
            {
                throw new ArgumentNullException(nameof(sectionName));
            }

            System.Configuration.ConfigurationManager.RefreshSection(sectionName);
        }
    }
}
