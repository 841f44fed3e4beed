using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Represents a collection of configuration elements for a configuration
    /// catalog configuration section.
    /// </summary>
    public class SectionCatalogConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new SectionCatalogConfigurationElement();
        }

        /// <summary>
        /// Section names are keys, so each section can be listed only once per collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((SectionCatalogConfigurationElement)element).SectionName;
        }
    }
}
