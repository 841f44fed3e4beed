/*
 * Stores and fetches objects in the process-wide HttpRuntime cache under string keys, with no
 * expiry and marked not removable.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace SourceCode.Caching.Reflection.Utils
{
    public class Caching
    {
        public static object AddToCache(string key, object value)
        {
            // Cache.Add leaves an existing entry in place, so the read-back may return a different
            // object than value.
            HttpRuntime.Cache.Add(key, value, null, DateTime.MaxValue, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);

            return GetFromCache(key);
        }
        
        public static object GetFromCache(string key)
        {
            return HttpRuntime.Cache[key];
        }
    }
}
