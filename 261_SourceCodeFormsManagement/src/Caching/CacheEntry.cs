/*
 * Pairs a cached item with the time it expires, and an entry counts as expired once the current
 * local time is strictly later than Expires. The three-parameter form also carries a key and an
 * alternate key.
 */
using System;

namespace SourceCode.Forms.Management.Caching
{
    class CacheEntry<TItem>
    {
        public TItem Item { get; set; }
        public DateTime Expires { get; set; }

        public Boolean IsExpired
        {
            get { return DateTime.Now > Expires; }
        }
    }

    class CacheEntry<TKey, TAltenateKey, TItem>
    {
        public TKey Key { get; set; }
        public TAltenateKey AlternateKey { get; set; }
        public TItem Item { get; set; }
        public DateTime Expires { get; set; }

        public Boolean IsExpired
        {
            get { return DateTime.Now > Expires; }
        }
    }
}
