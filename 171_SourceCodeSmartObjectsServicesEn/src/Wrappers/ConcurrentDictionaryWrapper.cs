namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Concurrent dictionary wrapper.
    /// </summary>
    /// <typeparam name="TKey">The type of the Key.</typeparam>
    /// <typeparam name="TValue">The type of the Value.</typeparam>
    /// <seealso cref="Interfaces.ICache{TKey, TValue}" />
    internal class ConcurrentDictionaryWrapper<TKey, TValue> : Interfaces.ICache<TKey, TValue>
    {
        /// <summary>
        /// The dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentDictionaryWrapper{TKey,TValue}" /> class.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public ConcurrentDictionaryWrapper(ConcurrentDictionary<TKey, TValue> dictionary) => _dictionary = dictionary;

        /// <summary>
        /// Determines whether [contains key] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        ///   <c>true</c> If the key is contained <c>false</c> otherwise.
        /// </returns>
        public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

        /// <summary>
        /// Tries the remove.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// <c>true</c> if removed <c>false</c> otherwise
        /// </returns>
        public bool TryRemove(TKey key, out TValue value) => _dictionary.TryRemove(key, out value);

        /// <summary>
        /// Gets the value using key or adds the new value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="valueFactory">The value factory.</param>
        /// <returns>
        /// Value for the given <paramref name="key" /> or a newly added based on the <paramref name="valueFactory" />.
        /// </returns>
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory) => _dictionary.GetOrAdd(key, valueFactory);
    }
}
