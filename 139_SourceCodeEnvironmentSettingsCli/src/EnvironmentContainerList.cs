/*
 * Provides a generic, typed list of environment objects whose parent container is optional.
 * Without a parent the hooks are skipped and items get a null Container. Add, Insert and Remove
 * follow the same order as the keyed collection: set or clear Container, raise the hook before,
 * change the inner list, raise the hook after. It also exposes IList<T> with a struct enumerator,
 * and it tracks no items by name.
 */
namespace SourceCode.EnvironmentSettings.Client
{
	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Collection of typed & enumerable EnvironmenetObject derived items.
	/// </summary>
	[Serializable]
	public class EnvironmentContainerList<T> : CollectionBase, IList<T>, IEnvironmentObjectList where T : EnvironmentObject
	{
		private EnvironmentContainerObject _parent;

		public EnvironmentContainerList()
		{ }

		public EnvironmentContainerList(EnvironmentContainerObject parent)
		{
			_parent = parent;
		}

		protected internal EnvironmentContainerObject Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		#region Events
		/// <summary>
		/// Each of these four wrappers forwards to the parent only when one is set, so a parentless
		/// list raises no events.
		/// </summary>
		private void OnAnyItemAdding(ItemChangeEventArgs e)
		{
			if (_parent != null)
			{
				_parent.OnAnyItemAdding(e);
			}
		}

		private void OnAnyItemAdded(ItemChangeEventArgs e)
		{
			if (_parent != null)
			{
				_parent.OnAnyItemAdded(e);
			}
		}

		private void OnAnyItemRemoving(ItemChangeEventArgs e)
		{
			if (_parent != null)
			{
				_parent.OnAnyItemRemoving(e);
			}
		}

		private void OnAnyItemRemoved(ItemChangeEventArgs e)
		{
			if (_parent != null)
			{
				_parent.OnAnyItemRemoved(e);
			}
		}
		#endregion

		#region IList<T> Members

		void ICollection<T>.Add(T item)
		{
			Add(item);
		}

		/// <summary>
		/// Removes the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <remarks>Will return false not true if Remove failed with an exception.</remarks>
		/// <returns></returns>
		bool ICollection<T>.Remove(T item)
		{
			try
			{
				Remove(item);
				return true;
			}
			catch
			{
				
			}
			return false;
		}

		public void Sort()
		{
			InnerList.Sort();
		}

		public void Sort(IComparer comparer)
		{
			InnerList.Sort(comparer);
		}

		public void Sort(int index, int count, IComparer comparer)
		{
			InnerList.Sort(index, count, comparer);
		}

		void IDisposable.Dispose()
		{
			foreach (IDisposable item in InnerList)
			{
				item.Dispose();
			}
			InnerList.Clear();
			_parent = null;
		}

		/// <summary>
		/// Reads items through the list's own indexer starting from -1, so Current is valid only
		/// after MoveNext returns true; Reset returns it to that start.
		/// </summary>
		struct EnvironmentContainerListEnumerator : IEnumerator<T>
		{
			int _idx;
			IList<T> _list;

			public EnvironmentContainerListEnumerator(IList<T> list)
			{
				_list = list;
				_idx = -1;
			}

			#region IEnumerator Members
			
			T IEnumerator<T>.Current
			{
				get { return _list[_idx]; }
			}

			void IDisposable.Dispose()
			{}

			object IEnumerator.Current
			{
				get
				{
					return _list[_idx];
				}
			}

			bool IEnumerator.MoveNext()
			{
				// Example: with 2 items, MoveNext moves _idx to 0 and 1 returning true, then to 2
				// returning false.
				_idx += 1;
				if (_idx < _list.Count)
				{
					return true;
				}
				return false;
			}

			void IEnumerator.Reset()
			{
				_idx = -1;
			}

			#endregion
		}
		#endregion

		#region IList<T> Members

		public virtual int IndexOf(T item)
		{
			return InnerList.IndexOf(item);
		}

		public virtual void Insert(int index, T item)
		{
			item.Container = Parent;
			ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent);
			OnAnyItemAdding(args);
			InnerList.Insert(index, item);
			OnAnyItemAdded(args);
		}

		public T this[int index]
		{
			// The as cast gives null for an entry that is not a T instead of throwing.
			get { return InnerList[index] as T; }
			set
			{
				Remove(this[index]);
				Insert(index, value);
			}
		}

		#endregion

		#region ICollection<T> Members

		public virtual int Add(T item)
		{
			// With no parent the item gets a null Container, which the setter always accepts; with
			// a parent, an item owned elsewhere makes the setter throw before any hook fires.
			item.Container = Parent;
			ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent);
			OnAnyItemAdding(args);
			int result = InnerList.Add(item);
			OnAnyItemAdded(args);
			return result;
		}

		public virtual bool Contains(T item)
		{
			return InnerList.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			InnerList.CopyTo(array, arrayIndex);
		}

		public bool IsReadOnly
		{
			get { return InnerList.IsReadOnly; }
		}

		public virtual void Remove(T item)
		{
			if (!InnerList.Contains(item))
			{
				return;
			}
			ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent);
			OnAnyItemRemoving(args);
			// Container is cleared between the two hooks, so removing handlers still see the old
			// owner and removed handlers see none.
			item.Container = null;
			InnerList.Remove(item);
			OnAnyItemRemoved(args);
		} 

		#endregion

		/// <summary>
		/// Hides the non-generic CollectionBase enumerator so foreach over the list yields T
		/// through the struct enumerator.
		/// </summary>
		public new IEnumerator<T> GetEnumerator()
		{
			return new EnvironmentContainerListEnumerator(this);
		}

		#region IEnvironmentObjectList Members

		void IEnvironmentObjectList.Remove(object item)
		{
			Remove(item as T);
		}

		int IEnvironmentObjectList.IndexOf(object item)
		{
			return IndexOf((T)item);
		}

		int IEnvironmentObjectList.Contains(string itemName)
		{
			// there should be no implementation on T as a parent must not track named items.
			return -1;
		}

		void IEnvironmentObjectList.Insert(int index, object item)
		{
			Insert(index, (T)item);
		}

		void IEnvironmentObjectList.Add(object item)
		{
			Add(item as T);
		}

		void IEnvironmentObjectList.Clear()
		{
			// Clears the inner list directly, without Remove, so no hooks fire and items keep
			// their Container.
			InnerList.Clear();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return InnerList.GetEnumerator();
		}

		int IEnvironmentObjectList.Count
		{
			get { return InnerList.Count; }
		}

		#endregion
	}
}
