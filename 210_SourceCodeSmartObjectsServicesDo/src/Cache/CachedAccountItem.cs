/*
 * Per-account cache entry that keeps the account id and creates that account's own in-memory user
 * cache when constructed.
 */
using System;

namespace SourceCode.SmartObjects.Services.DocuSign.Cache
{
    internal class CachedAccountItem
    {
        internal CachedAccountItem(string accountId)
        {
            AccountId = accountId;
            var policy = new System.Runtime.Caching.CacheItemPolicy { SlidingExpiration = new TimeSpan(1, 0, 0, 0) };
            // The cache is named from the account id plus "users", and unused user entries expire
            // after one day.
            UserCache = new MemoryCacheProvider<CachedUserItem>(accountId + "users", policy);
        }

        internal MemoryCacheProvider<CachedUserItem> UserCache { get; private set; }
        internal string AccountId { get; private set; }
    }
}
