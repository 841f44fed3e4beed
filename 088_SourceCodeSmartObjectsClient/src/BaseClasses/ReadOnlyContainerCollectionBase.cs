using System;
using System.Collections;
using SourceCode.SmartObjects.Client.Properties;
using System.Collections.Generic;

// ReSharper disable InconsistentNaming
// ReSharper disable CSharpWarnings::CS1591

namespace SourceCode.SmartObjects.Client.BaseClasses
{
    /// <summary>
    /// Represents a read-only collection of containers.
    /// </summary>
    /// <typeparam name="TParent"></typeparam>
    /// <typeparam name="TItem"></typeparam>
    public abstract class ReadOnlyContainerCollectionBase<TParent, TItem> : ReadOnlyCollectionBase, IList, IDisposable
        where TParent : BaseContainer
        where TItem : BaseContainer
    {
        #region IList members
        int IList.Add(Object value)
        {
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        void IList.Clear()
        {
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        bool IList.Contains(Object value)
        {
            // A value that is not a TItem becomes null, which is looked up as null instead of
            // raising an error.
            return Contains(value as TItem);
        }

        int IList.IndexOf(Object value)
        {
            return IndexOf(value as TItem);
        }

        void IList.Insert(Int32 index, Object value)
        {
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        void IList.Remove(Object value)
        {
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        void IList.RemoveAt(Int32 index)
        {
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        Object IList.this[Int32 index]
        {
            // Reads go through the typed indexer, so subclasses that override it also change IList
            // reads.
            get { return this[index]; }
            set
            {
                throw new Exception(Resources.ErrorMethodOperationNotImplemented);
            }
        }
        #endregion

        #region ICollection members
        void ICollection.CopyTo(Array array, Int32 index)
        {
            // CopyTo, IsSynchronized and SyncRoot all throw, so code that copies or locks through
            // ICollection fails on this class.
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        Int32 ICollection.Count
        {
            get { return this.InnerList.Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { throw new Exception(Resources.ErrorMethodOperationNotImplemented); }
        }

        Object ICollection.SyncRoot
        {
            get { throw new Exception(Resources.ErrorMethodOperationNotImplemented); }
        }
        #endregion // ICollection members

        #region IEnumerable members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return base.GetEnumerator();
        }
        #endregion // IEnumerable members


        /// <summary>
        /// Holds the value for property <see cref="Parent"/>.
        /// </summary>
        private TParent _parent;

        /// <summary>
        /// Abstract method <see cref="GetItemIndexByName"/>.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected abstract int GetItemIndexByName(string name);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent"></param>
        protected ReadOnlyContainerCollectionBase(TParent parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Returns the parent of this container collection.
        /// </summary>
        protected TParent Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual TItem this[int index]
        {
            get { return (TItem)InnerList[index]; }
        }

        /// <summary>
        /// Gets the item by the system name.
        /// </summary>
        /// <param name="sysname"></param>
        /// <returns></returns>
        public virtual TItem this[string sysname]
        {
            get
            {
                // A null or empty name returns null, while an unknown name throws.
                if (String.IsNullOrEmpty(sysname))
                    return default(TItem);
                else
                {
                    int index = GetItemIndexByName(sysname);
                    if (index == -1)
                    {
                        throw new KeyNotFoundException(Resources.ErrorKeyNotFound);
                    }
                    else
                        return this[index];
                }
            }
        }

        /// <summary>
        /// Returns the first index occurring of a specified value within the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual int IndexOf(TItem item)
        {
            return this.InnerList.IndexOf(item);
        }

        /// <summary>
        /// Returns the first index occurring of a specified value within the collection
        /// after a given starting position.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public virtual int IndexOf(TItem item, int startIndex)
        {
            return this.InnerList.IndexOf(item, startIndex);
        }

        /// <summary>
        /// Returns the first index occurring of a specified value within a range
        /// in the collection, beginning at a given starting position and continuing
        /// over a specified number of elements.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public virtual int IndexOf(TItem item, int startIndex, int count)
        {
            return this.InnerList.IndexOf(item, startIndex, count);
        }

        /// <summary>
        /// Determines whether a value exists in the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual bool Contains(TItem item)
        {
            return this.InnerList.Contains(item);
        }
        
        /// <summary>
        /// Called to add an item.
        /// </summary>
        /// <param name="item"></param>
        protected virtual int Add(TItem item)
        {
            // Sets the parent link the same way the writable collection does, and does not check
            // for duplicates.
            item.Container = this.Parent;
            return this.InnerList.Add(item);
        }

        /// <summary>
        /// Remove the item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        protected virtual void RemoveAt(int index)
        {
            this.Remove((TItem)InnerList[index]);
        }

        /// <summary>
        /// Remove the specified item.
        /// </summary>
        /// <param name="item"></param>
        protected virtual void Remove(TItem item)
        {
            item.Container = null;
            this.InnerList.Remove(item);
        }

        /// <summary>
        /// Try to get the object for the specified name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool TryGetValue(string name, out TItem value)
        {
            // Returns false with null rather than throwing for an unknown name; the null or empty
            // check done by the indexer is skipped here.
            int index = GetItemIndexByName(name);
            if (index >= 0)
            {
                value = this[index];
                return true;
            }
            value = default(TItem);
            return false;
        }

        #region IDisposable members
        /// <summary>
        /// Disposes of resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Items are disposed before the list is cleared, so an item whose Dispose throws
                // leaves the list uncleared. Null entries are skipped.
                foreach (TItem item in InnerList)
                {
                    if (item != null)
                        item.Dispose();
                }
                InnerList.Clear();
            }
        }

        /// <summary>
        /// Disposes of resources.
        /// </summary>
        public virtual void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
