using System;
using System.ComponentModel.Design;
using SourceCode.Framework.Serialization;

namespace SourceCode.Framework.Design
{
	/// <summary>
	/// Used by undo engine when items are dynamically added or removed.
	/// </summary>
	internal class AddRemoveUndoEvent : UndoEvent
	{
		#region Members
		internal SerializationStore _store;
		private bool _isRemove;
		private String _containerName;
		private PersistableObject _item;
		private PersistableContainerObject _itemContainer;
		private UndoEngine _engine;
		private bool _isClosed;
		#endregion

		#region Constrcutor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="engine"></param>
		/// <param name="item"></param>
		/// <param name="isAdding"></param>
		public AddRemoveUndoEvent(UndoEngine engine, PersistableObject item, bool isAdding)
		{
			// The flag records the action that Undo must reverse, and Undo flips it each time so
			// the same event serves as redo.
			_isRemove = !isAdding;
			_engine = engine;
			_item = item;
			// Without a reference service the container name stays null, and Undo will then work
			// on the root component.
			if (engine.ReferenceService != null)
			{
				_itemContainer = item.Container;
				_containerName = engine.ReferenceService.GetName(_itemContainer);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Indicates whether the item was serialized because it is being removed.
		/// </summary>
		internal bool IsRemove
		{
			get
			{
				return _isRemove;
			}
		}

		/// <summary>
		/// The name of the container that houses the item, or empty
		/// if item was a top-level container in a document.
		/// </summary>
		internal String ContainerName
		{
			get
			{
				return _containerName;
			}
		}

		/// <summary>
		/// The store containing the serialized data.
		/// </summary>
		internal SerializationStore Store
		{
			get
			{
				return _store;
			}
		}

		/// <summary>
		/// The item being undone or redone.
		/// </summary>
		internal PersistableObject Item
		{
			get
			{
				return _item;
			}

			set
			{
				_item = value;
			}
		}
		#endregion
		#region Methods

		/// <summary>
		/// Closes this undo event and throws away all data.  
		/// Once an event is closed, it cannot be undone or redone.
		/// </summary>
		public override void Close()
		{
			if (!_isClosed)
			{
				// The item is serialized only on the first Close, when the event is committed;
				// later calls do nothing.
				_store = Serialize(_engine, _item);
				_item = null; // release the item (while the engine still references us)
				_itemContainer = null;
				_isClosed = true;
			}
		}

		/// <summary>
		/// Determines whether or not the undo event contains serialized data.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				if (_store == null) return true;
				return _store.IsEmpty;
			}
		}

		/// <summary>
		/// Serializes the given item and its extensions and returns it to the
		/// caller.
		/// </summary>
		/// <param name="engine"> The engine used to do our serialization. </param>
		/// <param name="item"> The item to serialize. </param>
		/// <returns> A serialization store with the serialized data. </returns>
		private SerializationStore Serialize(UndoEngine engine, PersistableObject item)
		{
			// The store is returned from inside the using block, so it is disposed before the
			// caller gets it and must still be readable after disposal.
			using (SerializationStore store = (SerializationStore)engine.SerializationService.CreateStore())
			{
				engine.SerializationService.Serialize(store, item);
				return store;
			}
		}

		/// <summary>
		/// Performs an an undo.  An undo that removes the item will now cause it to be
		/// added and vice versa.
		/// </summary>
		public override void Undo()
		{
			IDesignerHost host = ((IServiceProvider)_engine).GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host == null)
			{
				throw new MissingServiceException(typeof(IDesignerHost));
			}

			PersistableContainerObject root = host.RootComponent as PersistableContainerObject;
			if (root != null && _containerName != null)
			{
				// The container name must be a GUID string; the container is searched for by that
				// GUID under the root.
				root = root.FindChild(new Guid(_containerName), true) as PersistableContainerObject;
			}

			// When the container is no longer in the document, Undo does nothing and leaves the
			// flag unchanged.
			if (root == null)
			{
				return;
			}

			if (_isRemove)
			{
				// Reversing a removal restores the serialized item into its container.
				_engine.SerializationService.DeserializeTo(_store, root);
			}
			else
			{
				// Reversing an add finds each serialized object by its GUID name and removes it
				// from the list that holds it.
				foreach (PersistableObject obj in _store.Deserialize())
				{
					string itemName = String.Empty;
					// Get the reference object serialized into the store
					// in order to find the name
					if (_engine.ReferenceService != null)
					{
						itemName = _engine.ReferenceService.GetName(obj);
					}
					// find child;
					PersistableObject foundObject = root.FindChild(new Guid(itemName), true);
					IPersistableList containedList = null;
					
					// find parent that contains it
					if (foundObject != null && foundObject.ContainedList is IPersistableList)
					{
						containedList = (IPersistableList)foundObject.ContainedList;
					}

					if (containedList != null)
					{
						containedList.Remove(foundObject);
					}
				}
			}
			_isRemove = !_isRemove;
		}

		/// <summary>
		/// Closes this undo event and throws away all data.  
		/// Once an event is closed, it cannot be undone or redone.
		/// </summary>
		/// <param name="disposing"> True if we are doing actual cleanup, false if this object is being finalized </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_store != null)
				{
					_store.DisposeItems();
				}
			}

			_store = null;
			_item = null;
			_engine = null;
			_itemContainer = null;
		}

		/// <summary>
		/// Gets estimated byte size of undo event.  This is used to look for memory leaks
		/// and limit the amount of memory a designer can consume.
		/// </summary>
		/// <returns> An estimation of the bytes allocated by this item. This includes the objects referenced by this instance, but including the transitive reference of those objects. </returns>
		public override int GetByteSize()
		{
			return 0;
		}

		/// <summary>
		/// Determines whether this item contains the same data as the given object.
		/// </summary>
		/// <param name="e"> The event to compare to. </param>
		protected override bool CompareTo(UndoEvent e)
		{
			AddRemoveUndoEvent ee = e as AddRemoveUndoEvent;
			if (ee != null)
			{
				// Events are equal only when container, item and container reference match and
				// both stores are null or compare equal.
				if (ee._containerName == this._containerName
					&& ee._item == this._item
					&& ee._itemContainer == this._itemContainer)
				{
					// if both are null
					if (this._store == null && ee._store == null)
					{
						return true; // 2 null objects
					}
					else if (this._store != null)
					{
						return this._store.CompareTo(ee._store);
					}
				}
			}
			return false;

		}
		#endregion

	}
}
