using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// Describes a mapping between a section somewhere in a configuration
    /// file and an abstract <see cref="ComposablePartCatalog"/>.
    /// </summary>
    public abstract class CatalogsConfigurationSectionBase : ConfigurationSection
    {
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
        public abstract IEnumerable<ComposablePartCatalog> CreateCatalogs(string rootDirectory);
    }
}
