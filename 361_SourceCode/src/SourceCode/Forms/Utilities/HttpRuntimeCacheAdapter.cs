/*
 * Implements IXsltCache on the ASP.NET HttpRuntime cache. It stores strings with an absolute
 * expiry and no sliding expiry, optionally tied to a file so the entry is evicted when that file
 * changes.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Caching;

namespace SourceCode.Forms.Utilities
{
    public sealed class HttpRuntimeCacheAdapter : IXsltCache
    {
        public string Get(string key)
        {
            // A missing key and a non-string value both yield null.
            return HttpRuntime.Cache[key] as string;
        }

        public void Set(string key, string value, DateTime absoluteExpiration)
        {
            HttpRuntime.Cache.Insert(key, value, null, absoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }

        public void Set(string key, string value, string dependencyFile, DateTime absoluteExpiration)
        {
            CacheDependency dependency = null;
            // If the file is missing or creating the dependency fails, the entry is still cached,
            // with expiry alone, instead of throwing.
            try
            {
                if (!string.IsNullOrEmpty(dependencyFile) && File.Exists(dependencyFile))
                {
                    dependency = new CacheDependency(dependencyFile);
                }
            }
            catch
            {
                dependency = null;
            }

            HttpRuntime.Cache.Insert(key, value, dependency, absoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        }

        public void Remove(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }
    }
}
