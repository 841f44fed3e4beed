using System.ComponentModel;
using SourceCode.Framework.Serialization;

namespace SourceCode.Framework.Design
{
	/// <summary>
	/// Class that handles undo event for a property
	/// </summary>
	internal class PropertyChangeUndoEvent : UndoEvent
	{
		#region Private member variable
		private PropertyDescriptor _memberDescriptor;
		private SerializationStore _before;
		private SerializationStore _after;
		private bool _isRedo;
		private string _referenceName;
		private UndoEngine _engine;
		private PersistableObject _item;
		private bool _isClosed;
		#endregion
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="engine"></param>
		/// <param name="item"></param>
		/// <param name="member"></param>
		public PropertyChangeUndoEvent(UndoEngine engine, PersistableObject item, MemberDescriptor member)
		{
			_memberDescriptor = member as PropertyDescriptor;
			// The before snapshot is taken when the event is built, so it must be built before the
			// property changes.
			_before = Serialize(engine, item, member);
			if (engine.ReferenceService != null)
			{
				_referenceName = engine.ReferenceService.GetName(item);
			}

			_item = item;
			_engine = engine;
			// Starts true so the first Undo restores the before state.
			_isRedo = true;
		}
		#endregion
		#region Properties
		/// <summary>
		/// The before state snapshot.
		/// </summary>
		public SerializationStore Before
		{
			get
			{
				return _before;
			}
		}

		/// <summary>
		/// The after state snapshot.
		/// </summary>
		public SerializationStore After
		{
			get
			{
				return _after;
			}
		}

		/// <summary>
		/// Indicates whether the next call to performRedo will undo the operation.
		/// </summary>
		public bool IsRedo
		{
			get
			{
				return _isRedo;
			}
		}

		/// <summary>
		/// The reference name of the item being changed.  Note that we only support
		/// property change on top-level items because child items may have new objects
		/// created for them.
		/// </summary>
		public string ReferenceName
		{
			get
			{
				return _referenceName;
			}
		}

		/// <summary>
		/// Item
		/// </summary>
		public PersistableObject Item
		{
			get
			{
				return _item;
			}

			internal set
			{
				_item = value;
			}
		}


		/// <summary>
		/// The property descriptor for the item being changed.
		/// </summary>
		public PropertyDescriptor MemberDescriptor
		{
			get
			{
				return _memberDescriptor;
			}
		}
		/// <summary>
		/// If this undo event IsEmpty return true, otherwise return false.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				return _after == null || _after.IsEmpty;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Methods for closing he event
		/// </summary>
		public override void Close()
		{
			if (!_isClosed)
			{
				// The flag is set first because serializing here can call Close again, and the
				// second call must do nothing.
				_isClosed = true; // set this first, as we call this method again during serializddion!
				_after = Serialize(_engine, _item, MemberDescriptor);

				// release the item (while the engine still references us)
				_item = null;

				// check the before state and the after state... If they are the same
				// then this really isn't a real property changed event.  Get rid of it.
				if (_before.CompareTo(_after))
				{
					_before.DisposeItems();
					_before = null;

					if (_after != null)
					{
						_after.DisposeItems();
						_after = null;
					}
				}
			}
		}

		/// <summary>
		/// Serialize
		/// </summary>
		/// <param name="engine"></param>
		/// <param name="item"></param>
		/// <param name="member"></param>
		/// <returns></returns>
		private SerializationStore Serialize(UndoEngine engine, PersistableObject item, MemberDescriptor member)
		{
			using (SerializationStore store = (SerializationStore) engine.SerializationService.CreateStore())
			{
				engine.SerializationService.SerializeMemberAbsolute(store, item, member);
				return store;
			}
		}

		/// <summary>
		/// Performs the undo operation.  If this undo event is ever closed,
		/// all redone events will be tossed out, so the redo will always call undo
		/// and vice versa.
		/// </summary>
		public override void Undo()
		{
			// Undo and redo alternate: a true flag restores before, a false one restores after.
			_engine.SerializationService.Deserialize(_isRedo ? _before : _after);
			_isRedo = !_isRedo;
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"> True if we are doing actual cleanup, false if this object is being finalized </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_before != null)
				{
					_before.DisposeItems();
				}
				if (_after != null)
				{
					_after.DisposeItems();
				}
			}

			_memberDescriptor = null;
			_before = null;
			_after = null;
			_engine = null;
			_item = null;
		}

		/// <summary>
		/// Gets estimated byte size of undo event.  This is used to look for memory leaks
		/// and limit the amount of memory a designer can consume.
		/// </summary>
		/// <returns>
		/// An estimation of the bytes allocated by this item. This includes the objects referenced by this instance, but including the transitive reference of those objects.
		/// </returns>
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
			PropertyChangeUndoEvent ee = e as PropertyChangeUndoEvent;
			if (ee != null)
			{
				// The result of this store comparison is ignored; equality rests only on reference
				// name, item and descriptor.
				if (ee._before != null && _before != null)
				{
					ee._before.CompareTo(_before);
				}
				return ee._referenceName == _referenceName
					&& ee._item == _item
					&& ee._memberDescriptor == _memberDescriptor;
			}
			return false;
		}
		#endregion
	}
}
