/*
 * Holds the items of one ListInput and keeps them all of one concrete type, which is stored on the
 * parent's RoleItemType. The first Add or Insert on an untyped parent fixes that type, and later
 * items of any other type are refused. Items are found by position or by case-insensitive name.
 */
using System;
using System.Collections;
using SourceCode.Security.UserRoleManager.Management.Properties;

namespace SourceCode.Security.UserRoleManager.Management
{
	public class ListInputCollection<TParent,TItem> : CollectionBase
		where TParent : ListInput
		where TItem : RoleItem
	{
		private TParent _parent;
		
		#region Constructors
		
		internal ListInputCollection(TParent parent)
		{
			_parent = parent;
		}
		
		#endregion Constructors

		#region Properties
		
		public TItem this[int index] {
			get { return (TItem)InnerList[index]; }
			internal set {
				Remove(this[index]);
				// Replacing an item means removing it and inserting the new one, so the new item
				// passes the same type check as Insert.
				Insert(index,value);
			}
		}
		public TItem this[string name] {
			get {
				// A null or empty name returns null, while a non-empty name with no match throws
				// KeyNotFoundException.
				if(string.IsNullOrEmpty(name))
				{
					return (TItem)null;
				}
				int itemIndex = GetItemIndexByName(name);
				if(itemIndex < 0)
				{
					throw new System.Collections.Generic.KeyNotFoundException(Resources.errorKeyNotFound);
				}
				return this[itemIndex];
			}
			internal set {
				int itemIndex = GetItemIndexByName(name);
				if(itemIndex < 0)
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
			// Example: on a new ListInput, adding a GroupItem sets RoleItemType to GroupItem, and
			// a later UserItem then reaches the TypeLoadException below.
			if(_parent.RoleItemType == (Type)null)
			{
				_parent.RoleItemType = item.GetType();
				return InnerList.Add(item);
			}
			
			if(_parent.RoleItemType == item.GetType())
			{
				return InnerList.Add(item);
			}
			
			// The message is formatted with the parent's type name, not the rejected item's type.
			throw new TypeLoadException(string.Format(Resources.errorIncorrectTypeToCollection,_parent.GetType().ToString()));
		}
        
		public void Insert(int index, TItem item)
		{
			if(_parent.RoleItemType == (Type)null)
			{
				_parent.RoleItemType = item.GetType();
				InnerList.Insert(index,item);
				return;
			}
			
			if(_parent.RoleItemType == item.GetType())
			{
				InnerList.Insert(index,item);
				return;
			}
			
			throw new TypeLoadException(string.Format(Resources.errorIncorrectTypeToCollection,_parent.GetType().ToString()));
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
		
		public int GetItemIndexByName(string name)
		{
			for(int i = 0; i < InnerList.Count; i++)
			{
				// The third argument makes the match ignore case, so "Admins" finds "admins". The
				// first match wins, and -1 means none matched.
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
