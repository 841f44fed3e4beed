/*
 * Keeps each cached value under two keys at once, a primary key and an alternate key, with both
 * dictionaries pointing to the same entry and guarded by a single lock object. Set adds a value or
 * re-indexes an existing one. Either indexer reads it back, extends its expiry by the sliding
 * window and removes it once expired. Depending on configuration.PerItemExpiration, expiry is
 * tracked on each entry or on the cache as a whole. A thread-pool timer periodically collects
 * expired entries and removes them, and Dispose stops that timer and clears both maps.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Caching {
    /// <summary>
    /// Base class for a cache implementation.
    /// </summary>
    /// <typeparam name="TKey">Type of the lookup key.</typeparam>
    /// <typeparam name="TAlternateKey">Type of the alternative key.</typeparam>
    /// <typeparam name="TValue">Type of the cached value, or object.</typeparam>
    internal class Cache<TKey, TAlternateKey, TValue> : IDisposable {
        /// <summary>
        /// Uses the default equality comparers for both key types.
        /// </summary>
        public Cache(CacheConfiguration configuration) {
            ThrowHelper.CheckNull(nameof(configuration), configuration);

            Initialize(configuration, null, null);
        }

        /// <summary>
        /// Both comparers must be non-null here; they decide key equality, for example
        /// StringComparer.OrdinalIgnoreCase for case-insensitive string keys.
        /// </summary>
        public Cache(CacheConfiguration configuration, IEqualityComparer<TKey> comparer, IEqualityComparer<TAlternateKey> alternateComparer) {
            ThrowHelper.CheckNull(nameof(configuration), configuration);
            ThrowHelper.CheckNull(nameof(comparer), comparer);
            ThrowHelper.CheckNull(nameof(alternateComparer), alternateComparer);

            Initialize(configuration, comparer, alternateComparer);
        }

        /// <summary>
        /// Runs once per closed generic type and builds a readable trace label: for TKey=int,
        /// TAlternateKey=string, TValue=object, FullName starts
        /// "SourceCode.Forms.Caching.Cache`3[[…", and cutting at the backtick gives
        /// "SourceCode.Forms.Caching.Cache&lt;Int32, String, System.Object&gt;".
        /// </summary>
        static Cache() {
            TraceCategory = typeof(Cache<TKey, TAlternateKey, TValue>).FullName;
            TraceCategory = TraceCategory.Substring(0, TraceCategory.IndexOf('`')) + string.Format("<{0}, {1}, {2}>", typeof(TKey).Name, typeof(TAlternateKey).Name, typeof(TValue).FullName);
        }

        private object _sync;
        /// <summary>
        /// Holds 0 or 1 and is swapped with Interlocked.Exchange, so only one timer callback scans
        /// the cache at a time.
        /// </summary>
        private int _isRemovingExpired;
        private bool _disposed;

        /// <summary>
        /// Both constructors call this before anything else, since every other member needs _sync,
        /// the dictionaries and Configuration to exist.
        /// </summary>
        protected void Initialize(CacheConfiguration configuration, IEqualityComparer<TKey> comparer, IEqualityComparer<TAlternateKey> alternateComparer) {
            Configuration = configuration;
            _sync = new object();

            if (comparer == null)
                comparer = EqualityComparer<TKey>.Default;
            KeyLookup = new Dictionary<TKey, CacheEntry<TKey, TAlternateKey, TValue>>(comparer);

            if (alternateComparer == null)
                alternateComparer = EqualityComparer<TAlternateKey>.Default;
            AlternateLookup = new Dictionary<TAlternateKey, CacheEntry<TKey, TAlternateKey, TValue>>(alternateComparer);

            // In per-item mode the cache-level Expires is MaxValue, so it never expires. Otherwise
            // the whole cache expires at AbsoluteExpiration, computed now from InitialDuration,
            // falling back to SlidingDuration, then MaxValue.
            if (configuration.PerItemExpiration)
                Expires = DateTime.MaxValue;
            else
                Expires = configuration.AbsoluteExpiration;

            // The timer is created last because its callback enumerates KeyLookup, which must
            // already exist; the same interval serves as due time and period.
            Timer = new System.Threading.Timer(OnTimer, null, Cache.RemoveExpiredDuration, Cache.RemoveExpiredDuration);
        }

        private static string TraceCategory { get; set; }

        public CacheConfiguration Configuration { get; private set; }
        public DateTime Expires { get; set; }

        /// <summary>
        /// This class never reads its own IsExpired; the indexers and the timer test each entry's
        /// IsExpired instead.
        /// </summary>
        public bool IsExpired {
            get {
                return DateTime.Now > Expires;
            }
        }

        protected Dictionary<TKey, CacheEntry<TKey, TAlternateKey, TValue>> KeyLookup { get; set; }

        protected Dictionary<TAlternateKey, CacheEntry<TKey, TAlternateKey, TValue>> AlternateLookup { get; set; }

        private System.Threading.Timer Timer { get; set; }

        /// <summary>
        /// The lock covers only the dictionary lookup; the sliding update and expiry test run
        /// outside it.
        /// </summary>
        public TValue this[TKey key] {
            get {
                if (Configuration.TraceEnabled)
                    Logging.Instance.WriteToLog(LoggingCategoryType.Cache, string.Format(TraceCategory + ".Get,{0}", key), LogType.Verbose);
                CacheEntry<TKey, TAlternateKey, TValue> entry;
                lock (_sync) {
                    KeyLookup.TryGetValue(key, out entry);
                }

                if (entry != null) {
                    // SlidingExpiration is MinValue when SlidingDuration is zero or negative, so
                    // these comparisons only ever move expiry later. For example, with a 60s
                    // sliding duration and an entry due in 10s, a read moves it to now+60s.
                    DateTime sliding = Configuration.SlidingExpiration;
                    if (Configuration.PerItemExpiration) {
                        if (sliding > entry.Expires)
                            entry.Expires = sliding;
                    }
                    else {
                        if (sliding > Expires)
                            Expires = sliding;
                    }

                    if (!entry.IsExpired)
                        return entry.Item;

                    // Takes the expired entry out of both dictionaries, then falls through and
                    // returns the default value.
                    Remove(entry);
                }
                // A missing or expired entry yields default(TValue), which a caller cannot tell
                // apart from a cached null or zero.
                return default(TValue);
            }
        }

        public TValue this[TAlternateKey key] {
            get {
                if (Configuration.TraceEnabled)
                    Logging.Instance.WriteToLog(LoggingCategoryType.Cache, string.Format(TraceCategory + ".Get,{0}", key), LogType.Verbose);
                CacheEntry<TKey, TAlternateKey, TValue> entry;
                lock (_sync) {
                    AlternateLookup.TryGetValue(key, out entry);
                }

                if (entry != null) {
                    DateTime sliding = Configuration.SlidingExpiration;
                    if (Configuration.PerItemExpiration) {
                        if (sliding > entry.Expires)
                            entry.Expires = sliding;
                    }
                    else {
                        if (sliding > Expires)
                            Expires = sliding;
                    }

                    if (!entry.IsExpired)
                        return entry.Item;

                    Remove(entry);
                }
                return default(TValue);
            }
        }

        /// <summary>
        /// Clears both maps under one lock so that no reader sees one map populated and the other
        /// empty.
        /// </summary>
        public void Clear() {
            if (Configuration.TraceEnabled)
                Logging.Instance.WriteToLog(LoggingCategoryType.Cache, TraceCategory + ".Clear", LogType.Verbose);
            lock (_sync) {
                KeyLookup.Clear();
                AlternateLookup.Clear();
            }
        }

        public bool Remove(TKey key) {
            if (Configuration.TraceEnabled)
                Logging.Instance.WriteToLog(LoggingCategoryType.Cache, string.Format(TraceCategory + ".Remove,{0}", key), LogType.Verbose);
            CacheEntry<TKey, TAlternateKey, TValue> entry;
            // The lookup runs under _sync. Remove(entry) then takes the lock again for the actual
            // removal.
            bool found;
            lock (_sync)
                found = KeyLookup.TryGetValue(key, out entry);
            // Returns false when the key is unknown; short-circuiting skips the entry removal in
            // that case.
            return found && Remove(entry);
        }

        public bool Remove(TAlternateKey key) {
            if (Configuration.TraceEnabled)
                Logging.Instance.WriteToLog(LoggingCategoryType.Cache, string.Format(TraceCategory + ".Remove,{0}", key), LogType.Verbose);
            CacheEntry<TKey, TAlternateKey, TValue> entry;
            bool found;
            lock (_sync)
                found = AlternateLookup.TryGetValue(key, out entry);
            return found && Remove(entry);
        }

        /// <summary>
        /// Returns true only if both removals succeed. Because &amp;&amp; short-circuits, a failed
        /// primary removal leaves the alternate mapping in place. Monitor locks are reentrant, so
        /// OnTimer can call this while already holding _sync.
        /// </summary>
        private bool Remove(CacheEntry<TKey, TAlternateKey, TValue> entry) {
            ThrowHelper.CheckNull(nameof(entry), entry);

            lock (_sync) {
                return KeyLookup.Remove(entry.Key) && AlternateLookup.Remove(entry.AlternateKey);
            }
        }

        /// <summary>
        /// Handles three cases: an existing primary key gets its alternate key re-indexed, an
        /// existing alternate key gets its primary key re-indexed, and otherwise a new entry is
        /// added to both maps. If key and alternateKey belong to two different existing entries,
        /// Dictionary.Add throws ArgumentException.
        /// </summary>
        public void Set(TKey key, TAlternateKey alternateKey, TValue item) {
            if (Configuration.TraceEnabled)
                Logging.Instance.WriteToLog(LoggingCategoryType.Cache, string.Format(TraceCategory + ".Set,{0},{1}", key, (item == null) ? "(null)" : item.ToString()), LogType.Verbose);
            CacheEntry<TKey, TAlternateKey, TValue> entry;
            lock (_sync) {
                if (KeyLookup.TryGetValue(key, out entry)) {
                    // Uses the dictionary's own comparer, so a custom alternate comparer decides
                    // whether the alternate key changed.
                    if (!AlternateLookup.Comparer.Equals(alternateKey, entry.AlternateKey)) {
                        AlternateLookup.Remove(entry.AlternateKey);
                        AlternateLookup.Add(alternateKey, entry);
                        entry.AlternateKey = alternateKey;
                    }
                }
                else if (AlternateLookup.TryGetValue(alternateKey, out entry)) {
                    KeyLookup.Remove(entry.Key);
                    KeyLookup.Add(key, entry);
                    entry.Key = key;
                }
                else {
                    entry = new CacheEntry<TKey, TAlternateKey, TValue> {
                        Key = key,
                        AlternateKey = alternateKey
                    };

                    KeyLookup.Add(key, entry);
                    AlternateLookup.Add(alternateKey, entry);
                }
            }

            // The value and expiry are written after the lock is released. In per-item mode the
            // entry gets a fresh AbsoluteExpiration; otherwise it gets MaxValue and expiry is left
            // to the cache-level Expires.
            entry.Item = item;
            if (Configuration.PerItemExpiration)
                entry.Expires = Configuration.AbsoluteExpiration;
            else
                entry.Expires = DateTime.MaxValue;
        }

        private void OnTimer(object state) {
            // Timer callbacks can overlap on the thread pool, so a callback that finds a scan
            // already running returns at once.
            if (System.Threading.Interlocked.Exchange(ref _isRemovingExpired, 1) != 0)
                return;

            try {
                // One huge lock with a dict.Remove is too slow when you have lots of entries since 
                // it will lock each iteration and free the lock after a single remove, then do that again.
                // We can't remove the items being iterated, thus we need to queue them, and finally call remove 
                // on each of the items.
                Queue<CacheEntry<TKey, TAlternateKey, TValue>> removexItems = new Queue<CacheEntry<TKey, TAlternateKey, TValue>>();

                // Expired entries are first collected under one lock and then removed one per lock
                // acquisition, so readers and writers can get in between removals.
                lock (_sync) {
                    if (_disposed)
                        return;
                    foreach (KeyValuePair<TKey, CacheEntry<TKey, TAlternateKey, TValue>> keyValuePair in KeyLookup)
                        if (keyValuePair.Value.IsExpired)
                            removexItems.Enqueue(keyValuePair.Value);
                }

                while (removexItems.Count > 0) {
                    CacheEntry<TKey, TAlternateKey, TValue> item = removexItems.Dequeue();
                    lock (_sync) {
                        // Dispose may run between removals, so the flag is checked again each
                        // time; returning here still resets _isRemovingExpired in the finally
                        // block.
                        if (_disposed)
                            return;
                        Remove(item);
                    }
                }
            }
            finally {
                System.Threading.Interlocked.Exchange(ref _isRemovingExpired, 0);
            }
        }

        ~Cache() {
            // The finalizer only drops references; it skips the lock, the timer and the
            // dictionaries, which may already be finalized.
            Dispose(false);
        }

        public void Dispose() {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    // Setting the flag under _sync makes a timer callback that holds the lock
                    // finish its current step first, and every later step sees the flag and exits.
                    lock (_sync)
                        _disposed = true;
                    // dispose managed resources
                    if (Timer != null)
                        Timer.Dispose();
                    if (KeyLookup != null)
                        KeyLookup.Clear();
                    if (AlternateLookup != null)
                        AlternateLookup.Clear();
                }

                // shared cleanup logic

                Configuration = null;
                // After disposal Configuration and both maps are null, so the indexers, Set,
                // Remove and Clear all throw NullReferenceException.
                Timer = null;
                KeyLookup = null;
                AlternateLookup = null;

                _disposed = true;
            }
        }
    }
}
