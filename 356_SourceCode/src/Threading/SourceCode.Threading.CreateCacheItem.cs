namespace SourceCode.Threading
{
    /// <summary>
    /// Creates the cache item for the specified identifier.
    /// </summary>
    /// <typeparam name="TKey">The type of the identifier.</typeparam>
    /// <typeparam name="TValue">The type of the cache item.</typeparam>
    /// <param name="id">The identifier.</param>
    /// <returns>The created cache item.</returns>
    public delegate TValue CreateCacheItem<TKey, TValue>(TKey id) where TValue : class;
}
