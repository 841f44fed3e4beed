using System;
using System.Web;
using System.Web.Caching;

namespace SourceCode.WorkSpace.Web.BOL
{
    /// <summary>
    /// Values shared by every request of the site, kept in the application's cache.
    /// </summary>
    public static class GlobalCache
    {
        public static object Get(string key)
        {
            return HttpRuntime.Cache.Get(key);
        }

        /// <summary>
        /// Keeps the value until it has not been read for the given time.
        /// </summary>
        public static void SetSlidingExpiration(string key, object value, TimeSpan slidingExpiration)
        {
            HttpRuntime.Cache.Insert(key, value, null, Cache.NoAbsoluteExpiration, slidingExpiration);
        }
    }
}
