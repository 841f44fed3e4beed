using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using SourceCode.Server.Extensibility.Configuration.Properties;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// A configuration section that defines aggregation of subsequent catalogs
    /// from sections as described by nested <see
    /// cref="SectionCatalogConfigurationElement"/>.Describes a mapping between a
    /// section somewhere in a configuration file and an abstract <see
    /// cref="ComposablePartCatalog"/>.
    /// </summary>
    public class ConfigurationCatalogsSection : CatalogsConfigurationSectionBase
    {
        /// <summary>
        /// Returns the configuration elements for catalogs that need to be
        /// aggregated with this one.
        /// </summary>
        /// <value>
        /// The nested configuration elements that must be aggregated with this
        /// one.
        /// </value>
        [ConfigurationProperty("catalogs", IsRequired = true)]
        public SectionCatalogConfigurationElementCollection Catalogs
        {
            // When no catalogs element is configured, an empty collection is stored and returned,
            // so enumeration never sees null.
            get { return (SectionCatalogConfigurationElementCollection)base["catalogs"] ?? (SectionCatalogConfigurationElementCollection)(base["catalogs"] = new SectionCatalogConfigurationElementCollection()); }
            set { base["catalogs"] = value; }
        }

        /// <summary>
        /// Returns a catalog constructed based on the configuration
        /// directives for this one.
        /// </summary>
        /// <param name="rootDirectory">
        /// The root directory of the application. This may be used to resolve
        /// relative paths and the like.
        /// </param>
        /// <returns>
        /// An instance of a catalog based on the section that was configured.
        /// </returns>
        public override IEnumerable<ComposablePartCatalog> CreateCatalogs(string rootDirectory)
        {
            // Sections are expanded in configuration order, and each one's catalogs are yielded
            // before moving on to the next section.
            foreach (SectionCatalogConfigurationElement catalog in this.Catalogs)
            {
                // The cast throws InvalidCastException, not a configuration error, if the named
                // section exists but is not a catalogs section.
                CatalogsConfigurationSectionBase section = (CatalogsConfigurationSectionBase)ConfigurationManager.GetSection(catalog.SectionName);

                // GetSection returns null for an undeclared section name.
                if (section == null)
                    throw new ConfigurationErrorsException(string.Format(Resources.SectionDoesNotExist, catalog.SectionName));

                // Nested sections are expanded recursively with the same root, so a section that
                // refers back to itself, directly or through others, recurses without end.
                foreach (ComposablePartCatalog subCatalog in section.CreateCatalogs(rootDirectory))
                    yield return subCatalog;
            }
        }
    }
}
