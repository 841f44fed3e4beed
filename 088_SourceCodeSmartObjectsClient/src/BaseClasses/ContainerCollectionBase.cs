using System;
using System.Collections;
using System.Collections.Generic; // for .Net 2.0 Generics


namespace SourceCode.SmartObjects.Client.BaseClasses
{
    /// <summary>
    /// Represents a collection of containers <see cref="BaseContainer"/>. The root containers
    /// <see cref="Configuration"/>, <see cref="SmartObjectBasic"/>, <see cref="SmartApps"/>, <see cref="SmartForms"/> all
    /// have collections which inherit this base class.
    /// </summary>
    /// <typeparam name="TParent"></typeparam>
    /// <typeparam name="TItem"></typeparam>
    public abstract class ContainerCollectionBase<TParent, TItem> : CollectionBase, IDisposable
        where TParent : BaseContainer
        where TItem : BaseContainer
    {
        /// <summary>
        /// Holds the value for property <see cref="Parent"/>.
        /// </summary>
        private TParent _parent;

        /// <summary>
        /// Method <see cref="GetItemIndexByName"/>.
        /// </summary>
        protected abstract int GetItemIndexByName(string name);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent"></param>
        protected ContainerCollectionBase(TParent parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual TItem this[int index]
        {
            get { return (TItem)InnerList[index]; }
            // Removes the old item and inserts the new one at the same position, so that both
            // parent links are updated. Remove takes the first occurrence, so if the same item is
            // stored at an earlier index as well, that copy goes instead and the new item lands at
            // a shifted position.
            set
            {
                this.Remove(this[index]); // remove the item
                this.Insert(index, value); // insert the new item
            }
        }

        /// <summary>
        /// Gets or sets item by specified system name.
        /// </summary>
        /// <param name="sysname"></param>
        /// <returns></returns>
        public virtual TItem this[string sysname]
        {
            get
            {
                // A null or empty name gives the default value, null, rather than throwing, while
                // an unknown name throws KeyNotFoundException.
                if (String.IsNullOrEmpty(sysname))
                    return default(TItem);
                else
                {
                    int index = GetItemIndexByName(sysname);
                    if (index == -1)
                    {
                        throw new KeyNotFoundException(Properties.Resources.ErrorKeyNotFound);
                    }
                    else
                        return this[index];
                }
            }
            // Unlike the getter, a null or empty name is passed straight to GetItemIndexByName.
            set
            {
                int index = GetItemIndexByName(sysname);
                if (index == -1)
                {
                    throw new KeyNotFoundException(Properties.Resources.ErrorKeyNotFound);
                }
                else
                    this[index] = value;
            }
        }

        /// <summary>
        /// Returns the parent of this container collection.
        /// </summary>
        protected TParent Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Determines whether a specific <paramref name="item"/> exists in the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual bool Contains(TItem item)
        {
            return this.InnerList.Contains(item);
        }

        /// <summary>
        /// Determines whether an item by the specified system name <paramref name="sysname"/> exists in the collection.
        /// </summary>
        /// <param name="sysname"></param>
        /// <returns></returns>
        public virtual bool Contains(string sysname)
        {
            return GetItemIndexByName(sysname) > -1 ? true : false;
        }

        /// <summary>
        /// Inserts a specified <paramref name="item "/> into the collection at a specified <paramref name="index"/>.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public virtual void Insert(int index, TItem item)
        {
            // A null item throws here, before the list is touched.
            item.Container = this._parent;
            this.InnerList.Insert(index, item);
        }

        /// <summary>
        /// Adds a specifed <paramref name="item"/> to the end of the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual int Add(TItem item)
        {
            // Duplicates are not checked; the same item can be added twice and keeps one parent
            // link.
            item.Container = this._parent;
            return this.InnerList.Add(item);
        }

        /// <summary>
        /// Removes an item at the specified <paramref name="index "/> position from the collection.
        /// </summary>
        /// <param name="index"></param>
        public virtual void RemoveAt(int index)
        {
            // Goes through Remove so that the parent link of the removed item is cleared as well.
            this.Remove((TItem) InnerList[index]);
        }

        /// <summary>
        /// Returns the first index occurring of a specified item within the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual int IndexOf(TItem item)
        {
            return this.InnerList.IndexOf(item);
        }

        /// <summary>
        /// Returns the first index occurring of specified <paramref name="item"/> within
        /// the collection after a given <paramref name="startIndex"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public virtual int IndexOf(TItem item, Int32 startIndex)
        {
            return this.InnerList.IndexOf(item, startIndex);
        }

        /// <summary>
        /// Returns the first index occurring of specified <paramref name="item"/> within
        /// a range in the collection, beginning at a given <paramref name="startIndex"/> and continuing
        /// over a specified number <paramref name="count"/> of elements.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public virtual int IndexOf(TItem item, Int32 startIndex, Int32 count)
        {
            return this.InnerList.IndexOf(item, startIndex, count);
        }

        /// <summary>
        /// Enumerates the items as <typeparamref name="TItem"/>.
        /// </summary>
        public new IEnumerator<TItem> GetEnumerator()
        {
            foreach (TItem item in this.InnerList)
                yield return item;
        }

        /// <summary>
        /// Removes the first occurrence of a specific <paramref name="item"/> from the collection.
        /// </summary>
        /// <param name="item"></param>
        public virtual void Remove(TItem item)
        {
            // The link is cleared even when the item is not in the list.
            item.Container = null;
            this.InnerList.Remove(item);
        }

        #region IDisposable members
        /// <summary>
        /// Disposes of the ContainerCollectionBase.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.InnerList.Clear();
            }
        }

        /// <summary>
        /// Disposes of the ContainerCollectionBase.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
