/*
 * Holds the two process-wide in-memory caches, both built once by the static constructor: envelope
 * statuses and per-account items. EnsureAccountCache adds a new account item, with its own user
 * cache, only when the id is not already present.
 */
using System;
using System.Runtime.Caching;
using SourceCode.SmartObjects.Services.DocuSign.Data;

namespace SourceCode.SmartObjects.Services.DocuSign.Cache
{
    internal static class DsCache
    {
        private const string EnvelopeCacheName = "EnvelopeCache";
        private const string AccountCacheName = "AccountCache";
        private static readonly object PadLock;

        static DsCache()
        {
            PadLock = new object();

            lock (PadLock)
            {
                // Envelopes stay while used at least once every hour.
                var envelopePolicy = new CacheItemPolicy
                {
                    SlidingExpiration = TimeSpan.FromMinutes(60)
                };

                EnvelopeCache = new MemoryCacheProvider<EnvelopeStatus>(EnvelopeCacheName, envelopePolicy);

                // Account items stay while touched at least once every two days, longer than
                // envelopes.
                var supervisorPolicy = new CacheItemPolicy
                {
                    SlidingExpiration = new TimeSpan(2, 0, 0, 0)
                };
                AccountCache = new MemoryCacheProvider<CachedAccountItem>(AccountCacheName, supervisorPolicy);
            }
        }

        internal static MemoryCacheProvider<EnvelopeStatus> EnvelopeCache { get; private set; }
        internal static MemoryCacheProvider<CachedAccountItem> AccountCache { get; private set; }
        /// <summary>
        /// An existing item is left as it is, so repeated calls keep its user cache and the users
        /// already cached in it.
        /// </summary>
        internal static void EnsureAccountCache(string accountId)
        {
            if (!AccountCache.ContainsKey(accountId))
            {
                var acct = new CachedAccountItem(accountId);
                AccountCache.AddOrUpdate(accountId, acct);
            }
        }
    }
}
