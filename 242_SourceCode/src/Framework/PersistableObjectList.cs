using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Framework
{
    /// <summary>
    /// A strongly typed collection of persistable objects
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PersistableObjectList<T> : System.Collections.CollectionBase, IList<T>, IPersistableList
        where T : PersistableObject
    {
        /// <summary>
        /// When null, no add/remove notifications are forwarded and items get a null container.
        /// </summary>
        private PersistableContainerObject _parent;
        bool _isDisposed;
        #region Constructors

        /// <summary>
        /// .ctor
        /// </summary>
        public PersistableObjectList() : base()
        {
        }

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="parent"></param>
        public PersistableObjectList(PersistableContainerObject parent)
        {
            Parent = parent;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The parent this object belongs to.
        /// </summary>
        protected internal PersistableContainerObject Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises the item adding event.
        /// </summary>
        private void OnItemAdding(ItemChangeEventArgs e)
        {
            if(_parent != null)
            {
                _parent.OnItemAdding(e);
            }
        }

        /// <summary>
        /// Raises the item added event.
        /// </summary>
        private void OnItemAdded(ItemChangeEventArgs e)
        {
            if(_parent != null)
            {
                _parent.OnItemAdded(e);
            }
        }

        /// <summary>
        /// Raises the item removing event.
        /// </summary>
        private void OnItemRemoving(ItemChangeEventArgs e)
        {
            if(_parent != null)
            {
                _parent.OnItemRemoving(e);
            }
        }

        /// <summary>
        /// Raises the item removed event.
        /// </summary>
        private void OnItemRemoved(ItemChangeEventArgs e)
        {
            if(_parent != null)
            {
                _parent.OnItemRemoved(e);
            }
        }
        #endregion

        #region IndexOf, Insert
        /// <summary>
        /// Returns the index of the item specified.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public virtual int IndexOf(T item)
        {
            return InnerList.IndexOf(item);
        }
        /// <summary>
        /// Inserts the specified item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public virtual void Insert(int index, T item)
        {
            // The container is set before the Adding notification so handlers already see the item
            // attached to the parent.
            using(ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent))
            {
                item.Container = Parent;

                OnItemAdding(args);

                InnerList.Insert(index, item);

                // The same args instance is passed to both Adding and Added and disposed after
                // Added.
                OnItemAdded(args);
            }
        }
        #endregion

        #region this

        /// <summary>
        /// Gets or sets the <see cref="T"/> at the specified index.
        /// </summary>
        public T this[int index]
        {
            get { return InnerList[index] as T; }
            set
            {
                // Setting by index raises remove then add notifications, and the old item's
                // container is cleared.
                Remove(this[index]);
                Insert(index, value);
            }
        }
        #endregion

        #region Add, Contains, CopyTo, IsReadOnly, Remove
        /// <summary>
        /// Adds the item to the end of the list returning the index of the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public virtual int Add(T item)
        {
            // A null item fails on the Container assignment before anything is added to the list.
            using(ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent))
            {
                item.Container = Parent;
                OnItemAdding(args);
                int index = InnerList.Add(item);
                OnItemAdded(args);
                return index;
            }
        }

        /// <summary>
        /// Determines whether the specified item is contained in the collection.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified item contains item; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool Contains(T item)
        {
            return InnerList.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            InnerList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Determines whether the list is readonly.
        /// </summary>
        /// <value></value>
        public bool IsReadOnly
        {
            get { return InnerList.IsReadOnly; }
        }

        /// <summary>
        /// Removes the specified item from the collection.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual void Remove(T item)
        {
            using(ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent))
            {
                // Removing is raised while the item still has its container; it is cleared before
                // the item leaves the list.
                OnItemRemoving(args);
                item.Container = null;
                InnerList.Remove(item);
                OnItemRemoved(args);
            }
        }
        #endregion

        #region IEnumerator<T> Members
        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            return new PersistableObjectListEnumerator(this);
        }
        #endregion

        #region IPersistableList Members

        void IPersistableList.Remove(object item)
        {
            Remove(item as T);
        }

        int IPersistableList.IndexOf(object item)
        {
            return IndexOf((T)item);
        }

        /// <summary>
        /// This list has no name lookup, so name searches always report not found.
        /// </summary>
        int IPersistableList.Contains(string itemName)
        {
            return -1;
        }

        void IPersistableList.Insert(int index, object item)
        {
            Insert(index, (T)item);
        }

        void IPersistableList.Add(object item)
        {
            Add(item as T);
        }

        /// <summary>
        /// Clears the inner list directly, bypassing OnClear, so no remove notifications are raised
        /// and containers are left set.
        /// </summary>
        void IPersistableList.Clear()
        {
            InnerList.Clear();
        }

        /// <summary>
        /// Creates the non public instance of an item.
        /// </summary>
        /// <param name="typeName">The type name.</param>
        /// <returns></returns>
        protected virtual PersistableObject CreateNonPublicInstance(string typeName) { return null; }
        PersistableObject IPersistableList.CreateNonPublicInstance(string typeName)
        {
            return this.CreateNonPublicInstance(typeName);
        }
        #endregion

        #region IEnumerable Members

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return InnerList.GetEnumerator();
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        bool ICollection<T>.Remove(T item)
        {
            // Any exception from Remove is swallowed and reported as false; removing an absent
            // item returns false.
            try
            {
                if(!Contains(item)) return false;
                Remove(item);
                return true;
            }
            catch
            {
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Sorts
        /// </summary>
        public void Sort()
        {
            InnerList.Sort();
        }
        /// <summary>
        /// Sorts
        /// </summary>
        /// <param name="comparer"></param>
        public void Sort(IComparer comparer)
        {
            InnerList.Sort(comparer);
        }
        /// <summary>
        /// Sorts
        /// </summary>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <param name="comparer"></param>
        public void Sort(int index, int count, IComparer comparer)
        {
            InnerList.Sort(index, count, comparer);
        }

        #region OnInsert, OnRemove, OnClear, OnSet
        /// <summary>
        /// Raises the clear event
        /// </summary>
        protected override void OnClear()
        {
            // Removes one by one from the end so each item gets its remove notifications before
            // the base clear.
            for(int i = Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
            base.OnClear();
        }

        /// <summary>
        /// Bridge to the InnerList(ArrayList) class to handle non-generic insert.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        protected override void OnInsert(int index, object value)
        {
            // Non-generic inserts through the IList path also attach the container and raise
            // notifications, but only when a parent exists.
            if(_parent != null)
            {
                PersistableObject item = (PersistableObject)value;
                using(ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent))
                {
                    item.Container = Parent;
                    _parent.OnItemAdding(args);
                    base.OnInsert(index, value);
                    _parent.OnItemAdded(args);
                }
            }
            else
            {
                base.OnInsert(index, value);
            }
        }

        /// <summary>
        /// Bridge to the InnerList(ArrayList) class to handle non-generic remove.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        protected override void OnRemove(int index, object value)
        {
            // Without a parent, a non-generic remove leaves the item's container unchanged.
            if(_parent != null)
            {
                PersistableObject item = (PersistableObject)value;
                using(ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent))
                {
                    _parent.OnItemRemoving(args);
                    item.Container = null;
                    base.OnRemove(index, value);
                    _parent.OnItemRemoved(args);
                }
            }
            else
            {
                base.OnRemove(index, value);
            }
        }
        #endregion
        #region Enumerator

        /// <summary>
        /// Strongly typed enumerator
        /// </summary>
        private struct PersistableObjectListEnumerator : IEnumerator<T>
        {
            /// <summary>
            /// The enumerator reads by index, so changing the list during enumeration can skip or
            /// repeat items rather than throwing.
            /// </summary>
            IList<T> _list;
            int _idx;

            /// <summary>
            /// .ctor
            /// </summary>
            /// <param name="list"></param>
            public PersistableObjectListEnumerator(IList<T> list)
            {
                _list = list;
                _idx = -1;
            }

            /// <summary>
            /// Current value
            /// </summary>
            public T Current
            {
                get { return _list[_idx]; }
            }

            private void Dispose(bool disposing)
            {
                _list = null;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            object IEnumerator.Current
            {
                get { return _list[_idx]; }
            }

            public bool MoveNext()
            {
                _idx++;
                if(_idx < _list.Count) return true;

                return false;
            }

            public void Reset()
            {
                _idx = -1;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the instance and releases all resources.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            Dispose(true);
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the collection.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing && !_isDisposed)
            {
                // Backwards because each Remove shrinks the list.
                for(int i = Count - 1; i >= 0; i--)
                {
                    T item = this[i];
                    bool owned = item != null && item.Container == _parent;
                    Remove(item);

                    // Ownership is read before Remove clears the container.
                    if(owned)
                    {
                        item.Dispose();
                    }
                }

                // A final clear drops anything the loop left, such as null entries.
                InnerList.Clear();
            }

            _parent = null;
        }

        /// <summary>
        /// Gets a value indicating if the instance has been disposed.
        /// </summary>
        /// <value></value>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }


        #endregion
    }
}
