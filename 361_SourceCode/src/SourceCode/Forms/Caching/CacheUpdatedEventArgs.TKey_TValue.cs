/*
 * Event arguments for a cache rebuild, carrying the dictionary the item provider returned. Entries
 * is assigned once in the constructor and keeps that same reference.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Caching
{
    internal class CacheUpdatedEventArgs<TKey, TValue> : EventArgs, ICacheUpdatedEventArgs<TKey, TValue>
    {
        public CacheUpdatedEventArgs(IDictionary<TKey, TValue> entries)
        {
            Entries = entries;
        }

        public IDictionary<TKey, TValue> Entries
        {
            get;
            private set;
        }
    }
}
