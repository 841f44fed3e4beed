/*
 * Provides in-memory caches for SharePoint service objects, built on
 * System.Runtime.Caching.MemoryCache. Cache<T> pairs one named MemoryCache with a CacheItemPolicy
 * and offers keyed reads, removal, enumeration, one-by-one clearing and disposal, with every
 * guarded member throwing once disposed. UnknownCollection hands each key a stable name made
 * unique from a base name. CacheManagement is a shared MEF export that holds nineteen typed
 * caches, exposes a live entry count for each, and empties or disposes them in bulk; after
 * DisposeCache, its Cache<T> members throw on use.
 */
using SourceCode.SmartObjects.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Caching;
using SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Cache
{
    internal partial class Cache<T> : ICache<T>
    {
        /// <summary>
        /// Each Cache&lt;T&gt; creates its own MemoryCache instance, so two Cache objects never
        /// share entries even when given the same name.
        /// </summary>
        private MemoryCache _cache;

        /// <summary>
        /// Holds the expiration and removal-callback settings chosen by the constructor; Dispose
        /// detaches its callback and drops it.
        /// </summary>
        private CacheItemPolicy _policy;

        /// <summary>
        /// Checked first by the indexer, Remove and both enumerators; once true they throw
        /// ObjectDisposedException.
        /// </summary>
        bool disposed;

        /// <summary>
        /// Starts true; only the three-argument constructor can turn it off, which stops
        /// CachedItemRemovedCallback from disposing removed values.
        /// </summary>
        private bool _disposeEvictedItems = true;
        /// <summary>
        /// TimeSpan(0, 1, 0) is hours, minutes, seconds, so the default window is one minute; the
        /// single-argument constructor's policy does not read this field.
        /// </summary>
        private TimeSpan _slidingExpirationTimeSpan = new TimeSpan(0, 1, 0);

        /// <summary>
        /// Builds a policy with no expiration set and wires CachedItemRemovedCallback into it, with
        /// _disposeEvictedItems left at true.
        /// </summary>
        public Cache(string name)
        {
            _cache = new MemoryCache(name);
            _policy = new CacheItemPolicy();
            _policy.RemovedCallback = CachedItemRemovedCallback;
            disposed = false;
        }

        /// <summary>
        /// Uses the caller's policy as given: its RemovedCallback is not touched, and
        /// _slidingExpirationTimeSpan keeps its one-minute default rather than being read from the
        /// policy.
        /// </summary>
        public Cache(string name, CacheItemPolicy policy)
        {
            _cache = new MemoryCache(name);
            _policy = policy;
        }

        public Cache(string name, int slidingExpirationTimeSpanInSeconds, bool disposeEvictedItems)
        {
            _cache = new MemoryCache(name);
            // For example, 180 seconds gives a three-minute window, as ManagementSmartObjectCache
            // uses; no RemovedCallback is assigned to this policy here.
            _slidingExpirationTimeSpan = TimeSpan.FromSeconds(slidingExpirationTimeSpanInSeconds);
            _policy = new CacheItemPolicy() { SlidingExpiration = _slidingExpirationTimeSpan };
            _disposeEvictedItems = disposeEvictedItems;
        }

        /// <summary>
        /// Sliding Expiration Timespan refreshed every time cacheitem is retrieved or added
        /// </summary>
        public TimeSpan SlidingExpirationTimeSpan
        {
            get { return _slidingExpirationTimeSpan; }
            // Setting this changes only the field; the SlidingExpiration already placed on _policy
            // by the constructor is left as it was.
            set { _slidingExpirationTimeSpan = value; }
        }

        public T this[string key]
        {
            get
            {
                if (disposed)
                    throw new ObjectDisposedException(GetType().FullName);
                // A missing key returns default(T), which is null for reference types, rather than
                // throwing.
                if (_cache.Contains(key))
                {
                    // The stored object is cast to T, so a value of another type raises
                    // InvalidCastException.
                    return (T)_cache[key];
                }
                return default(T);
            }
            set
            {
                if (disposed)
                    throw new ObjectDisposedException(GetType().FullName);

                // Indexer writes take the same path as direct Add calls, after the disposed check.
                Add(key, value);
            }
        }

        public void Remove(string key)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);
            // Removing an absent key does nothing; a present key's removal fires the policy's
            // RemovedCallback if one is attached.
            if (_cache.Contains(key))
                _cache.Remove(key);
        }

        /// <summary>
        /// Callback that is fired when the cacheitem is removed from the cache
        /// </summary>
        /// <param name="arguments"></param>
        private void CachedItemRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            //if a cacheitem is removed by expiration and the cacheitem is disposable it should be disposed.
            if (arguments.CacheItem.Value != null && arguments.CacheItem.Value is IDisposable && _disposeEvictedItems)
            {
                (arguments.CacheItem.Value as IDisposable).Dispose();
            }
        }

        /// <summary>
        /// Enumerator for items in cache
        /// </summary>
        /// <returns>Enumeration of items</returns>
        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // MemoryCache enumerates KeyValuePair<string, object>, so each value still needs
            // casting to T.
            foreach (var i in _cache)
            {
                // Re-reads the key through the indexer and skips the entry when that lookup gives
                // null, such as an entry removed after the enumeration reached it; for a
                // value-type T the check never skips. The yielded value is the enumerated i.Value,
                // not the re-read one.
                if (this[i.Key] != null)
                    yield return new KeyValuePair<string, T>(i.Key, (T)i.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // The non-generic path hands out MemoryCache's own enumerator, so items are
            // KeyValuePair<string, object> and the null filter above is not applied.
            return ((IEnumerable)_cache).GetEnumerator();
        }

        public void Clear()
        {
            // Removes one entry per pass through Remove, so each removal passes the disposed check
            // and fires the removal callback; the loop ends once Any finds the cache empty.
            while (_cache.Any())
            {
                var item = _cache.FirstOrDefault();
                this.Remove(item.Key);
            }
        }

        protected void Dispose(bool disposing)
        {
            // The flag makes repeat calls no-ops, so Dispose can be called more than once.
            if (!disposed)
            {
                if (disposing)
                {
                    if (_cache != null)
                    {
                        // Disposing the MemoryCache comes before the callback is detached.
                        _cache.Dispose();
                    }
                    if (_policy != null)
                    {
                        _policy.RemovedCallback = null;
                    }
                }
                // Fields are nulled even when disposing is false, so every guarded member must
                // rely on the disposed flag rather than these references.
                _cache = null;
                _policy = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    // Keep track of the unknown object names
    internal class UnknownCollection<KeyType> : HashSet<KeyValuePair<KeyType, string>>, IDisposable
    {
        /// <summary>
        /// Prefix for generated names; suffixes 1, 2, 3 and so on are appended when it is already
        /// taken.
        /// </summary>
        private String _basename;
        private bool disposed;

        public UnknownCollection(string basename)
        {
            _basename = basename;
        }

        /// <summary>
        /// Returns the name already paired with the key, or creates, stores and returns the first
        /// unused name. Example: base "Col" with "Col" and "Col1" held by other keys gives a new
        /// key "Col2", and asking again for that key returns "Col2" from the stored pair.
        /// </summary>
        internal string this[KeyType key]
        {
            get
            {
                string unknownname = null;
                // A linear scan over all pairs, matching keys with KeyType.Equals.
                unknownname = this.Where(i => i.Key.Equals(key)).Select(i => i.Value).FirstOrDefault();
                // A stored name that is null or empty counts as absent, so a new name is generated
                // for the key.
                if (string.IsNullOrEmpty(unknownname))
                {
                    unknownname = _basename;
                    int nameindex = 0;
                    // Tries the bare base name first, then the base name with 1, 2, 3 and so on,
                    // until no stored pair uses that name.
                    while (!String.IsNullOrEmpty(this.Where(i => i.Value == unknownname).Select(i => i.Value).FirstOrDefault()))
                    {
                        nameindex++;
                        unknownname = _basename + nameindex.ToString();
                    }
                    // Storing the pair keeps later lookups for this key returning the same name.
                    Add(new KeyValuePair<KeyType, string>(key, unknownname));
                }
                return unknownname;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    foreach (var i in this)
                    {
                        if ((object)i is IDisposable)
                        {
                            ((object)i as IDisposable).Dispose();
                        }
                    }

                    // Drops every key-name pair; the flag set after this makes further Dispose
                    // calls no-ops.
                    this.Clear();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// Shared creation means the MEF container gives every importer the same instance, so all of
    /// them read and write the same caches.
    /// </summary>
    [Export(typeof(CacheManagement))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CacheManagement : IDisposable
    {
        /// <summary>
        /// Cache of the Service Instance site
        /// </summary>
        public ICache<Uri> ServiceInstanceSiteCache = new Cache<Uri>("ServiceInstanceSiteCache");

        /// <summary>
        /// Cache of the server objects keyed by server name.
        /// </summary>
        public ICache<ISPServer> ServerCache = new Cache<ISPServer>("ServerCache");
        /// <summary>
        /// Holds strings keyed like ServerCache, kept apart from the ISPServer objects.
        /// </summary>
        public ICache<string> ServerNullCache = new Cache<string>("ServerNullCache");

        /// <summary>
        /// Cache of the site objects keyed by site path.
        /// </summary>
        public ICache<ISPSite> SiteCache = new Cache<ISPSite>("SiteCache");
        
        public ICache<INormalizedGeneralSettings> NormalizedGeneralSettingsCache = new Cache<INormalizedGeneralSettings>("NormalizedGeneralSettingsCache");


        /// <summary>
        /// Cache of the ISPList objects keyed by site path.
        /// </summary>		
        public ICache<ISPList> ListCache = new Cache<ISPList>("ListCache");
        /// <summary>
        /// Document libraries are held as ISPList in their own cache, apart from ListCache, with
        /// matching FindAll and Null caches below.
        /// </summary>
        public ICache<ISPList> DocumentLibCache = new Cache<ISPList>("DocumentLibCache");

        /// <summary>
        /// Cache of all ISPList objects in a particular web.
        /// </summary>
        public ICache<ISPList> ListFindAllCache = new Cache<ISPList>("ListFindAllCache");
        public ICache<ISPList> DocumentLibFindAllCache = new Cache<ISPList>("DocumentLibFindAllCache");

        /// <summary>
        /// Cache of the unknown list site path. (When a ISPList object fails to be retrieved from the ListCache, the ISPList site path will be stored in this cache to prevent further round trips to the server to attempt to retrieve it.)
        /// </summary>
        public ICache<string> ListNullCache = new Cache<string>("ListNullCache");
        public ICache<string> DocumentLibNullCache = new Cache<string>("LibraryNullCache");

        /// <summary>
        /// Cache of the ISPField objects keyed by site path.
        /// </summary>
        public ICache<ISPField> FieldCache = new Cache<ISPField>("FieldCache");

        /// <summary>
        /// Cache of all ISPField objects in a particular list.
        /// </summary>
        public ICache<ISPField> FieldFindAllCache = new Cache<ISPField>("FieldFindAllCache");
        /// <summary>
        /// Cache of metadata for FieldCache.
        /// </summary>
        public ICache<Dictionary<string, string>> FieldMetaData = new Cache<Dictionary<string, string>>("FieldMetaData");

        /// <summary>
		/// Cache of the ISPListSetting objects keyed by encrypted site path.
        /// </summary>		
        public ICache<ISPListSetting> ListSettingCache = new Cache<ISPListSetting>("ListSettingCache");
        public ICache<ISPWorkflowSetting> WorkflowSettingCache = new Cache<ISPWorkflowSetting>("WorkflowSettingCache");

        public ICache<string> RootWebURLCache = new Cache<string>("RootWebURLCache");

        public ICache<IListFormURLs> ListFormURLCache = new Cache<IListFormURLs>("ListFormURLCache");

        /// <summary>
        /// Cache of the management smartobject.
        /// </summary>
        public ICache<SmartObject> ManagementSmartObjectCache = new Cache<SmartObject>("ManagementSmartObjectCache", (60 * 3), false);

        /// <summary>
        /// Each field is assigned again here, which replaces the instances created by the field
        /// initializers. ManagementSmartObjectCache is rebuilt with the same three-minute window
        /// and eviction disposal turned off, as in its field initializer.
        /// </summary>
        public CacheManagement()
        {
            this.ServiceInstanceSiteCache = new Cache<Uri>("ServiceInstanceSiteCache");
            this.ServerCache = new Cache<ISPServer>("ServerCache");
            this.ServerNullCache = new Cache<string>("ServerNullCache");
            this.SiteCache = new Cache<ISPSite>("SiteCache");
            this.ListCache = new Cache<ISPList>("ListCache");
            this.DocumentLibCache = new Cache<ISPList>("DocumentLibCache");
            this.ListFindAllCache = new Cache<ISPList>("ListFindAllCache");
            this.DocumentLibFindAllCache = new Cache<ISPList>("DocumentLibFindAllCache");
            this.ListNullCache = new Cache<string>("ListNullCache");
            this.DocumentLibNullCache = new Cache<string>("LibraryNullCache");
            this.FieldCache = new Cache<ISPField>("FieldCache");
            this.FieldFindAllCache = new Cache<ISPField>("FieldFindAllCache");
            this.FieldMetaData = new Cache<Dictionary<string, string>>("FieldMetaData");
            this.ListSettingCache = new Cache<ISPListSetting>("ListSettingCache");
            this.WorkflowSettingCache = new Cache<ISPWorkflowSetting>("WorkflowSettingCache");
            this.RootWebURLCache = new Cache<string>("RootWebURLCache");
            this.ListFormURLCache = new Cache<IListFormURLs>("ListFormURLCache");
            this.ManagementSmartObjectCache = new Cache<SmartObject>("ManagementSmartObjectCache", (60 * 3), false);
            this.NormalizedGeneralSettingsCache = new Cache<INormalizedGeneralSettings>("NormalizedGeneralSettingsCache");
        }

        /// <summary>
        /// Each count property is computed on every read with LINQ Count() over its cache; after
        /// DisposeCache the Cache&lt;T&gt; members throw ObjectDisposedException here.
        /// </summary>
        public int ServiceInstanceSiteCacheCount
        {
            get { return ServiceInstanceSiteCache.Count(); }
        }
        public int ServerCacheCount
        {
            get { return ServerCache.Count(); }
        }
        public int ServerNullCacheCount
        {
            get { return ServerNullCache.Count(); }
        }
        public int SiteCacheCount
        {
            get { return SiteCache.Count(); }
        }
        public int NormalizedGeneralSettingsCacheCount
        {
            get { return NormalizedGeneralSettingsCache.Count(); }
        }
        public int ListCacheCount
        {
            get { return ListCache.Count(); }
        }
        public int DocumentLibCacheCount
        {
            get { return DocumentLibCache.Count(); }
        }
        public int ListFindAllCacheCount
        {
            get { return ListFindAllCache.Count(); }
        }
        public int DocumentLibFindAllCacheCount
        {
            get { return DocumentLibFindAllCache.Count(); }
        }
        public int ListNullCacheCount
        {
            get { return ListNullCache.Count(); }
        }
        public int DocumentLibNullCacheCount
        {
            get { return DocumentLibNullCache.Count(); }
        }
        public int FieldCacheCount
        {
            get { return FieldCache.Count(); }
        }
        public int FieldFindAllCacheCount
        {
            get { return FieldFindAllCache.Count(); }
        }
        public int FieldMetaDataCount
        {
            get { return FieldMetaData.Count(); }
        }
        public int ListSettingCacheCount
        {
            get { return ListSettingCache.Count(); }
        }
        public int WorkflowSettingCacheCount
        {
            get { return WorkflowSettingCache.Count(); }
        }
        public int RootWebURLCacheCount
        {
            get { return RootWebURLCache.Count(); }
        }
        public int ListFormURLCacheCount
        {
            get { return ListFormURLCache.Count(); }
        }
        public int ManagementSmartObjectCacheCount
        {
            get { return ManagementSmartObjectCache.Count(); }
        }

        /// <summary>
        /// Disposes all nineteen caches; after this, reads, writes, removals and enumeration on
        /// these Cache&lt;T&gt; members throw, and the fields are not replaced with fresh caches.
        /// Calling it again is harmless for Cache&lt;T&gt; members because their Dispose checks the
        /// disposed flag.
        /// </summary>
        public void DisposeCache()
        {
            this.FieldMetaData.Dispose();
            this.FieldFindAllCache.Dispose();
            this.FieldCache.Dispose();
            this.DocumentLibNullCache.Dispose();
            this.ListNullCache.Dispose();
            this.DocumentLibFindAllCache.Dispose();
            this.DocumentLibCache.Dispose();
            this.ListFindAllCache.Dispose();
            this.ListCache.Dispose();
            this.NormalizedGeneralSettingsCache.Dispose();
            this.SiteCache.Dispose();
            this.ServerNullCache.Dispose();
            this.ServerCache.Dispose();
            this.ServiceInstanceSiteCache.Dispose();
            this.WorkflowSettingCache.Dispose();
            this.RootWebURLCache.Dispose();
            this.ListSettingCache.Dispose();
            this.ListFormURLCache.Dispose();
            this.ManagementSmartObjectCache.Dispose();
        }

        /// <summary>
        /// Empties eighteen caches while leaving them usable; ManagementSmartObjectCache is not
        /// listed and keeps its entries until its three-minute sliding window lapses. Entries are
        /// removed through Cache&lt;T&gt;.Remove, so caches whose policy carries the removal
        /// callback dispose IDisposable values as they go.
        /// </summary>
        public void ClearCache()
        {
            this.FieldMetaData.Clear();
            this.FieldFindAllCache.Clear();
            this.FieldCache.Clear();
            this.DocumentLibNullCache.Clear();
            this.ListNullCache.Clear();
            this.DocumentLibFindAllCache.Clear();
            this.DocumentLibCache.Clear();
            this.ListFindAllCache.Clear();
            this.ListCache.Clear();
            this.SiteCache.Clear();
            this.ServerNullCache.Clear();
            this.ServerCache.Clear();
            this.ServiceInstanceSiteCache.Clear();
            this.WorkflowSettingCache.Clear();
            this.RootWebURLCache.Clear();
            this.ListSettingCache.Clear();
            this.ListFormURLCache.Clear();
            this.NormalizedGeneralSettingsCache.Clear();
        }

        /// <summary>
        /// Runs the full cache disposal through DisposeCache, then tells the runtime not to
        /// finalize this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Cache disposal runs only when disposing is true, so a call with false releases
            // nothing.
            if (disposing)
            {
                DisposeCache();
            }
        }
    }
}
