/*
 * Pairs a cached item with its expiry. IsExpired compares that time with local DateTime.Now, so an
 * unset Expires (DateTime.MinValue) counts as expired.
 */
using System;

namespace SourceCode.Forms.Caching
{
    internal class CacheEntry<TItem>
    {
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
