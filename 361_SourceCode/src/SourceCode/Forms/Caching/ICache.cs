namespace SourceCode.Forms.Caching
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Contract for a cache updated event arguments.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public interface ICacheUpdatedEventArgs<TKey, TValue>
    {
        /// <summary>
        /// Gets the collection of entries.
        /// </summary>
        IDictionary<TKey, TValue> Entries { get; }
    }

    /// <summary>
    /// Contract for a cache implementation.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public interface ICache<TKey, TValue> : IDisposable
    {
        /// <summary>
        /// Clears the cache contents.
        /// </summary>
        void Clear();

        /// <summary>
        /// Raised when the cache contents are updated.
        /// </summary>
        event EventHandler Updated;

        /// <summary>
        /// Refreshes the entries from the provider delegate; waitFor chooses whether the caller
        /// waits for the refresh to finish.
        /// </summary>
        void Update(bool waitFor, Func<IDictionary<TKey, TValue>> itemProvider);

        /// <summary>
        /// The point in time after which the cache counts as expired.
        /// </summary>
        DateTime Expires { get; set; }

        /// <summary>
        /// Tells whether the expiry time has been reached.
        /// </summary>
        bool IsExpired { get; }

        /// <summary>
        /// Gets the cached value stored for the key.
        /// </summary>
        TValue this[TKey key] { get; }
    }
}
