/*
 * Event data for a cache refresh, carrying the dictionary that the item provider returned as the
 * new contents.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Management.Caching
{
    class CacheUpdatedEventArgs<TKey, TValue> : EventArgs, ICacheUpdatedEventArgs<TKey, TValue>
    {
        public CacheUpdatedEventArgs(IDictionary<TKey, TValue> entries)
        {
            Entries = entries;
        }

        public IDictionary<TKey, TValue> Entries { get; private set; }
    }
}
