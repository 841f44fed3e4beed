/*
 * Holds an item together with a key, an alternate key and an expiry time. IsExpired turns true
 * once local time passes Expires, so an entry whose Expires was never set counts as expired at
 * once.
 */
using System;

namespace SourceCode.Forms.Caching
{
    internal class CacheEntry<TKey, TAltenateKey, TItem>
    {
        public TKey Key
        {
            get;
            set;
        }

        public TAltenateKey AlternateKey
        {
            get;
            set;
        }

        public TItem Item
        {
            get;
            set;
        }

        public DateTime Expires
        {
            get;
            set;
        }

        public bool IsExpired
        {
            get { return DateTime.Now > Expires; }
        }
    }
}
