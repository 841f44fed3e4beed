namespace SourceCode.Framework
{
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Microsoft.Win32;
	using System.Security.Cryptography;
	using SourceCode.Framework.Collections;

	/// <summary>
	/// Base class for containers that hold PersistableObjects
	/// </summary>
	public abstract class PersistableContainerObject : PersistableObject, IContainer
	{

		/// <summary>
		/// An item is being added to a container.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> ItemAdding;	

		/// <summary>
		/// An item has been added to a container.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> ItemAdded;

		/// <summary>
		/// An item is being removed from a container.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> ItemRemoving;

		/// <summary>
		/// An item has been removed from a container.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> ItemRemoved;

		/// <summary>
		/// Occurs an any item in the hierarchy is being added (including this instance).
		/// This event occurs for sub-items when their parents add items.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> AnyItemAdding;

		/// <summary>
		/// Occurs an any item in the hierarchy was has been added (including this instance).
		/// This event occurs for sub-items when their parents add items.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> AnyItemAdded;

		/// <summary>
		/// Occurs an any item in the hierarchy is being removed (including this instance).
		/// This event occurs for sub-items when their parents add items.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> AnyItemRemoving;

		/// <summary>
		/// Occurs an any item in the hierarchy was has been removed (including this instance).
		/// This event occurs for sub-items when their parents add items.
		/// </summary>
		public event EventHandler<ItemChangeEventArgs> AnyItemRemoved;

		/// <summary>
		/// Occurs when the property of any item within this instance has changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AnyItemPropertyChanged;

		/// <summary>
		/// Occurs when the property of any item within this instance is changing.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AnyItemPropertyChanging;

		/// <summary>
		/// Created lazily and always stays empty, because IContainer.Add and Remove throw.
		/// </summary>
		private ComponentCollection _components;

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistableContainerObject"/> class.
		/// </summary>
		public PersistableContainerObject()
			: base()
		{
			
		}

        /// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}


		#region OnAnyItemEvents

        /// <summary>
        /// Called when any item is modified.
        /// </summary>
        /// <param name="e"><see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected internal virtual void OnAnyItemPropertyChanging(PropertyChangedEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			// While events are disabled, the notification stops here and does not reach the
			// ancestors.
			if (IsEventsEnabled)
			{
				if (AnyItemPropertyChanging != null)
                {
                    AnyItemPropertyChanging(this, e);
                }

				// Walks up the tree, so each ancestor raises its own AnyItemPropertyChanging with
				// the same arguments.
				if (Container != null)
                {
                    Container.OnAnyItemPropertyChanging(e);
                }
            }
		}

		/// <summary>
		/// Called when the property of any item within this instance is changed.
		/// </summary>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected internal virtual void OnAnyItemPropertyChanged(PropertyChangedEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			// Marks the object modified even when events are disabled, so changes made quietly are
			// still tracked as unsaved.
			this.Modify();
			if (IsEventsEnabled)
			{
				if (AnyItemPropertyChanged != null)
                {
                    AnyItemPropertyChanged(this, e);
                }

				if (Container != null)
                {
                    Container.OnAnyItemPropertyChanged(e);
                }
			}
		}

		/// <summary>
		/// Gets the ordered list of children (all of which should be sited).
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual ComponentCollection SitedChildren
		{
			// Subclasses that keep an ordered child list must override this; the base returns
			// null, not an empty collection.
			get { return null; }
		}

		

		/// <summary>
		/// Called when any item is deleted.
		/// </summary>
		/// <param name="e"><see cref="ItemChangeEventArgs"/> that contains the event data.</param>
		protected internal virtual void OnAnyItemRemoving(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			if (IsEventsEnabled)
			{
				if (AnyItemRemoving != null)
                {
                    AnyItemRemoving(this, e);
                }

				if (Container != null)
                {
                    Container.OnAnyItemRemoving(e);
                }
			}
		}

		/// <summary>
		/// Called when any item is deleted.
		/// </summary>
		/// <param name="e"><see cref="ItemChangeEventArgs"/> that contains the event data.</param>
		protected internal virtual void OnAnyItemRemoved(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			// The modified mark goes up to each ancestor only while events are enabled, because
			// this call sits outside the check but the recursion sits inside it.
			Modify();

			if (IsEventsEnabled)
			{
				if (AnyItemRemoved != null)
                {
                    AnyItemRemoved(this, e);
                }

				if (Container != null)
                {
                    Container.OnAnyItemRemoved(e);
                }
			}
		}

		/// <summary>
		/// Called when any item has been added.
		/// </summary>
		/// <param name="e"><see cref="ItemChangeEventArgs"/> that contains the event data.</param>
		protected internal virtual void OnAnyItemAdded(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			Modify();

			if (IsEventsEnabled)
			{
				if (AnyItemAdded != null)
                {
                    AnyItemAdded(this, e);
                }

				if (Container != null)
                {
                    Container.OnAnyItemAdded(e);
                }
			}
		}

		/// <summary>
		/// Called when any item is being added.
		/// </summary>
		/// <param name="e"><see cref="ItemChangeEventArgs"/> that contains the event data.</param>
		protected internal virtual void OnAnyItemAdding(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			if (IsEventsEnabled)
			{
				if (AnyItemAdding != null)
                {
                    AnyItemAdding(this, e);
                }

				if (Container != null)
                {
                    Container.OnAnyItemAdding(e);
                }
			}
		}
		#endregion OnAnyItemEvents

		#region OnItemEvents

        /// <summary>
        /// Raises <see cref="ItemAdding" /> event.
        /// </summary>
        /// <param name="e"><see cref="ItemChangeEventArgs" /> that contains the event data.</param>
        protected internal virtual void OnItemAdding(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			if (IsEventsEnabled)
			{
                // Unlike OnItemAdded, the modified mark here is skipped when events are disabled.
                Modify();

                if (ItemAdding != null)
                {
                    ItemAdding(this, e);
                }

				OnAnyItemAdding(e);
			}

			//We still need to add the item event if events are disabled.
			if (e.Item != null && _items != null)
            {
                // The item is registered by Guid whatever the event state, so FindChild and
                // Validate see it. An entry that already uses the same Guid is overwritten.
                _items[e.Item.Guid] = e.Item;
            }
		}

        /// <summary>
        /// Raises <see cref="ItemAdded" /> event.
        /// </summary>
        /// <param name="e"><see cref="ItemChangeEventArgs" /> that contains the event data.</param>
        protected internal virtual void OnItemAdded(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			// Modify and then SetModified(true) below: SetModified also marks every ancestor, even
			// when events are disabled.
			Modify();

			if (IsEventsEnabled)
			{
				if (ItemAdded != null)
                {
                    ItemAdded(this, e);
                }

				OnAnyItemAdded(e);
			}

            //We still want to mark that the container is modified, event if invisible to the rest.
            SetModified(true);
        }

		/// <summary>
		/// Raises <see cref="ItemRemoving" /> event.
		/// </summary>
		/// <param name="e"><see cref="ItemChangeEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnItemRemoving(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			if (IsEventsEnabled)
			{
				if (ItemRemoving != null)
                {
                    ItemRemoving(this, e);
                }

				OnAnyItemRemoving(e);
			}
			// If events are disabled, we still want to remove items out.
			if (e.Item != null && _items.ContainsKey(e.Item.Guid))
            {
                _items.Remove(e.Item.Guid);
            }
		}

	    /// <summary>
	    /// Raises <see cref="PersistableObject.PropertyChanged" /> event.
	    /// </summary>
	    /// <param name="e"><see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
	    protected internal override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			if (IsEventsEnabled)
			{
				// The object's own handlers run first, and then the hierarchy is notified, so a
				// handler on this object sees the change before its ancestors do.
				base.OnPropertyChanged(e);
				this.OnAnyItemPropertyChanged(e);
			}
		}

		/// <summary>
		/// Raises <see cref="PersistableObject.PropertyChanging" /> event.
		/// </summary>
		/// <param name="e"><see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
		protected internal override void OnPropertyChanging(PropertyChangedEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			if (IsEventsEnabled)
			{
				base.OnPropertyChanging(e);
				this.OnAnyItemPropertyChanging(e);
			}
		}

        /// <summary>
        /// Raises <see cref="ItemRemoved" /> event.
        /// </summary>
        /// <param name="e"><see cref="ItemChangeEventArgs" /> that contains the event data.</param>
        protected internal virtual void OnItemRemoved(ItemChangeEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			// Only marks this object; the ancestors are marked through OnAnyItemRemoved, and only
			// while events are enabled.
			Modify();

			if (IsEventsEnabled)
			{
				if (ItemRemoved != null)
                {
                    ItemRemoved(this, e);
                }

				OnAnyItemRemoved(e);
			}
		}

		#endregion

		#region IContainer Members

		/// <summary>
		/// The name is ignored, and the call ends in the NotSupportedException below.
		/// </summary>
		void IContainer.Add(IComponent component, string name)
		{
			((IContainer)this).Add(component);
		}

		void IContainer.Add(IComponent component)
		{
			// Children are attached through OnItemAdding and property setters, never through
			// IContainer.
			throw new NotSupportedException();
		}

		ComponentCollection IContainer.Components
		{
			get {
				if (this._components == null) {
					_components = new ComponentCollection(new IComponent[0]);
				}

				return _components;

			}
		}

		void IContainer.Remove(IComponent component)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
