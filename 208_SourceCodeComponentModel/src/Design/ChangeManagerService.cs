using System;

namespace SourceCode.ComponentModel.Design
{
	internal class ChangeManagerService : IChangeManagerService, IDisposable
	{
		#region Fields
		private System.Collections.Generic.List<IChangeEvents> _subsribers;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ChangeManagerService"/> class.
		/// </summary>
		public ChangeManagerService()
		{
			_subsribers = new System.Collections.Generic.List<IChangeEvents>(0);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the subsribers to this events.
		/// </summary>
		/// <value>The subsribers.</value>
		protected System.Collections.Generic.IEnumerable<IChangeEvents> Subsribers {
			get { return _subsribers; }
		}
		#endregion

		#region IChangeManagerService Members

		/// <summary>
		/// Stats listening to the changes in the repository.
		/// </summary>
		public void Subscribe(IChangeEvents subscriber)
		{
			// The check and the add happen under one lock, so each subscriber is held only once
			// even when calls come from several threads.
			lock (_subsribers) {
				if (!_subsribers.Contains(subscriber))
					_subsribers.Add(subscriber);
			}
		}

		/// <summary>
		/// Stops listening to changes in the repository.
		/// </summary>
		public void Unsubscribe(IChangeEvents subscriber)
		{
			lock (_subsribers) {
				if (_subsribers.Contains(subscriber))
					_subsribers.Remove(subscriber);
			}
		}

		/// <summary>
		/// Signal that an item has changed.
		/// </summary>
		/// <param name="item">The item that has changed.</param>
		/// <param name="propertyName">The name of the property that has changed.</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		public void ItemPropertyChanged(INamedItem item, string propertyName, object oldValue, object newValue)
		{
			Exception ex = null;
			lock (_subsribers) {
				// Every subscriber is notified even when one throws; only the first exception is
				// kept and rethrown after the loop, outside the lock.
				for (int i = 0; i < _subsribers.Count; i++) {
					try {
						_subsribers[i].PropertyChanged(item, propertyName, oldValue, newValue);
					} catch (Exception e) {
						if (ex == null) {
							ex = e;
						}
					}
				}
			}
			if (ex != null) {
				// Wrapping in TargetInvocationException keeps the subscriber's original exception
				// as InnerException.
				throw new System.Reflection.TargetInvocationException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Signals that an item has been added to a list
		/// </summary>
		/// <param name="list">List container</param>
		/// <param name="itemAdded">The item that was added.</param>
		/// <param name="index">Position where the item was inserted to</param>
		public void ListItemAdded(SourceCode.ComponentModel.Collections.IModelItemSet list, INamedItem itemAdded, int index)
		{
			Exception ex = null;
			lock (_subsribers) {
				for (int i = 0; i < _subsribers.Count; i++) {
					try {
						_subsribers[i].ItemAdded(list, itemAdded, index);
					} catch (Exception e) {
						if (ex == null) {
							ex = e;
						}
					}
				}
			}
			if (ex != null) {
				throw new System.Reflection.TargetInvocationException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Signals that an item has been removed from a list
		/// </summary>
		/// <param name="list">List container</param>
		/// <param name="itemRemoved">The item that has been removed.</param>
		/// <param name="index">The position that the item was removed from.</param>
		public void ListItemRemoved(SourceCode.ComponentModel.Collections.IModelItemSet list, INamedItem itemRemoved, int index)
		{
			Exception ex = null;
			lock (_subsribers) {
				for (int i = 0; i < _subsribers.Count; i++) {
					try {
						_subsribers[i].ItemRemoved(list, itemRemoved, index);
					} catch (Exception e) {
						if (ex == null) {
							ex = e;
						}
					}
				}
			}
			if (ex != null) {
				throw new System.Reflection.TargetInvocationException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Called when an item has been moved in a list.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="oldIndex">The item's old index.</param>
		/// <param name="newIndex">The item's new index.</param>
		public void ListItemMoved(SourceCode.ComponentModel.Collections.IModelItemSet list, int oldIndex, int newIndex)
		{
			Exception ex = null;
			lock (_subsribers) {
				for (int i = 0; i < _subsribers.Count; i++) {
					try {
						_subsribers[i].ItemMoved(list, oldIndex, newIndex);
					} catch (Exception e) {
						if (ex == null) {
							ex = e;
						}
					}
				}
			}
			if (ex != null) {
				throw new System.Reflection.TargetInvocationException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Signals that an item has been replaced.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="oldItem">The old item that has been replaced.</param>
		/// <param name="newItem">The new item.</param>
		/// <param name="index">The position of the replacement.</param>
		public void ItemReplaced(SourceCode.ComponentModel.Collections.IModelItemSet list, INamedItem oldItem, INamedItem newItem, int index)
		{
			Exception ex = null;
			lock (_subsribers) {
				for (int i = 0; i < _subsribers.Count; i++) {
					try {
						_subsribers[i].ItemReplaced(list, oldItem, newItem, index);
					} catch (Exception e) {
						if (ex == null) {
							ex = e;
						}
					}
				}
			}
			if (ex != null) {
				throw new System.Reflection.TargetInvocationException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Signals that a list was cleared.
		/// </summary>
		/// <param name="list">The list that was cleared.</param>
		public void ListCleared(SourceCode.ComponentModel.Collections.IModelItemSet list)
		{
			Exception ex = null;
			lock (_subsribers) {
				for (int i = 0; i < _subsribers.Count; i++) {
					try {
						_subsribers[i].Cleared(list);
					} catch (Exception e) {
						if (ex == null) {
							ex = e;
						}
					}
				}
			}
			if (ex != null) {
				throw new System.Reflection.TargetInvocationException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Files the content changed.
		/// </summary>
		/// <param name="item">The item.</param>
		public void FileContentChanged(IFileItem item)
		{
			Exception ex = null;
			lock (_subsribers) {
				for (int i = 0; i < _subsribers.Count; i++) {
					try {
						_subsribers[i].FileContentUpdated(item);
					} catch (Exception e) {
						if (ex == null) {
							ex = e;
						}
					}
				}
			}
			if (ex != null) {
				throw new System.Reflection.TargetInvocationException(ex.Message, ex);
			}
		}
		#endregion

		#region IDisposable Members
		private void Dispose(bool disposing)
		{
			if (disposing) {
				if (_subsribers != null) {
					// After disposal the list is null, so any later Subscribe or notification call
					// throws a NullReferenceException.
					_subsribers.Clear();
				}
			}
			_subsribers = null;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
