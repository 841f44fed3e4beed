using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace SourceCode.Forms.Caching
{
    /// <summary>
    /// Cache.Expire: drops the cached runtime definitions (events, controllers) and culture details when the
    /// forms server reports a change to them.
    /// </summary>
    internal static partial class Cache
    {
        public static void ExpireDefaultLocale()
        {
            ExpireAll(CultureDetailsConfiguration);
        }

        public static void ExpireSupportedLocales()
        {
            ExpireAll(CultureDetailsConfiguration);
        }

        public static void ExpireUserLocales()
        {
            ExpireAll(CultureDetailsConfiguration);
        }

        public static void ExpireSystemFallbackLocale()
        {
            ExpireAll(CultureDetailsConfiguration);
        }

        public static void ExpireEvents()
        {
            ExpireAll(EventsConfiguration);
        }

        public static void ExpireControllers()
        {
            ExpireAll(ControllersConfiguration);
        }

        /// <summary>
        /// Removes every HttpRuntime.Cache entry whose key was made from the configuration's key format.
        /// </summary>
        private static void ExpireAll(CacheConfiguration configuration)
        {
            string format = configuration.CacheKeyFormat;
            int placeholder = format.IndexOf('{');
            string prefix = placeholder < 0 ? format : format.Substring(0, placeholder);

            System.Web.Caching.Cache cache = HttpRuntime.Cache;
            List<string> keys = new List<string>();
            foreach (DictionaryEntry item in cache)
            {
                string key = item.Key as string;
                if (key != null && key.StartsWith(prefix, System.StringComparison.Ordinal))
                {
                    keys.Add(key);
                }
            }

            foreach (string key in keys)
            {
                cache.Remove(key);
            }
        }
    }
}
