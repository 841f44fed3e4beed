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
    public abstract class PersistableObjectCollectionBase<TParent, TItem> :
        CollectionBase, IPersistableList, IDisposable
        where TParent : PersistableContainerObject
        where TItem : PersistableObject
    {
        #region Fields

        private TParent _parent;
        private bool _isDisposed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistableObjectCollectionBase&lt;TParent, TItem&gt;"/> class.
        /// </summary>
        /// <param name="parent">Type of the parent container object, subclass of PersistableObject.</param>
        protected PersistableObjectCollectionBase(TParent parent)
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
        /// Searches the collection for an item by the specified name.
        /// </summary>
        /// <param name="name">Search for this object name.</param>
        /// <returns>True if found, otherwise false.</returns>
        public virtual bool Contains ( string name )
        {
            return ( this.GetItemIndexByName( name ) > -1 );
        }

        /// <summary>
        /// Inserts a new item at the specified index.
        /// </summary>
        /// <param name="index">Index where the item will be inserted.</param>
        /// <param name="item">The item to insert.</param>
        /// <exception cref="System.InvalidOperationException">Thrown <see cref="PersistableContainerObject.ValidateOperation(object, ContainerOperation, ContainedObjectType)"/> returns false.</exception>
        public virtual void Insert ( int index, TItem item )
        {
            // One ItemChangeEventArgs instance is shared by the adding and added notifications and
            // is disposed when the block exits, so handlers must not keep it.
            using ( ItemChangeEventArgs args = new ItemChangeEventArgs( item, this.Parent ) )
            {
                // The item is bound to the parent before OnItemAdding runs, so handlers and any
                // validation see it already pointing at its new container; if OnItemAdding throws,
                // the list is unchanged but the item's Container has already been set.
                item.Container = this.Parent;
                this.Parent.OnItemAdding( args );
                // Insert follows the ArrayList rule: index may equal Count to append, anything
                // outside 0..Count throws after the adding notification has already fired.
                InnerList.Insert( index, item );
                this.Parent.OnItemAdded( args );
            }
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
                // A null or empty name yields null instead of throwing, unlike an unknown name,
                // which throws KeyNotFoundException.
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

            set
            {
                int itemIndex = this.GetItemIndexByName( name );
                if ( itemIndex == -1 )
                {
                    throw new KeyNotFoundException( string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.ErrorItemNotFoundInCollection, name ) );
                }

                // Assigning by name goes through the index setter, so the old item is removed and
                // the new one inserted at the same position with full remove and add
                // notifications.
                this[ itemIndex ] = value;
            }
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item">An object to add to the end of the collection.</param>
        /// <returns>The index at which the value has been added.</returns>
        ///  <exception cref="System.InvalidOperationException">Thrown if <see cref="PersistableContainerObject.ValidateOperation(object, ContainerOperation, ContainedObjectType)"/> returns false.</exception>
        public virtual int Add( TItem item )
        {
            using( ItemChangeEventArgs args = new ItemChangeEventArgs( item, this.Parent ) )
            {
                // Same order as Insert: the container is assigned first, then OnItemAdding, the
                // list change, and OnItemAdded.
                item.Container = this.Parent;
                this.Parent.OnItemAdding( args );
                int result = InnerList.Add( item );
                this.Parent.OnItemAdded( args );

                return result;
            }
        }

        /// <summary>
        /// Performs additional custom processes when clearing the contents of the CollectionBase instance.
        /// </summary>
        protected override void OnClear()
        {
            // Clear the collection from the end
            for (int i = this.Count - 1; i >= 0; i-- )
                this.RemoveAt( i );

            base.OnClear();
        }

        /// <summary>
        /// Finds an item based on its index in the collection.
        /// </summary>
        /// <param name="index">Index of the item in the collection.</param>
        /// <returns>Found item. Exception is thrown if index is out of bounds.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">0 is less than index.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">index is equal to or greater than System.Collections.CollectionBase.Count.</exception>
        public virtual TItem this[ int index ]
        {
            get
            {
                return ((TItem)InnerList[ index ]);
            }

            set
            {
                // The setter is a remove followed by an insert, so the old item loses its
                // container and the parent sees a removal and an addition. Example: setting index
                // 2 of five items removes it, leaving four, then inserts the new value back at
                // index 2.
                this.Remove( this[index] );
                this.Insert( index, value );
            }
        }

        /// <summary>
        /// Removes the element at the specified index of the list.
        /// </summary>
        /// <param name="index">The index of the element to remove.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">index is less than zero.-or-index is equal to or greater than System.Collections.CollectionBase.Count.</exception>
        public virtual void RemoveAt ( int index )
        {
            // Routing through Remove keeps the parent notifications and the Container reset that a
            // plain InnerList.RemoveAt would skip.
            this.Remove( (TItem)InnerList[ index ] );
        }

        /// <summary>
        /// Searches for the item in the collection and returns a zero-based index of the first occurrence within the entire collection.
        /// </summary>
        /// <param name="item">Item to seacrh.</param>
        /// <returns>Index of the item.</returns>
        public virtual int IndexOf( TItem item )
        {
            return InnerList.IndexOf( item );
        }

        /// <summary>
        /// Searches for the item in the collection and returns a zero-based index of the first occurrence within the range of elements in the collection that starts at the specified index.
        /// </summary>
        /// <param name="item">Item to seacrh.</param>
        /// <param name="startIndex">Starting index of the range.</param>
        /// <returns>Index of the item.</returns>
        public virtual int IndexOf( TItem item, int startIndex )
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
        public virtual int IndexOf( TItem item, int startIndex, int count )
        {
            return InnerList.IndexOf( item, startIndex, count );
        }

        /// <summary>
        /// Removes the item from the collection.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        /// <exception cref="System.InvalidOperationException">Thrown if <see cref="PersistableContainerObject.ValidateOperation(object, ContainerOperation, ContainedObjectType)"/> returns false.</exception>
        public virtual void Remove ( TItem item )
        {
            using ( ItemChangeEventArgs args = new ItemChangeEventArgs( item, this.Parent ) )
            {
                // OnItemRemoving runs while the item is still attached, so a handler that throws
                // leaves both the list and the item's Container untouched.
                this.Parent.OnItemRemoving( args );
                item.Container = null;
                // ArrayList.Remove drops only the first occurrence and does nothing if the item is
                // absent; the notifications still fire in that case.
                InnerList.Remove( item );
                this.Parent.OnItemRemoved( args );
            }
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
        /// Removes the first occurrence of a specific object.
        /// </summary>
        /// <param name="item">The object to remove.</param>
        void IPersistableList.Remove(object item)
        {
            this.Remove((TItem)item);
        }

        /// <summary>
        /// Searches for the specified object and returns the index of the first occurrence within the entire collection.
        /// </summary>
        /// <param name="item">The item to locate.</param>
        /// <returns>The index of value if found in the collection; otherwise, -1.</returns>
        int IPersistableList.IndexOf(object item)
        {
            // Named items are looked up by name, so a different instance with the same name counts
            // as a match; other items are looked up by reference or equality.
            if( item is INamedObject )
                return this.GetItemIndexByName( ( (INamedObject) item ).Name);

            return this.IndexOf( (TItem) item );
        }

        /// <summary>
        /// Determines whether an element is in the collection.
        /// </summary>
        /// <param name="itemName">The name of the item to locate in the collection.</param>
        /// <returns>The index of the item if found; otherwise, -1.</returns>
        int IPersistableList.Contains(string itemName)
        {
            // Despite the name, this returns an index, with -1 meaning not found.
            return this.GetItemIndexByName(itemName);
        }

        /// <summary>
        /// Inserts an element into the list at a specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which the item should be inserted.</param>
        /// <param name="item">The item.</param>
        void IPersistableList.Insert(int index, object item)
        {
            this.Insert(index, (TItem)item);
        }

        /// <summary>
        /// Creates not public instance of the specified type.
        /// </summary>
        /// <param name="typeName">The name of the type.</param>
        /// <returns>The instance of the created object, otherwise, null.</returns>
        protected virtual PersistableObject CreateNonPublicInstance(string typeName)
        {
            // The base returns null; derived collections override this to build types that cannot
            // be created publicly.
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

        /// <summary>
        /// Sorts the elements in the entire collection using the System.IComparable generic interface implemented by each element of the collection.
        /// </summary>
        public void Sort()
        {
            // Sorting rearranges InnerList directly, so no add or remove notifications are raised
            // and items keep their Container.
            InnerList.Sort();
        }

        /// <summary>
        /// Sorts the elements in the entire collection using the specified comparer.
        /// </summary>
        /// <param name="comparer">The System.Collections.Generic.IComparer implementation to use when comparing elements.</param>
        public void Sort(IComparer comparer)
        {
            InnerList.Sort(comparer);
        }

        /// <summary>
        /// Sorts the elements in a range of elements in a collection using the specified comparer.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range to sort.</param>
        /// <param name="count">The length of the range to sort.</param>
        /// <param name="comparer"> The System.Collections.Generic.IComparer implementation to use when comparing elements</param>
        public void Sort(int index, int count, IComparer comparer)
        {
            InnerList.Sort(index, count, comparer);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this <see cref="PersistableObjectCollectionBase&lt;TParent, TItem&gt;"/> instance.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls are ignored once the first one has completed.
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
        /// <exception cref="System.NullReferenceException">Possibly parente object is null.</exception>
        protected virtual void Dispose(bool disposing)
        {
            if( disposing && !this._isDisposed )
            {
                // Walking backwards lets Remove shrink the list without skipping entries; each
                // item is detached through the parent's remove notifications before it is
                // disposed.
                for( int i = InnerList.Count - 1; i >= 0; i-- )
                {
                    TItem item = this[ i ];
                    if( item != null )
                    {
                        this.Remove( item );
                        item.Dispose();
                    }
                }
                // Clears any null entries left behind, since those are skipped by the loop.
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
