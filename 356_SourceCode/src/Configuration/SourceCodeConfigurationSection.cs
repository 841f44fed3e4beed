/*
 * Exposes the "sourcecode" section of the application configuration and its optional
 * extensionElements collection, which is created on first access when the configuration has none.
 */
using System;
using System.Configuration;

namespace SourceCode.Configuration
{
    [CLSCompliant(true)]
    public class SourceCodeConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Read once; when the configuration has no such section, a new empty section is used, so
        /// Instance is never null.
        /// </summary>
        public static SourceCodeConfigurationSection Instance { get; } = (SourceCodeConfigurationSection)ConfigurationManager.GetSection("sourcecode") ?? new SourceCodeConfigurationSection();

        private ConfigurationElementExtensionCollection _extensionElements;
        [ConfigurationProperty("extensionElements", IsRequired = false)]
        public ConfigurationElementExtensionCollection ExtensionElements
        {
            get
            {
                if (_extensionElements == null)
                {
                    _extensionElements = (ConfigurationElementExtensionCollection) this["extensionElements"] ?? new ConfigurationElementExtensionCollection();
                    // The new collection is stored into the section only when the section is
                    // writable; a read-only section keeps just the cached copy.
                    if (this["extensionElements"] == null && !IsReadOnly())
                        this["extensionElements"] = _extensionElements;
                }
                return _extensionElements;
            }
        }
    }
}
