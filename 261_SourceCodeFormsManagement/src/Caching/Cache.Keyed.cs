/*
 * Keeps a thread-shared map from keys to CacheEntry objects, where each entry is an item with its
 * own expiry time. Configuration.PerItemExpiration picks the mode. In per-item mode each entry
 * expires at the configured absolute time and the cache-level Expires stays at DateTime.MaxValue.
 * In the other mode entries get DateTime.MaxValue and only the cache-level Expires counts. Reads
 * push expiry forward to the sliding time and drop an entry found expired, and a timer also sweeps
 * expired entries. Update swaps in a whole new map from a provider once the cache is expired and
 * then raises Updated, while all dictionary access goes through the _sync lock.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace SourceCode.Forms.Management.Caching
{
    class Cache<TKey, TValue> : ICache<TKey, TValue>
    {
        static Cache()
        {
            TraceCategory = typeof(Cache<TKey, TValue>).FullName;
            // Cuts the arity suffix and bracketed type arguments from the full name and appends
            // short type names, so Cache<String, Int32> logs under
            // "SourceCode.Forms.Management.Caching.Cache<String, Int32>".
            TraceCategory = TraceCategory.Substring(0, TraceCategory.IndexOf('`')) + String.Format("<{0}, {1}>", typeof(TKey).Name, typeof(TValue).Name);
        }

        #region Constructors

        public Cache(CacheConfiguration configuration)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            // Null values and comparer give an empty map with the default key comparer.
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
        /// Sets up the lock, comparer, map, cache-level expiry and timer that every other member
        /// relies on.
        /// </summary>
        protected void Initialize(CacheConfiguration configuration, IDictionary<TKey, TValue> values, IEqualityComparer<TKey> comparer)
        {
            Configuration = configuration;

            _sync = new object();
            if (comparer == null)
                comparer = EqualityComparer<TKey>.Default;
            // Stored before CreateLookup runs, because CreateLookup builds its dictionary with
            // _comparer.
            _comparer = comparer;
            KeyLookup = new Dictionary<TKey, CacheEntry<TValue>>(_comparer);
            // With per-item expiration the cache-level Expires is DateTime.MaxValue, so IsExpired
            // stays false and Update does nothing unless Expires is set from outside.
            if (configuration.PerItemExpiration)
                Expires = DateTime.MaxValue;
            else
                Expires = configuration.AbsoluteExpiration;
            if (values != null)
                KeyLookup = CreateLookup(values);

            // Created last, once KeyLookup exists, because its callback enumerates KeyLookup; it
            // first fires after Cache.RemoveExpiredDuration and then repeats at that interval.
            Timer = new Timer(OnTimer, null, Cache.RemoveExpiredDuration, Cache.RemoveExpiredDuration);
        }
        /// <summary>
        /// Builds a fresh dictionary with _comparer, so Add throws on keys the comparer treats as
        /// equal, such as "a" and "A" under a case-insensitive comparer. Each entry expires at the
        /// configured absolute time in per-item mode and at DateTime.MaxValue otherwise.
        /// </summary>
        private IDictionary<TKey, CacheEntry<TValue>> CreateLookup(IDictionary<TKey, TValue> values)
        {
            Dictionary<TKey, CacheEntry<TValue>> lookup = new Dictionary<TKey, CacheEntry<TValue>>(values.Count, _comparer);
            foreach (var value in values)
                lookup.Add(value.Key, new CacheEntry<TValue>
                {
                    Item = value.Value,
                    Expires = Configuration.PerItemExpiration ? Configuration.AbsoluteExpiration : DateTime.MaxValue
                });
            return lookup;
        }

        #endregion // Constructors

        #region Properties

        private static String TraceCategory { get; set; }

        public CacheConfiguration Configuration { get; private set; }

        public DateTime Expires { get; set; }

        public Boolean IsExpired
        {
            // Strictly later, so at exactly Expires the cache still counts as current.
            get { return DateTime.Now > Expires; }
        }

        protected IDictionary<TKey, CacheEntry<TValue>> KeyLookup { get; set; }

        #endregion // Properties

        #region Dictionary Setup / Members

        /// <summary>
        /// A missing or expired key yields default(TValue) instead of throwing. Only the lookup is
        /// locked; the expiry update and expiry check run after the lock is released.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                if (Configuration.TraceEnabled)
                    Log.Message(Log.Level.Debug, true, TraceCategory, "Get,{0}", key);
                CacheEntry<TValue> entry;
                lock (_sync)
                {
                    KeyLookup.TryGetValue(key, out entry);
                }
                
                if (entry != null)
                {
                    // Sliding expiry only pushes forward. An entry due at 10:00 that is read with
                    // a sliding time of 10:05 now expires at 10:05, while a sliding time of 9:55
                    // leaves it at 10:00. In shared mode the cache-level Expires is extended
                    // instead.
                    DateTime slidingExpiration = Configuration.SlidingExpiration;

                    if (Configuration.PerItemExpiration)
                    {
                        if (slidingExpiration > entry.Expires)
                            entry.Expires = slidingExpiration;
                    }
                    else
                    {
                        if (slidingExpiration > Expires)
                            Expires = slidingExpiration;
                    }

                    if (!entry.IsExpired)
                        return entry.Item;
                    else
                        Remove(key);
                }
                return default(TValue);
            }
            // Adds the key if it is absent, or else reuses its entry. Either way the expiry is
            // reset as in CreateLookup, so a write restarts an entry's absolute expiry.
            set
            {
                if (Configuration.TraceEnabled)
                    Log.Message(Log.Level.Debug, true, TraceCategory, "Set,{0},{1}", key, value);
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
                    entry.Expires = Configuration.AbsoluteExpiration;
                else
                    entry.Expires = DateTime.MaxValue;
            }
        }
        public void Clear()
        {
            if (Configuration.TraceEnabled)
                Log.Message(Log.Level.Debug, true, TraceCategory, "Clear");

            lock (_sync)
            {
                KeyLookup.Clear();
            }
        }
        /// <summary>
        /// Returns true only if the key was present.
        /// </summary>
        public Boolean Remove(TKey key)
        {
            if (Configuration.TraceEnabled)
                Log.Message(Log.Level.Debug, true, TraceCategory, "Remove,{0}", key);

            lock (_sync)
            {
                return KeyLookup.Remove(key);
            }
        }

        #endregion // Dictionary<TKey, TValue> Members

        #region Caching Members

        public event EventHandler Updated;

        /// <summary>
        /// Refreshes only when the cache-level expiry has passed and no refresh is running. With
        /// waitFor, the whole refresh, provider call included, holds _sync, so concurrent reads and
        /// writes block until the new map is in place. Without it, they keep using the old map
        /// meanwhile.
        /// </summary>
        public void Update(Boolean waitFor, Func<IDictionary<TKey, TValue>> itemProvider)
        {
            if (itemProvider == null)
                throw new ArgumentNullException("itemProvider");

            if (IsExpired)
                if (_isUpdating == 0)
                {
                    if (waitFor)
                    {
                        lock(_sync)
                        {
                            // UpdateInternal takes _sync again to swap the map; Monitor locks are
                            // re-entrant, so the same thread does not deadlock.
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
            Boolean isUpdating = false;
            IDictionary<TKey, TValue> entries = null;
            try
            {
                // Checked again because another thread may have finished a refresh between
                // Update's check and this point.
                if (IsExpired)
                {
                    // Only the caller that moves _isUpdating from 0 to 1 runs the refresh; others
                    // fall through without calling the provider.
                    isUpdating = (Interlocked.CompareExchange(ref _isUpdating, 1, 0) == 0);
                    if (isUpdating)
                    {

                        IDictionary<TKey, CacheEntry<TValue>> oldLookup = KeyLookup;
                        //retrieve the new dictionary
                        entries = itemProvider();
                        // The new map is built fully before the swap, so readers see either the
                        // whole old map or the whole new one.
                        IDictionary<TKey, CacheEntry<TValue>> lookup = CreateLookup(entries);
                        lock (_sync)
                        {
                            KeyLookup = lookup;
                        }
                        // Emptying the old map does not affect entries that readers already
                        // fetched, since they hold the entry objects themselves.
                        oldLookup.Clear();

                        if (Configuration.PerItemExpiration)
                            Expires = DateTime.MaxValue;
                        else
                            Expires = Configuration.AbsoluteExpiration;
                    }
                }
            }
            finally
            {
                // Reset in finally so a throwing provider does not block later refreshes; the
                // exception still propagates and Updated is not raised.
                if (isUpdating)
                    Interlocked.Exchange(ref _isUpdating, 0);
            }

            // Raised after the flag is cleared, so handlers may start another Update; with waitFor
            // the _sync lock is still held here.
            if (isUpdating)
                OnUpdated(entries);
        }

        protected virtual void OnUpdated(IDictionary<TKey, TValue> entries)
        {
            OnUpdated(new CacheUpdatedEventArgs<TKey, TValue>(entries));
        }
        /// <summary>
        /// The args go through an as-cast, so an implementation that does not derive from EventArgs
        /// reaches handlers as null.
        /// </summary>
        protected virtual void OnUpdated(ICacheUpdatedEventArgs<TKey, TValue> e)
        {
            if (Updated != null)
                Updated(this, e as EventArgs);
        }

        #endregion // Caching Members

        #region Internal Members

        private Timer Timer { get; set; }

        /// <summary>
        /// Returns at once if a previous sweep is still running, since timer callbacks can overlap
        /// on pool threads. Expired keys are collected under one lock, then each is removed under
        /// its own lock, so other callers can get in between removals. _disposed is checked in each
        /// locked section so a sweep stops once Dispose has run.
        /// </summary>
        private void OnTimer(Object state)
        {
            if (System.Threading.Interlocked.Exchange(ref _isRemovingExpired, 1) != 0)
                return;

            try
            {
                Queue<TKey> expiredKeys = new Queue<TKey>();

                lock (_sync)
                {
                    if (_disposed)
                        return;
                    foreach (var item in KeyLookup)
                    {
                        if (item.Value.IsExpired)
                            expiredKeys.Enqueue(item.Key);
                    }
                }

                while (expiredKeys.Count > 0)
                {
                    TKey key = expiredKeys.Dequeue();
                    lock (_sync)
                    {
                        if (_disposed)
                            return;
                        Remove(key);
                    }
                }
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref _isRemovingExpired, 0);
            }
        }

        private Object _sync;
        /// <summary>
        /// 0 or 1, and set to 1 while UpdateInternal runs a refresh.
        /// </summary>
        private Int32 _isUpdating;
        /// <summary>
        /// 0 or 1, and set to 1 while OnTimer sweeps.
        /// </summary>
        private Int32 _isRemovingExpired;
        private IEqualityComparer<TKey> _comparer;

        #endregion // Internal Members

        #region Destructor / Dispose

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
        /// Only the Dispose() path stops the timer and clears the map under the lock. It sets
        /// _disposed there so a running sweep sees it. The finalizer path only drops references,
        /// and repeat calls do nothing.
        /// </summary>
        protected void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Timer != null)
                        Timer.Dispose();

                    lock (_sync)
                    {
                        _disposed = true;
                        if (KeyLookup != null)
                        {
                            KeyLookup.Clear();
                        }
                    }
                }

                Updated = null;
                Configuration = null;
                Timer = null;
                KeyLookup = null;

                _disposed = true;
            }
        }
        private Boolean _disposed;

        #endregion // Destructor / Dispose
    }
}
