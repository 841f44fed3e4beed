namespace SourceCode.Web.Api.Common.Caching
{
    /// <summary>
    /// The application cache interface.
    /// </summary>
    public interface IApplicationCache
    {
        /// <summary>
        /// Adds a new value to the cache or updates an existing value.
        /// </summary>
        /// <param name="key">The key for the value.</param>
        /// <param name="value">The value.</param>
        void AddOrUpdate(string key, bool value);

        /// <summary>
        /// Adds a new value to the cache or updates an existing value.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="key">The key for the value.</param>
        /// <param name="value">The value.</param>
        void AddOrUpdate<T>(string key, T value)
            where T : class;

        /// <summary>
        /// Adds a new struct value to the cache or updates an existing struct value.
        /// </summary>
        /// <typeparam name="T">The struct type.</typeparam>
        /// <param name="key">The key for the struct.</param>
        /// <param name="value">The struct.</param>
        void AddOrUpdateStruct<T>(string key, T value)
            where T : struct;

        /// <summary>
        /// Gets a value from the cache.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="key">The value key.</param>
        /// <param name="defaultValue">The default value if the value was not found.</param>
        /// <returns>The value.</returns>
        T Get<T>(string key, T defaultValue)
            where T : class;

        /// <summary>
        /// Gets a struct value from the cache.
        /// </summary>
        /// <typeparam name="T">The struct type.</typeparam>
        /// <param name="key">The struct key.</param>
        /// <param name="defaultValue">The default value if the struct was not found.</param>
        /// <returns>The struct.</returns>
        T GetStruct<T>(string key, T defaultValue)
            where T : struct;

        /// <summary>
        /// Gets a primitive value from the cache.
        /// </summary>
        /// <typeparam name="T">The primitive type.</typeparam>
        /// <param name="key">The value key.</param>
        /// <param name="defaultValue">The default value if the value was not found.</param>
        /// <returns>The value.</returns>
        T GetPrimitive<T>(string key, T defaultValue)
            where T : struct;

        /// <summary>
        /// Gets a primitive value from the cache.
        /// </summary>
        /// <typeparam name="T">The primitive type.</typeparam>
        /// <param name="key">The value key.</param>
        /// <param name="defaultValue">The default value if the value was not found.</param>
        /// <returns>The value.</returns>
        T? GetPrimitive<T>(string key, T? defaultValue)
            where T : struct;

        /// <summary>
        /// Copies the cache to the destination cache without removing values and items already in the destination.
        /// </summary>
        /// <param name="destinationCache">The cache to copy to.</param>
        /// <returns>True if the copy was successful, otherwise false.</returns>
        bool TryCopyTo(ref IApplicationCache destinationCache);

        /// <summary>
        /// Adds a new value to the cache or updates an existing value.
        /// </summary>
        /// <param name="key">The key for the value.</param>
        /// <param name="value">The value.</param>
        void AddOrUpdate(string key, object value);
    }
}
