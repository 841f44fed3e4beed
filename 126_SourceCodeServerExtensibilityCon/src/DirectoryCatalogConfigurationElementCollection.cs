using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Represents a list of configuration elements for a directory catalog
    /// configuration section.
    /// </summary>
    public class DirectoryCatalogConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new DirectoryCatalogConfigurationElement();
        }

        /// <summary>
        /// Path is the key, so each directory can be listed only once per collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DirectoryCatalogConfigurationElement)element).Path;
        }
    }
}
