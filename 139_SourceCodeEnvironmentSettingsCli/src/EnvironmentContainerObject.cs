/*
 * Lets an environment object own other environment objects and announce changes among them.
 * Collections call the four On hooks around each add and remove. Each hook raises the matching
 * event on this object and then calls the same hook on this object's own Container, so a change
 * bubbles up through every enclosing container. Disabling events on a node stops both its handlers
 * and any bubbling from that node upward.
 */
namespace SourceCode.EnvironmentSettings.Client
{
	using System;
	using System.ComponentModel;
	using System.Runtime.Serialization;

	/// <summary>
	/// Base class for EnvironmentSettings classes
	/// </summary>
	[Serializable]
	public abstract class EnvironmentContainerObject : EnvironmentObject, IContainer
	{
		public EnvironmentContainerObject()
		{ }

		protected EnvironmentContainerObject(SerializationInfo si, StreamingContext context)
			: base(si, context)
		{ }

		#region Events

		public event EventHandler<ItemChangeEventArgs> AnyItemAdding;
		public event EventHandler<ItemChangeEventArgs> AnyItemAdded;
		public event EventHandler<ItemChangeEventArgs> AnyItemRemoving;
		public event EventHandler<ItemChangeEventArgs> AnyItemRemoved; 

		#endregion

		protected internal virtual ComponentCollection SitedChildren
		{
			get { return null; }
		}

		protected override void Dispose(bool disposing)
		{
			// The first dispose still gets past this check, since the public Dispose sets the flag
			// only after calling this method; later calls return at once.
			if (IsDisposed)
			{
				return;
			}
			// Dropping the handler lists releases subscribers before the base clears Container.
			AnyItemAdding = null;
			AnyItemAdded = null;
			AnyItemRemoving = null;
			AnyItemRemoved = null;
			base.Dispose(disposing);
		}

		protected internal virtual void OnAnyItemRemoving(ItemChangeEventArgs e)
		{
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

		protected internal virtual void OnAnyItemRemoved(ItemChangeEventArgs e)
		{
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

		protected internal virtual void OnAnyItemAdded(ItemChangeEventArgs e)
		{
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

		protected internal virtual void OnAnyItemAdding(ItemChangeEventArgs e)
		{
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

		#region IContainer Members

		ComponentCollection IContainer.Components
		{
			get
			{
				if (_components == null)
				{
					// Created lazily as an empty collection; nothing in this class adds to it.
					_components = new ComponentCollection(new IComponent[] { });
				}
				return _components;
			}
		}

		/// <summary>
		/// Ignores the name and delegates to Add, which throws NotSupportedException.
		/// </summary>
		void IContainer.Add(IComponent component, string name)
		{
			((IContainer)this).Add(component);
		}

		void IContainer.Add(IComponent component)
		{
			throw new NotSupportedException();
		}

		void IContainer.Remove(IComponent component)
		{
			throw new NotSupportedException();
		}
		#endregion
		private ComponentCollection _components;

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
