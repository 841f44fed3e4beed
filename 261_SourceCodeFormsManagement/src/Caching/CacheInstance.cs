namespace SourceCode.Forms.Management.Caching
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The cache instance for a given version of a Management Console instance.
    /// </summary>
    internal class CacheInstance : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CacheInstance"/> class.
        /// </summary>
        /// <param name="version">The version of the cache instance.</param>
        /// <param name="locale">The cache instance locale.</param>
        internal CacheInstance(DateTime version, string locale)
        {
            // Version and Locale form this instance's key in CacheInstanceCollection, so they are
            // set once and never changed.
            Version = version;
            Locale = locale;
            // Each definition kind has two caches, one by Guid and one by name, and each pair
            // shares one configuration object. This means expiry settings and the Enabled flag
            // apply to both lookups alike.
            FormDefinitionByGuidCache = new Cache<Guid, Dictionary<Key<int, bool>, string>>(Cache.FormDefinitionCacheConfiguration, EqualityComparer<Guid>.Default);
            ViewDefinitionByGuidCache = new Cache<Guid, Dictionary<Key<int, bool>, string>>(Cache.ViewDefinitionCacheConfiguration, EqualityComparer<Guid>.Default);
            StyleProfileDefinitionByGuidCache = new Cache<Guid, Dictionary<Key<int, bool>, string>>(Cache.StyleProfileDefinitionCacheConfiguration, EqualityComparer<Guid>.Default);
            // Name lookups ignore case by ordinal comparison, so "Form1" and "form1" hit the same
            // entry.
            FormDefinitionByNameCache = new Cache<string, Dictionary<Key<int, bool>, string>>(Cache.FormDefinitionCacheConfiguration, StringComparer.OrdinalIgnoreCase);
            ViewDefinitionByNameCache = new Cache<string, Dictionary<Key<int, bool>, string>>(Cache.ViewDefinitionCacheConfiguration, StringComparer.OrdinalIgnoreCase);
            StyleProfileDefinitionByNameCache = new Cache<string, Dictionary<Key<int, bool>, string>>(Cache.StyleProfileDefinitionCacheConfiguration, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the version of the cache instance.
        /// </summary>
        internal DateTime Version { get; private set; }

        /// <summary>
        /// Gets the cache instance locale.
        /// </summary>
        internal string Locale { get; private set; }

        /// <summary>
        /// Gets or sets the cache for form definitions per form identifier.
        /// </summary>
        /// <value>The cache for form definitions per form identifier.</value>
        internal Cache<Guid, Dictionary<Key<int, bool>, string>> FormDefinitionByGuidCache { get; private set; }

        /// <summary>
        /// Gets or sets the cache for view definitions per view identifier.
        /// </summary>
        /// <value>The cache for view definitions per view identifier.</value>
        internal Cache<Guid, Dictionary<Key<int, bool>, string>> ViewDefinitionByGuidCache { get; private set; }

        /// <summary>
        /// Gets or sets the cache for style profile definitions per style profile identifier.
        /// </summary>
        /// <value>The cache for style profile definitions per style profile identifier.</value>
        internal Cache<Guid, Dictionary<Key<int, bool>, string>> StyleProfileDefinitionByGuidCache { get; private set; }

        /// <summary>
        /// Gets or sets the cache for form definitions per form name.
        /// </summary>
        /// <value>The cache for form definitions per form name.</value>
        internal Cache<string, Dictionary<Key<int, bool>, string>> FormDefinitionByNameCache { get; private set; }

        /// <summary>
        /// Gets or sets the cache for view definitions per view name.
        /// </summary>
        /// <value>The cache for view definitions per view name.</value>
        internal Cache<string, Dictionary<Key<int, bool>, string>> ViewDefinitionByNameCache { get; private set; }

        /// <summary>
        /// Gets or sets the cache for style profile definitions per style profile name.
        /// </summary>
        /// <value>The cache for style profile definitions per style profile name.</value>
        internal Cache<string, Dictionary<Key<int, bool>, string>> StyleProfileDefinitionByNameCache { get; private set; }
        
        /// <summary>
        /// Clean up any resource being used.
        /// </summary>
        public void Dispose()
        {
            // Each cache owns a timer, so every one is disposed. The null checks allow Dispose to
            // run even if construction stopped partway. The caches are independent, so their
            // disposal order does not matter.
            if (FormDefinitionByGuidCache != null)
            {
                FormDefinitionByGuidCache.Dispose();
            }

            if (ViewDefinitionByGuidCache != null)
            {
                ViewDefinitionByGuidCache.Dispose();
            }

            if (StyleProfileDefinitionByGuidCache != null)
            {
                StyleProfileDefinitionByGuidCache.Dispose();
            }

            if (FormDefinitionByNameCache != null)
            {
                FormDefinitionByNameCache.Dispose();
            }

            if (ViewDefinitionByNameCache != null)
            {
                ViewDefinitionByNameCache.Dispose();
            }

            if (StyleProfileDefinitionByNameCache != null)
            {
                StyleProfileDefinitionByNameCache.Dispose();
            }
        }
    }
}
