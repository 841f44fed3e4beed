using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Represents a collection of configuration elements for an assembly
    /// catalog configuration section.
    /// </summary>
    public class AssemblyCatalogConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new AssemblyCatalogConfigurationElement();
        }

        /// <summary>
        /// Path is the key, so two entries with the same path cannot both be configured, including
        /// name-only entries whose paths are both empty.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((AssemblyCatalogConfigurationElement)element).Path;
        }
    }
}
