/*
 * Base type for environment objects. Each carries a Guid, sync state and audit fields, a link to
 * the one container that owns it, an events switch and IComponent disposal. The Container setter
 * lets an object belong to at most one container at a time, which the collections rely on when
 * adding and removing. TimeCompare sets SyncStatus from offline add and remove lists and a server
 * timestamp. GetObjectData and the serialization constructor write and read the same keys.
 */
namespace SourceCode.EnvironmentSettings.Client
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Runtime.Serialization;

	/// <summary>
	/// Base class for EnvironmentSettings classes
	/// </summary>
	[Serializable]
	public abstract class EnvironmentObject : IComponent, ICloneable, IEnvironmentMetadata, ISerializable
	{
		SyncStatusTypes _syncStatus;
		SyncConflictActions _conflictAction;
		DateTime _createTime;
		DateTime _modifyTime;
		DateTime _syncTime;
		DateTime _dateLastUsed;

		Guid _guid;
		ISite _site;
		private EnvironmentContainerObject _container;
		private string _createdBy;
		private string _modifiedBy;
		private string _ownerFullName;
		bool _eventsEnabled;
		bool _isDisposed;
		EventHandler _disposed;

		protected abstract IEnumerable ContainedList
		{
			get;
		}

		protected EnvironmentObject()
		{
			_container = null;
			_isDisposed = false;
			_eventsEnabled = true;
			// A new object gets a fresh Guid and the current time for create, sync and last-used;
			// ModifyTime keeps its default.
			_guid = Guid.NewGuid();
			_createTime = DateTime.Now;
			_syncTime = DateTime.Now;
			_dateLastUsed = DateTime.Now;
			_syncStatus = SyncStatusTypes.Synchronized;
			_conflictAction = SyncConflictActions.NullOp;
		}

		protected EnvironmentObject(SerializationInfo si, StreamingContext context)
		{
			// Enum values are stored by name and parsed case-insensitively; a missing key or a
			// malformed Guid string throws during deserialization.
			_syncStatus = (SyncStatusTypes)Enum.Parse(typeof(SyncStatusTypes), si.GetString("SyncStatus"), true);
			_conflictAction = (SyncConflictActions)Enum.Parse(typeof(SyncConflictActions), si.GetString("ConflictAction"), true);
			_createTime = si.GetDateTime("CreateTime");
			_modifyTime = si.GetDateTime("ModifyTime");
			_syncTime = si.GetDateTime("SyncTime");
			_dateLastUsed = si.GetDateTime("DateLastUsed");
			_createdBy = si.GetString("CreatedBy");
			_modifiedBy = si.GetString("ModifiedBy");
			_ownerFullName = si.GetString("OwnerFullName");
			_guid = new Guid(si.GetString("Guid"));
		}

		/// <summary>
		/// The finalizer calls Dispose(false), which at this level only clears Container.
		/// </summary>
		~EnvironmentObject()
		{
			Dispose(false);
		}

		protected bool IsEventsEnabled
		{
			get { return _eventsEnabled; }
		}

		protected bool IsDisposed
		{
			get { return _isDisposed; }
		}

		protected internal EnvironmentContainerObject Container
		{
			get
			{
				return _container;
			}
			set
			{
				// Setting null always succeeds, as does setting the same container again.
				// Assigning a different container while one is set throws
				// InvalidOperationException, so an item must be removed before joining another
				// collection.
				if (_container != null && value != null && !Object.ReferenceEquals(_container, value))
				{
					throw new InvalidOperationException(Properties.Resources.ErrorItemAlreadyExistInAnotherCollection);
				}
				_container = value;
			}
		}

		public void EnableEvents()
		{
			_eventsEnabled = true;
		}

		public void DisableEvents()
		{
			_eventsEnabled = false;
		}

		public SyncStatusTypes SyncStatus
		{
			get
			{
				return _syncStatus;
			}
			set
			{
				_syncStatus = value;
			}
		}

		public SyncConflictActions ConflictAction
		{
			get
			{
				return _conflictAction;
			}
			set
			{
				_conflictAction = value;
			}
		}

		public DateTime CreateTime
		{
			get
			{
				return _createTime;
			}
			set
			{
				_createTime = value;
			}
		}

		public DateTime ModifyTime
		{
			get
			{
				return _modifyTime;
			}
			set
			{
				_modifyTime = value;
			}
		}

		public DateTime SyncTime
		{
			get
			{
				return _syncTime;
			}
			set
			{
				_syncTime = value;
			}
		}

		public DateTime DateLastUsed
		{
			get
			{
				return _dateLastUsed;
			}
			set
			{
				_dateLastUsed = value;
			}
		}

		public string CreatedBy
		{
			get
			{
				return _createdBy;
			}
			set
			{
				_createdBy = value;
			}
		}

		public string ModifiedBy
		{
			get
			{
				return _modifiedBy;
			}
			set
			{
				_modifiedBy = value;
			}
		}

		public string OwnerFullName
		{
			get
			{
				return _ownerFullName;
			}
			set
			{
				_ownerFullName = value;
			}
		}

		public Guid Guid
		{
			get
			{
				return _guid;
			}
			set
			{
				_guid = value;
			}
		}

		public void TimeCompare(TimeStampItem timeStampItem, EnvironmentContainerList<EnvironmentContainerObject> itemsAddedOffline, EnvironmentContainerList<EnvironmentContainerObject> itemsRemovedOffline)
		{
			// Checks run in a fixed priority: a removed-offline match wins over an added-offline
			// match, then an uninitialized timestamp gives ServerItemDeleted, and only then are
			// the times compared. Example: a server timestamp of 10:05 against a SyncTime of 10:00
			// gives ServerItemNewer, and 09:55 gives LocalItemNewer.
			foreach (EnvironmentContainerObject item in itemsRemovedOffline)
			{
				if (item.Guid.Equals(this.Guid))
				{
					this.SyncStatus = SyncStatusTypes.LocalItemDeleted;
					return;
				}
			}

			foreach (EnvironmentContainerObject item in itemsAddedOffline)
			{
				if (item.Guid.Equals(this.Guid))
				{
					this.SyncStatus = SyncStatusTypes.LocalItemAdded;
					return;
				}
			}

			if (!timeStampItem.Initialized)
			{
				this.SyncStatus = SyncStatusTypes.ServerItemDeleted;
				return;
			}
			
			if (timeStampItem.TimeStamp.CompareTo(SyncTime) < 0)
			{
				this.SyncStatus = SyncStatusTypes.LocalItemNewer;
				return;
			}
			
			if (timeStampItem.TimeStamp.CompareTo(SyncTime) > 0)
			{
				this.SyncStatus = SyncStatusTypes.ServerItemNewer;
				return;
			}
			
			if (timeStampItem.TimeStamp.CompareTo(SyncTime).Equals(0))
			{
				this.SyncStatus = SyncStatusTypes.Synchronized;
			}
		}

		event EventHandler IComponent.Disposed
		{
			add
			{
				_disposed += value;
			}
			remove
			{
				_disposed -= value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ISite Site
		{
			get
			{
				return _site;
			}
			set
			{
				_site = value;
			}
		}

		#region ICloneable

		object ICloneable.Clone()
		{
			return this.Clone<EnvironmentObject>();
		}

		public virtual T Clone<T>()
			where T: EnvironmentObject
		{
			// The clone is a new instance of the runtime type built through its parameterless
			// constructor, so that type needs one. Here only a fresh Guid and the events switch
			// are set, and the as cast yields null if the runtime type is not T.
			EnvironmentObject result = Activator.CreateInstance(this.GetType()) as EnvironmentObject;
			result._guid = Guid.NewGuid();
			result._eventsEnabled = this.IsEventsEnabled;
			return result as T;
		}

		#endregion

		#region IDisposable members
		protected virtual void Dispose(bool disposing)
		{
			// Only the container link is cleared here; containers override this to drop their
			// event handlers too.
			_container = null;
		}

		public void Dispose()
		{
			// Events are off while Dispose(true) runs. The saved setting is restored only on the
			// first call, which alone raises Disposed and suppresses finalization.
			bool blnEventsEnabled = _eventsEnabled;
			_eventsEnabled = false;
			Dispose(true);
			if (_isDisposed)
			{
				return;
			}
			_isDisposed = true;
			if (_disposed != null)
			{
				_disposed(this, EventArgs.Empty);
			}
			_disposed = null;
			GC.SuppressFinalize(this);
			_eventsEnabled = blnEventsEnabled;
		}
		#endregion

		#region Serialization

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Enums are written by name and the Guid as its string form, matching the parsing in
			// the serialization constructor.
			info.AddValue("SyncStatus", _syncStatus.ToString());
			info.AddValue("ConflictAction", _conflictAction.ToString());
			info.AddValue("CreateTime", _createTime);
			info.AddValue("ModifyTime", _modifyTime);
			info.AddValue("SyncTime", _syncTime);
			info.AddValue("DateLastUsed", _dateLastUsed);
			info.AddValue("CreatedBy", _createdBy);
			info.AddValue("ModifiedBy", _modifiedBy);
			info.AddValue("OwnerFullName", _ownerFullName);
			info.AddValue("Guid", _guid.ToString());
		}
		#endregion Serialization
	}
}
