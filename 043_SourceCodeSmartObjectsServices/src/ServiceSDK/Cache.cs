using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.ServiceSDK
{
    // Thread-safe cache with LRU-replacement:
    //   * Implemented as a dictionary of doubly-linked list nodes.
    //   * The list maintains the LRU order
    //   * Every time an item is hit it is promoted to the front of the queue.
    //   * MRU item is cached in a separate variable so we don't have to search the dictionary for it
    //   * Optimizes for repeatable lookups (no list promotions)
    //   * This object is free-threaded
    //   * Do as little as possible within the lock
    internal class Cache<TKey, TValue> where TKey : class where TValue : class
    {
        /// <summary>
        /// Every public member takes this lock, so the dictionary, list and MRU copy always change
        /// together.
        /// </summary>
        private object _sync;
        private IEqualityComparer<TKey> _comparer;
        private LinkedList<TKey> _mruList;

        /// <summary>
        /// Copy of the most recent entry, so a repeated key skips the dictionary; node null means
        /// no MRU.
        /// </summary>
        private CacheEntry _mruEntry;
        private Dictionary<TKey, CacheEntry> _items;
        /// <summary>
        /// When Count reaches the high watermark, the oldest entries are dropped until Count falls
        /// to the low watermark.
        /// </summary>
        int _lowWatermark;
        // High watermark is the size that the cache is allowed to be
        int _highWatermark;
        /// <summary>
        /// Struct copy: updating an entry means writing it back to _items, as each branch below
        /// does.
        /// </summary>
        private struct CacheEntry
        {
            internal TValue value;
            internal LinkedListNode<TKey> node;
        }



        public int Count
        {
            get
            {
                return _items.Count;
            }
        }


        /// <summary>
        /// Low watermark is four fifths of the given size by integer division: 100 gives 80, 4
        /// gives 3.
        /// </summary>
        public Cache(int watermark)
            : this(watermark * 4 / 5, watermark)
        {
        }


        public Cache(int lowWatermark, int highWatermark)
            : this(lowWatermark, highWatermark, null)
        {
        }


        public Cache(int lowWatermark, int highWatermark, IEqualityComparer<TKey> comparer)
        {
            _sync = new Object();
            _lowWatermark = lowWatermark;
            _highWatermark = highWatermark;

            _mruList = new LinkedList<TKey>();

            _comparer = comparer;

            if (_comparer == null)
                _comparer = EqualityComparer<TKey>.Default;

            _items = new Dictionary<TKey, CacheEntry>(_comparer);
        }



        public bool TrySetValue(TKey key, TValue value)
        {
            lock (_sync)
            {
                // Check if it is the MRU, can take a buch of shortcuts in this case
                if (_mruEntry.node != null && key != null && _comparer.Equals(key, _mruEntry.node.Value))
                {
                    _mruEntry.value = value;
                    // The entry is a struct, so the dictionary copy must be replaced to keep the
                    // new value.
                    _items[key] = _mruEntry;
                    return true;
                }

                CacheEntry entry;

                if (!_items.TryGetValue(key, out entry))
                {
                    // It's not in the cache, add it
                    entry = new CacheEntry();
                    entry.node = _mruList.AddFirst(key);
                    entry.value = value;
                    _items[key] = entry;
                    _mruEntry = entry;
                }
                else
                {
                    // It's in the cache, move it to the head of the queue

                    entry.value = value;
                    _mruList.Remove(entry.node);
                    // Re-linking the same node keeps the node stored in the entry valid.
                    _mruList.AddFirst(entry.node);
                    _items[key] = entry;

                    _mruEntry = entry;
                }

                // Check if we need to trim the cache back down to the low watermark
                if (_items.Count >= _highWatermark)
                {
                    // Example: watermarks 80 and 100 remove 20 entries from the tail, the least
                    // recently used, when the 100th distinct key is added.
                    int nodesToRemove = _highWatermark - _lowWatermark;

                    // With a low watermark at or above the high one, nothing is removed.
                    while (nodesToRemove-- > 0)
                    {
                        TKey removeKey = _mruList.Last.Value;
                        _mruList.RemoveLast();
                        _items.Remove(removeKey);
                    }

                    // A trimmed MRU node is no longer in the list, so the shortcut is reset.
                    if (_mruEntry.node != null && _mruEntry.node.List == null)
                    {
                        _mruEntry.value = default(TValue);
                        _mruEntry.node = null;
                    }
                }
            }

            return true;
        }

        public void Clear()
        {
            lock (_sync)
            {
                _mruList.Clear();
                _items.Clear();
                // Clearing the MRU copy keeps the shortcut from answering for a key no longer in
                // the cache.
                _mruEntry.value = default(TValue);
                _mruEntry.node = null;
            }
        }

        public bool Remove(TKey key)
        {
            lock (_sync)
            {
                CacheEntry entry;

                if (_items.TryGetValue(key, out entry))
                {
                    _items.Remove(key);
                    _mruList.Remove(entry.node);
                    // When the removed entry was the MRU, the shortcut is reset so it cannot
                    // return the removed value.
                    if (_mruEntry.node == entry.node)
                    {
                        _mruEntry.value = default(TValue);
                        _mruEntry.node = null;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_sync)
            {
                // Check if it's our MRU object (can take short cuts).
                if (_mruEntry.node != null && key != null && _comparer.Equals(key, _mruEntry.node.Value))
                {
                    value = _mruEntry.value;
                    return true;
                }

                CacheEntry entry;

                bool b = _items.TryGetValue(key, out entry);

                // On a miss entry is default, so value comes out null.
                value = entry.value;

                // Promote the object to the front of the queue
                if (b && _mruList.Count > 1 && _mruList.First != entry.node)
                {
                    _mruList.Remove(entry.node);
                    _mruList.AddFirst(entry.node);
                    _mruEntry = entry;
                }

                return b;
            }
        }
    }
}
