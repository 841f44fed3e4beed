/*
 * Abstract base for role members and for Role itself. It stores name, display name and extra data,
 * and each subclass supplies its element name and reads and writes its own XML through GetData and
 * LoadData.
 */
using System;

namespace SourceCode.Security.UserRoleManager.Management
{
	[Serializable()]
	public abstract class RoleItem
	{
		#region Fields
		
		private string _name;
		private string _displayName;
		private string _extraData;

		#endregion Fields
		#region Constructors

		public RoleItem()
		{
		}
		
		public RoleItem(string name, string displayName)
		{
			_name = name;
			// Example: RoleItem("sales") passes string.Empty, so DisplayName becomes "sales".
			_displayName = (string.IsNullOrEmpty(displayName)) ? name : displayName;
		}

		public RoleItem(string name)
			: this(name, string.Empty)
		{
		}
        
		#endregion Constructors

		#region Abstract Members

		protected internal abstract string Item { get; }
		
		public abstract string GetData();
		public abstract void LoadData(string data);

		#endregion Abstract Members
		
		#region Properties
        
		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		public string ExtraData
		{
			get{return _extraData;}
			set{_extraData = value;}
		}
		#endregion Properties
	}
}
