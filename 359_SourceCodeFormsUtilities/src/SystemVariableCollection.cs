/*
 * Holds SystemVariable items keyed by their Name through a private KeyedCollection. It offers
 * lookup by position or by name, adding and clearing, but no removal of single items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SourceCode.Forms.Utilities
{
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    [System.Diagnostics.DebuggerTypeProxy(typeof(SourceCode.Forms.Management.EnumerableDebuggerProxy))]
    class SystemVariableCollection : IEnumerable<SystemVariable>
    {
        private InnerCollection _items;
        /// <summary>
        /// The inner collection is created on first access, so even reading Count on a new instance
        /// allocates it.
        /// </summary>
        private InnerCollection Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new InnerCollection();
                }
                return _items;
            }
        }

        public int Count
        {
            get { return Items.Count; }
        }
        public SystemVariable this[int index]
        {
            get { return Items[index]; }
        }
        /// <summary>
        /// A missing name returns null instead of the KeyNotFoundException the inner indexer would
        /// throw.
        /// </summary>
        public SystemVariable this[string name]
        {
            get
            {
                if (Items.Contains(name))
                {
                    return Items[name];
                }
                return null;
            }
        }

        public IEnumerator<SystemVariable> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// A second item with a name already present makes the keyed collection throw
        /// ArgumentException.
        /// </summary>
        public void Add(SystemVariable item)
        {
            ThrowHelper.CheckNull("item", item);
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

        private class InnerCollection : KeyedCollection<string, SystemVariable>
        {
            /// <summary>
            /// Names are compared with the default string comparer, so lookups by name are
            /// case-sensitive.
            /// </summary>
            protected override string GetKeyForItem(SystemVariable item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Name;
            }
        }
    }
}
