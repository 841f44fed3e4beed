namespace SourceCode.Framework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A collection for Persistable Objects.
    /// </summary>
    /// <typeparam name="TParent">Type of the container, subclass of PersistableObject.</typeparam>
    /// <typeparam name="TItem">Subclass of PersistableObject.</typeparam>
    public abstract class ReadOnlyPersistableObjectCollectionBase<TParent, TItem> :
        ReadOnlyCollectionBase, IList, ICollection, IEnumerable, IPersistableList, IDisposable
        where TParent : PersistableContainerObject
        where TItem : PersistableObject
    {
        #region Fields

        private TParent _parent;
        private bool _isDisposed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyPersistableObjectCollectionBase&lt;TParent, TItem&gt;"/> class.
        /// </summary>
        /// <param name="parent">Type of the parent container object, subclass of PersistableObject.</param>
        protected ReadOnlyPersistableObjectCollectionBase( TParent parent )
        {
            _parent = parent;
        }

        #endregion

        #region Public Properties

        protected internal TParent Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the index of the item with the specified name, or -1 if not found.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <returns>Index of the item, otherwise -1.</returns>
        protected abstract int GetItemIndexByName(string name);

        /// <summary>
        /// Searches the collection for the item.
        /// </summary>
        /// <param name="item">Search for this item.</param>
        /// <returns>True if found.</returns>
        public virtual bool Contains ( TItem item )
        {
            return InnerList.Contains( item );
        }

        /// <summary>
        /// Finds an item based on its unique name.
        /// </summary>
        /// <param name="name">Unique item name.</param>
        /// <returns>Found item. Exception is thrown if item was not found.</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Specified 'name' cannot be found.</exception>
        public virtual TItem this [string name]
        {
            get
            {
                if ( string.IsNullOrEmpty( name ) )
                    return null;

                int itemIndex = this.GetItemIndexByName( name );
                if ( itemIndex == -1 )
                {
                    throw new KeyNotFoundException( string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.ErrorItemNotFoundInCollection, name ) );
                }

                return this[ itemIndex ];
            }
        }

        /// <summary>
        /// Adds an item to the end of the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <returns>The index at which the item has been added.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown <see cref="PersistableContainerObject.ValidateOperation(object, ContainerOperation, ContainedObjectType)"/> returns false.</exception>
        /// <exception cref="System.InvalidOperationException">Object is (can be assigned to) already contains in another container. Please detach object from the old container.</exception>
        protected virtual int Add( TItem item )
        {
            // Add and Insert are protected, so only derived classes and IPersistableList callers
            // can change this otherwise read-only collection; the order of steps matches the
            // writable base.
            using ( ItemChangeEventArgs args = new ItemChangeEventArgs( item, this.Parent ) )
            {
                item.Container = this.Parent;
                this.Parent.OnItemAdding( args );
                int result = InnerList.Add( item );
                this.Parent.OnItemAdded( args );

                return result;
            }
        }

        /// <summary>
        /// Inserts a new item at the specified index.
        /// </summary>
        /// <param name="index">Index where the item will be inserted.</param>
        /// <param name="item">The item to insert.</param>
        /// <exception cref="System.InvalidOperationException">Thrown <see cref="PersistableContainerObject.ValidateOperation(object, ContainerOperation, ContainedObjectType)"/> returns false.</exception>
        protected virtual void Insert ( int index, TItem item )
        {
            using ( ItemChangeEventArgs args = new ItemChangeEventArgs( item, this.Parent ) )
            {
                item.Container = this.Parent;
                this.Parent.OnItemAdding( args );
                InnerList.Insert( index, item );
                this.Parent.OnItemAdded( args );
            }
        }

        /// <summary>
        /// Finds an item based on its index in the collection.
        /// </summary>
        /// <param name="index">Index of the item in the collection.</param>
        /// <returns>Found item. Exception is thrown if index is out of bounds.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">0 is less than index.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">index is equal to or greater than System.Collections.CollectionBase.Count.</exception>
        public virtual TItem this [ int index ]
        {
            get
            {
                return ( ( TItem ) InnerList [index] );
            }
        }

        /// <summary>
        /// Removes the element at the specified index of the list.
        /// </summary>
        /// <param name="index">The index of the element to remove.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">index is less than zero.-or-index is equal to or greater than System.Collections.CollectionBase.Count.</exception>
        protected virtual void RemoveAt ( int index )
        {
            this.Remove( ( TItem ) InnerList [index] );
        }

        /// <summary>
        /// Searches for the item in the collection and returns a zero-based index of the first occurrence within the entire collection.
        /// </summary>
        /// <param name="item">Item to seacrh.</param>
        /// <returns>Index of the item.</returns>
        public virtual int IndexOf ( TItem item )
        {
            return InnerList.IndexOf( item );
        }

        /// <summary>
        /// Searches for the item in the collection and returns a zero-based index of the first occurrence within the range of elements in the collection that starts at the specified index.
        /// </summary>
        /// <param name="item">Item to seacrh.</param>
        /// <param name="startIndex">Starting index of the range.</param>
        /// <returns>Index of the item.</returns>
        public virtual int IndexOf ( TItem item, int startIndex )
        {
            return InnerList.IndexOf( item, startIndex );
        }

        /// <summary>
        /// Searches for the item in the collection and returns a zero-based index of the first occurrence within the range of elements in the collection.
        /// </summary>
        /// <param name="item">Item to seacrh.</param>
        /// <param name="startIndex">Starting index of the range.</param>
        /// <param name="count">Number of elements in the range.</param>
        /// <returns>Index of the item.</returns>
        public virtual int IndexOf ( TItem item, int startIndex, int count )
        {
            return InnerList.IndexOf( item, startIndex, count );
        }

        /// <summary>
        /// Removes the item from the collection.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        /// <exception cref="System.InvalidOperationException">Thrown if <see cref="PersistableContainerObject.ValidateOperation(object, ContainerOperation, ContainedObjectType)"/> returns false.</exception>
        protected virtual void Remove ( TItem item )
        {
            using ( ItemChangeEventArgs args = new ItemChangeEventArgs( item, this.Parent ) )
            {
                // The removing notification fires while the item is still attached; its Container
                // is cleared before it leaves the list.
                this.Parent.OnItemRemoving( args );
                item.Container = null;
                InnerList.Remove( item );
                this.Parent.OnItemRemoved( args );
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the Collection.
        /// </summary>
        /// <param name="item">The object to remove.</param>
        void IPersistableList.Remove(object item)
        {
            this.Remove((TItem)item);
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        void IPersistableList.Add( object item )
        {
            this.Add( (TItem) item );
        }

        /// <summary>
        /// Clears all items from the collection.
        /// </summary>
        void IPersistableList.Clear()
        {
            // This clear touches InnerList only, so no remove notifications fire and items keep
            // their Container.
            InnerList.Clear();
        }

        /// <summary>
        /// Searches for the specified object and returns the index of the first occurrence within the entire collection.
        /// </summary>
        /// <param name="item">The item to locate.</param>
        /// <returns>The index of value if found in the collection; otherwise, -1.</returns>
        int IPersistableList.IndexOf(object item)
        {
            // Named items match by name, so another instance with the same name returns the index
            // of the stored one.
            if( item is INamedObject )
                return this.GetItemIndexByName( ( (INamedObject) item ).Name);

            return this.IndexOf( (TItem) item );
        }

        /// <summary>
        /// Inserts an element into the collection at a specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which the item should be inserted.</param>
        /// <param name="item">The item.</param>
        void IPersistableList.Insert(int index, object item)
        {
            this.Insert(index, (TItem)item);
        }

        /// <summary>
        /// Determines whether an element is in the collection.
        /// </summary>
        /// <param name="itemName">The name of the item to locate in the collection.</param>
        /// <returns>The index of the item if found; otherwise, -1.</returns>
        int IPersistableList.Contains(string itemName)
        {
            return this.GetItemIndexByName(itemName);
        }

        /// <summary>
        /// Creates not public instance of the specified type.
        /// </summary>
        /// <param name="typeName">The name of the type.</param>
        /// <returns>The instance of the created object, otherwise, null.</returns>
        protected virtual PersistableObject CreateNonPublicInstance(string typeName)
        {
            return null;
        }

        /// <summary>
        /// Creates not public instance of the specified type.
        /// </summary>
        /// <param name="typeName">The name of the type.</param>
        /// <returns>The instance of the created object, otherwise, null.</returns>
        PersistableObject IPersistableList.CreateNonPublicInstance(string typeName)
        {
            return this.CreateNonPublicInstance(typeName);
        }

        #endregion

        #region IList Members

        int System.Collections.IList.Add(object value)
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        void System.Collections.IList.Clear()
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        bool System.Collections.IList.Contains(object value)
        {
            // A value of another type becomes null through the as cast, so Contains returns false
            // and IndexOf returns -1 instead of throwing.
            return this.Contains( value as TItem);
        }

        int System.Collections.IList.IndexOf(object value)
        {
            return this.IndexOf( value as TItem );
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        /// <summary>
        /// Reported as fixed size and read-only through IList, which matches every IList mutator
        /// throwing below.
        /// </summary>
        bool System.Collections.IList.IsFixedSize
        {
            get { return true; }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get { return true; }
        }

        void System.Collections.IList.Remove(object value)
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        void System.Collections.IList.RemoveAt(int index)
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        object System.Collections.IList.this [int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new Exception( "The method or operation is not implemented." );
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this <see cref="ReadOnlyPersistableObjectCollectionBase&lt;TParent, TItem&gt;"/> instance.
        /// </summary>
        public void Dispose()
        {
            if( this._isDisposed )
                return;

            this.Dispose( true );
            GC.SuppressFinalize( this );

            this._isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        /// <exception cref="System.NullReferenceException">Possibly parente object or collection's item is null.</exception>
        protected virtual void Dispose(bool disposing)
        {
            if( disposing && !this._isDisposed )
            {
                for( int i = this.Count - 1; i >= 0; i-- )
                {
                    TItem item = this [i];
                    // Remove sets the item's Container to null, so ownership is checked
                    // before it.
                    bool ownedByParent = item != null && item.Container == this._parent;
                    this.Remove( item );

                    // This dispose only runs when the item belonged to the parent before Remove.
                    if (ownedByParent)
                        item.Dispose();
                }
                InnerList.Clear();
            }

            //Regardless what value is specified for disposing set the parent to null
            this._parent = null;
        }

        /// <summary>
        /// <c>true</c> if in a disposed state; otherwise <c>false</c>.
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion
    }
}
