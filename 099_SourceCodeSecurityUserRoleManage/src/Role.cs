/*
 * Models a role: name, guid, authorization guid, description, a dynamic flag, and a
 * RoleItemCollection of users, groups and smart objects. GetData builds a role element whose
 * include child holds users, groups and smartobjects sections, each filled with the members' own
 * GetData output. LoadData reads the attributes first, then gives each member fragment to a new
 * item's LoadData and adds that item. Every constructor calls InitCollections, so RoleItems is set
 * on each new instance. Interval, ExpiryDate, IsCacheable and TotalPages are not written or read
 * by GetData and LoadData.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace SourceCode.Security.UserRoleManager.Management
{
	[Serializable()]
	public class Role : RoleItem
	{
		#region Fields
		
		private RoleItemCollection<Role,RoleItem> _roleItems;
		private string _description;
		private Guid _guid;
		private bool _isDynamic;
		private int _interval;
		private DateTime _expiryDate;
		private bool _isCacheable = true;
		private Guid _authorizationGuid;
		private int _totalPages = 0;
		
		#endregion Fields
		#region Constructors
		
		public Role()
		{
			// The public constructors create a fresh guid, while the internal ones take the guid
			// exactly as given.
			_guid = Guid.NewGuid();
			InitCollections();
		}
		
		public Role(string name) : base(name)
		{
			_guid = Guid.NewGuid();
			InitCollections();
		}
		
		internal Role(Guid guid, string name, string description)
			: base(name)
		{
			_guid = guid;
			_description = description;
			InitCollections();
		}

		internal Role(Guid guid, string name, string description, string displayName)
			: base(name, displayName)
		{
			_guid = guid;
			_description = description;
			InitCollections();
		}

		#endregion Constructors
		#region Properties
		
		public Guid Guid
		{
			get {return _guid;}
			set {_guid = value;}
		}
		
		public Guid AuthorizationGuid
		{
			get{return _authorizationGuid;}
			set{_authorizationGuid = value;}
		}
		
		public string Description
		{
			get {return _description;}
			set {_description = value;}
		}
		
		public RoleItemCollection<Role, RoleItem> RoleItems
		{
			get { return _roleItems; }
			internal set { _roleItems = value; }
		}
		
		public bool IsDynamic
		{
			get{return _isDynamic;}
			set{_isDynamic = value;}
		}
		
		public DateTime ExpiryDate
		{
			get{return _expiryDate;}
			set{_expiryDate = value;}
		}
        
		public bool IsCacheable
		{
			get {return _isCacheable;}
			set {_isCacheable = value;}
		}

		public int Interval
		{
			get { return _interval; }
			set { _interval = value; }
		}
		
		public int TotalPages
		{
			get{return _totalPages;}
			set{_totalPages = value;}
		}

		protected internal override string Item {
			get { return "role"; }
		}
		#endregion Properties
		#region Methods
		
		public override string GetData()
		{
			XmlDocument doc = new XmlDocument();
			
			XmlElement roleTag = doc.CreateElement("role");
			doc.AppendChild(roleTag);
			roleTag.SetAttribute("name", this.Name);
			roleTag.SetAttribute("guid", this.Guid.ToString());
			roleTag.SetAttribute("authorizationguid", this.AuthorizationGuid.ToString());
			roleTag.SetAttribute("description", this.Description);
			// ToLower turns "True"/"False" into "true"/"false"; bool.Parse in LoadData accepts
			// either case.
			roleTag.SetAttribute("isdynamic", _isDynamic.ToString().ToLower());

			//Add extradata
			if(ExtraData != null)
			{
				XmlElement extraData = doc.CreateElement("extradata");
				extraData.InnerText = ExtraData;
				roleTag.AppendChild(extraData);
			}
			
			// The include element and its three sections are written even when empty. LoadData
			// needs include to be present because ResolveLists selects from it directly.
			XmlElement Include = doc.CreateElement("include");
			roleTag.AppendChild(Include);

			XmlElement users = doc.CreateElement("users");
			Include.AppendChild(users);

			XmlElement groups = doc.CreateElement("groups");
			Include.AppendChild(groups);

			XmlElement smartobjects = doc.CreateElement("smartobjects");
			Include.AppendChild(smartobjects);

			StringBuilder sbUsers = new StringBuilder();
			StringBuilder sbGroups = new StringBuilder();
			StringBuilder sbSmartObjects = new StringBuilder();

			foreach(RoleItem item in RoleItems)
			{
				// Dispatch compares the exact full type name, so only these three classes are
				// written. Subclasses and any other RoleItem in RoleItems are left out of the
				// output.
				switch (item.GetType().ToString())
				{
					case "SourceCode.Security.UserRoleManager.Management.UserItem":
						sbUsers.Append(item.GetData());
						break;
					case "SourceCode.Security.UserRoleManager.Management.GroupItem":
						sbGroups.Append(item.GetData());
						break;
					case "SourceCode.Security.UserRoleManager.Management.SmartObjectItem":
						sbSmartObjects.Append(item.GetData());
						break;
				}
			}

			// InnerXml parses the concatenated fragments as child elements, so each member's
			// GetData must produce well-formed XML with no declaration.
			users.InnerXml = sbUsers.ToString();
			sbUsers = new StringBuilder();

			groups.InnerXml = sbGroups.ToString();
			sbGroups = new StringBuilder();

			smartobjects.InnerXml = sbSmartObjects.ToString();
			sbSmartObjects = new StringBuilder();

			return doc.DocumentElement.OuterXml;
		}
		
		public override void LoadData(string data)
		{
			StringReader sr = null;
			try
			{
				sr = new StringReader(data);
                
				XPathDocument xmlDoc = new XPathDocument(sr);

				XPathNavigator role = xmlDoc.CreateNavigator().SelectSingleNode("role");
				Name = role.GetAttribute("name",string.Empty);
				// The guid attribute is required, because new Guid throws on an empty or malformed
				// value. In contrast, authorizationguid is optional and keeps its previous value
				// when absent.
				Guid = new Guid(role.GetAttribute("guid",string.Empty));

				if(!string.IsNullOrEmpty(role.GetAttribute("authorizationguid", string.Empty)))
				{
					AuthorizationGuid = new Guid(
						role.GetAttribute("authorizationguid", string.Empty));
				}

				Description = role.GetAttribute("description",string.Empty);
				string isdynamic = role.GetAttribute("isdynamic", string.Empty);
				// The isdynamic attribute is optional; when it is missing, _isDynamic keeps its
				// current value.
				if(!(isdynamic == string.Empty))
				{
					_isDynamic = bool.Parse(isdynamic);
				}
				
				//Check if extradata is existsing
				XPathNavigator roleExtraData = role.SelectSingleNode("extradata");
				// When there is no extradata, ExtraData keeps its current value, unlike UserItem
				// and GroupItem, which reset it to null.
				if(roleExtraData != null)
				{
					//Add content from <extradata> in <role> to RoleItem
					ExtraData = roleExtraData.Value;
				}

				string displayName = role.GetAttribute("displayName", string.Empty);
				// GetData never writes displayName, so a role round-tripped through GetData and
				// LoadData ends up with DisplayName equal to Name.
				DisplayName = (string.IsNullOrEmpty(displayName)) ? Name : displayName;
				
				// Members are appended to the existing RoleItems, so loading into a role that
				// already has members adds to them instead of replacing them.
				ResolveLists(role.SelectSingleNode("include"));
			}
			finally
			{
				if(sr != null)
				{
					sr.Close();
				}
			}
			
		}
		
		private void InitCollections()
		{
			_roleItems = new RoleItemCollection<Role,RoleItem>(this);
		}
		
		private void ResolveLists(XPathNavigator inexNode)
		{
			AddUsers(inexNode.Select("users/user"), this._roleItems);
			AddGroups(inexNode.Select("groups/group"), this._roleItems);
			// The local-name() test matches smartobject elements in any namespace. This is needed
			// because SmartObjectItem writes its element in its own namespace, while user and
			// group elements have no namespace.
			AddSmartObjects(inexNode.Select("smartobjects/*[local-name()='smartobject']"), this._roleItems);
		}
		
		private void AddUsers(XPathNodeIterator userNodes, RoleItemCollection<Role,RoleItem> ieList)
		{
			foreach(XPathNavigator userNode in userNodes)
			{
				UserItem userItem = new UserItem();
				// Each node is turned back into text with OuterXml and reparsed by the item's own
				// LoadData, so the item class alone defines its fragment format.
				userItem.LoadData(userNode.OuterXml);
				ieList.Add(userItem);
			}
		}
		
		private void AddGroups(XPathNodeIterator groupNodes, RoleItemCollection<Role,RoleItem> ieList)
		{
			foreach(XPathNavigator groupNode in groupNodes)
			{
				GroupItem groupItem = new GroupItem();
				groupItem.LoadData(groupNode.OuterXml);
				ieList.Add(groupItem);
			}
		}
		
		private void AddSmartObjects(XPathNodeIterator smartObjectNodes, RoleItemCollection<Role,RoleItem> ieList)
		{
			foreach(XPathNavigator smartObjectNode in smartObjectNodes)
			{
				SmartObjectItem smartObjectItem = new SmartObjectItem();
				smartObjectItem.LoadData(smartObjectNode.OuterXml);
				ieList.Add(smartObjectItem);
			}
		}
		#endregion Methods
		#region Enums

		public enum Columns : byte { ActivityName, Destination, EventName, Folio, ID, ProcName, StartDate, ProcInstID, ActID, ActInstID, ActInstDestID, EventID, Status, ProcessStatus }

		#endregion Enums
	}
}
