/*
 * Keyed cache that keeps its entries in a dictionary guarded by a private lock.
 * CacheConfiguration.PerItemExpiration picks one of two expiry modes. In per-item mode, each entry
 * carries its own absolute expiry and the cache-wide Expires stays at DateTime.MaxValue. In the
 * other mode, entries get MaxValue and the cache-wide Expires decides when Update reloads
 * everything. Update asks an item provider for fresh values once the cache has expired, swaps in a
 * rebuilt dictionary and raises Updated. A timer sweeps expired entries every
 * Cache.RemoveExpiredDuration, and Dispose stops it and empties the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Caching
{
    internal class Cache<TKey, TValue> : ICache<TKey, TValue>, IDisposable
    {
        /// <summary>
        /// Guards reads, writes and swaps of KeyLookup, and the _disposed flag that OnTimer checks.
        /// </summary>
        private object _sync;
        /// <summary>
        /// Set to 1 by CompareExchange inside UpdateInternal, so only one rebuild runs at a time;
        /// Update also reads it as a cheap early exit.
        /// </summary>
        private int _isUpdating;
        /// <summary>
        /// Keeps timer sweeps from overlapping, in the same way as the single-value cache.
        /// </summary>
        private int _isRemovingExpired;
        /// <summary>
        /// Used for every dictionary this cache builds, so a rebuilt lookup matches keys the same
        /// way as the first one.
        /// </summary>
        private IEqualityComparer<TKey> _comparer;

        private bool _disposed = false;

        static Cache()
        {
            TraceCategory = typeof(Cache<TKey, TValue>).FullName;
            // E.g. TKey string and TValue int give "SourceCode.Forms.Caching.Cache<String,
            // Int32>".
            TraceCategory = TraceCategory.Substring(0, TraceCategory.IndexOf('`')) + String.Format("<{0}, {1}>", typeof(TKey).Name, typeof(TValue).Name);
        }

        public Cache(CacheConfiguration configuration)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            Initialize(configuration, null, null);
        }

        public Cache(CacheConfiguration configuration, IEqualityComparer<TKey> comparer)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            ThrowHelper.CheckNull("comparer", comparer);
            Initialize(configuration, null, comparer);
        }

        public Cache(CacheConfiguration configuration, IDictionary<TKey, TValue> values, IEqualityComparer<TKey> comparer)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            ThrowHelper.CheckNull("values", values);
            ThrowHelper.CheckNull("comparer", comparer);
            Initialize(configuration, values, comparer);
        }

        /// <summary>
        /// In per-item mode, Expires is MaxValue, so Update's cache-wide check does not trip unless
        /// Expires is assigned from outside. Otherwise, the whole cache expires at the absolute
        /// limit.
        /// </summary>
        protected void Initialize(CacheConfiguration configuration, IDictionary<TKey, TValue> values, IEqualityComparer<TKey> comparer)
        {
            Configuration = configuration;
            _sync = new object();
            if (comparer == null)
            {
                comparer = EqualityComparer<TKey>.Default;
            }
            _comparer = comparer;

            // This empty lookup is replaced below when seed values are supplied.
            KeyLookup = new Dictionary<TKey, CacheEntry<TValue>>(_comparer);
            if (configuration.PerItemExpiration)
            {
                Expires = DateTime.MaxValue;
            }
            else
            {
                Expires = configuration.AbsoluteExpiration;
            }

            if (values != null)
            {
                KeyLookup = CreateLookup(values);
            }

            Timer = new Timer(OnTimer, null, Cache.RemoveExpiredDuration, Cache.RemoveExpiredDuration);
        }

        /// <summary>
        /// Builds a fresh dictionary, presized to the source count and using this cache's comparer.
        /// A duplicate key under that comparer makes Add throw, e.g. "a" and "A" from a
        /// case-sensitive source going into a case-insensitive cache. In per-item mode each entry
        /// gets the absolute expiry; otherwise each gets MaxValue, so only the cache-wide expiry
        /// matters.
        /// </summary>
        private IDictionary<TKey, CacheEntry<TValue>> CreateLookup(IDictionary<TKey, TValue> values)
        {
            var lookup = new Dictionary<TKey, CacheEntry<TValue>>(values.Count, _comparer);
            foreach (var pair in values)
            {
                lookup.Add(pair.Key, new CacheEntry<TValue> { Item = pair.Value, Expires = (Configuration.PerItemExpiration ? Configuration.AbsoluteExpiration : DateTime.MaxValue) });
            }

            return lookup;
        }

        private static string TraceCategory
        {
            get;
            set;
        }

        public CacheConfiguration Configuration
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised after each successful rebuild in UpdateInternal; the event args carry the
        /// dictionary the provider returned.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Only the dictionary lookup is locked; the expiry checks and extensions run outside the
        /// lock. A missing key returns default and extends nothing.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                if (Configuration.TraceEnabled)
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Forms, String.Format("{0}.Get,{1}", TraceCategory, key), LogType.Debug);
                }

                CacheEntry<TValue> entry;
                lock (_sync)
                {
                    KeyLookup.TryGetValue(key, out entry);
                }

                if (entry != null)
                {
                    // The expired state is read before the sliding extension below. So a read of
                    // an expired entry still removes it and returns default, even though its
                    // expiry was just pushed out.
                    var expired = entry.IsExpired;
                    var now = Configuration.SlidingExpiration;
                    if (Configuration.PerItemExpiration)
                    {
                        if (now > entry.Expires)
                        {
                            entry.Expires = now;
                        }
                    }
                    else
                    {
                        // In whole-cache mode a hit moves the cache-wide expiry, not the entry's,
                        // e.g. from 10:00 to a sliding limit of 10:15, which delays the next
                        // Update rebuild.
                        if (now > Expires)
                        {
                            Expires = now;
                        }
                    }

                    if (!expired)
                    {
                        return entry.Item;
                    }

                    // Remove takes _sync on its own.
                    Remove(key);
                }

                return default(TValue);
            }

            // Find-or-add runs under the lock, but the item and expiry are written to the entry
            // after the lock is released. Every set restarts a per-item expiry at the absolute
            // limit. Null values are stored as they are.
            set
            {
                if (Configuration.TraceEnabled)
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Forms, String.Format("{0}.Set,{1},{2}", TraceCategory, key, (value == null ? "(null)" : value.ToString())), LogType.Debug);
                }

                CacheEntry<TValue> entry;
                lock (_sync)
                {
                    if (!KeyLookup.TryGetValue(key, out entry))
                    {
                        entry = new CacheEntry<TValue>();
                        KeyLookup.Add(key, entry);
                    }
                }

                entry.Item = value;
                if (Configuration.PerItemExpiration)
                {
                    entry.Expires = Configuration.AbsoluteExpiration;
                }
                else
                {
                    entry.Expires = DateTime.MaxValue;
                }
            }
        }

        /// <summary>
        /// The cache-wide expiry that Update checks. It holds MaxValue in per-item mode, and in
        /// whole-cache mode reads can extend it.
        /// </summary>
        public DateTime Expires
        {
            get;
            set;
        }

        public bool IsExpired
        {
            get { return DateTime.Now > Expires; }
        }

        /// <summary>
        /// UpdateInternal replaces this wholesale and then clears the old dictionary. Code that
        /// keeps a reference across that swap ends up holding an emptied dictionary.
        /// </summary>
        protected IDictionary<TKey, CacheEntry<TValue>> KeyLookup
        {
            get;
            set;
        }

        private Timer Timer
        {
            get;
            set;
        }

        public void Clear()
        {
            if (Configuration.TraceEnabled)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Forms, String.Format("{0}.Clear", TraceCategory), LogType.Debug);
            }

            lock (_sync)
            {
                KeyLookup.Clear();
            }
        }

        /// <summary>
        /// Returns false when the key is not present.
        /// </summary>
        public bool Remove(TKey key)
        {
            if (Configuration.TraceEnabled)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Forms, String.Format("{0}.Remove,{1}", TraceCategory, key), LogType.Debug);
            }

            lock (_sync)
            {
                return KeyLookup.Remove(key);
            }
        }

        /// <summary>
        /// The unlocked check skips all work while the cache is unexpired or a rebuild is running.
        /// With waitFor true, the rebuild runs under _sync, so readers and writers block during the
        /// provider call. With false, they keep using the old dictionary until the swap. A null
        /// provider throws even when no rebuild would happen.
        /// </summary>
        public void Update(Boolean waitFor, Func<IDictionary<TKey, TValue>> itemProvider)
        {
            if (itemProvider == null)
            {
                throw new ArgumentNullException("itemProvider");
            }

            if (IsExpired && (_isUpdating == 0))
            {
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
        }

        private void UpdateInternal(Func<IDictionary<TKey, TValue>> itemProvider)
        {
            //We have to check expiration here because might be waiting on the lock...
            if (IsExpired && (Interlocked.CompareExchange(ref _isUpdating, 1, 0) == 0))
            {
                // Gets the items
                IDictionary<TKey, TValue> items;
                // Captured before the provider call, so the dictionary being replaced can be
                // emptied after the swap.
                IDictionary<TKey, CacheEntry<TValue>> oldLookup = this.KeyLookup;
                try
                {
                    // If the provider or CreateLookup throws, the old lookup stays in place and
                    // Expires is unchanged. The finally resets the flag, so the next Update
                    // retries, and Updated does not fire.
                    items = itemProvider();

                    // Updates the lookup dictionary
                    var lookup = CreateLookup(items);
                    // With waitFor, the lock is already held here; Monitor locks are re-entrant,
                    // so this does not deadlock.
                    lock (_sync)
                    {
                        this.KeyLookup = lookup;
                    }
                    // Empties the previous dictionary, including for any code that still holds a
                    // reference to it.
                    oldLookup.Clear();

                    // The new expiry is only set after a successful load, so a failed provider
                    // call leaves the cache expired.
                    if (Configuration.PerItemExpiration)
                    {
                        Expires = DateTime.MaxValue;
                    }
                    else
                    {
                        Expires = Configuration.AbsoluteExpiration;
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref _isUpdating, 0);
                }

                // Runs only on success and on the calling thread; with waitFor, handlers run while
                // _sync is still held.
                OnUpdated(items);
            }
        }

        /// <summary>
        /// Wraps the provider's dictionary in CacheUpdatedEventArgs.
        /// </summary>
        protected virtual void OnUpdated(IDictionary<TKey, TValue> entries)
        {
            OnUpdated(new CacheUpdatedEventArgs<TKey, TValue>(entries));
        }

        /// <summary>
        /// Copying the delegate to a local keeps a concurrent unsubscribe from nulling it between
        /// the check and the call. The as cast passes null if the args object is not an EventArgs.
        /// </summary>
        protected virtual void OnUpdated(ICacheUpdatedEventArgs<TKey, TValue> e)
        {
            var handler = this.Updated;
            if (handler != null)
            {
                handler(this, e as EventArgs);
            }
        }

        /// <summary>
        /// Two-phase sweep. First it collects expired keys under one lock, then it removes them one
        /// per lock acquisition, so reads and sets can interleave. Each phase rechecks _disposed
        /// because Dispose can run on another thread between locks; returning still passes through
        /// finally. Removal does not recheck expiry, so an entry refreshed between the two phases
        /// is still removed.
        /// </summary>
        private void OnTimer(object state)
        {
            if (Interlocked.Exchange(ref _isRemovingExpired, 1) != 0)
            {
                return;
            }

            try
            {
                var keys = new Queue<TKey>();
                lock (_sync)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    foreach (var pair in KeyLookup)
                    {
                        if (pair.Value.IsExpired)
                        {
                            keys.Enqueue(pair.Key);
                        }
                    }
                }

                while (keys.Count > 0)
                {
                    lock (_sync)
                    {
                        if (_disposed)
                        {
                            return;
                        }

                        Remove(keys.Dequeue());
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _isRemovingExpired, 0);
            }
        }

        ~Cache()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Setting _disposed under the lock first makes a running sweep stop before KeyLookup is
        /// cleared and nulled. The finalizer path skips the lock, the timer and the clear, and only
        /// drops references.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    lock (_sync)
                    {
                        _disposed = true;
                    }

                    if (Timer != null)
                    {
                        Timer.Dispose();
                    }

                    if (KeyLookup != null)
                    {
                        KeyLookup.Clear();
                    }
                }

                Updated = null;
                Configuration = null;
                Timer = null;
                KeyLookup = null;
                _disposed = true;
            }
        }
    }
}
