/*
 * Keeps an ordered, typed list of environment objects owned by a parent container, and reports
 * every change through that parent, so Parent must be set before items are added or removed. Add
 * and Insert set the item's Container, call the parent's adding hook, store the item, then call
 * its added hook. Remove mirrors this with the removing and removed hooks around clearing
 * Container. Subclasses supply name lookup through GetItemIndexByName.
 */
namespace SourceCode.EnvironmentSettings.Client
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using SourceCode.EnvironmentSettings.Client.Properties;

	[Serializable]
	public abstract class EnvironmentContainerCollection<TParent, TItem> : CollectionBase, IEnvironmentObjectList
		where TParent: EnvironmentContainerObject
		where TItem : EnvironmentObject
	{
		private TParent _parent;

		protected EnvironmentContainerCollection(TParent parent)
		{
			_parent = parent;
		}

		protected internal TParent Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public virtual bool Contains(TItem item)
		{
			return InnerList.Contains(item);
		}
		
		public virtual bool Contains(string name)
		{
			return GetItemIndexByName(name) > -1;
		}
		
		public virtual void Insert(int index, TItem item)
		{
			// Container is set before the adding hook so handlers already see the item as owned;
			// the setter throws if the item belongs to a different container, and then no hook
			// fires.
			item.Container = Parent;
			ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent);
			Parent.OnAnyItemAdding(args);
			InnerList.Insert(index, item);
			Parent.OnAnyItemAdded(args);
		}
		
		public virtual TItem this[string name]
		{
			get
			{
				if (String.IsNullOrEmpty(name))
				{
					// A null or empty name yields null rather than throwing; any other unknown
					// name throws KeyNotFoundException.
					return default(TItem);
				}
				int item = GetItemIndexByName(name);
				if (item == -1)
				{
					throw new KeyNotFoundException(String.Format(Resources.ErrorItemNotFoundInCollection, name));
				}
				return this[item];
			}
			set
			{
				int item = GetItemIndexByName(name);
				if (item == -1)
				{
					throw new KeyNotFoundException(String.Format(Resources.ErrorItemNotFoundInCollection, name));
				}
				this[item] = value;
			}
		}

		public virtual TItem this[int index]
		{
			get { return (TItem)InnerList[index]; }
			set
			{
				// The old item is detached with its removal hooks first, then the new one goes in
				// at the same index.
				Remove(this[index]);
				Insert(index, value);
			}
		}

		public virtual int Add(TItem item)
		{
			item.Container = _parent;
			ItemChangeEventArgs args = new ItemChangeEventArgs(item, Parent);
			Parent.OnAnyItemAdding(args);
			int result = InnerList.Add(item);
			Parent.OnAnyItemAdded(args);
			return result;
		}

		protected override void OnClear()
		{
			// Remove in backwards order, to preserve indices
			for (int i = Count - 1; i >= 0; i--)
			{
				// Each RemoveAt goes through Remove, so every item is detached and the parent
				// hears of each removal before the base clears the list.
				RemoveAt(i);
			}
			// Base class will automatically clear the inner list.
			base.OnClear();
		}
		#region IList Members
		public virtual void RemoveAt(int index)
		{
			Remove((TItem)InnerList[index]);
		}
		#endregion

		public virtual int IndexOf(TItem item)
		{
			return InnerList.IndexOf(item);
		}
		
		public virtual int IndexOf(TItem item, int startIndex)
		{
			return InnerList.IndexOf(item, startIndex);
		}
		
		public virtual int IndexOf(TItem item, int startIndex, int count)
		{
			return InnerList.IndexOf(item, startIndex, count);
		}

		public virtual void Remove(TItem item)
		{
			// Items not held return early, so the removal hooks fire only for items actually in
			// the list.
			if (!InnerList.Contains(item))
			{
				return;
			}
			Parent.OnAnyItemRemoving(new ItemChangeEventArgs(item, Parent));
			item.Container = null;
			InnerList.Remove(item);
			Parent.OnAnyItemRemoved(new ItemChangeEventArgs(item, Parent));
		}

		#region IList Members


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

		#endregion

		protected abstract int GetItemIndexByName(string name);

		#region IEnvironmentObjectList

		void IEnvironmentObjectList.Add(object item)
		{
			Add((TItem)item);
		}

		void IEnvironmentObjectList.Remove(object item)
		{
			Remove((TItem)item);
		}

		int IEnvironmentObjectList.IndexOf(object item)
		{
			return IndexOf((TItem)item);
		}

		int IEnvironmentObjectList.Contains(string itemName)
		{
			// Returns the subclass lookup's index, -1 when absent, instead of a bool.
			return GetItemIndexByName(itemName);
		}

		void IEnvironmentObjectList.Insert(int index, object item)
		{
			Insert(index, (TItem)item);
		}

		void IDisposable.Dispose()
		{
			foreach (IDisposable item in InnerList)
			{
				item.Dispose();
			}
			InnerList.Clear();
			Parent = null;
		}
		#endregion
	}
}
