/*
 * Wraps a List<T> so that additions and removals raise cancellable before and after events, record
 * undo units with the shared UndoManager, set each item's parent, and make the owning
 * MVCBaseObject recheck its configuration and report a property change under PropertyName. Add,
 * Insert and the undo and redo handlers all go through the private Add(value, index), and Clear
 * goes through Remove one item at a time, so these paths share one order of events, undo and
 * notification. Serialize and LoadFromXML write and read entries tagged with each item's runtime
 * type. Loading, sorting, Replace and the indexer setter change the list directly and raise
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
	public class EventedList<T> : ISerializableEventedList, IParentedObject, IUndoableObject, IContainerObject, IEnumerable<T>, System.Collections.IEnumerable
	{
		List<T> _list;
		MVCBaseObject _parent;

		string _propertyName;
		/// <summary>
		/// When true, Add silently skips a value whose IUnique Key matches an existing item's key,
		/// ignoring case.
		/// </summary>
		bool _checkUniqueness;

		/// <summary>
		/// Silences only the four add and remove events; Clearing and Cleared still fire.
		/// </summary>
		bool _eventsDisabled;

		public event EventHandler<EventedListEventArgs> Clearing;
		public event EventHandler<EventedListEventArgs> Cleared;
		public event EventHandler<EventedListItemAddedEventArgs<T>> ItemAdding;
		public event EventHandler<EventedListItemAddedEventArgs<T>> ItemAdded;
		public event EventHandler<EventedListItemRemovedEventArgs<T>> ItemRemoving;
		public event EventHandler<EventedListItemRemovedEventArgs<T>> ItemRemoved;

		public EventedList()
		{
			_list = new List<T>();
		}

		public EventedList(MVCBaseObject parent)
		{
			_list = new List<T>();
			_parent = parent;
		}

		public bool CheckUniqueness
		{
			get { return _checkUniqueness; }
			set { _checkUniqueness = value; }
		}

		public string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}

		public MVCBaseObject Parent
		{
			get { return _parent; }
			set
			{
				// Only the first non-null assignment takes effect; SetNewParent is the way to
				// change it afterwards.
				if (_parent == null)
					_parent = value;
			}
		}

		public void Add(T value)
		{
			Add(value, _list.Count);
		}

		public void Insert(int index, T value)
		{
			Add(value, index);
		}

		public int IndexOf(T value)
		{
			return _list.IndexOf(value);
		}

		void Add(T value, int index)
		{
			// Keys are compared case-insensitively, so "Name" and "NAME" collide; the duplicate is
			// dropped before any event fires.
			if (_checkUniqueness && value is IUnique)
				foreach (T tmp in _list)
					if (String.Compare((tmp as IUnique).Key, (value as IUnique).Key, StringComparison.OrdinalIgnoreCase) == 0)
						return;

			EventedListItemAddedEventArgs<T> args = new EventedListItemAddedEventArgs<T>(value, index);

			// A handler can set Cancelled on args to veto the insert; the list is then left
			// untouched.
			if (!_eventsDisabled && null != ItemAdding)
				ItemAdding(this, args);

			if (!args.Cancelled)
			{
				// List.Insert accepts any index from 0 to Count and throws beyond that.
				_list.Insert(index, value);

				if (value is IParentedObject)
					(value as IParentedObject).Parent = Parent;

				// The recorded index lets Undo remove the item and Redo add it again.
				if (Parent != null && UndoManager != null && UndoManager.IsEnabled)
					UndoManager.AddUndoUnit("Undo object added.", Parent, this._propertyName, null, value, index, UndoUnitActions.ListObjectWasAdded);

				if (!_eventsDisabled && null != ItemAdded)
					ItemAdded(this, args);

				if (Parent != null)
				{
					Parent.CheckConfigurationStatus();
					Parent.OnAnyPropertyChanged(Parent, PropertyName, null, null);
				}
			}
		}

		public void Clear()
		{
			EventedListEventArgs args = new EventedListEventArgs();

			if (null != Clearing)
				Clearing(this, args);

			// Works on a copy because Remove changes the list. Items whose removal a handler
			// cancels stay in the list, and Cleared still fires.
			foreach (T item in _list.ToArray())
				Remove(item);

			if (null != Cleared)
				Cleared(this, args);

			if (Parent != null)
				Parent.CheckConfigurationStatus();
		}

		public bool Contains(T value)
		{
			return _list.Contains(value);
		}

		public int Count
		{
			get { return _list.Count; }
		}

		public bool Remove(T value)
		{
			EventedListItemRemovedEventArgs<T> args = new EventedListItemRemovedEventArgs<T>(value);

			if (!_eventsDisabled && null != ItemRemoving)
				ItemRemoving(this, args);

			if (!args.Cancelled)
			{
				// The index is taken before removal; it is -1 when the value is absent.
				int index = _list.IndexOf(value);
				// List.Remove drops only the first equal occurrence.
				bool removed = _list.Remove(value);

				// The undo unit is recorded only when an item was removed.
				if (removed && Parent != null && UndoManager != null && UndoManager.IsEnabled)
					UndoManager.AddUndoUnit("Undo object added.", Parent, this._propertyName, null, value, index, UndoUnitActions.ListObjectWasRemoved);

				if (!_eventsDisabled && removed && null != ItemRemoved)
					ItemRemoved(this, args);

				// The parent is notified even when nothing was found to remove.
				if (Parent != null)
				{
					Parent.CheckConfigurationStatus();
					Parent.OnAnyPropertyChanged(Parent, PropertyName, null, null);
				}

				return removed;
			}

			return false;
		}

		public T this[int index]
		{
			get { return _list[index]; }
			// Replaces the slot directly, with no events, undo unit or parent update.
			set { _list[index] = value; }
		}

		public List<T>.Enumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		public void Sort()
		{
			_list.Sort();
		}

		public void Sort(IComparer<T> comparer)
		{
			_list.Sort(comparer);
		}

		/// <summary>
		/// Produces one entry per item, for example "&lt;eventedList&gt;&lt;entry
		/// type="Full.Type.Name"&gt;...&lt;/entry&gt;&lt;/eventedList&gt;". An empty list gives
		/// just the wrapper, and the first item that is not an MVCBaseObject throws.
		/// </summary>
		public string Serialize()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			result.Append("<eventedList>");

			foreach (T val in _list)
				if (val is MVCBaseObject)
					result.Append("<entry type=\"" + val.GetType().FullName + "\">" + (val as MVCBaseObject).Serialize() + "</entry>");
				else
					throw new InvalidOperationException("An EventedList can only be serialized if the Value is of type PersistableContainerObject.");

			result.Append("</eventedList>");

			return result.ToString();
		}

		#region ISerializableEventedList Members

		public Type ValueType
		{
			get { return typeof(T); }
		}

		/// <summary>
		/// Fills the list without going through Add, so no uniqueness check, events or undo units
		/// apply. The first Read steps past the wrapper element, and the loop ends at the first
		/// node not named entry.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader)
		{
			_list.Clear();

			reader.Read();
			while (reader.Read())
			{
				if (reader.Name != "entry")
					break;

				// The type name must be the entry's first attribute, as Serialize writes it.
				reader.MoveToFirstAttribute();
				Type entryType = Type.GetType(reader.Value);
				if (entryType == null || !typeof(T).IsAssignableFrom(entryType) || !typeof(MVCBaseObject).IsAssignableFrom(entryType))
					throw new InvalidOperationException("An EventedList can only load entries that are of type " + typeof(T).FullName + " and derive from MVCBaseObject.");

				// Each entry type needs a public parameterless constructor.
				T newPCObj = (T)Activator.CreateInstance(entryType);
				_list.Add(newPCObj);

				if (newPCObj is IParentedObject)
					(newPCObj as IParentedObject).Parent = this.Parent;

				(newPCObj as MVCBaseObject).LoadFromXML(reader);
				// Steps past the item's content once the item has read it.
				reader.Read();
			}
		}

		#endregion

		#region IUndoableObject Members

		public UndoManager UndoManager
		{
			get { return MVCBaseObject.UndoManager; }
		}

		public void Undo(string PropertyName, object oldValue)
		{
			throw new NotSupportedException();
		}

		public void Undo(string propertyName, object listObjectKey, object listObjectValue, int listObjectValueIndex, UndoUnitActions originalAction)
		{
			if (originalAction == UndoUnitActions.ListObjectWasAdded)
			{
				Remove((T)listObjectValue);

				return;
			}

			// An item recorded as removed goes back at its old index, or at the end when that
			// index was -1.
			if (listObjectValueIndex > -1)
				Add((T)listObjectValue, listObjectValueIndex);
			else
				Add((T)listObjectValue);
		}

		public void Redo(string propertyName, object newValue)
		{
			throw new NotSupportedException();
		}

		public void Redo(string propertyName, object listObjectKey, object listObjectValue, UndoUnitActions originalAction)
		{
			if (originalAction == UndoUnitActions.ListObjectWasAdded)
			{
				// Redo of an add appends at the end because no index is passed.
				Add((T)listObjectValue);

				return;
			}
			else
				Remove((T)listObjectValue);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Stops at the first item that is not an MVCBaseObject, and the list is then left
			// uncleared.
			foreach (T val in _list)
				if (val is MVCBaseObject)
					(val as MVCBaseObject).Dispose();
				else
					throw new InvalidOperationException("An EventedList can only be disposed if the Value is of type PersistableContainerObject.");

			_list.Clear();
		}

		#endregion

		/// <summary>
		/// Inserting new at old's index pushes old one slot later; Remove then drops the first
		/// occurrence of old. Nothing happens if old is absent, and no events fire.
		/// </summary>
		internal void Replace(T old, T @new)
		{
			int index = _list.IndexOf(old);

			if (index > -1)
			{
				_list.Insert(index, @new);
				_list.Remove(old);
			}
		}

		internal void SetNewParent(Process newParent)
		{
			// Bypasses the first-assignment-only rule of the Parent setter.
			this._parent = newParent;
		}

		public void DisableEvents()
		{
			_eventsDisabled = true;
		}

		public void EnableEvents()
		{
			_eventsDisabled = false;
		}

		public T[] ToArray()
		{
			return _list.ToArray();
		}

		#region IEnumerable<T> Members

		System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
