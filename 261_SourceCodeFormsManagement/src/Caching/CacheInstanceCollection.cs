namespace SourceCode.Forms.Management.Caching
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A collection of cache instances per version and locale.
    /// </summary>
    internal class CacheInstanceCollection : KeyedCollection<Tuple<DateTime, string>, CacheInstance>
    {
        /// <summary>
        /// Initializes a new CacheInstanceCollection instance.
        /// </summary>
        internal CacheInstanceCollection()
        {
        }

        /// <summary>
        /// Gets the dictionary key for a cache instance.
        /// </summary>
        /// <param name="item">The cache instance.</param>
        /// <returns>
        /// The dictionary key based on the version and locale of this cache instance.
        /// </returns>
        protected override Tuple<DateTime, string> GetKeyForItem(CacheInstance item)
        {
            // The key is the version plus the locale, so two instances with the same pair cannot
            // both be added; KeyedCollection throws ArgumentException.
            return new Tuple<DateTime, string>(item.Version, item.Locale);
        }

        /// <summary>
        /// Attempts to get the value associated with the specified key from the <see cref="T:System.Collections.Generic.Dictionary`2"/>.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, null or a zeroed struct instance (e.g. 0 for integer).</param>
        /// <returns>
        /// true if the <see cref="T:System.Collections.Generic.Dictionary`2"/> contains an element with the specified key; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// key is null.
        /// </exception>
        public bool TryGetValue(Tuple<DateTime, string> key, out CacheInstance value)
        {
            if (Count > 0)
            {
                // The internal dictionary can be null until KeyedCollection creates it; in that
                // case the items are scanned one by one.
                if (Dictionary != null)
                {
                    return Dictionary.TryGetValue(key, out value);
                }
                
                foreach (var existing in this)
                {
                    Tuple<DateTime, string> existingKey = GetKeyForItem(existing);
                    if (key == existingKey)
                    {
                        value = existing;
                        return true;
                    }
                }
            }

            // On no match, including an empty collection, the out value is null.
            value = null;
            return false;
        }
    }
}
