namespace SourceCode.Providers.ADProviders {
	using System;
	using System.Collections.Generic;
	using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
	using SourceCode.SmartObjects.Services.ServiceSDK.Types;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using System.DirectoryServices;
	using System.Collections;
	using SourceCode.Providers.ADProviders.Filters;
	using System.IO;
	using System.Text;
	
	/// <summary> 
	///Active Directory class that represents a User in the Active Directory repository. 
	///
	/// </summary>
	[ServiceObject("User",
	"Active Directory User", "User Object in Active Directory")]
	public class UserNode : ActiveDirectoryNode {
		/// <summary>
		/// Filter for one enabled user by login. The bit-and matching rule OID on
		/// userAccountControl with value 2 tests the account-disabled flag, so negating it drops
		/// disabled accounts. The {0} slot must receive a value already passed through
		/// EscapeFilterValue.
		/// </summary>
		public static string USERONSAMACCOUNTNAMEFORMAT = "(&(objectCategory=user)(objectClass=person)(!userAccountControl:1.2.840.113556.1.4.803:=2)(sAMAccountName={0}))";

		/// <summary>
		/// Matches user accounts by sAMAccountType and excludes disabled ones. {0} is an attribute
		/// name checked by IsValidAttributeName and {1} is an escaped value, for example
		/// "(cn=john)" inside the outer and-clause.
		/// </summary>
		public static string USERFILTERONSINGLEPROPERTY = "(&(sAMAccountType=805306368)(!userAccountControl:1.2.840.113556.1.4.803:=2)({0}={1}))";

		/// <summary>
		/// Used when the searched value is empty: it matches users that have no value at all for
		/// attribute {0}, because an equality test against an empty string could not express
		/// "unset".
		/// </summary>
		public static string USERFILTERONSINGLEPROPERTYEMPTYVALUE = "(&(sAMAccountType=805306368)(!userAccountControl:1.2.840.113556.1.4.803:=2)(!{0}=*))";

		/// <summary>
		/// The {0} slot takes a whole parenthesised sub-filter, or an empty string to list every
		/// enabled user.
		/// </summary>
		public static string USERFILTERFORMAT = "(&(objectCategory=user)(objectClass=person)(!userAccountControl:1.2.840.113556.1.4.803:=2){0})";
		
		private string _filter = null;
		
		/// <summary>
		///Parameterless constructor for the UserNode class. 
		///
		/// </summary>
		public UserNode() {}
		
		/// <summary> ///AD Node Property representing the Manager by Name ///open-ended property that has some meaning to the AD System or a third ///party system ///
		/// </summary>
		[Property("manager",
		SoType.Text, "User Manager", "Manager for the current active directory user node")]
		public string ManagerByName {
			// The manager attribute holds a distinguished name. It is resolved to the manager's
			// Name so callers see a readable name; a null or empty value is returned unchanged.
			get {
				string returnValue = GetSinglePropertyAsString("manager");
				if ((returnValue != null) 
				            && (returnValue != string.Empty)) {
					UserNode mgrUserNode = new UserNode();
					mgrUserNode.DistinguishedName = returnValue;
					returnValue = mgrUserNode.Name;
				}
				return returnValue;
			}
			set {}
		}
		
		/// <summary> ///AD Node Property representing email ///valid email address assigned to a user ///
		/// </summary>
		[Property("mail",
		SoType.Text, "Email", "Email address for the current active directory user node")]
		public string Mail {
			// Any lookup failure is reported as an empty string rather than an exception, so one
			// bad attribute does not fail the whole read.
			get {
				try {
					return GetSinglePropertyAsString("mail");
				}catch {
					return string.Empty;
				}
			}
			// This writes back the value just read, so an assigned value never reaches the entry;
			// failures are swallowed.
			set {
				try {
					Set("mail", GetSinglePropertyAsString("mail"));
				} catch {}
			}
		}

		public string Filter {
			get {
				return _filter;
			}
			set {
				_filter = value;
			}
		}

		/// <summary>
		/// Returns a User AD object based on the SAMAccountName 
		/// </summary>
		public UserNode GetUserOnSAMAccountName() {
			return GetUserOnSAMAccountName(SAMAccountName);
		}
		
