namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;
    using System.Collections;

    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

    #endregion Using Directives

    /// <summary>
    /// Defines a collection of <see cref="DesignerObject"/> objects.
    /// </summary>
    public abstract class DesignerCollection : CollectionBase, IDisposable
    {
        /// <summary>
        /// Owner passed to the constructor; every item added or inserted gets it as its parent, and
        /// Dispose clears it.
        /// </summary>
        IDesignerObject _parent;
        bool _isDisposed;

        internal DesignerCollection(IDesignerObject parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Raised before the item enters the list, so a handler that throws stops the add.
        /// </summary>
        internal event EventHandler<CollectionEventArgs>
            ItemAdding;

        internal event EventHandler<CollectionEventArgs>
            ItemInserting;

        internal event EventHandler<CollectionEventArgs>
            ItemRemoving;

        /// <summary>
        /// Raises the <see cref="ItemAdding"/> event.
        /// </summary>
        /// <param name="e">A <see cref="CollectionEventArgs"/> object that contains the event data.</param>
        protected void OnItemAdding(CollectionEventArgs e)
        {
            // The null check lets the collection run with no subscribers.
            if(ItemAdding != null)
                ItemAdding(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ItemInserting"/> event.
        /// </summary>
        /// <param name="e">A <see cref="CollectionEventArgs"/> object that contains the event data.</param>
        protected void OnItemInserting(CollectionEventArgs e)
        {
            if (ItemInserting != null)
                ItemInserting(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ItemRemoving"/> event.
        /// </summary>
        /// <param name="e">A <see cref="CollectionEventArgs"/> object that contains the event data.</param>
        protected void OnItemRemoving(CollectionEventArgs e)
        {
            if (ItemRemoving != null)
                ItemRemoving(this, e);
        }

        #region Properties

        /// <summary>
        /// Gets the parent of the collection.
        /// </summary>
        /// <value>The parent of the collection.</value>
        protected IDesignerObject Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets or sets a <see cref="DesignerObject"/> object at the specified index.
        /// </summary>
        public DesignerObject this[int index]
        {
            // An element that is not a DesignerObject comes back as null rather than throwing.
            get { return List[index] as DesignerObject; }

            set
            {
                // Assigning to a slot that holds null does nothing, and this setter skips the
                // parent, duplicate and event checks that Add makes.
                if (List[index] != null)
                    List[index] = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="DesignerObject"/> object from the collection.
        /// </summary>
        protected DesignerObject this[DesignerObject item]
        {
            // Finds the stored element equal to the given one, not the same reference. For named
            // objects Equals compares names, so a new object named "A" finds the stored "A".
            get
            {
                if (item == null)
                    return null;

                // A linear scan, so lookups cost O(n) in the collection size.
                foreach (DesignerObject d in List)
                    if (d.Equals(item))
                        return d;

                return null;
            }

            set
            {
                if (item == null)
                    return;

                if (value == null)
                    return;

                // The stored element equal to item is replaced by value without any validation.
                if (this[item] != null)
                    List[IndexOf(item)] = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds a new <see cref="DesignerObject"/> object to the collection.
        /// </summary>
        protected int Add(DesignerObject item)
        {
            // The order matters: the null check runs first because ItemNotExists calls Contains,
            // which would ignore a null.
            ValidateArgument("IsNotNull", "item", item);
            ValidateArgument("ItemNotExists", "item", item);

            // The parent is set before the event and before the item is stored, so handlers
            // already see the new parent. If a handler throws, the item keeps that parent but is
            // not in the list.
            item.SetParent(_parent);

            // The index in the event is the position the item will take: with 3 items already
            // stored it is 3.
            CollectionEventArgs e = new CollectionEventArgs(item, List.Count);
            OnItemAdding(e);

            return List.Add(item);
        }

        /// <summary>
        /// Adds a new <see cref="DesignerObject"/> object at a specified index of the collection.
        /// </summary>
        protected void Insert(int index, DesignerObject item)
        {
            ValidateArgument("IsNotNull", "item", item);
            // The index may equal Count, which appends, so with 3 items 0 to 3 are accepted.
            ValidateArgument("ValidIndex", "index", index);
            ValidateArgument("ItemNotExists", "item", item);

            item.SetParent(_parent);

            CollectionEventArgs e = new CollectionEventArgs(item, index);
            OnItemInserting(e);

            // The parent and the event come before the list changes, as in Add.
            List.Insert(index, item);
        }

        /// <summary>
        /// Checks whether a <see cref="DesignerObject"/> object already exists in the collection.
        /// </summary>
        protected bool Contains(DesignerObject item)
        {
            // Membership is by Equals, so any equal object counts as contained, not only the same
            // instance.
            if (this[item] == null)
                return false;

            return true;
        }

        /// <summary>
        /// Gets the index of the specified <see cref="DesignerObject"/> object.
        /// </summary>
        protected int IndexOf(DesignerObject item)
        {
            if (this[item] == null)
                return -1;

            // The position of the stored equal element, looked up by reference, so it also works
            // when the argument is an equal copy.
            return List.IndexOf(this[item]);
        }

        /// <summary>
        /// Removes the specified <see cref="DesignerObject"/> object.
        /// </summary>
        protected void Remove(DesignerObject item)
        {
            ValidateArgument("IsNotNull", "item", item);
            ValidateArgument("ItemExists", "item", item);
            item = this[item];
            // CanRemove checks that editing is supported and that there are no dependencies.
            // Either failure throws before anything changes.
            ValidateArgument("CanRemove", "item", item);

            // This event carries the parent, not an index, so Index stays -1.
            CollectionEventArgs e = new CollectionEventArgs(item, _parent);
            OnItemRemoving(e);

            // The parent is cleared before the item leaves the list, and only after the event has
            // fired.
            item.ResetParent();
            List.Remove(item);
        }

        #endregion Methods

        #region Helpers

        /// <summary>
        /// Validates the specified input.
        /// </summary>
        /// <param name="key">The validation key.</param>
        /// <param name="name">The name of the validated argument.</param>
        /// <param name="value">The value of the validated argument.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>            
        protected virtual void ValidateArgument(string key, string name, object value)
        {
            // Ordinal-style key matching. A key that no branch recognises passes silently with no
            // check.
            if (key.CompareTo("IsNotNull") == 0)
            {
                // For strings, an empty value counts as missing and throws ArgumentNullException
                // just as null does.
                if (value is string)
                {
                    if (string.IsNullOrEmpty(value as string))
                        throw new ArgumentNullException(name);
                }
                else if (value == null)
                    throw new ArgumentNullException(name);
            }
            else if (key.CompareTo("ItemNotExists") == 0)
            {
                if (Contains(value as DesignerObject))
                    throw new ArgumentException("This item already exists in the collection.", name);
            }
            else if (key.CompareTo("ItemExists") == 0)
            {
                if (!Contains(value as DesignerObject))
                    throw new ArgumentException("This item does not exist in the collection.", name);
            }
            else if (key.CompareTo("CanRemove") == 0)
            {
                // A null or non-DesignerObject value would throw NullReferenceException here, so
                // callers check IsNotNull first.
                if (!(value as DesignerObject).SupportEditing())
                    throw new ArgumentException("The item cannot be deleted. The item type is not supported for editing.", name);

                if ((value as DesignerObject).HasDependencies())
                    throw new ArgumentException("The item cannot be removed. The item has dependencies.", name);
            }
            else if (key.CompareTo("ValidIndex") == 0)
            {
                // The upper bound is inclusive of Count because Insert may append.
                if (((int)value) > List.Count || ((int)value) < 0)
                    throw new ArgumentOutOfRangeException(name);
            }
        }

        #endregion Helpers

        #region Destructor

        /// <summary>
        /// Destructor.
        /// </summary>
        ~DesignerCollection()
        {
            // On finalization only the list and the handlers are released; the child items are not
            // disposed.
            Dispose(false);
            _isDisposed = true;
        }

        #endregion Destructor

        #region IDisposable

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls are ignored.
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Children are disposed only on an explicit Dispose, because during finalization
                // they may already have been finalized.
                foreach (object o in this)
                    if (o is IDisposable)
                        ((IDisposable)o).Dispose();
            }

            // Clear goes through CollectionBase and does not raise ItemRemoving or reset the
            // children's parents.
            Clear();

            ItemAdding      = null;
            ItemInserting   = null;
            ItemRemoving    = null;
            _parent         = null;
        }

        /// <summary>
        /// Gets whether the object has been disposed of.
        /// </summary>
        /// <value>True if the object has been disposed of.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion IDisposable
    }
}
