namespace SourceCode.Forms.Client.Caching
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A cache whose entries are found by a key or by an alternate key, such as an item's Guid and
	/// its name.
	/// </summary>
	internal class Cache<TKey, TAlternateKey, TValue> : IDisposable
	{
		private sealed class Entry : CacheEntry<TValue>
		{
			public TKey Key;
			public TAlternateKey AlternateKey;
		}

		private readonly object _sync = new object();
		private readonly Dictionary<TKey, Entry> _keyLookup;
		private readonly Dictionary<TAlternateKey, Entry> _alternateLookup;

		public Cache(CacheConfiguration configuration, IEqualityComparer<TKey> comparer, IEqualityComparer<TAlternateKey> alternateComparer)
		{
			ThrowHelper.CheckNull("configuration", configuration);
			ThrowHelper.CheckNull("comparer", comparer);
			ThrowHelper.CheckNull("alternateComparer", alternateComparer);

			Configuration = configuration;
			_keyLookup = new Dictionary<TKey, Entry>(comparer);
			_alternateLookup = new Dictionary<TAlternateKey, Entry>(alternateComparer);
		}

		public CacheConfiguration Configuration { get; private set; }

		public TValue this[TKey key]
		{
			get
			{
				Entry entry;
				lock (_sync)
				{
					_keyLookup.TryGetValue(key, out entry);
				}
				return Read(entry);
			}
		}

		public TValue this[TAlternateKey key]
		{
			get
			{
				Entry entry;
				lock (_sync)
				{
					_alternateLookup.TryGetValue(key, out entry);
				}
				return Read(entry);
			}
		}

		/// <summary>
		/// The entry's item, or default when it is missing or has expired (and is dropped). A read
		/// extends a sliding lifetime.
		/// </summary>
		private TValue Read(Entry entry)
		{
			if (entry == null)
				return default(TValue);

			DateTime slidingExpiration = Configuration.SlidingExpiration;
			if (slidingExpiration > entry.Expires)
				entry.Expires = slidingExpiration;
			if (!entry.IsExpired)
				return entry.Item;

			lock (_sync)
			{
				_keyLookup.Remove(entry.Key);
				_alternateLookup.Remove(entry.AlternateKey);
			}
			return default(TValue);
		}

		/// <summary>
		/// Stores the item under both keys. An entry found under either key is moved to the other
		/// key given, and its lifetime restarts.
		/// </summary>
		public void Set(TKey key, TAlternateKey alternateKey, TValue item)
		{
			lock (_sync)
			{
				Entry entry;
				if (_keyLookup.TryGetValue(key, out entry) || _alternateLookup.TryGetValue(alternateKey, out entry))
				{
					_keyLookup.Remove(entry.Key);
					_alternateLookup.Remove(entry.AlternateKey);
				}
				else
				{
					entry = new Entry();
				}

				entry.Key = key;
				entry.AlternateKey = alternateKey;
				entry.Item = item;
				entry.Expires = Configuration.AbsoluteExpiration;
				_keyLookup.Add(key, entry);
				_alternateLookup.Add(alternateKey, entry);
			}
		}

		public void Dispose()
		{
			lock (_sync)
			{
				_keyLookup.Clear();
				_alternateLookup.Clear();
			}
		}
	}
}
