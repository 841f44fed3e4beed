using System.Runtime.Caching;

namespace SourceCode.SmartObjects.Services.DocuSign.Cache
{
    /// <summary>
    /// Contract for the typed cache wrapper; keys are strings and values of one type per cache.
    /// </summary>
    internal interface IMemoryCacheProvider<T>
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets the cache memory limit.
        /// </summary>
        /// <value>The cache memory limit.</value>
        long CacheMemoryLimit { get; }

        /// <summary>
        /// Gets the phsical memory byte limit.
        /// </summary>
        /// <value>The phsical memory byte limit.</value>
        long PhsicalMemoryByteLimit { get; }

        /// <summary>
        /// Gets the default cache item policy.
        /// </summary>
        /// <value>The default cache item policy.</value>
        CacheItemPolicy DefaultCacheItemPolicy { get; set; }

        /// <summary>
        /// Adds an item or updates an existing item to the cache and stores/updates the data using the default policy.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void AddOrUpdate(string key, T value);

        /// <summary>
        /// Tries the get value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        bool TryGetValue(string key, out T value);

        /// <summary>
        /// Tries the remove.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        bool TryRemove(string key, out T value);

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        void Remove(string key);

        /// <summary>
        /// Determines whether [contains key] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        bool ContainsKey(string key);

        /// <summary>
        /// Gets the size of the collection.
        /// </summary>
        /// <value>The count.</value>
        long Count { get; }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        bool IsDisposed { get; }

        /// <summary>
        /// Gets the <see cref="T"/> with the specified key.
        /// </summary>
        /// <value>The <see cref="T"/>.</value>
        /// <param name="key">The key.</param>
        T Get(string key);
    }
}
