using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.IO;
using System.Reflection;
using SourceCode.Server.Extensibility.Configuration.Properties;

namespace SourceCode.Server.Extensibility.Configuration
{
    /// <summary>
    /// A configuration section that describes assembly catalogs.
    /// </summary>
    public class AssemblyCatalogsSection : CatalogsConfigurationSectionBase
    {
        /// <summary>
        /// Gets or sets the set of assembly catalogs in the configured
        /// catalog directory.
        /// </summary>
        [ConfigurationProperty("catalogs", IsRequired = true)]
        public AssemblyCatalogConfigurationElementCollection Catalogs
        {
            // When no catalogs element is configured, an empty collection is stored and returned,
            // so callers never see null and later reads return the same instance.
            get { return (AssemblyCatalogConfigurationElementCollection)base["catalogs"] ?? (AssemblyCatalogConfigurationElementCollection)(base["catalogs"] = new AssemblyCatalogConfigurationElementCollection()); }
            set { base["catalogs"] = value; }
        }

        /// <summary>
        /// Returns a series of assembly catalogs for the configured
        /// catalogs in the configuration section.
        /// </summary>
        /// <param name="rootAssembly">
        /// If specified, root to a series of directories to load the catalogs
        /// from.
        /// </param>
        /// <returns>
        /// A series of <see cref="ComposablePartCatalog"/> instances.
        /// </returns>
        public override IEnumerable<ComposablePartCatalog> CreateCatalogs(string rootAssembly)
        {
            // This is an iterator: nothing is loaded or checked until the caller enumerates, so
            // configuration errors surface during enumeration, and catalogs already yielded stay
            // yielded.
            foreach (AssemblyCatalogConfigurationElement catalog in this.Catalogs)
            {
                Assembly assembly;
                // With no path, the entry is resolved by assembly name through the normal load
                // context; otherwise the path is resolved against the root.
                if (string.IsNullOrEmpty(catalog.Path))
                {
                    try
                    {
                        assembly = Assembly.Load(catalog.Name);
                    }
                    catch (Exception ex)
                    {
                        // The original exception stays as the inner exception, and its message is
                        // repeated so the configuration error names the cause.
                        throw new ConfigurationErrorsException(string.Format(Resources.AssemblyCouldNotBeLoaded, catalog.Name, ex.Message), ex);
                    }
                }
                else
                {
                    // Path.Combine returns the configured path unchanged when it is rooted, so
                    // absolute paths ignore the root.
                    string path = Path.Combine(rootAssembly, catalog.Path);

                    // Checking existence first gives a "not found" error that names the full
                    // resolved path, rather than a load failure.
                    if (!File.Exists(path))
                        throw new ConfigurationErrorsException(string.Format(Resources.AssemblyNotFound, path));

                    try
                    {
                        assembly = Assembly.LoadFile(path);
                    }
                    catch (Exception ex)
                    {
                        throw new ConfigurationErrorsException(string.Format(Resources.AssemblyCouldNotBeLoaded, catalog.Path, ex.Message), ex);
                    }
                }

                // An entry with no nested type elements exposes every part in the assembly; nested
                // elements restrict it to exactly those types.
                if (catalog.Count == 0)
                {
                    yield return new AssemblyCatalog(assembly);
                }
                else
                {
                    foreach (TypeCatalogConfigurationElement c in catalog)
                    {
                        // GetType returns null rather than throwing for an unknown name, hence the
                        // explicit check.
                        Type type = assembly.GetType(c.Name);

                        if (type == null)
                            throw new ConfigurationErrorsException(string.Format(Resources.TypeCouldNotBeFound, c.Name, assembly.Location));

                        yield return new TypeCatalog(type);
                    }
                }
            }
        }
    }
}
