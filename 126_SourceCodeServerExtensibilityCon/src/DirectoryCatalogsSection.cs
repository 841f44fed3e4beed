using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.IO;
using SourceCode.Server.Extensibility.Configuration.Properties;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// A configuration section that describes possible directory catalogs to
    /// be constructed.
    /// </summary>
    public class DirectoryCatalogsSection : CatalogsConfigurationSectionBase
    {
        /// <summary>
        /// Gets or sets the set of directory catalogs that must be created.
        /// </summary>
        [ConfigurationProperty("catalogs", IsRequired = true)]
        public DirectoryCatalogConfigurationElementCollection Catalogs
        {
            // When no catalogs element is configured, an empty collection is stored and returned,
            // so enumeration never sees null.
            get { return (DirectoryCatalogConfigurationElementCollection)base["catalogs"] ?? (DirectoryCatalogConfigurationElementCollection)(base["catalogs"] = new DirectoryCatalogConfigurationElementCollection()); }
            set { base["catalogs"] = value; }
        }

        /// <summary>
        /// Returns a series of directory catalogs that are contained in the
        /// configuration section.
        /// </summary>
        /// <param name="rootDirectory">
        /// If specified, indicates the root directory which should be used to
        /// resolve relative directory paths.
        /// </param>
        /// <returns>
        /// A series of zero or more directory catalogs.
        /// </returns>
        public override IEnumerable<ComposablePartCatalog> CreateCatalogs(string rootDirectory)
        {
            foreach (DirectoryCatalogConfigurationElement catalog in this.Catalogs)
            {
                // A rooted configured path replaces the root entirely; a relative path is resolved
                // under it.
                string directoryPath = Path.Combine(rootDirectory ?? string.Empty, catalog.Path);
                // Existence is checked here so a missing directory is reported as a configuration
                // error naming the resolved path.
                if (!Directory.Exists(directoryPath))
                    throw new ConfigurationErrorsException(string.Format(Resources.DirectoryDoesNotExist, directoryPath));

                yield return new DirectoryCatalog(directoryPath);
            }
        }
    }
}
