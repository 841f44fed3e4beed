using System;
using System.Collections;

using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="ExecutableItem"/> objects.
	/// </summary>
	/// <remarks>An <see cref="ExecutableItemCollection"/> always belongs to a parent <see cref="ExecutionLayer"/>
	/// and not to a <see cref="Process"/> directly.</remarks>
	public class ExecutableItemCollection : CollectionBase, IPersistableList, IEnumerable
	{
		private ExecutionLayer _layer;
		private bool _isDisposed;

		internal ExecutableItemCollection(ExecutionLayer layer)
		{
			_layer = layer;
		}

		/// <summary>
		/// Gets the parent <see cref="ExecutionLayer"/> of the collection.
		/// </summary>
		public ExecutionLayer Layer => _layer;

		/// <summary>
		/// Adds an <see cref="ExecutableItem"/> to the collection.
		/// </summary>
		/// <param name="item">The item to add to the collection.</param>
		/// <remarks>The name of the item being added must be unique. Otherwise, a <see cref="DuplicateNameException"/>
		/// exception is thrown and the <paramref name="item"/> is not added.</remarks>
		public void Add(ExecutableItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// Duplicates are detected by Guid, not by name, though the error reports a duplicate
			// name.
			if (Contains(item.Guid))
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			// Items that already belong to an execution layer are cloned, keeping their parent.
			if (item.ExecutionLayer != null)
			{
				// An item already in a layer is cloned so the original stays in its layer; the
				// clone keeps the same parent.
				K2Object parent = item.Parent;
				item = item.Clone(true);
				item.Parent = parent;
			}

			using (ItemChangeEventArgs e = new ItemChangeEventArgs(item, this.Layer))
			{
				// The layer is assigned before the Adding event so handlers see the item in its
				// new layer.
				item.ExecutionLayer = this.Layer;
				this.Layer.RaiseOnItemAdding(e);
				InnerList.Add(item);
				this.Layer.RaiseOnItemAdded(e);
			}
		}

		/// <summary>
		/// Inserts the specified <see cref="ExecutableItem"/> at the specified location.
		/// </summary>
		/// <param name="index">The index to insert the object at.</param>
		/// <param name="item">The item to insert into the collection.</param>
		/// <remarks>The name of the item being added must be unique. Otherwise, a <see cref="DuplicateNameException"/>
		/// exception is thrown and the <paramref name="item"/> is not added.</remarks>
		private void Insert(int index, ExecutableItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (Contains(item.Guid))
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			// Items that already belong to an execution layer are cloned, keeping their parent.
			if (item.ExecutionLayer != null)
			{
				K2Object parent = item.Parent;
				item = item.Clone(true);
				item.Parent = parent;
			}

			using (ItemChangeEventArgs e = new ItemChangeEventArgs(item, this.Layer))
			{
				item.ExecutionLayer = this.Layer;
				this.Layer.RaiseOnItemAdding(e);
				InnerList.Insert(index, item);
				this.Layer.RaiseOnItemAdded(e);
			}
		}

		/// <summary>
		/// Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">The item to remove from the collection.</param>
		public void Remove(ExecutableItem item)
		{
			// Items are matched by Guid, so an equal-Guid copy can remove the stored instance; an
			// absent item is ignored.
			if (Contains(item))
			{
				using (ItemChangeEventArgs e = new ItemChangeEventArgs(item, this.Layer))
				{
					this.Layer.RaiseOnItemRemoving(e);
					// The layer is cleared before removal and after the Removing event, so
					// handlers still see the old layer.
					item.ExecutionLayer = null;
					InnerList.Remove(this[item.Guid]);
					this.Layer.RaiseOnItemRemoved(e);
				}
			}
		}

		/// <summary>
		/// Determines whether an item with the specified <see cref="PersistableObject.Guid"/> is
		/// in this collection.
		/// </summary>
		/// <param name="executableItemGuid">The <see cref="PersistableObject.Guid"/> of the executable item to check for.</param>
		/// <returns><c>true</c> if an item with the specified guid exists, otherwise <c>false</c>.</returns>
		public bool Contains(Guid executableItemGuid)
		{
			// A linear scan by Guid, so Contains and IndexOf take time proportional to the item
			// count.
			return this[executableItemGuid] != null;
		}

		/// <summary>
		/// Determines whether the specified item is in this collection.
		/// </summary>
		/// <param name="item">The item to check for.</param>
		/// <returns><c>true</c> if the specified item exists, otherwise <c>false</c>.</returns>
		public bool Contains(ExecutableItem item)
		{
			if (item == null)
				return false;

			return Contains(item.Guid);
		}

		/// <summary>
		/// Returns the zero-based index of the specified item or -1 if the object is not found.
		/// </summary>
		/// <param name="item">The item to find in the collection.</param>
		/// <returns>The zero-based index of the item, or -1 if not found.</returns>
		public int IndexOf(ExecutableItem item)
		{
			if (Contains(item))
				return InnerList.IndexOf(this[item.Guid]);

			return -1;
		}

		/// <summary>
		/// Gets an <see cref="ExecutableItem"/> at the specified index.
		/// </summary>
		/// <param name="index">The index location of the object.</param>
		/// <returns>The <see cref="ExecutableItem"/> located at the specified index.</returns>
		public new ExecutableItem this[int index] => (ExecutableItem)InnerList[index];

		/// <summary>
		/// Gets an item in the collection with the specified <see cref="Guid"/>.
		/// </summary>
		/// <param name="executableItemGuid">The GUID of the <see cref="ExecutableItem"/> to locate.</param>
		/// <returns>The <see cref="ExecutableItem"/> with the specified <see cref="Guid"/> value.</returns>
		internal ExecutableItem this[Guid executableItemGuid]
		{
			get
			{
				foreach (ExecutableItem item in InnerList)
					if (item.Guid.Equals(executableItemGuid))
						return item;

				return null;
			}
		}

		/// <summary>
		/// Gets an item in the collection whose <see cref="Extender"/> has the same GUID as the specified extender.
		/// </summary>
		/// <param name="extender">The extender to match to an instance in the collection.</param>
		/// <returns>An executable item in the collection whose extender has the same guid value as the parameter.</returns>
		public ExecutableItem this[Extender extender]
		{
			get
			{
				if (extender != null)
					foreach (ExecutableItem item in InnerList)
						if (item.Extender.Guid.Equals(extender.Guid))
							return item;

				return null;
			}
		}

		#region IPersistableList Members

		void IPersistableList.Remove(object item)
		{
			Remove((ExecutableItem)item);
		}

		void IPersistableList.Add(object item)
		{
			Add((ExecutableItem)item);
		}

		int IPersistableList.IndexOf(object item)
		{
			return IndexOf((ExecutableItem)item);
		}

		int IPersistableList.Contains(string itemName)
		{
			// Name lookup is not supported, so this always reports not found.
			return -1;
		}

		void IPersistableList.Insert(int index, object item)
		{
			Insert(index, (ExecutableItem)item);
		}

		void IPersistableList.Clear()
		{
			// Removes from the end so indexes stay valid, raising the removal events for each
			// item.
			for (int i = InnerList.Count - 1; i >= 0; i--)
				Remove((ExecutableItem)InnerList[i]);
		}

		/// <summary>
		/// Create a task with a unique type name. 
		/// </summary>
		/// <param name="typeName">Name of the task type to create.</param>
		/// <returns>Null if type name is unkown, otherwise returns an instance of the task object.</returns>
		protected virtual PersistableObject CreateNonPublicInstance(string typeName)
		{
			// Returns null by default; subclasses override to build items that users cannot
			// create.
			return null;
		}

		/// <summary>
		/// Create an executable item with a unique type name. 
		/// </summary>
		/// <param name="typeName">Name of the executable item type to create.</param>
		/// <returns>Null if type name is unkown, otherwise returns an instance of the executable item.</returns>
		PersistableObject IPersistableList.CreateNonPublicInstance(string typeName)
		{
			return CreateNonPublicInstance(typeName);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		~ExecutableItemCollection()
		{
			// The finalizer passes false, so items are not touched and only the layer link is
			// cleared.
			Dispose(false);
			_isDisposed = true;
		}

		#region Disposal Members

		/// <summary>
		/// Disposes the current instance of <see cref="ExecutableItemCollection"/>.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;
			Dispose(true);
			// Finalization is suppressed because managed cleanup has already run.
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Disposes the current instance of <see cref="ExecutableItemCollection"/>.
		/// </summary>
		/// <param name="disposing">Determines if managed resources are disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				for (int i = this.Count - 1; i >= 0; i--)
				{
					ExecutableItem item = this[i];
					this.Remove(item);
					// Only items still contained by this layer are disposed; items owned by
					// another container are just removed.
					if (item != null && item.Container == _layer)
						item.Dispose();
				}
				InnerList.Clear();
			}
			this._layer = null;
		}

		public bool IsDisposed => _isDisposed;

		#endregion
	}
}
