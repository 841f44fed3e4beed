using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Represents one type of an assembly catalog in an <see cref="AssemblyCatalogConfigurationElement"/>.
    /// </summary>
    public class TypeCatalogConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the full name of the type in the assembly.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }
    }
}
