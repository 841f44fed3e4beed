/*
 * Keeps a list of designer objects tied to one owning parent: adding or inserting an item sets the
 * item's parent and raises an event, and removing raises an event and then clears the item's
 * parent. Each mutating method first runs named checks through the virtual ValidateArgument, so
 * subclasses can add their own check keys while every other key falls through to this class.
 * Disposal disposes the items, empties the list and drops the event handlers and the parent.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
	using System;
	using System.Collections.Generic;

    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

    public class DesignerCollection<T> : List<T>, IDesignerCollection, IDisposable where T : IDesignerObject
    {
        private IDesignerObject _parent;
        private bool _isDisposed;

        public DesignerCollection(IDesignerObject parent)
        {
            this._parent = parent;
        }

        #region Events
        public event EventHandler<CollectionEventArgs> ItemAdding;
        public event EventHandler<CollectionEventArgs> ItemInserting;
        public event EventHandler<CollectionEventArgs> ItemRemoving;

        internal void OnItemAdding(CollectionEventArgs e)
        {
            if (ItemAdding != null)
                ItemAdding(this, e);
        }

        internal void OnItemInserting(CollectionEventArgs e)
        {
            if (ItemInserting != null)
                ItemInserting(this, e);
        }

        internal void OnItemRemoving(CollectionEventArgs e)
        {
            if (ItemRemoving != null)
                ItemRemoving(this, e);
        } 
        #endregion

        public IDesignerObject Parent
        {
            get 
            { 
                return _parent; 
            }
        }

        /// <summary>
        /// Add, Insert and Remove hide the List&lt;T&gt; members rather than override them, so the
        /// checks, parent assignment and events run only when the call is made through this type or
        /// a subclass.
        /// </summary>
        public void Add(T item)
        {
            ValidateArgument(ValidateThat.IsNotNull, "item", item);
            ValidateArgument(ValidateThat.ItemNotExists, "item", item);
            
            item.SetParent(_parent);

            // The index given to handlers is the position the item will take: with three items
            // already held it is 3. The event fires before the item is in the list, so handlers
            // still see the old contents.
            CollectionEventArgs args = new CollectionEventArgs(item, base.Count);

            OnItemAdding(args);

            base.Add(item);
        }

        public void Insert(int index, T item) 
		{
            ValidateArgument(ValidateThat.IsNotNull, "item", item);
            ValidateArgument(ValidateThat.ValidIndex, "index", index);
            ValidateArgument(ValidateThat.ItemNotExists, "item", item);
			
            item.SetParent(_parent);

            CollectionEventArgs args = new CollectionEventArgs(item, index);

            OnItemInserting(args);

			base.Insert(index, item);
		}

		public void Remove(T item) 
		{
            ValidateArgument(ValidateThat.IsNotNull, "item", item);
            ValidateArgument(ValidateThat.ItemExists, "item", item);
            ValidateArgument(ValidateThat.CanRemove, "item", item);

            // Handlers run while the item still has its parent and is still in the list; only
            // after that is its parent reset and the item taken out.
            CollectionEventArgs args = new CollectionEventArgs(item, _parent);
            
            OnItemRemoving(args);
            
            item.ResetParent();

			base.Remove(item);
		}

        protected virtual void ValidateArgument(string key, string name, object value)
        {
            // Keys are matched by name, and any key not listed here passes without a check. For
            // strings, IsNotNull also rejects the empty string.
            if (key.CompareTo("IsNotNull") == 0)
            {
                if (value is String)
                {
                    if (String.IsNullOrEmpty((string)value))
                        throw new ArgumentNullException(name);
                }
                else if (value == null)
                {
                    throw new ArgumentNullException(name);
                }

            }
            else if (key.CompareTo("ItemNotExists") == 0)
            {
                if (base.Contains((T)value))
                    throw new ArgumentException("This item already exists in the collection.", name);
            }
            else if (key.CompareTo("ItemExists") == 0)
            {
                if (!base.Contains((T)value))
                    throw new ArgumentException("This item does not exist in the collection.", name);
            }
            else if (key.CompareTo("CanRemove") == 0)
            {
                // The editing check runs first, so an item that both cannot be edited and has
                // dependencies reports the editing message.
                if (!((T)value).SupportEditing())
                    throw new ArgumentException("The item cannot be deleted. The item type is not supported for editing.", name);

                if (((T)value).HasDependencies())
                    throw new ArgumentException("The item cannot be removed. The item has dependencies.", name);
            }
            else if (key.CompareTo("ValidIndex") == 0)
            {
                // An index equal to Count is accepted so Insert can append: with two items, 0 to 2
                // pass and 3 throws.
                if (((int)value) < 0 || ((int)value) > base.Count)
                    throw new ArgumentOutOfRangeException(name);
            }
        }

        /// <summary>
        /// Turns the enum value into its name so that overrides of the string overload see the same
        /// keys.
        /// </summary>
        protected virtual void ValidateArgument(ValidateThat key, string name, object value)
        {
            ValidateArgument(key.ToString(), name, value);
        }

        #region IDisposable Members

        ~DesignerCollection()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Once the flag is set, repeat calls do nothing; the finalizer is suppressed because
            // cleanup has already run.
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Items are disposed only on an explicit Dispose call; from the finalizer the list is
            // just cleared and the references dropped.
            if (disposing)
            {
                foreach (var obj in this)
                {
                    if (obj is IDisposable)
                    {
                        ((IDisposable)obj).Dispose();
                    }
                }
            }

            base.Clear();

            this.ItemAdding = null;
            this.ItemInserting = null;
            this.ItemRemoving = null;

            this._parent = null;
        }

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
