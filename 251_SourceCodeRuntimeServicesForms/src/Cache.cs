/*
 * Wraps a named MemoryCache as a typed, string-keyed cache whose entries all share one
 * CacheItemPolicy, by default a sliding expiration that app settings can override. Writes go
 * through Add, which stores the value or, for null, removes the key, and reads return default(T)
 * for a missing key. When an entry leaves the cache, the removal callback disposes IDisposable
 * values under a lock shared by every Cache<T>, or puts the value back if that lock is busy. After
 * Dispose, the indexer, Add, Remove and both enumerators throw ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;

namespace SourceCode.Runtime.Services.Forms
{
    internal class Cache
    {
        private Cache() { }

        /// <summary>
        /// Kept on a non-generic class so that one lock is shared by every Cache&lt;T&gt; whatever
        /// T is, since a static on Cache&lt;T&gt; would exist once per closed type.
        /// </summary>
        internal readonly static object DisposeLockObject = new object();
    }

    internal partial class Cache<T> : ICache<T>
    {
        #region Declarations

        private MemoryCache _cache;
        private CacheItemPolicy _policy;
        private bool disposed;

        #endregion Declarations

        #region Constructor

        public Cache(string name) : this(name, null) { }
        public Cache(string name, CacheItemPolicy policy)
        {
            _cache = new MemoryCache(name: name, config: null);
            // A null policy selects the default policy, which is the only one that wires up the
            // removal callback.
            _policy = policy ?? DefaultPolicy();
        }

        /// <summary>
        /// Starts from Constants.CacheTimeout (120) and replaces it only when
        /// PDFormsCacheTimeoutSeconds parses as an int, so "300" gives a 5 minute sliding window,
        /// "abc" keeps 120 seconds, and "0" or a negative number gives a policy with no expiration
        /// at all.
        /// </summary>
        private CacheItemPolicy DefaultPolicy()
        {
            //default sliding expiration of 120 seconds
            int duration = Runtime.Services.Forms.Constants.CacheTimeout;

            if (System.Configuration.ConfigurationManager.AppSettings != null && System.Configuration.ConfigurationManager.AppSettings["PDFormsCacheTimeoutSeconds"] != null)
            {
                int setting = 0;

                if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["PDFormsCacheTimeoutSeconds"], out setting))
                {
                    duration = setting;
                }
            }

            CacheItemPolicy policy = null;
            if (duration > 0)
                policy = new CacheItemPolicy { SlidingExpiration = TimeSpan.FromSeconds(duration) };
            else
                policy = new CacheItemPolicy { };

            // Entries stored with this policy report their removal here, which is how cached
            // IDisposable values get disposed.
            policy.RemovedCallback = new CacheEntryRemovedCallback(CachedItemRemovedCallback);

            return policy;
        }

        #endregion Constructor

        #region Properities

        public T this[string key]
        {
            get
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                // A missing key yields default(T), which is null for reference types and, for
                // example, 0 for int.
                if (_cache.Contains(key, null))
                    return (T)_cache[key];
                else
                    return default(T);
            }
            set
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                Add(key, value);
            }
        }

        #endregion Properities

        #region Methods

        public void Add(string key, T value)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // MemoryCache holds no null values: adding null drops the key.
            if (value == null)
                Remove(key);
            else
                _cache.Set(key, value, _policy);
        }

        public void Remove(string key)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (_cache.Contains(key, null))
            {
                _cache.Remove(key);
                Extensions.LogDebugInfo(null, "Cache", "Remove()", _cache.Name + "| Remove" + "| Key: " + key);
            }
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Monitor.TryEnter does not wait: if another disposal holds the shared lock, the value is
        /// re-added under the same key and stays cached rather than being disposed. The final log
        /// entry is written either way.
        /// </summary>
        private void CachedItemRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            if (arguments.CacheItem.Value != null && (arguments.CacheItem.Value as IDisposable) != null)
            {
                if (Monitor.TryEnter(Cache.DisposeLockObject))
                {
                    try
                    {
                        (arguments.CacheItem.Value as IDisposable).Dispose();
                    }
                    finally
                    {
                        Monitor.Exit(Cache.DisposeLockObject);
                    }
                }
                else
                {
                    Extensions.LogDebugInfo(null, "Cache", "CachedItemRemovedCallback()", _cache.Name + "| DisposeLockObject Locked | Key: " + arguments.CacheItem.Key);

                    Add(arguments.CacheItem.Key, (T)arguments.CacheItem.Value);
                }
            }

            Extensions.LogDebugInfo(null, "Cache", "CachedItemRemovedCallback()", _cache.Name + "| Remove" + "| Reason: " + arguments.RemovedReason.ToString() + "| Key: " + arguments.CacheItem.Key);
        }

        #endregion Private Methods

        #region IEnumerable

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            foreach (KeyValuePair<string, object> pair in _cache)
            {
                // Each key is looked up again through the indexer and skipped if that returns
                // null, such as an entry removed after the enumeration produced it; the value
                // yielded is the one from the enumerated pair.
                if (this[pair.Key] != null)
                {
                    yield return new KeyValuePair<string, T>(pair.Key, (T)pair.Value);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Returns MemoryCache's own enumerator, so items are untyped key/value pairs with no
            // null filtering.
            return ((IEnumerable)_cache).GetEnumerator();
        }

        #endregion IEnumerable

        #region Clear

        /// <summary>
        /// Removes one entry at a time through Remove, so each removal is logged and passes through
        /// the removal callback; an entry re-added by that callback keeps the loop running.
        /// </summary>
        public void Clear()
        {
            while (_cache.Any())
            {
                var pair = _cache.FirstOrDefault();
                Remove(pair.Key);
            }
        }

        #endregion Clear

        #region Dispose

        /// <summary>
        /// A second call does nothing because of the disposed flag; the fields are cleared and the
        /// flag set whether or not disposing is true.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (_cache != null)
                        _cache.Dispose();

                    if (_policy != null)
                        _policy.RemovedCallback = null;
                }

                _cache = null;

                _policy = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose
    }
}
