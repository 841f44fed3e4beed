namespace SourceCode.Forms.Management.Caching
{
    #region Caching

    #region CacheItemPriority

    /// <summary>
    /// Specifies the relative priority of items in a Cache.
    /// </summary>
    internal enum CacheItemPriority
    {
        /// <summary>
        /// The relative cost of the cached object is low.
        /// </summary>
        Low = 0x0001,

        /// <summary>
        /// The relative cost of the cached object is below normal.
        /// </summary>
        BelowNormal = 0x0002,

        /// <summary>
        /// The relative cost of the cached object is normal.
        /// </summary>
        Normal = 0x0003,

        /// <summary>
        /// The relative cost of the cached object is above normal.
        /// </summary>
        AboveNormal = 0x0004,

        /// <summary>
        /// The relative cost of the cached object is high.
        /// </summary>
        High = 0x0005,

        /// <summary>
        /// Prevents the item from being removed while the cache manager is removing items to free system memory.
        /// </summary>
        /// <remarks>
        /// This value does not prevent items that have reached their expiration policy from being removed; but does prevent the item from being flushed in low-memory scenarios.
        /// </remarks>
        NotRemovable = 0x0006,

        /// <summary>
        /// A short alias for <see cref="Normal"/>, the default <see cref="CacheItemPriority"/> value.
        /// </summary>
        Default = Normal
    }

    #endregion CacheItemPriority

    #endregion Caching
}
