namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// The abstract base definition of a cache entry
	/// </summary>
	/// <typeparam name="TItem">The item which will be cached</typeparam>
	internal class CacheEntry<TItem>
	{
		/// <summary>
		/// Gets or sets the item.
		/// </summary>
		/// <value>
		/// The item.
		/// </value>
		public TItem Item { get; set; }
	}

	/// <summary>
	/// Defines a comparable cache entry
	/// </summary>
	/// <typeparam name="TKey">The comparable item</typeparam>
	/// <typeparam name="TItem">The item which will be cached</typeparam>
	internal class CacheEntry<TKey, TItem> : CacheEntry<TItem>
	{
		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		/// <value>
		/// The key.
		/// </value>
		public TKey Key { get; set; }
	}

	/// <summary>
	/// Defines a comparable cache entry with an alternate key
	/// </summary>
	/// <typeparam name="TKey"></typeparam>
	/// <typeparam name="TAlternateKey"></typeparam>
	/// <typeparam name="TItem"></typeparam>
	internal class CacheEntry<TKey, TAlternateKey, TItem> : CacheEntry<TKey, TItem>
	{
		/// <summary>
		/// Gets or sets the alternate key.
		/// </summary>
		/// <value>
		/// The alternate key.
		/// </value>
		public TAlternateKey AlternateKey { get; set; }
	}
}
