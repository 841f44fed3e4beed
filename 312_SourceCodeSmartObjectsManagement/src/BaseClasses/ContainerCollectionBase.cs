/*
 * Keeps typed items in CollectionBase's inner list and sets each item's Container to the parent
 * given at construction when it is added or inserted, clearing it on removal. Derived classes
 * supply the name lookup and return -1 for an unknown name, which the name indexers and Contains
 * rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Management.BaseClasses
{
    /// <summary>
    /// A collection whose items point back at its parent while they are in it.
    /// </summary>
    public abstract class ContainerCollectionBase<TParent, TItem> : CollectionBase, IEnumerable<TItem>
        where TParent : BaseContainer
        where TItem : BaseContainer
    {
        private readonly TParent _parent;

        protected ContainerCollectionBase(TParent parent)
        {
            _parent = parent;
        }

        protected abstract int GetItemIndexByName(string name);

        public virtual TItem this[int index]
        {
            get { return (TItem)InnerList[index]; }
            set
            {
                // Going through Remove and Insert keeps both parent links right.
                Remove(this[index]);
                // Inserting at the old index puts the new item in the old one's place: in [a, b,
                // c], setting index 1 to d removes b, then gives [a, d, c].
                Insert(index, value);
            }
        }

        /// <summary>
        /// A null or empty name gives null; an unknown name throws.
        /// </summary>
        public virtual TItem this[string name]
        {
            get
            {
                if (String.IsNullOrEmpty(name))
                    return null;
                int index = GetItemIndexByName(name);
                if (index == -1)
                    throw new KeyNotFoundException("Key not found in the collection.");
                return this[index];
            }
            // Unlike the getter, a null or empty name goes straight to GetItemIndexByName.
            set
            {
                int index = GetItemIndexByName(name);
                if (index == -1)
                    throw new KeyNotFoundException("Key not found in the collection.");
                this[index] = value;
            }
        }

        public virtual bool Contains(string name)
        {
            return GetItemIndexByName(name) > -1;
        }

        IEnumerator<TItem> IEnumerable<TItem>.GetEnumerator()
        {
            // Changing the collection while this enumeration runs makes the inner list's
            // enumerator throw.
            foreach (TItem item in InnerList)
                yield return item;
        }

        protected internal int Add(TItem item)
        {
            item.Container = _parent;
            return InnerList.Add(item);
        }

        protected void Insert(int index, TItem item)
        {
            item.Container = _parent;
            InnerList.Insert(index, item);
        }

        protected void Remove(TItem item)
        {
            // Container is cleared even when the item is not in the list, where the inner removal
            // does nothing.
            item.Container = null;
            InnerList.Remove(item);
        }
    }
}