		/// <summary>
		/// Throws InvalidOperationException for a null or empty login and IndexOutOfRangeException
		/// when nothing matches. With several matches, only the first search result is used.
		/// </summary>
		public UserNode GetUserOnSAMAccountName(string sAMAccountName) {
			if ((sAMAccountName != null) 
			            && (sAMAccountName != string.Empty)) {
				// The '*' is escaped here (allowWildcards false), so a login such as "a*" matches
				// literally and cannot widen the search to many accounts.
				List<string> userResults = Search(string.Format(
							USERONSAMACCOUNTNAMEFORMAT, EscapeFilterValue(sAMAccountName, false)));
				if ((userResults.Count > 0)) {
					//We get ruturn only the first user in the list
					return GetUserOnUniqueName(userResults[0]);
				} else {
					throw new IndexOutOfRangeException(Resx.ErrorMessages.NoUserFoundError);
				}
			}
			throw new InvalidOperationException(Resx.ErrorMessages.InvalidUserLoginNameError);
		}
		
		/// <summary>
		/// Gets a User based on a Unique Name 
		/// </summary>
		public UserNode GetUserOnUniqueName(string uniqueName) {
			if ((uniqueName != null) 
			            && (uniqueName != string.Empty)) {
				UserNode userNode = new UserNode();
				userNode.ServiceConfiguration = this.ServiceConfiguration;
				userNode.DistinguishedName = uniqueName;
				userNode.DomainName = this.DomainName;
				// SAMAccountName must be filled in from the directory entry, because later calls
				// such as GetUserOnSAMAccountName read that property rather than the distinguished
				// name.
				userNode.SAMAccountName = userNode.GetSinglePropertyAsString("sAMAccountName");
				if (userNode.ObjectClass == "user") {
					return userNode;
				} else
					throw new InvalidOperationException(Resx.ErrorMessages.InvalidUserError);
			} else {
				throw new InvalidOperationException(Resx.ErrorMessages.UserUniqueNameNotSpecifiedError);
			}
		}
		
		/// <summary> ///Retrieves Detailed information of a user account. /// /// ///An returns an instance of the User Active Directory object by /// specifying the User's SAM Account Name. ///
		/// </summary>
		[Method("GetUserDetails", SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read, "User Details", "Get User Details, by specifying the User Login Name.", 
		new string[] {
					"sAMAccountName"}, new string[] {
					"sAMAccountName"
		}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
		})]
		public UserNode GetUserDetails() {
			return GetUserOnSAMAccountName();
		}

