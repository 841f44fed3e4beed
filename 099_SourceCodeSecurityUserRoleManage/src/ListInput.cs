/*
 * Describes a named list of role items that must all share one concrete type, which is kept in
 * RoleItemType. Its ListInputCollection sets that type from the first item added. ResolveForInput
 * starts as true.
 */
using System;
using SourceCode.Security.UserRoleManager.Management.Properties;

namespace SourceCode.Security.UserRoleManager.Management
{
	public class ListInput
	{
		private string _name;
		private Type _roleItemType;
		private ListInputCollection<ListInput,RoleItem> _listInputs;
		private bool _resolveForInput = true;

		public ListInput()
		{
			_listInputs = new ListInputCollection<ListInput,RoleItem>(this);
		}
		public ListInput(Type roleItemType)
		{
			_roleItemType = roleItemType;
			_listInputs = new ListInputCollection<ListInput,RoleItem>(this);
		}

		public string Name
		{
			get{return _name;}
			set{_name = value;}
		}
		/// <summary>
		/// Gets or sets the type of the role item. 
		/// </summary>
		/// <value>The type of the role item.</value>
		public Type RoleItemType
		{
			get{return _roleItemType;}
			set
			{
				// Only direct subclasses of RoleItem pass this check, so a class deriving from
				// UserItem or GroupItem is rejected with the resource error message.
				if(value.BaseType == typeof(RoleItem))
				{
					_roleItemType = value;
				}
				else
				{
					throw new Exception(Resources.errorNotOfTypeRoleItem);
				}
			}
		}
		public ListInputCollection<ListInput,RoleItem> ListInputs
		{
			get{return _listInputs;}
			set{_listInputs = value;}
		}
		public bool ResolveForInput
		{
			get{return _resolveForInput;}
			set{_resolveForInput = value;}
		}
	}
}
