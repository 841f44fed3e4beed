#region Imports

using System;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// Cache(Key value pair) interface.
    /// </summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    /// <typeparam name="TValue">Value type.</typeparam>
    public interface ICache<TKey, TValue>
    {
        /// <summary>
        /// Checks the existence of specific key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>Indicating if exists.</returns>
        bool ContainsKey(TKey key);

        /// <summary>
        /// Remove entry from cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>Indicating if successfully removed.</returns>
        bool TryRemove(TKey key, out TValue value);

        /// <summary>
        /// Get value from cache. If not exist, adds to the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="valueFactory">Set value function for key.</param>
        /// <returns>The <typeparamref name="TValue"/></returns>
        TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory);
    }
}
