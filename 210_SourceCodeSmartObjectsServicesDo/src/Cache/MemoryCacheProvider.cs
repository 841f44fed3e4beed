using System;
using System.Collections.Specialized;
using System.Runtime.Caching;

namespace SourceCode.SmartObjects.Services.DocuSign.Cache
{
    /// <summary>
    /// Typed wrapper over one named MemoryCache; every entry uses the default policy unless a
    /// minute count is passed.
    /// </summary>
    internal class MemoryCacheProvider<T> : IMemoryCacheProvider<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryCacheProvider{T}"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultCacheItemPolicy">The default cache item policy.</param>
        /// <param name="config">The config.</param>
        public MemoryCacheProvider(string name, System.Runtime.Caching.CacheItemPolicy defaultCacheItemPolicy, System.Collections.Specialized.NameValueCollection config = null) : this(name, config)
        {
            DefaultCacheItemPolicy = defaultCacheItemPolicy;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryCacheProvider{T}"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="config">The config.</param>
        public MemoryCacheProvider(string name, System.Collections.Specialized.NameValueCollection config = null)
        {
            // Fallback default: an entry lives while it is read at least once an hour.
            var policy = new CacheItemPolicy { SlidingExpiration = new TimeSpan(0, 1, 0, 0) };

            if (config != null)
            {
                // Config keys follow MemoryCache's own settings, such as memory limits and polling
                // interval.
                _memoryCache = new MemoryCache(name, config);
            }
            else
            {
                _memoryCache = new MemoryCache(name);
            }

            _isDisposed = false;
            DefaultCacheItemPolicy = policy;
        }
        private readonly MemoryCache _memoryCache;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _memoryCache.Name; }
        }

        /// <summary>
        /// Gets the cache memory limit.
        /// </summary>
        /// <value>The cache memory limit.</value>
        public long CacheMemoryLimit
        {
            get { return _memoryCache.CacheMemoryLimit; }
        }

        /// <summary>
        /// Gets the phsical memory byte limit.
        /// </summary>
        /// <value>The phsical memory byte limit.</value>
        public long PhsicalMemoryByteLimit
        {
            get { return _memoryCache.PhysicalMemoryLimit; }
        }

        private CacheItemPolicy _defaultCacheItemPolicy;

        /// <summary>
        /// Gets the default cache item policy.
        /// </summary>
        /// <value>The default cache item policy.</value>
        public CacheItemPolicy DefaultCacheItemPolicy
        {
            get { return _defaultCacheItemPolicy; }
            set
            {
                // Null is ignored, so the cache always has a policy to pass to Set.
                if (value != null)
                {
                    _defaultCacheItemPolicy = value;
                }
            }
        }

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void AddOrUpdate(string key, T value)
        {
            // Set replaces any existing entry, so an update restarts its expiry under the default
            // policy.
            _memoryCache.Set(key, value, DefaultCacheItemPolicy, null);
        }

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="expiresMinutes">The expires minutes.</param>
        public void AddOrUpdate(string key, T value, int expiresMinutes)
        {
            // Expires a fixed number of minutes from now however often it is read; zero or
            // negative minutes give an item that is already out of date.
            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(expiresMinutes)
            };

            _memoryCache.Set(key, value, policy);
        }

        /// <summary>
        /// Tries the get value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public bool TryGetValue(string key, out T value)
        {
            var foundIt = false;
            value = default(T);

            // MemoryCache cannot store null, so a null result always means the key is absent or
            // expired.
            var cached = _memoryCache.Get(key);
            if (cached != null)
            {
                // Throws InvalidCastException if the key holds a value of another type.
                value = (T)cached;
                foundIt = true;
            }

            return foundIt;
        }

        /// <summary>
        /// Tries the remove.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public bool TryRemove(string key, out T value)
        {
            var foundIt = false;
            value = default(T);

            // Remove returns the removed object, or null if nothing was there.
            var outval = _memoryCache.Remove(key);
            if (outval != null)
            {
                foundIt = true;
                value = (T)outval;
            }

            return foundIt;
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(string key)
        {
            _memoryCache.Remove(key);
        }

        /// <summary>
        /// Determines whether [contains key] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        public bool ContainsKey(string key)
        {
            // An expired entry counts as absent.
            var contains = _memoryCache.Contains(key);
            return contains;
        }

        /// <summary>
        /// Gets the size of the collection.
        /// </summary>
        /// <value>The count.</value>
        public long Count
        {
            get { return _memoryCache.GetCount(); }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // After disposal every other member of this cache is unusable.
            _memoryCache.Dispose();
            _isDisposed = true;
        }

        private bool _isDisposed;

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Gets the <see cref="T"/> with the specified key.
        /// </summary>
        /// <value>The <see cref="T"/>.</value>
        /// <param name="key">The key.</param>
        public T Get(string key)
        {
            // Returns default(T) for a missing key when T is a reference type; for a value type
            // the cast of null throws.
            return (T)_memoryCache.Get(key);
        }
    }
}
