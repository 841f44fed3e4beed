namespace SourceCode.Forms.Client.Caching
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	/// <summary>
	/// A keyed cache. With per-item expiration each entry has its own lifetime; otherwise the
	/// whole cache expires at once, and Update reloads it from a provider.
	/// </summary>
	internal class Cache<TKey, TValue> : ICache<TKey, TValue>
	{
		private readonly object _sync = new object();
		private readonly IEqualityComparer<TKey> _comparer;
		private Dictionary<TKey, CacheEntry<TValue>> _lookup;
		private int _isUpdating;

		public Cache(CacheConfiguration configuration)
			: this(configuration, EqualityComparer<TKey>.Default)
		{
		}

		public Cache(CacheConfiguration configuration, IEqualityComparer<TKey> comparer)
		{
			ThrowHelper.CheckNull("configuration", configuration);
			ThrowHelper.CheckNull("comparer", comparer);

			Configuration = configuration;
			_comparer = comparer;
			_lookup = new Dictionary<TKey, CacheEntry<TValue>>(comparer);
			Expires = configuration.PerItemExpiration ? DateTime.MaxValue : configuration.AbsoluteExpiration;
		}

		public CacheConfiguration Configuration { get; private set; }

		public DateTime Expires { get; set; }

		public bool IsExpired
		{
			get { return DateTime.Now > Expires; }
		}

		public event EventHandler Updated;

		/// <summary>
		/// The value under the key, or default when it is missing or has expired. A read extends a
		/// sliding lifetime: the entry's own, or the cache's.
		/// </summary>
		public TValue this[TKey key]
		{
			get
			{
				CacheEntry<TValue> entry;
				lock (_sync)
				{
					_lookup.TryGetValue(key, out entry);
				}
				if (entry == null)
					return default(TValue);

				DateTime slidingExpiration = Configuration.SlidingExpiration;
				if (Configuration.PerItemExpiration)
				{
					if (slidingExpiration > entry.Expires)
						entry.Expires = slidingExpiration;
				}
				else if (slidingExpiration > Expires)
				{
					Expires = slidingExpiration;
				}

				if (!entry.IsExpired)
					return entry.Item;

				Remove(key);
				return default(TValue);
			}
			set
			{
				lock (_sync)
				{
					_lookup[key] = NewEntry(value);
				}
			}
		}

		private CacheEntry<TValue> NewEntry(TValue value)
		{
			return new CacheEntry<TValue> { Item = value, Expires = Configuration.PerItemExpiration ? Configuration.AbsoluteExpiration : DateTime.MaxValue };
		}

		public void Clear()
		{
			lock (_sync)
			{
				_lookup.Clear();
			}
		}

		public bool Remove(TKey key)
		{
			lock (_sync)
			{
				return _lookup.Remove(key);
			}
		}

		/// <summary>
		/// Once the cache has expired, replaces its entries with the provider's and raises Updated;
		/// one caller at a time reloads, the others return. With waitFor, readers wait for the
		/// reload.
		/// </summary>
		public void Update(bool waitFor, Func<IDictionary<TKey, TValue>> itemProvider)
		{
			if (itemProvider == null)
				throw new ArgumentNullException("itemProvider");

			if (!IsExpired || _isUpdating != 0)
				return;

			if (waitFor)
			{
				lock (_sync)
				{
					UpdateInternal(itemProvider);
				}
			}
			else
			{
				UpdateInternal(itemProvider);
			}
		}

		private void UpdateInternal(Func<IDictionary<TKey, TValue>> itemProvider)
		{
			if (!IsExpired || Interlocked.CompareExchange(ref _isUpdating, 1, 0) != 0)
				return;

			IDictionary<TKey, TValue> entries;
			try
			{
				entries = itemProvider();
				var lookup = new Dictionary<TKey, CacheEntry<TValue>>(_comparer);
				if (entries != null)
				{
					foreach (KeyValuePair<TKey, TValue> item in entries)
						lookup[item.Key] = NewEntry(item.Value);
				}
				lock (_sync)
				{
					_lookup = lookup;
				}
				Expires = Configuration.PerItemExpiration ? DateTime.MaxValue : Configuration.AbsoluteExpiration;
			}
			finally
			{
				Interlocked.Exchange(ref _isUpdating, 0);
			}

			EventHandler updated = Updated;
			if (updated != null)
				updated(this, new CacheUpdatedEventArgs<TKey, TValue>(entries));
		}

		public void Dispose()
		{
			Updated = null;
			Clear();
		}
	}
}
