using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Represents one catalog element in a <see
    /// cref="ConfigurationCatalogsSection"/> section.
    /// </summary>
    public class SectionCatalogConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the section name that must be used to locate and load
        /// the catalog element.
        /// </summary>
        /// <value>
        /// The name of the configuration section which is to be mapped to a
        /// catalog instance.
        /// </value>
        [ConfigurationProperty("section", IsKey = true, IsRequired = true)]
        public string SectionName
        {
            // The attribute is required, so a loaded element always carries a name.
            get { return (string)base["section"]; }
            set { base["section"] = value; }
        }
    }
}
