namespace SourceCode.Forms.Client.Caching
{
	using System;

	/// <summary>
	/// Holds one value until its configured lifetime runs out; a read extends a sliding lifetime.
	/// </summary>
	internal class Cache<TValue>
	{
		private readonly object _sync = new object();
		private CacheEntry<TValue> _entry;

		public Cache(CacheConfiguration configuration)
		{
			ThrowHelper.CheckNull("configuration", configuration);
			Configuration = configuration;
		}

		public CacheConfiguration Configuration { get; private set; }

		/// <summary>
		/// Any assignment expires the value at once.
		/// </summary>
		public DateTime Expires
		{
			get { return _entry == null ? DateTime.MinValue : _entry.Expires; }
			set
			{
				if (_entry != null)
					_entry.Expires = DateTime.MinValue;
			}
		}

		/// <summary>
		/// The value, or default once it has expired; setting null drops it, any other value
		/// restarts its lifetime.
		/// </summary>
		public TValue Item
		{
			get
			{
				CacheEntry<TValue> entry = _entry;
				if (entry == null)
					return default(TValue);

				DateTime slidingExpiration = Configuration.SlidingExpiration;
				if (slidingExpiration > entry.Expires)
					entry.Expires = slidingExpiration;
				return entry.IsExpired ? default(TValue) : entry.Item;
			}
			set
			{
				lock (_sync)
				{
					_entry = value == null ? null : new CacheEntry<TValue> { Item = value, Expires = Configuration.AbsoluteExpiration };
				}
			}
		}

		public void Clear()
		{
			lock (_sync)
			{
				_entry = null;
			}
		}
	}
}
