/*
 * Holds system variables keyed by name, using a KeyedCollection that is created the first time any
 * member touches it. Items can be looked up by position or by name, added, tested for and cleared,
 * but not removed one at a time.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Utilities
{


    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    class SystemVariableCollection : IEnumerable<SystemVariable>
    {
        class InnerCollection : KeyedCollection<string, SystemVariable>
        {
            protected override string GetKeyForItem(SystemVariable item)
            {
                // This check also runs when KeyedCollection asks for the key of an item it is
                // inserting.
                ThrowHelper.CheckNull("item", item);
                return item.Name;
            }
        }

        private InnerCollection _items;

        /// <summary>
        /// Lazy creation means an unused collection allocates nothing, and Count is 0 before the
        /// first Add.
        /// </summary>
        private InnerCollection Items { get { return _items ?? (_items = new InnerCollection()); } }

        public int Count { get { return Items.Count; } }

        public SystemVariable this[int index]
        {
            get { return Items[index]; }
        }

        public SystemVariable this[string name]
        {
            // A missing name returns null here instead of the KeyNotFoundException that the inner
            // collection would throw. Names are compared with the default string comparer, so case
            // matters.
            get { return Items.Contains(name) ? Items[name] : null; }
        }

        public IEnumerator<SystemVariable> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public void Add(SystemVariable item)
        {
            ThrowHelper.CheckNull<SystemVariable>("item", item);
            // A second item with an existing name makes KeyedCollection throw ArgumentException.
            Items.Add(item);
        }

        public bool Contains(string name)
        {
            return Items.Contains(name);
        }

        public void Clear()
        {
            Items.Clear();
        }
    }
}
