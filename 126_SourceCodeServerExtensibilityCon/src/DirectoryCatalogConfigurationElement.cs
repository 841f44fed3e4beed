using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Represents one directory catalog in a <see cref="DirectoryCatalogsSection"/>.
    /// </summary>
    public class DirectoryCatalogConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the path of the directory, relative to the catalog directory or rooted.
        /// </summary>
        [ConfigurationProperty("path", IsKey = true, IsRequired = true)]
        public string Path
        {
            get { return (string)base["path"]; }
            set { base["path"] = value; }
        }
    }
}
