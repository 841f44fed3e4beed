using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Management.Caching
{
    #region Caching

    #region ICacheUpdatedEventArgs<TKey, TValue>

    /// <summary>
    /// Represents a <see cref="EventArgs"/> instance returned when the underlying data store has been updated.
    /// </summary>
    public interface ICacheUpdatedEventArgs<TKey, TValue>
    {
        /// <summary>
        /// Gets the entries that were changed.
        /// </summary>
        IDictionary<TKey, TValue> Entries
        {
            // The changed keys and their new values. Cache.OnUserVersionsRefreshed treats null
            // here as a change to everything.
            get;
        }
    }

    #endregion ICacheUpdatedEventArgs<TKey, TValue>

    #region ICache<TKey, TValue>

    /// <summary>
    /// Represents a cache.
    /// </summary>
    public interface ICache<TKey, TValue> : IDisposable
    {
        #region Methods

        /// <summary>
        /// Removes all cached items.
        /// </summary>
        void Clear();

        /// <summary>
        /// Updates all entries on the next access.
        /// </summary>
        /// <param name="waitFor">Value to specify whether to block the current call until all items are updated.</param>
        /// <param name="itemProvider">Method which populates the data dictionary.</param>
        /// <remarks>
        /// <para>Updates all previously retrieved values on the next access.</para>
        /// </remarks>
        void Update(bool waitFor, Func<IDictionary<TKey, TValue>> itemProvider);

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets or sets the date and time at which the contents expire.
        /// </summary>
        DateTime Expires
        {
            // Setting a past value such as DateTime.MinValue makes IsExpired true and forces a
            // reload on the next access.
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the cache is expired.
        /// </summary>
        /// <value><c>true</c> if the cache is expired; otherwise <c>false</c>.</value>
        bool IsExpired
        {
            get;
        }

        /// <summary>
        /// Gets the <typeparamref name="TValue"/> at the specified index.
        /// </summary>
        TValue this[TKey key]
        {
            // Cache.GetVersion treats default(TValue) as "no entry".
            get;
        }
        #endregion Properties

        #region Events and Handlers

        /// <summary>
        /// Occurs when the cache is updated.
        /// </summary>
        event EventHandler Updated;

        #endregion Events and Handlers
    }

    #endregion ICache<TKey, TValue>

    #endregion Caching
}
