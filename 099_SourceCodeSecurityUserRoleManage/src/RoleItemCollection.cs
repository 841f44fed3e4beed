/*
 * An ordered list of one Role's members, which may mix RoleItem types, with lookup by position or
 * by case-insensitive name. Unlike ListInputCollection, Add and Insert do no type check, and a
 * name with no match returns null instead of throwing.
 */
using System;
using System.Collections;
using SourceCode.Security.UserRoleManager.Management.Properties;

namespace SourceCode.Security.UserRoleManager.Management
{
	[Serializable()]
	public class RoleItemCollection <TParent,TItem> : CollectionBase
		where TParent : Role
		where TItem : RoleItem
	{
		private TParent _parent;
		
		#region Constructors
		
		internal RoleItemCollection(TParent parent)
		{
			_parent = parent;
		}
		
		#endregion Constructors
		#region Properties
		
		public TItem this[int index]
		{
			get { return (TItem)InnerList[index]; }
			set
			{
				// Removing the current item shifts later items down by one, so inserting at the
				// same index puts value back in that slot.
				Remove(this[index]);
				Insert(index, value);
			}
		}
		public TItem this[string name]
		{
			get
			{
				if (string.IsNullOrEmpty(name))
				{
					return (TItem)null;
				}
				int itemIndex = GetItemIndexByName(name);
				if(itemIndex >= 0)
				{
					return this[itemIndex];
				}
					
				return (TItem)null;
			}
			set
			{
				// Setting by name only replaces an existing match; an unknown name throws
				// KeyNotFoundException and nothing is added.
				int itemIndex = GetItemIndexByName(name);
				if (itemIndex < 0)
				{
					throw new System.Collections.Generic.KeyNotFoundException(Resources.errorKeyNotFound);
				}
				this[itemIndex] = value;
			}
		}
		#endregion Properties
		#region Methods
		#region Base Methods
		
		public int Add(TItem item)
		{
			return InnerList.Add(item);
		}
		
		public void Insert(int index, TItem item)
		{
			InnerList.Insert(index, item);
		}
		public void Remove(TItem item)
		{
			InnerList.Remove(item);
		}
		public void RemoveAt(int index)
		{
			InnerList.RemoveAt(index);
		}
		public bool Contains(TItem item)
		{
			return InnerList.Contains(item);
		}

		#endregion Base Methods
		#region Getter Methods

		internal int GetItemIndexByName(string name)
		{
			for(int i = 0; i < InnerList.Count; i++)
			{
				if(string.Compare(((RoleItem)InnerList[i]).Name,name,true) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		#endregion Getter Methods
		#endregion Methods
	}
}