		/// <summary> 
		/// Retrieves Detailed information of the User account's manager. 
		/// An returns an instance of the User Active Directory object by 
		/// specifying the User's SAM Account Name. 
		/// </summary>
		[Method("GetUserManager", SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read, "User Manager", "Get User Manager Details, by specifying the User Login Name.",
		new string[] {
					"sAMAccountName" }, new string[] {
					"sAMAccountName"
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public UserNode GetUserManager() {
			UserNode userNode = GetUserOnSAMAccountName();
			
			// The manager is read from the resolved user's entry, not from this node, because this
			// node may carry only the login name.
			string managerUniqueName =  GetSinglePropertyAsString(userNode.DirectoryEntry, "manager");
			if ((managerUniqueName != null) 
			            && (managerUniqueName != string.Empty)) {
				return GetUserOnUniqueName(managerUniqueName);
			}
			throw new IndexOutOfRangeException(
					string.Format(Resx.ErrorMessages.NoManagerFoundError, userNode.SAMAccountName));
		}
		
		/// <summary>
		/// Retrieves a list of Users who are managed by a Manager. 
		/// </summary>
		/// <param name="sAMAccountName">Name of the account to be used.</param>
		/// <returns>User collection</returns>
		[Method("GetManagedUsers",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "Find Managed Users", "Get a list of managed Users, by specifying the manager's User Login Name eg. usera.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public List<UserNode> GetManagedUsers(
		[Parameter("sAMAccountName", SoType.Text, "Account Name", "Unique Account Name for the User")]
		string sAMAccountName) {
			if ((sAMAccountName == null) 
			            || (sAMAccountName == string.Empty)) {
				throw new InvalidOperationException(Resx.ErrorMessages.InvalidUserLoginNameError);
			}
			UserNode userNode = GetUserOnSAMAccountName(sAMAccountName);
			List<UserNode> users = new List<UserNode>();
			// directReports holds the distinguished names of the users who report to this one. A
			// user with no reports gives an empty list, not an error. Unlike the group readers, a
			// report that is not a user aborts the whole call.
			IEnumerator ie = GetProperty(userNode.DirectoryEntry, "directReports");
			if (ie != null) {
				while (ie.MoveNext()) {
					users.Add(GetUserOnUniqueName(ie.Current.ToString()));
				}
			}
			return users;
		}
		
		/// <summary>
		/// gets user on any property given a property value 
		/// </summary>
		/// <param name="name">property name to search for e.g. cn</param>
		/// <param name="value">property value to match e.g. john</param>
		/// <param name="distinguishedName">Unique name to start search from</param>
		/// <returns>Active directory user object, exception if user not found</returns>
		[Method("GetUserOnSinglePropertyValue",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read, "Find User with Property Value", "Get all Users in a Group or a Single User, by specifying the Unique Name (Domain, OU, User), Property Name and Property Value.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public UserNode GetUserOnSinglePropertyValue(
		[Parameter("propertyname", SoType.Text, "Object Property Name", "name of the property")]
		string name, [Parameter("propertyvalue", SoType.Text, "Object Property Value", "value of the property")]
		string value, [Parameter("distinguishedname", SoType.Text, "Unique Name", "Unique name to start the search from")]
		string distinguishedName) {
			if ((name == string.Empty) 
			            || (name == null)) {
				throw new ArgumentException(Resx.ErrorMessages.InvalidPropertyNameCannotBeEmptyError);
			}
			
			// The attribute name is placed into the filter unescaped, so it is restricted to
			// letters, digits, '-', '.' and ';'. For example, "cn)(x" is rejected here.
			if (!IsValidAttributeName(name)) {
				throw new ArgumentException(Resx.ErrorMessages.InvalidPropertyNameCannotBeEmptyError);
			}
			
			if ((value == null)) {
				throw new ArgumentException(Resx.ErrorMessages.ObjectPropertyValueError);
			}

			// An empty value selects the "attribute absent" filter. Otherwise '*' is kept as a
			// wildcard, so "jo*" matches any value starting with "jo".
			List<string> queryResults = Search(
						string.Format(value == string.Empty || value == null ?
								  USERFILTERONSINGLEPROPERTYEMPTYVALUE : USERFILTERONSINGLEPROPERTY, 
								  name, EscapeFilterValue(value, true)));

			if ((queryResults.Count > 0)) {
				//We get the first matching user.
				return GetUserOnUniqueName(queryResults[0]);
			} else {
				throw new IndexOutOfRangeException(Resx.ErrorMessages.NoUserFoundError);
			}
		}
		
		/// <summary>
		/// Retrieves all users in a Group 
		/// </summary>
		/// <param name="groupname">graoup to resolve</param>
		/// <returns>User collection</returns>
		[Method("GetUsersOnGroupName",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "Users by Group Name", "Get a list of Users that belongs to the Group, by specifying the Group Name.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public List<UserNode> GetUsersOnGroupName(
		[Parameter("groupname", SoType.Text, "Group Name", "group name")]
		string groupname) {
			if ((groupname == null) 
			            || (groupname == string.Empty)) {
				throw new ArgumentException(Resx.ErrorMessages.RequiredPropertyGroupNameError);
			}
			GroupNode groupNode = new GroupNode();
			groupNode.DomainName = this.DomainName;
			groupNode.SAMAccountName = groupname;
			groupNode.ServiceConfiguration = this.ServiceConfiguration;
			
			// Members that are not users, such as nested groups or contacts, fail in
			// GetUserOnUniqueName and are skipped silently. The list therefore holds users only,
			// and a group with no members gives an empty list.
			IEnumerator ie = GetProperty(groupNode.GetGroupOnSAMAccountName().DirectoryEntry, "member");
			List<UserNode> userNodes = new List<UserNode>();
			if ((ie != null)) {
				while (ie.MoveNext()) {
					try {
						userNodes.Add(GetUserOnUniqueName(ie.Current.ToString()));
					}catch {}
				}
			}
			return userNodes;
		}
		
		/// <summary>
		/// gets any user from the domain on a given property and property value 
		/// </summary>
		/// <param name="name">property name</param>
		/// <param name="value">property value</param>
		/// <returns>User Collection</returns>
		[Method("GetUsersResolveGroupOnPropertyValue",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "Search AD Node with Property", "Get all Users in a Group or a Single User, by specifying the Property Name and Property Value.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public List<UserNode> GetUsersResolveGroupOnPropertyValue(
		[Parameter("propertyname", SoType.Text, "Object Property Name", "name of the property")]
		string name, [Parameter("propertyvalue", SoType.Text, "Object Property Value", "value of the property")]
		string value) {
			if ((name == null) 
			            || (name == string.Empty)) {
				throw new ArgumentException(Resx.ErrorMessages.InvalidPropertyNameCannotBeEmptyError);
			}
			
			List<UserNode> userNodes = new List<UserNode>();
			string[] splitArray = new string[0];
			
			if ((value != null)) {
				// A value in "DOMAIN\name" form is split on the backslash, and only the part after
				// the last backslash is searched. For example, "CORP\jsmith" becomes "jsmith". A
				// value without a backslash is passed through whole.
				splitArray = value.Split('\\');
			}
			
			// This temporary node carries the configuration, search root and domain into the
			// lookup. It is then replaced by the match, or by null when nothing is found.
			ActiveDirectoryNode fakeNode = new ActiveDirectoryNode();
			fakeNode.ServiceConfiguration = ServiceConfiguration;
			fakeNode.DistinguishedName = DistinguishedName;
			fakeNode.DomainName = DomainName;
			fakeNode = GetActiveDirectoryOnSinglePropertyValue(name, 
				(splitArray.Length > 1 ? splitArray[splitArray.Length-1] : value), fakeNode);
			
			if ((fakeNode != null)) {
				string objectClass = (string) (fakeNode.Get("objectClass"));
				// A matching group is expanded through the static GetGroupUsers, which builds
				// member nodes without checking that each member is a user.
				if (objectClass == "group") {
					GroupNode groupNode = new GroupNode();
					groupNode.ServiceConfiguration = this.ServiceConfiguration;
					groupNode.DistinguishedName = (string) (fakeNode.Get("distinguishedName"));
					groupNode.DomainName = this.DomainName;
					return GetGroupUsers(groupNode);
				} else if (objectClass == "user") {
					// A user match is returned as a one-element list, with only configuration and
					// distinguished name set. DomainName and SAMAccountName are not filled in
					// here, unlike nodes built by GetUserOnUniqueName.
					UserNode userNode = new UserNode();
					userNode.ServiceConfiguration = this.ServiceConfiguration;
					userNode.DistinguishedName = (string) (fakeNode.Get("distinguishedName"));
					userNodes.Add(userNode);
				} else {
					throw new InvalidOperationException(Resx.ErrorMessages.OnlyGroupAndUserTypesError);
				}
				return userNodes;
			} else {
				return userNodes;
			}
		}
		
		/// <summary>
		/// Returns the manager of an organizational unit 
		/// </summary>
		/// <param name="ouDistinguishedName">Unique name of the organizational unit</param>
		/// <returns>Returns a User node</returns>
		[Method("GetOrganizationalUnitManager",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read, "Organizational Unit Manager", "Get the Manager of an Organizational Unit, by specifying the Organizational Unit Unique Name.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public UserNode GetOrganizationalUnitManager(
		[Parameter("OrganizationalUnitDistinguishedName", SoType.Text, "Organizational Unit Unique Name", "Unique name of the organizational unit")]
		string ouDistinguishedName) {
			
			OrganizationalUnitNode organizationalUnitNode = new OrganizationalUnitNode();
			organizationalUnitNode.ServiceConfiguration = this.ServiceConfiguration;
			organizationalUnitNode.DistinguishedName = ouDistinguishedName;
			
			// The ObjectClass check makes sure a group or user name passed in cannot yield a
			// managedBy value from the wrong kind of object.
			if (organizationalUnitNode.ObjectClass != "organizationalUnit") {
				throw new ApplicationException(Resx.ErrorMessages.InvalidOrganizationalUnitError);
			}

			// A missing or empty managedBy ends with the same attribute-not-found error as a
			// missing attribute.
			if (HasPropertyValue(organizationalUnitNode.DirectoryEntry, "managedBy")) {
				string managerUniqueName = GetSinglePropertyAsString(organizationalUnitNode.DirectoryEntry, "managedBy");
				if ((managerUniqueName != null) 
				            && (managerUniqueName != string.Empty)) {
					return GetUserOnUniqueName(managerUniqueName);
				}
			}
			throw new ApplicationException(string.Format(Resx.ErrorMessages.ActiveDirectoryAttributeNotFoundError, "managedBy"));
		}
		
		/// <summary>
		/// Gets all the AD users from the current AD Domain 
		/// </summary>
		[Method("GetUsers",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "AD Users", "Get a list of all Users in Active Directory.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public List<UserNode> GetUsers() {
			string ldapQuery = string.Empty;

			if (Filter != null && Filter != string.Empty) {
				LDAPFilter ldapFilter = new LDAPFilter(Filter);
				string filterString = ldapFilter.ToString();
				// LDAPFilter output may contain "=**" when a wildcard is combined with an existing
				// '*'. Collapsing it to "=*" keeps it a plain presence test.
				ldapQuery = string.Format(USERFILTERFORMAT, filterString.Replace("=**", "=*"));
			} else {
				ldapQuery = string.Format(USERFILTERFORMAT, string.Empty);
			}
			
			List<string> queryResults = Search(ldapQuery);
			
			List<UserNode> users = new List<UserNode>();
			// Entries that fail to load as users are skipped, so the result may hold fewer nodes
			// than the search returned.
			foreach (string s in queryResults) {
				try {
					users.Add(GetUserOnUniqueName(s));
				}catch {}
			}
			return users;
		}
		
		/// <summary>
		/// Gets the manager on a group 
		/// </summary>
		/// <param name="groupDistinguishedName">Unique name of the group</param>
		/// <returns>Returns a User node</returns>
		[Method("GetGroupManager",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read, "Group Manager", "Get the Manager of a Group, by specifying the Group Unique Name.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public UserNode GetGroupManager(
		[Parameter("groupDistinguishedName", SoType.Text, "Group Unique Name", "Unique name of the group which users you would like to resolve")]
		string groupDistinguishedName) {
			GroupNode groupNode = new GroupNode();
			groupNode.ServiceConfiguration = this.ServiceConfiguration;
			groupNode.DistinguishedName = groupDistinguishedName;
			if (groupNode.ObjectClass != "group") {
				throw new ApplicationException(Resx.ErrorMessages.InvalidGroupError);
			}
			if (HasPropertyValue(groupNode.DirectoryEntry, "managedBy")) {
				string managerUniqueName = GetSinglePropertyAsString(groupNode.DirectoryEntry, "managedBy");
				if ((managerUniqueName != null) 
				            && (managerUniqueName != string.Empty)) {
					return GetUserOnUniqueName(managerUniqueName);
				}
			}
			throw new ApplicationException(string.Format(Resx.ErrorMessages.ActiveDirectoryAttributeNotFoundError, "managedBy"));
		}
		
		/// <summary>
		/// Gets the manager on a domain DNS 
		/// </summary>
		/// <param name="domainDNSDistinguishedName">Unique name of the domain DNS</param>
		/// <returns>Returns a User node</returns>
		[Method("GetDomainDNSManager",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read, "Domain DNS Manager", "Get the Manager of the Domain DNS, by specifying the Domain DNS Unique Name.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public UserNode GetDomainDNSManager(
		[Parameter("domainDNSDistinguishedName", SoType.Text, "Domain DNS Name", "Distinguished name of the domainDNS which users you would like to resolve")]
		string domainDNSDistinguishedName) {
			DomainDNSNode domainDNSNode = new DomainDNSNode();
			domainDNSNode.ServiceConfiguration = this.ServiceConfiguration;
			domainDNSNode.DistinguishedName = domainDNSDistinguishedName;
			// Here the schema class name is compared rather than ObjectClass, unlike the group and
			// organizational unit readers.
			if (domainDNSNode.DirectoryEntry.SchemaClassName != "domainDNS") {
				throw new ApplicationException(Resx.ErrorMessages.InvalidDomainDNSError);
			}
			if (HasPropertyValue(domainDNSNode.DirectoryEntry, "managedBy")) {
				string managerUniqueName = GetSinglePropertyAsString(domainDNSNode.DirectoryEntry, "managedBy");
				if ((managerUniqueName != null) 
				            && (managerUniqueName != string.Empty)) {
					return GetUserOnUniqueName(managerUniqueName);
				}
			}
			throw new ApplicationException(
					string.Format(Resx.ErrorMessages.NoDomainManagerFoundError));
		}
		
		/// <summary>
		/// Gets the users who belong on a group 
		/// </summary>
		/// <param name="groupDistinguishedName">Unique name of the group</param>
		/// <returns>Returns a list of all users in the group</returns>
		[Method("GetGroupUsers",
		SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List, "Users by Group Unique Name", "Get a list of Users that belongs to the Group, by specifying the Group Unique Name.",
		new string[] {
					}, new string[] {
				}, new string[] {
					"name",
					"distinguishedName",
					"objectClass",
					"sAMAccountName",
					"mail",
					"description",
					"manager",
					"domainname"
				})]
		public List<UserNode> GetGroupUsers(
		[Parameter("groupDistinguishedName", SoType.Text, "Group Unique Name", "Unique name of the group which users you would like to resolve")]
		string groupDistinguishedName) {
			GroupNode groupNode = new GroupNode();
			groupNode.ServiceConfiguration = this.ServiceConfiguration;
			groupNode.DistinguishedName = groupDistinguishedName;
			if (groupNode.ObjectClass != "group") {
				throw new ApplicationException(Resx.ErrorMessages.InvalidGroupError);
			}
			List<UserNode> users = new List<UserNode>();
			// The HasPropertyValue guard avoids enumerating a missing member attribute.
			if (HasPropertyValue(groupNode.DirectoryEntry, "member")) {
				IEnumerator members = GetProperty(groupNode.DirectoryEntry, "member");
				while (members.MoveNext()) {
					try {
						users.Add(GetUserOnUniqueName(members.Current.ToString()));
					}catch {}
				}
			}
			return users;
		}
		
		/// <summary>
		/// Gets the users who belong on a group 
		/// </summary>
		/// <param name="group">An instance of Group AD object</param>
		/// <returns>Returns a list of all users in the group</returns>
		public static List<UserNode> GetGroupUsers(GroupNode group) {
			List<UserNode> users = new List<UserNode>();
			if (HasPropertyValue(group.DirectoryEntry, "member")) {
				IEnumerator members = GetProperty(group.DirectoryEntry, "member");
				while (members.MoveNext()) {
					try{
						UserNode userNode = new UserNode();
						userNode.ServiceConfiguration = group.ServiceConfiguration;
						userNode.DistinguishedName = members.Current.ToString();
						users.Add(userNode);
					} catch {}
				}
			}
			return users;
		}

		/// <summary>
		/// Checks that a name is an LDAP attribute description (name or OID, with optional options).
		/// </summary>
		/// <param name="name">attribute name to check</param>
		/// <returns>true if the name only contains letters, digits, '-', '.' or ';'</returns>
		private static bool IsValidAttributeName(string name) {
			foreach (char c in name) {
				if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') 
				            || c == '-' || c == '.' || c == ';')) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Escapes a value for use inside an LDAP search filter.
		/// </summary>
		/// <param name="value">value to escape</param>
		/// <param name="allowWildcards">whether '*' is kept as a wildcard</param>
		/// <returns>The escaped value</returns>
		private static string EscapeFilterValue(string value, bool allowWildcards) {
			if (value == null) {
				return value;
			}
			StringBuilder escaped = new StringBuilder();
			foreach (char c in value) {
				switch (c) {
					case '\\':
						escaped.Append("\\5c");
						break;
					case '(':
						escaped.Append("\\28");
						break;
					case ')':
						escaped.Append("\\29");
						break;
					case '\0':
						escaped.Append("\\00");
						break;
					case '*':
						escaped.Append(allowWildcards ? "*" : "\\2a");
						break;
					default:
						escaped.Append(c);
						break;
				}
			}
			return escaped.ToString();
		}
	}
}
