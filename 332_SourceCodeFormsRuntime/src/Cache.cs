using System;
using System.Collections.Generic;
using System.Threading;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Simple Cache based on a single unique key
	/// </summary>
	/// <typeparam name="TKey">The lookup key</typeparam>
	/// <typeparam name="TItem">The resulting item</typeparam>
	internal class Cache<TKey, TItem>
	{
		/// <summary>
		/// The <see cref="Func<T>"/> to refresh the cache
		/// </summary>
		Func<IEnumerable<CacheEntry<TKey, TItem>>> _refreshFunction;
		/// <summary>
		/// The key comparer
		/// </summary>
		private readonly IEqualityComparer<TKey> _keyComparer;
		/// <summary>
		/// The synchronization object
		/// </summary>
		private object _syncObject;

		/// <summary>
		/// Initializes a new instance of the <see cref="Cache{TKey, TItem}"/> class.
		/// </summary>
		/// <param name="timeout">The timeout value in <see cref="TimeSpan"/> i.e. TimeSpan.FromMinutes(60)</param>
		/// <param name="refreshFunction">A function that offers a <see cref="IEnumerable{TKey, TItem}"/> to refresh the cache</param>
		/// <param name="allowExpiredGet">if set to <c>true</c> get the value even if it is expired.</param>
		/// <param name="keyComparer">Optional <see cref="IEqualityComparer<TKey>"/> to compair keys</param>
		public Cache(TimeSpan timeout, Func<IEnumerable<CacheEntry<TKey, TItem>>> refreshFunction, bool allowExpiredGet, IEqualityComparer<TKey> keyComparer = null)
		{
			_syncObject = new object();
			_refreshFunction = refreshFunction;
			this.Timeout = timeout;
			// Expiry is counted from construction even though the lookup starts empty.
			this.Expires = DateTime.Now.Add(timeout);
			this.AllowExpiredGet = allowExpiredGet;
			_keyComparer = keyComparer;
			InitKeyLookup();
		}

		/// <summary>
		/// Gets a <see cref="DateTime"/> value indicating when the cache is expected to expire.
		/// </summary>
		/// <value>
		/// The expires.
		/// </value>
		public DateTime Expires { get; protected set; }
		/// <summary>
		/// Gets or sets the timeout <see cref="TimeSpan"/>.
		/// </summary>
		/// <value>
		/// The timeout.
		/// </value>
		protected TimeSpan Timeout { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [allow expired get].
		/// </summary>
		/// <value>
		/// <c>true</c> if [allow expired get]; otherwise, <c>false</c>.
		/// </value>
		protected bool AllowExpiredGet { get; set; }
		/// <summary>
		/// Gets or sets the key lookup.
		/// </summary>
		/// <value>
		/// The key lookup.
		/// </value>
		protected Dictionary<TKey, CacheEntry<TItem>> KeyLookup { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is expired.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is expired; otherwise, <c>false</c>.
		/// </value>
		public bool IsExpired
		{
			get
			{
				// Local time is used, so a clock change or daylight saving shift can expire
				// entries early or keep them late.
				return (DateTime.Now > this.Expires);
			}
		}

		/// <summary>
		/// Adds the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="item">The item.</param>
		public void Add(TKey key, TItem item)
		{
			lock(_syncObject)
			{
				CacheEntry<TItem> cacheEntry;
				if(!this.KeyLookup.TryGetValue(key, out cacheEntry))
				{
					cacheEntry = new CacheEntry<TItem>();
					this.KeyLookup.Add(key, cacheEntry);
				}
				cacheEntry.Item = item;
			}
		}

		/// <summary>
		/// Gets a <see cref="TItem"/> by its match given <see cref="TKey"/>
		/// </summary>
		/// <value>
		/// The <see cref="T"/>.
		/// </value>
		/// <param name="key">The key value</param>
		public TItem this[TKey key]
		{
			get
			{
				// Both a missing key and an expired cache return default, so callers cannot tell
				// them apart.
				if(!this.IsExpired || this.AllowExpiredGet)
				{
					CacheEntry<TItem> cacheEntry;
					if(this.KeyLookup.TryGetValue(key, out cacheEntry))
					{
						return cacheEntry.Item;
					}
				}
				return default(TItem);
			}
		}

		/// <summary>
		/// Refreshes the cache.
		/// </summary>
		public virtual void Refresh()
		{
			// if we have a refresh function
			if(_refreshFunction != null)
			{
				// get the cache entries
				var values = _refreshFunction();
				if(values != null)
				{
					// The refresh function runs outside the lock, so readers keep seeing old
					// entries until the swap.
					lock(_syncObject)
					{
						// build a new lookup and swap it in
						var keyLookup = new Dictionary<TKey, CacheEntry<TItem>>(this.KeyLookup.Comparer);
						// Entries with duplicate keys keep the last item seen.
						foreach(var value in values)
						{
							keyLookup[value.Key] = new CacheEntry<TItem> { Item = value.Item };
						}
						this.KeyLookup = keyLookup;
						// For example, with a sixty minute timeout, a refresh at 10:00 keeps reads
						// valid until 11:00.
						this.Expires = DateTime.Now.Add(this.Timeout);
					}
				}
			}
		}

		/// <summary>
		/// Expires this instance.
		/// </summary>
		public virtual void Expire()
		{
			lock(_syncObject)
			{
				// Reading past DateTime.MinValue marks the cache expired at once without clearing
				// entries.
				this.Expires = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Inits the key lookup.
		/// </summary>
		internal void InitKeyLookup()
		{
			if(_keyComparer == null)
			{
				this.KeyLookup = new Dictionary<TKey, CacheEntry<TItem>>();
				return;
			}
			this.KeyLookup = new Dictionary<TKey, CacheEntry<TItem>>(_keyComparer);
		}
	}

	/// <summary>
	/// Defines a cache that has a lookup by alternate key
	/// </summary>
	/// <typeparam name="TKey">Primary key type</typeparam>
	/// <typeparam name="TAlternateKey">Secondary key type</typeparam>
	/// <typeparam name="TItem">The cached item</typeparam>
	internal class Cache<TKey, TAlternateKey, TItem> : Cache<TKey, TItem>
	{
		/// <summary>
		/// The alternate key comparer
		/// </summary>
		private readonly IEqualityComparer<TAlternateKey> _alternateKeyComparer;
		/// <summary>
		/// The synchronization object, locks access
		/// </summary>
		private readonly object _syncObject;
		/// <summary>
		/// The refresh function
		/// </summary>
		private readonly Func<IEnumerable<CacheEntry<TKey, TAlternateKey, TItem>>> _refreshFunction;

		/// <summary>
		/// Initializes a new instance of the <see cref="Cache{TKey, TAlternateKey, TItem}"/> class.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <param name="refreshFunction">The refresh function.</param>
		/// <param name="allowExpiredGet">if set to <c>true</c> [allow expired get].</param>
		/// <param name="keyComparer">The key comparer.</param>
		/// <param name="alternateKeyComparer">The alternate key comparer.</param>
		public Cache(TimeSpan timeout, Func<IEnumerable<CacheEntry<TKey, TAlternateKey, TItem>>> refreshFunction, bool allowExpiredGet, IEqualityComparer<TKey> keyComparer = null, IEqualityComparer<TAlternateKey> alternateKeyComparer = null)
			: base(timeout, null, allowExpiredGet, keyComparer)
		{
			_syncObject = new object();
			_refreshFunction = refreshFunction;
			_alternateKeyComparer = alternateKeyComparer;
			InitAlternateLookup();
		}

		/// <summary>
		/// Gets or sets the alternate lookup.
		/// </summary>
		/// <value>
		/// The alternate lookup.
		/// </value>
		protected Dictionary<TAlternateKey, CacheEntry<TItem>> AlternateLookup { get; set; }

		/// <summary>
		/// Adds the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="alternateKey">The alternate key.</param>
		/// <param name="item">The item.</param>
		public void Add(TKey key, TAlternateKey alternateKey, TItem item)
		{
			// This lock differs from the base class lock; base.Add takes its own lock inside this
			// one.
			lock(_syncObject)
			{
				base.Add(key, item);

				CacheEntry<TItem> cacheEntry;
				// An alternate key seen again replaces its item, so two items with the same name
				// leave only the later reachable by name, while both stay reachable by id.
				if(!this.AlternateLookup.TryGetValue(alternateKey, out cacheEntry))
				{
					cacheEntry = new CacheEntry<TItem>();
					this.AlternateLookup.Add(alternateKey, cacheEntry);
				}
				cacheEntry.Item = item;
			}
		}

		/// <summary>
		/// Gets an item by its alternate key
		/// </summary>
		/// <value>
		/// The <see cref="TItem"/>.
		/// </value>
		/// <param name="key">The alternate key value</param>
		public TItem this[TAlternateKey key]
		{
			get
			{
				if(!this.IsExpired || this.AllowExpiredGet)
				{
					CacheEntry<TItem> cacheEntry;
					if(this.AlternateLookup.TryGetValue(key, out cacheEntry))
					{
						return cacheEntry.Item;
					}
				}
				return default(TItem);
			}
		}

		/// <summary>
		/// Refreshes this instance.
		/// </summary>
		public override void Refresh()
		{
			// if we have a refresh function
			if(_refreshFunction != null)
			{
				// get the cache entries
				var cacheEntries = _refreshFunction();

				if(cacheEntries != null)
				{
					lock(_syncObject)
					{
						// build new lookups and swap them in
						var keyLookup = new Dictionary<TKey, CacheEntry<TItem>>(this.KeyLookup.Comparer);
						// Both lookups are rebuilt together so ids and names stay in step.
						var alternateLookup = new Dictionary<TAlternateKey, CacheEntry<TItem>>(this.AlternateLookup.Comparer);
						foreach(var cacheEntry in cacheEntries)
						{
							keyLookup[cacheEntry.Key] = new CacheEntry<TItem> { Item = cacheEntry.Item };
							alternateLookup[cacheEntry.AlternateKey] = new CacheEntry<TItem> { Item = cacheEntry.Item };
						}
						this.KeyLookup = keyLookup;
						this.AlternateLookup = alternateLookup;
						this.Expires = DateTime.Now.Add(this.Timeout);
					}
				}
			}
		}

		/// <summary>
		/// Expires this instance.
		/// </summary>
		public override void Expire()
		{
			lock(_syncObject)
			{
				base.Expire();
			}
		}

		/// <summary>
		/// Inits the alternate lookup.
		/// </summary>
		private void InitAlternateLookup()
		{
			if(_alternateKeyComparer == null)
			{
				this.AlternateLookup = new Dictionary<TAlternateKey, CacheEntry<TItem>>();
				return;
			}
			this.AlternateLookup = new Dictionary<TAlternateKey, CacheEntry<TItem>>(_alternateKeyComparer);
		}
	}
}
