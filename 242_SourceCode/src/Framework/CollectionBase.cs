using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Framework
{

    /// <summary>
    /// Base implementation for a list of persistable objects.
    /// </summary>
    /// <typeparam name="TParent"></typeparam>
    /// <typeparam name="TItem"></typeparam>
    public abstract class CollectionBase<TParent, TItem> : System.Collections.CollectionBase, IPersistableList
        where TParent : PersistableContainerObject
    {
        // private fields
        private TParent _parent;
        /// <summary>
        /// Guards Dispose so the teardown loop runs at most once.
        /// </summary>
        bool _isDisposed;

        /// <summary>
        /// Gets the index of the item by its name.
        /// </summary>
        /// <param name="name">The name of the item.</param>
        /// <returns>a name index</returns>
        protected abstract int GetItemIndexByName(string name);

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionBase&lt;TParent, TItem&gt;"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        protected CollectionBase(TParent parent)
        {
            _parent = parent;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>The parent.</value>
        protected internal TParent Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }
        #endregion

        #region Collection<TParent, TItem>
        /// <summary>
        /// Determines whether the specified item is in the list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified item contains item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(TItem item)
        {
            return InnerList.Contains(item);
        }

        /// <summary>
        /// Inserts the specified item at the specified position.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, TItem item)
        {
            InnerList.Insert(index, item);
        }

        /// <summary>
        /// Gets or sets the <see cref="TItem"/> with the specified key.
        /// </summary>
        /// <value></value>
        public virtual TItem this[string name]
        {
            // A null or empty name returns the default value instead of throwing; an unknown
            // non-empty name throws KeyNotFoundException.
            get
            {
                if(String.IsNullOrEmpty(name))
                {
                    return default(TItem);
                }

                int index = GetItemIndexByName(name);
                if(index == -1)
                {
                    throw new KeyNotFoundException();
                }

                return this[index];
            }
            set
            {
                // The setter does not special-case an empty name; it relies on GetItemIndexByName
                // returning -1 to throw.
                int index = GetItemIndexByName(name);
                if(index == -1)
                {
                    throw new KeyNotFoundException();
                }

                this[index] = value;
            }
        }

        /// <summary>
        /// Adds item to the collection.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>the index of the item</returns>
        public virtual int Add(TItem item)
        {
            return InnerList.Add(item);
        }

        /// <summary>
        /// Gets or sets the <see cref="Tx:System.Collections.Generic.IList`1"/> at the specified index.
        /// </summary>
        public virtual TItem this[int index]
        {
            get { return (TItem)InnerList[index]; }
            // Replacing removes the old item and inserts the new one at the same index, so Remove
            // overrides in derived classes see the replacement.
            set
            {
                Remove(this[index]);
                Insert(index, value);
            }
        }
        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            // Routed through Remove rather than InnerList.RemoveAt so overrides of Remove also
            // apply to index-based removal.
            Remove((TItem)InnerList[index]);
        }

        /// <summary>
        /// Returns the index of the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>the index of the item</returns>
        public int IndexOf(TItem item)
        {
            return InnerList.IndexOf(item);
        }

        /// <summary>
        /// Returns the index of the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="startIndex">The start index.</param>
        /// <returns>the index of the item</returns>
        public int IndexOf(TItem item, int startIndex)
        {
            return InnerList.IndexOf(item, startIndex);
        }

        /// <summary>
        /// Returns the index of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="count">The count.</param>
        /// <returns>the index of the item</returns>
        public int IndexOf(TItem item, int startIndex, int count)
        {
            return InnerList.IndexOf(item, startIndex, count);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual void Remove(TItem item)
        {
            InnerList.Remove(item);
        }

        #endregion

        void IPersistableList.Add(object item)
        {
            Add((TItem)item);
        }

        void IPersistableList.Remove(object item)
        {
            Remove((TItem)item);
        }

        /// <summary>
        /// Returns the index of the named item, or -1 when absent, rather than a boolean.
        /// </summary>
        int IPersistableList.Contains(string itemName)
        {
            return GetItemIndexByName(itemName);
        }

        /// <summary>
        /// handler for constructing items.
        /// </summary>
        /// <param name="typeName">The type name.</param>
        /// <returns></returns>
        protected virtual PersistableObject CreateNonPublicInstance(string typeName) { return null; }

        PersistableObject IPersistableList.CreateNonPublicInstance(string typeName)
        {
            return this.CreateNonPublicInstance(typeName);
        }
        int IPersistableList.IndexOf(object item)
        {
            return IndexOf((TItem)item);
        }

        void IPersistableList.Insert(int index, object item)
        {
            Insert(index, (TItem)item);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the instance and releases all resources.
        /// </summary>
        public void Dispose()
        {
            if(_isDisposed) 
                return;

            Dispose(true);
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }


        protected virtual void Dispose(bool disposing)
        {
            if(disposing == true)
            {
                // Iterates backwards because each Remove shrinks the list; going forward would
                // skip items.
                for(int i = InnerList.Count - 1; i >= 0; --i)
                {
                    TItem item = this[i];
                    if(item == null) continue;

                    Remove(item);

                    if(item is PersistableObject)
                    {
                        PersistableObject pitem = item as PersistableObject;
                        // Only items still owned by this collection's parent are disposed, so
                        // items that were moved to another container survive.
                        if(pitem.Container == _parent)
                        {
                            pitem.Dispose();
                        }                            
                    }
                }
            }

            // Dropping the parent reference breaks the parent-child cycle after teardown.
            _parent = default(TParent);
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
