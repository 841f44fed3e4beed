namespace SourceCode.Forms.Management.Caching
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Caches items for a period of time. 
    /// This class implements a thread safe cache keyed by <typeparam name="TKey"/> that also can be retrieved 
    /// by its <typeparam name="TAlternateKey"/>. This cache removes expired items periodically.
    /// </summary>
    /// <typeparam name="TKey">The cache item key.</typeparam>
    /// <typeparam name="TAlternateKey">The cache item alternate key.</typeparam>
    /// <typeparam name="TValue">The cache item value.</typeparam>
    internal class Cache<TKey, TAlternateKey, TValue> : IDisposable
    {
        /// <summary>
        /// Synchronization object used to serialize access to the cache.
        /// </summary>
        private object _sync;

        /// <summary>
        /// A flag indicating that we are currently removing expired entries; is changed via
        /// the Interlocked class, not directly as a variable.
        /// </summary>
        private int _isRemovingExpired;

        /// <summary>
        /// Indicates that the object was disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Initializes static members of the <see cref="Cache{TKey,TAlternateKey,TValue}"/> class. 
        /// </summary>
        static Cache()
        {
            // A generic type's FullName carries a backtick with the arity and assembly-qualified
            // type arguments. The backtick is always present for this generic type, so Substring
            // is safe here.
            TraceCategory = typeof(Cache<TKey, TAlternateKey, TValue>).FullName;
            // Cuts the name at the backtick and appends readable arguments, for example
            // "SourceCode.Forms.Management.Caching.Cache<Guid, String, System.String>". The key
            // types use Name and the value type uses FullName.
            TraceCategory = TraceCategory.Substring(0, TraceCategory.IndexOf('`')) + string.Format("<{0}, {1}, {2}>", typeof(TKey).Name, typeof(TAlternateKey).Name, typeof(TValue).FullName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cache{TKey,TAlternateKey,TValue}"/> class. 
        /// </summary>
        /// <param name="configuration">The cache configuration.</param>
        public Cache(CacheConfiguration configuration)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            // Passing nulls makes Initialize fall back to the default equality comparers for both
            // key types.
            Initialize(configuration, null, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cache{TKey,TAlternateKey,TValue}"/> class. 
        /// </summary>
        /// <param name="configuration">The cache configuration.</param>
        /// <param name="comparer">The key equality comparer.</param>
        /// <param name="alternateComparer">The alternate key equality comparer.</param>
        public Cache(CacheConfiguration configuration, IEqualityComparer<TKey> comparer, IEqualityComparer<TAlternateKey> alternateComparer)
        {
            // This overload requires both comparers to be given explicitly; defaults are only
            // chosen by the other constructor.
            ThrowHelper.CheckNull("configuration", configuration);
            ThrowHelper.CheckNull("comparer", comparer);
            ThrowHelper.CheckNull("alternateComparer", alternateComparer);
            Initialize(configuration, comparer, alternateComparer);
        }

        /// <summary>
        /// Initializes the <see cref="Cache{TKey,TAlternateKey,TValue}"/> instance. 
        /// </summary>
        /// <param name="configuration">The cache configuration.</param>
        /// <param name="comparer">The key equality comparer.</param>
        /// <param name="alternateComparer">The alternate key equality comparer.</param>
        protected void Initialize(CacheConfiguration configuration, IEqualityComparer<TKey> comparer, IEqualityComparer<TAlternateKey> alternateComparer)
        {
            Configuration = configuration;
            // The lock object and both lookups are created before the timer starts below, so
            // OnTimer never sees them unset.
            _sync = new object();

            // initialize key-based cache lookup
            if (comparer == null)
            {
                comparer = EqualityComparer<TKey>.Default;
            }

            // The comparer decides key identity, so a case-insensitive string comparer makes keys
            // that differ only in case share one entry.
            KeyLookup = new Dictionary<TKey, CacheEntry<TKey, TAlternateKey, TValue>>(comparer);

            // initialize alternate key-based cache lookup
            if (alternateComparer == null)
            {
                alternateComparer = EqualityComparer<TAlternateKey>.Default;
            }

            AlternateLookup = new Dictionary<TAlternateKey, CacheEntry<TKey, TAlternateKey, TValue>>(alternateComparer);

            // configure cache-level expiration
            if (configuration.PerItemExpiration)
            {
                // In per-item mode the cache as a whole never expires; each entry carries its own
                // Expires instead.
                Expires = DateTime.MaxValue;
            }
            else
            {
                // In cache-level mode the expiry is fixed once, at construction time, from the
                // current clock.
                Expires = configuration.AbsoluteExpiration;
            }

            // initialize the timer that periodically removes expired items
            Timer = new Timer(new TimerCallback(OnTimer), null, Cache.RemoveExpiredDuration, Cache.RemoveExpiredDuration);
        }

        /// <summary>
        /// Gets or sets the cache class definition trace category.
        /// </summary>
        private static string TraceCategory { get; set; }

        /// <summary>
        /// Gets cache configuration.
        /// </summary>
        public CacheConfiguration Configuration { get; private set; }

        /// <summary>
        /// Gets or sets the cache expiration time.
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// Gets a value indicating whether the cache is expired.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                // Uses local time, the same clock that CacheConfiguration uses to compute
                // expirations.
                return DateTime.Now > Expires;
            }
        }
        
        /// <summary>
        /// Gets or sets the hash table containing the cache items indexed by the key.
        /// </summary>
        protected Dictionary<TKey, CacheEntry<TKey, TAlternateKey, TValue>> KeyLookup { get; set; }

        /// <summary>
        /// Gets or sets the hash table containing the cache items indexed by the alternate key.
        /// </summary>
        protected Dictionary<TAlternateKey, CacheEntry<TKey, TAlternateKey, TValue>> AlternateLookup { get; set; }

        /// <summary>
        /// Gets or sets the cache garbage collection timer.
        /// </summary>
        private Timer Timer { get; set; }
       
        /// <summary>
        /// Gets an object from the cache using its key.
        /// </summary>
        /// <value>The object or <code>null</code>.</value>
        public TValue this[TKey key]
        {
            get
            {
                if (Configuration.TraceEnabled)
                {
                    Log.Message(Log.Level.Debug, true, TraceCategory, "Get,{0}", key);
                }

                CacheEntry<TKey, TAlternateKey, TValue> entry;

                // make a quick lookup in the cache under a lock
                lock (_sync)
                {
                    // Only the lookup itself is under the lock; the sliding and expiry checks
                    // below run outside it.
                    KeyLookup.TryGetValue(key, out entry);
                }

                // if found, check that the cached item hasn't expired
                if (entry != null)
                {
                    // lazily extend the expiration time to slide the expiration forward
                    DateTime slidingExpiration = Configuration.SlidingExpiration;
                    // SlidingExpiration returns DateTime.MinValue when sliding is disabled, so the
                    // comparison never extends anything. The expiry is only ever moved later,
                    // never earlier. For example, with a 60 s sliding duration, a read at 10:00:00
                    // moves an entry expiring at 10:00:30 to 10:01:00.
                    if (Configuration.PerItemExpiration)
                    {
                        if (slidingExpiration > entry.Expires)
                        {
                            entry.Expires = slidingExpiration;
                        }
                    }
                    else if (slidingExpiration > Expires)
                    {
                        Expires = slidingExpiration;
                    }

                    // In cache-level mode entries hold DateTime.MaxValue, so this check always
                    // passes there.
                    if (!entry.IsExpired)
                    {
                        return entry.Item;
                    }
                    
                    // else delete expired entry
                    Remove(entry);
                }
                
                // A miss and an expired hit both return default(TValue), which is null for
                // reference types.
                return default(TValue);
            }
        }

        /// <summary>
        /// Gets an object from the cache using its alternate key.
        /// </summary>
        /// <value>The object or <code>null</code>.</value>
        public TValue this[TAlternateKey key]
        {
            get
            {
                if (Configuration.TraceEnabled)
                {
                    Log.Message(Log.Level.Debug, true, TraceCategory, "Get,{0}", key);
                }

                CacheEntry<TKey, TAlternateKey, TValue> entry;

                // copy the cached entry to a local variable to avoid locking
                // entire code block while testing the entry                
                lock (_sync)
                {
                    AlternateLookup.TryGetValue(key, out entry);
                }

                // Same sliding and expiry handling as the primary-key indexer.
                if (entry != null)
                {
                    // lazily extend the expiration time to slide the expiration forward
                    DateTime slidingExpiration = Configuration.SlidingExpiration;
                    if (Configuration.PerItemExpiration)
                    {
                        if (slidingExpiration > entry.Expires)
                        {
                            entry.Expires = slidingExpiration;
                        }
                    }
                    else if (slidingExpiration > Expires)
                    {
                        Expires = slidingExpiration;
                    }

                    if (!entry.IsExpired)
                    {
                        return entry.Item;
                    }
                    
                    // else delete expired entry
                    Remove(entry);
                }
                
                return default(TValue);
            }
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void Clear()
        {
            if (Configuration.TraceEnabled)
            {
                Log.Message(Log.Level.Debug, true, TraceCategory, "Clear");
            }

            lock (_sync)
            {
                // Both maps are cleared under one lock so a reader never sees one emptied and the
                // other still filled.
                KeyLookup.Clear();
                AlternateLookup.Clear();
            }
        }

        /// <summary>
        /// Removes an item from the cache by its key.
        /// </summary>
        /// <param name="key">The key identifying the item to remove.</param> 
        /// <returns><code>true</code> if the item has been found in the cache; otherwise <code>false</code>.</returns>
        public bool Remove(TKey key)
        {
            if (Configuration.TraceEnabled)
            {
                Log.Message(Log.Level.Debug, true, TraceCategory, "Remove,{0}", key);
            }

            CacheEntry<TKey, TAlternateKey, TValue> entry;
            bool found;
            lock (_sync)
            {
                found = KeyLookup.TryGetValue(key, out entry);
            }

            // Remove(entry) takes the lock itself.
            if (found)
            {
                return Remove(entry);
            }
            
            return false;
        }

        /// <summary>
        /// Removes an item from the cache by its alternate key.
        /// </summary>
        /// <param name="key">The alternate key identifying the item to remove.</param>
        /// <returns><code>true</code> if the item has been found in the cache; otherwise <code>false</code>.</returns>
        public bool Remove(TAlternateKey key)
        {
            if (Configuration.TraceEnabled)
            {
                Log.Message(Log.Level.Debug, true, TraceCategory, "Remove,{0}", key);
            }

            CacheEntry<TKey, TAlternateKey, TValue> entry;
            bool found;
            lock (_sync)
            {
                found = AlternateLookup.TryGetValue(key, out entry);
            }

            if (found)
            {
                return Remove(entry);
            }
            
            return false;
        }

        /// <summary>
        /// Removes an item from the cache.
        /// </summary>
        /// <param name="entry">The cache entry identifying the item to remove</param>
        /// <returns><code>true</code> if the item has been found in the cache; otherwise <code>false</code>.</returns>
        /// <remarks>Use this method to remove an item if it has already been acquired using lookup.</remarks>
        private bool Remove(CacheEntry<TKey, TAlternateKey, TValue> entry)
        {
            ThrowHelper.CheckNull("entry", entry);

            lock (_sync)
            {
                // The entry is dropped from both maps using the keys stored on it. The result is
                // true only when the removal from KeyLookup succeeds and the removal from
                // AlternateLookup also succeeds.
                return KeyLookup.Remove(entry.Key) && AlternateLookup.Remove(entry.AlternateKey);
            }
        }

        /// <summary>
        /// Sets the item in the cache. 
        /// If the standard expiration is used, the cached item will expire after the configured cache duration. 
        /// For values of <typeparamref name="TKey"/> and <typeparam name="TAlternateKey"/> that are similar,
        /// the value of the <paramref name="key"/> is used.
        /// </summary>
        /// <param name="key">The cached item key.</param>
        /// <param name="alternateKey">The cached item alternate key.</param>
        /// <param name="item">The item to cache.</param>
        public void Set(TKey key, TAlternateKey alternateKey, TValue item)
        {
            if (Configuration.TraceEnabled)
            {
                Log.Message(Log.Level.Debug, true, TraceCategory, "Set,{0},{1},{2}", key, alternateKey, item == null ? "(null)" : item.ToString());
            }

            CacheEntry<TKey, TAlternateKey, TValue> entry;
            lock (_sync)
            {
                // see if the key already exists in one of the lookups
                if (KeyLookup.TryGetValue(key, out entry))
                {
                    // it exists as key, check that the alternate key is still the same
                    if (!AlternateLookup.Comparer.Equals(alternateKey, entry.AlternateKey))
                    {
                        // The alternate key has changed, so the same entry is moved to the new
                        // alternate key. Add throws ArgumentException if that alternate key
                        // already maps to a different entry.
                        AlternateLookup.Remove(entry.AlternateKey);
                        AlternateLookup.Add(alternateKey, entry);
                        entry.AlternateKey = alternateKey;
                    }
                }
                else if (AlternateLookup.TryGetValue(alternateKey, out entry))
                {
                    // it exists as alternate key, re-key it under the new key
                    KeyLookup.Remove(entry.Key);
                    // Re-keys the entry found by alternate key. Add throws ArgumentException if
                    // the new key is already used by another entry.
                    KeyLookup.Add(key, entry);
                    entry.Key = key;
                }
                else
                {
                    // A new entry is registered under both keys so it can be found through either
                    // lookup.
                    entry = new CacheEntry<TKey, TAlternateKey, TValue>() { Key = key, AlternateKey = alternateKey };
                    KeyLookup.Add(key, entry);
                    AlternateLookup.Add(alternateKey, entry);
                }
            }

            // finally assign the item to the cache entry on second shot, outside the lock
            // this will make sure both lookups get updated with the same exact value
            entry.Item = item;

            // The expiry is reset on every Set, so setting an existing key restarts its clock. In
            // cache-level mode entries get DateTime.MaxValue and only the cache-wide Expires
            // applies.
            if (Configuration.PerItemExpiration)
            {
                entry.Expires = Configuration.AbsoluteExpiration;
            }
            else
            {
                // cache-level expiration is used, entries don't expire
                entry.Expires = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// The timer callback method used to remove expire items. This method
        /// uses an interlock/exchange combination to make sure that no more than one call
        /// is ever being tested for expired cache items during any time.
        /// </summary>
        /// <param name="state">The timer callback state object.</param>
        private void OnTimer(object state)
        {
            // only allow one thread at a time to remove expired entries, if the current
            // value returns 0, then remove expired entries; else exit the method
            if (Interlocked.Exchange(ref _isRemovingExpired, 1) != 0)
            {
                // A previous tick is still scanning, so this tick is skipped rather than run
                // concurrently.
                return;
            }

            try
            {
                // Expired entries are collected under the lock and removed afterwards, because a
                // Dictionary cannot be modified while it is being enumerated. Remove takes the
                // lock again for each entry.
                Queue<CacheEntry<TKey, TAlternateKey, TValue>> expired = new Queue<CacheEntry<TKey, TAlternateKey, TValue>>();
                lock (_sync)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    foreach (var kvp in KeyLookup)
                    {
                        if (kvp.Value.IsExpired)
                        {
                            expired.Enqueue(kvp.Value);
                        }
                    }
                }

                while (expired.Count > 0)
                {
                    CacheEntry<TKey, TAlternateKey, TValue> entry = expired.Dequeue();
                    lock (_sync)
                    {
                        if (_disposed)
                        {
                            return;
                        }

                        Remove(entry);
                    }
                }
            }
            finally
            {
                // set value back to 0 to indicate that the thread has exited the method
                Interlocked.Exchange(ref _isRemovingExpired, 0);
            }
        }

        /// <summary>
        /// This destructor will run only if the Dispose method does not get called.
        /// </summary>
        ~Cache()
        {
            // Called with false, so the finalizer only drops references and does not touch the
            // timer or the dictionaries.
            Dispose(false);
        }

        /// <summary>
        /// Implementation of <see cref="System.IDisposable"/> interface. Clean up any resource
        /// being used.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) below.
            GC.SuppressFinalize(this);
            // The disposed flag makes repeated Dispose calls no-ops.
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><code>true</code> to release both managed and unmanaged resources; <code>false</code> to release only unmanaged resources.</param>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    lock (_sync)
                    {
                        _disposed = true;

                        // Dispose managed resources.
                        if (Timer != null)
                        {
                            // Disposing the timer stops further ticks from being scheduled.
                            Timer.Dispose();
                        }

                        // remove items from the cache 
                        if (KeyLookup != null)
                        {
                            KeyLookup.Clear();
                        }

                        if (AlternateLookup != null)
                        {
                            AlternateLookup.Clear();
                        }
                    }
                }

                // remove managed references
                Configuration = null;
                // After this, any member that reads Configuration or the lookups throws
                // NullReferenceException.
                Timer = null;
                KeyLookup = null;
                AlternateLookup = null;

                // Indicate that the cache has been disposed.
                _disposed = true;
            }
        }
    }
}
