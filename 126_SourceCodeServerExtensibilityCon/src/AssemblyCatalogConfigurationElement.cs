using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Represents one assembly catalog in an <see cref="AssemblyCatalogsSection"/>: the assembly
    /// is named by its path or, with no path, by its assembly name, and the nested type elements,
    /// if any, restrict the catalog to those types.
    /// </summary>
    public class AssemblyCatalogConfigurationElement : ConfigurationElementCollection
    {
        /// <summary>
        /// Gets or sets the path of the assembly, relative to the catalog directory or rooted.
        /// </summary>
        [ConfigurationProperty("path", IsKey = true, DefaultValue = "")]
        public string Path
        {
            get { return (string)base["path"]; }
            set { base["path"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the assembly, used when no path is given.
        /// </summary>
        [ConfigurationProperty("name", DefaultValue = "")]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new TypeCatalogConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TypeCatalogConfigurationElement)element).Name;
        }
    }
}
