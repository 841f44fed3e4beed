/*
 * Configures an authorization server during a package install: it registers classes, objects and
 * actions, creates roles, grants, denies or revokes rights, breaks inheritance and changes owners.
 * Execute is sealed and wraps the subclass's ExecuteTarget in logging and a catch-all, so an
 * exception becomes a false result. Most helpers open a connection context from ConnectionString,
 * get a client through ConnectionHelper, look the item up by ID or name, validate it, then act.
 * Overloads that take rights as text resolve the class, turn the names into a mask with
 * ParseRights, then call the Int64 overload. A few lookups query the host server database
 * directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.Categories.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Client;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Authorization;
using System.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Workflow.Management;
using Role = SourceCode.Security.UserRoleManager.Management.Role;

namespace SourceCode.Install.Package.Actions.Authorization
{
	/// <summary>
	/// Subclasses implement ExecuteTarget and call the internal helpers below to do the actual
	/// server work.
	/// </summary>
	public abstract class AuthorizationBase : ActionBase
	{
		#region Constants

		/// <summary>
		/// Keys of the target parameters that subclasses read; changing a value changes which
		/// parameter key is looked up.
		/// </summary>
		public static class Constants
		{
			public static class TargetParameters
			{
				public static class Authorization
				{
					public const string ClassId = "ClassId";
					public const string ClassName = "ClassName";
					public const string ParentClassId = "ParentClassId";
					public const string ParentClassName = "ParentClassName";

					public const string ObjectId = "ObjectId";
					public const string ObjectName = "ObjectName";
					public const string ParentObjectId = "ParentObjectId";

					public const string ActionId = "ActionId";
					public const string ActionName = "ActionName";

					public const string Inherit = "Inherit";
					public const string Propagate = "Propagate";

					public const string Rights = "Rights";
					public const string Mask = "Mask";

					public const string InheritanceRightOption = "InheritanceRightOption";
				}

				public static class Category
				{
					public const string SystemName = "CategorySystemName";
					public const string FullPath = "CategoryFullPath";
				}

				public static class Identity
				{
					public const string FQN = "IdentityFQN";
					public const string Name = "IdentityName";
					public const string Type = "IdentityType";
				}

				public static class Role
				{
					public const string Name = "RoleName";
					public const string DisplayName = "RoleDisplayName";
					public const string Description = "RoleDescription";
					public const string CreateParentClass = "CreateParentClass";
				}

				public static class ServerUser
				{
					public const string User = "User";
					public const string Action = "Action";
					public const string Admin = "HasAdminRights";
					public const string Export = "HasExportRights";
					public const string Impersonate = "HasImpersonateRights";
				}
			}
		}
		#endregion Constants

		#region Member Variables

		/// <summary>
		/// Raw configured value; it may be a variable name that the ConnectionString getter
		/// resolves through the variable store.
		/// </summary>
		private String _connectionString;
		/// <summary>
		/// Static caches for GetServerAdminUsers and GetServerAdminGroups, shared across all
		/// instances; once the matching Fetched flag is set the database is not queried again, even
		/// if the cached list is empty.
		/// </summary>
		private static String _serverAdminUsers;
		private static String _serverAdminGroups;
		private static Boolean _serverAdminUsersFetched;
		private static Boolean _serverAdminGroupsFetched;

		#endregion Member Variables

		#region Constructors
		/// <summary>
		/// Default Class Constructor
		/// </summary>
		public AuthorizationBase()
		{
			// Ordering comes from the base type, not the concrete subclass, so authorization
			// actions sort together unless a subclass assigns SortOrder itself.
			SortOrder = Component.GetDefaultOrderingForType(typeof(AuthorizationBase));
		}
		#endregion Constructors

		#region Actions

		[ActionProperty(true, DesiredValueType = DesiredValueType.K2ConnectionString)]
		public String ConnectionString
		{
			// The stored value is first treated as a variable name; when the store gives back
			// nothing non-empty, the raw value itself is used as the connection string.
			get
			{
				String value = Store.GetVariable(_connectionString);
				if (String.IsNullOrEmpty(value))
					value = _connectionString;

				return value;
			}
			set { _connectionString = value; }
		}
		#endregion Actions

		/// <summary>
		/// Abstract method for executing a specific action against a target.
		/// </summary>
		/// <param name="target">Target to perform the action against</param>
		public abstract bool ExecuteTarget(Target target);

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public sealed override Boolean Execute(Target target)
		{
			// Indent and unindent are paired around the call; because exceptions are caught in
			// between, the unindent is always reached and the log nesting stays balanced.
			Log.WriteIndent(String.Format("Start {0} '{1}'", Name, target?.ID));

			Boolean success = false;

			// Any exception from ExecuteTarget is logged and swallowed, so callers only see false;
			// success keeps its initial false when it throws.
			try
			{
				success = ExecuteTarget(target);
			}
			catch (Exception ex)
			{
				Log.WriteError(String.Format("Failed: {0}", ex), Array.Empty<Object>());
			}

			Log.WriteUnindent(String.Format("Finish {0} '{1}'. Successful: {2}", Name, target?.ID, success));

			return success;
		}

		/// <summary>
		/// Parses the rights.
		/// </summary>
		/// <param name="rights">The rights.</param>
		/// <param name="classID">The class ID.</param>
		/// <exception cref="System.ArgumentNullException">classID</exception>
		internal Int64 ParseRights(String rights, Guid classID)
		{
			// An empty class ID is rejected before any connection is opened, since the valid right
			// names are looked up per class.
			if (classID == Guid.Empty)
				throw new ArgumentNullException("classID");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				// Maps each action name of the class to its mask; Dictionary.Add throws if the
				// class reports two actions with the same name, and later lookups are
				// case-sensitive.
				Dictionary<String, Int64> actions = new Dictionary<String, Int64>();
				foreach (IAuthorizationAction action in client.GetAllActions(classID))
					actions.Add(action.Name, action.Mask);

				// Full is always accepted: if the class defines no action of that name it maps to
				// -1, all bits set, so OR-ing it with anything gives -1.
				if (!actions.ContainsKey("Full"))
					actions.Add("Full", -1);

				// Int64.MinValue marks that no right has been applied yet, so the first right
				// replaces it instead of being OR-ed in. Example: with Read=1 and Write=2,
				// 'Read|Write' gives 1, then 1|2=3; 'Read|Full' gives -1.
				var mask = Int64.MinValue;
				// Rights are separated by '|'; an empty string splits into one empty name, which
				// throws unless an action has that name, and any unknown name aborts the whole
				// parse.
				foreach (string right in rights.Split('|'))
				{
					if (actions.ContainsKey(right))
						mask = (mask == Int64.MinValue) ? actions[right] : (mask | actions[right]);
					else
						throw new Exception(Resources.InvalidRightsException);
				}

				return mask;
			}
		}

		/// <summary>
		/// Ensures a class exists under the given name and returns its ID. An optional parent is
		/// resolved by ID or name and must exist; a missing class is created, an existing class
		/// whose ID differs from a non-empty id is deregistered and recreated with that id, and
		/// otherwise the class and its parent are only validated.
		/// </summary>
		internal Guid RegisterClass(String name, Guid id, String parentName, Guid parentID, bool inherit, bool propagate)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				// Validate
				var client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				IAuthorizationClass thisClass = null;
				IAuthorizationClass parentClass = null;

				if (parentID != Guid.Empty || !String.IsNullOrEmpty(parentName))
				{
					Log.Write("Validate Parent");
					// GetClass gets both ID and name; whichever was missing is then filled in from
					// the found class so the later Validate calls compare both.
					parentClass = client.GetClass(parentID, parentName);

					if (parentClass == null)
						throw new Exception(String.Format(Resources.ItemDoesNotExistException, parentID != Guid.Empty ? parentID.ToString() : parentName));

					// Do the validation
					parentClass.Validate(parentID, parentName);

					if (parentID == Guid.Empty)
						parentID = parentClass.ID;
					if (String.IsNullOrEmpty(parentName))
						parentName = parentClass.Name;
				}

				// The existing class is found by name only, so a non-empty id decides below
				// whether it is kept or replaced.
				thisClass = client.GetClass(name);
				if (thisClass == null)
				{
					// Register
					Log.Write("Register new instance");
					// With no parent class found, the parent reference is built from parentID, or
					// from the class's own id argument when parentID is empty too.
					thisClass = new AuthorizationClass(id != Guid.Empty ? id : Guid.NewGuid())
					{
						Name = name,
						ParentClass = parentClass == null ? AuthorizationClass.CreateEntity(parentID != Guid.Empty ? parentID : id) : parentClass,
						Inherit = inherit,
						Propagate = propagate
					};

					return client.Register(thisClass);
				}

				if (id != Guid.Empty && thisClass.ID != id)
				{
					//Class id does not match the id specified. Deregister the existing class and create new one with the specified ID
					Log.Write("Instance ID different from specified ID, re-registering class.");
					// Deregistering first removes the old class so the same name can be registered
					// again under the requested id.
					client.DeregisterClass(thisClass.ID);

					thisClass = new AuthorizationClass(id)
					{
						Name = name,
						ParentClass = parentClass == null ? AuthorizationClass.CreateEntity(parentID != Guid.Empty ? parentID : id) : parentClass,
						Inherit = inherit,
						Propagate = propagate
					};

					return client.Register(thisClass);
				}

				Log.Write("Registered instance exists. Do Validate.");
				// Validate receives the caller's id and name; either may be empty here when only
				// the other was supplied.
				thisClass.Validate(id, name);
				thisClass.ParentClass.Validate(parentID, parentName);

				return thisClass.ID;
			}
		}

		/// <summary>
		/// Ensures an authorization object exists and returns its ID. A parent given by ID must
		/// already exist and the class must be found by ID or name; a new object takes the given
		/// name, or the class name when that is empty, plus the optional owner. An object already
		/// found under id is only validated, never updated.
		/// </summary>
		internal Guid RegisterObject(string name, Guid id, Guid parentID, Guid classID, string className, bool inherit, bool propagate, IIdentityReference owner = null)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				// Validate
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				IAuthorizationObject thisObject = null;
				IAuthorizationObject parentObject = null;
				IAuthorizationClass thisClass = null;

				if (parentID != Guid.Empty)
				{
					Log.Write("Validate Parent");
					parentObject = client.GetObject(parentID);

					if (parentObject == null)
						throw new Exception(String.Format(Resources.ItemDoesNotExistException, parentID.ToString()));

					// Do the validation
					parentObject.Validate(parentID, null);

					if (parentID == Guid.Empty)
						parentID = parentObject.ID;
				}

				Log.Write("Validate class");
				// The class is required: when neither ID nor name matches, an exception stops
				// registration before anything is created.
				thisClass = client.GetClass(classID, className);

				if (thisClass == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, classID != Guid.Empty ? classID.ToString() : className));

				// Do the validation
				thisClass.Validate(classID, className);

				if (classID == Guid.Empty)
					classID = thisClass.ID;
				if (String.IsNullOrEmpty(className))
					className = thisClass.Name;

				// Lookup is by id alone; the name is only compared through Validate when the
				// object already exists.
				thisObject = client.GetObject(id);
				if (thisObject == null)
				{
					// Register
					Log.Write("Register new instance");
					thisObject = new AuthorizationObject(id != Guid.Empty ? id : Guid.NewGuid())
					{
						Name = String.IsNullOrEmpty(name) ? className : name,
						ParentObject = parentObject == null ? AuthorizationObject.CreateEntity(parentID != Guid.Empty ? parentID : id) : parentObject,
						Class = thisClass == null ? AuthorizationObject.CreateEntity(classID) : thisClass,
						Inherit = inherit,
						Propagate = propagate
					};
					// The owner is set only when supplied; otherwise the new object keeps its
					// default owner.
					if (owner != null)
						thisObject.Owner = owner;

					return client.Register(thisObject);
				}

				Log.Write("Instance already registered. Do validate only.");
				thisObject.Validate(id, name);
				thisObject.ParentObject.Validate(parentID, null);
				thisObject.Class.Validate(classID, className);

				return thisObject.ID;
			}
		}

		/// <summary>
		/// Registers each service type from the host database that has no authorization object yet,
		/// under parentObjectId with the given class and owner. The owner is resolved once before
		/// the loop, so an unknown owner throws before anything is registered; rows already present
		/// are skipped, so repeated runs add only new ones.
		/// </summary>
		internal bool RegisterServiceTypeObjects(Guid parentObjectId, Guid classId, string className, bool inherit, bool propagate, string ownerFqn, IdentityType identityType)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				IIdentityReference owner = GetIdentityReference(ownerFqn, identityType);

				foreach (DBQueryResultRow dbRow in GetServiceTypes())
				{
					// Existence is checked directly against the authorization object table, and
					// the row's Guid becomes the object ID.
					if (!IsObjectExistsInAuthFramework(new Guid(dbRow["Guid"])))
					{
						Log.Write($"Current ServiceType details: ServiceType.Guid = {dbRow?["Guid"]}. ServiceType.Name = {dbRow?["Name"]}");
						RegisterObject(dbRow["Name"], new Guid(dbRow["Guid"]), parentObjectId, classId, className, inherit, propagate, owner);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Registers each missing service instance with its service type's object as parent;
		/// RegisterObject throws when that parent object does not exist, so service types must be
		/// registered first, for example through RegisterServiceTypeObjects.
		/// </summary>
		internal bool RegisterServiceInstanceObjects(Guid classId, string className, bool inherit, bool propagate, string ownerFqn, IdentityType identityType)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				IIdentityReference owner = GetIdentityReference(ownerFqn, identityType);

				foreach (DBQueryResultRow dbRow in GetServiceInstances())
				{
					if (!IsObjectExistsInAuthFramework(new Guid(dbRow["Guid"])))
					{
						Log.Write($"Current ServiceType and ServiceInstance details: ServiceType.Guid = {dbRow?["ServiceTypeGuid"]}. ServiceInstance.Guid = {dbRow?["Guid"]}. ServiceInstance.Name = {dbRow?["Name"]}");
						RegisterObject(dbRow["Name"], new Guid(dbRow["Guid"]), new Guid(dbRow["ServiceTypeGuid"]), classId, className, inherit, propagate, owner);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Ensures an action exists for a class and returns its ID. The class, when given by ID or
		/// name, must exist; a new action gets the given mask, while an existing one is only
		/// validated, so its mask is not changed here (UpdateActionMask does that).
		/// </summary>
		internal Guid RegisterAction(String name, Guid id, Guid classID, String className, Int64 mask)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				// Validate
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				IAuthorizationClass thisClass = null;
				IAuthorizationAction thisAction = null;

				if (classID != Guid.Empty || !String.IsNullOrEmpty(className))
				{
					thisClass = client.GetClass(classID, className);

					if (thisClass == null)
						throw new Exception(String.Format(Resources.ItemDoesNotExistException, classID != Guid.Empty ? classID.ToString() : className));

					// Do the validation
					thisClass.Validate(classID, className);

					if (classID == Guid.Empty)
						classID = thisClass.ID;
					if (String.IsNullOrEmpty(className))
						className = thisClass.Name;
				}

				// After the class is resolved, classID holds its real ID even when only className
				// was passed, so the lookup is scoped to that class.
				thisAction = client.GetAction(id, name, classID);
				if (thisAction == null)
				{
					// Register
					Log.Write("Register new instance");
					thisAction = new AuthorizationAction(id != Guid.Empty ? id : Guid.NewGuid())
					{
						Name = name,
						Class = thisClass == null ? AuthorizationClass.CreateEntity(classID != Guid.Empty ? classID : id) : thisClass,
						Mask = mask
					};

					return client.Register(thisAction);
				}

				Log.Write("Instance already registered. Do validate only.");
				thisAction.Validate(id, name);
				thisAction.Class.Validate(classID, className);

				return thisAction.ID;
			}
		}

		/// <summary>
		/// Creates the role with the given items if it does not exist; otherwise it updates the
		/// display name and description only where a non-empty new value differs, adds missing
		/// items and saves. On creation an empty display name falls back to the role name.
		/// </summary>
		internal void AddRole(String name, String displayName, String description, IEnumerable<RoleItem> roleItems)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				UserRoleManager urm = ConnectionHelper.GetServerInstance<UserRoleManager>(context);
				Role thisRole = urm.GetRole(name);
				if (thisRole == null)
				{
					Log.Write(String.Format("Create Role instance for '{0}'", name));
					Role role = new Role(name)
					{
						Description = description,
						DisplayName = String.IsNullOrEmpty(displayName) ? name : displayName
					};
					foreach (RoleItem roleItem in roleItems)
						role.RoleItems.Add(roleItem);

					Log.Write("Create using Role instance");
					urm.CreateRole(role);

					return;
				}

				Log.Write(String.Format("Role '{0}' already exist.", name));

				// Empty arguments leave the existing values alone, so a display name or
				// description can't be cleared this way.
				if (!String.IsNullOrEmpty(displayName) && !String.Equals(thisRole.DisplayName, displayName, StringComparison.CurrentCulture))
				{
					Log.Write("Update role displayname.");
					thisRole.DisplayName = displayName;
				}

				if (!String.IsNullOrEmpty(description) && !String.Equals(thisRole.Description, description, StringComparison.CurrentCulture))
				{
					Log.Write("Update role description.");
					thisRole.Description = description;
				}

				Log.Write("Ensure RoleItems");
				// This may already save the role if items were added; the UpdateRole below still
				// runs so display name or description changes are saved when no item was added.
				AddRoleItemsToRole(thisRole, roleItems);

				Log.Write("Update to ensure all needed Authorization Sync is done.");
				urm.UpdateRole(thisRole);
			}
		}

		/// <summary>
		/// Like AddRole, but the role is backed by an authorization class with the role's name
		/// under the given parent, and the class ID is stored as the role's AuthorizationGuid.
		/// </summary>
		internal void AddSystemRole(String name, String displayName, String description, IEnumerable<RoleItem> roleItems, Guid parentClassID, String parentClassName, bool inherit, bool propagate)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				UserRoleManager urm = ConnectionHelper.GetServerInstance<UserRoleManager>(context);
				Role thisRole = urm.GetRole(name);
				if (thisRole == null)
				{
					Log.Write(String.Format("Register Class for '{0}'", name));
					// The class is registered before the role so that its ID can be put on the new
					// role.
					var authGuid = RegisterClass(name, Guid.NewGuid(), parentClassName, parentClassID, inherit, propagate);

					Log.Write(String.Format("Create Role instance for '{0}'", name));
					Role role = new Role(name)
					{
						AuthorizationGuid = authGuid,

						Description = description,
						DisplayName = String.IsNullOrEmpty(displayName) ? name : displayName
					};
					foreach (RoleItem roleItem in roleItems)
						role.RoleItems.Add(roleItem);

					Log.Write("Create using Role instance");
					urm.CreateRole(role);

					return;
				}

				Log.Write(String.Format("Role '{0}' already exist.", name));

				Log.Write(String.Format("Register Class for '{0}'", name));
				// Passing the role's AuthorizationGuid makes RegisterClass recreate a same-named
				// class whose ID differs, keeping class and role linked; a missing class is
				// created with that ID.
				RegisterClass(name, thisRole.AuthorizationGuid, parentClassName, parentClassID, inherit, propagate);

				if (!String.IsNullOrEmpty(displayName) && !String.Equals(thisRole.DisplayName, displayName, StringComparison.CurrentCulture))
				{
					Log.Write("Update role displayname.");
					thisRole.DisplayName = displayName;
				}

				if (!String.IsNullOrEmpty(description) && !String.Equals(thisRole.Description, description, StringComparison.CurrentCulture))
				{
					Log.Write("Update role description.");
					thisRole.Description = description;
				}

				Log.Write("Ensure RoleItems");
				AddRoleItemsToRole(thisRole, roleItems);

				Log.Write("Update to ensure all needed Authorization Sync is done.");
				urm.UpdateRole(thisRole);
			}
		}

		/// <summary>
		/// Loads the role by name, throwing if it doesn't exist, then adds the items through the
		/// Role overload.
		/// </summary>
		internal void AddRoleItemsToRole(String roleName, IEnumerable<RoleItem> roleItems)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				UserRoleManager urm = ConnectionHelper.GetServerInstance<UserRoleManager>(context);
				Role thisRole = urm.GetRole(roleName);
				if (thisRole == null)
					throw new Exception(String.Format(Resources.RoleNotFoundException, roleName));

				AddRoleItemsToRole(thisRole, roleItems);
			}
		}

		/// <summary>
		/// Adds only items that are not already present and saves only when at least one was added,
		/// so a second call with the same items writes nothing.
		/// </summary>
		internal void AddRoleItemsToRole(Role role, IEnumerable<RoleItem> roleItems)
		{
			if (role == null)
				throw new ArgumentNullException("role");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				UserRoleManager urm = ConnectionHelper.GetServerInstance<UserRoleManager>(context);

				var updateRole = false;
				foreach (RoleItem roleItem in roleItems)
				{
					// An item counts as present when an existing item has the same runtime type
					// and a name equal ignoring case; the same name with a different item type is
					// still added.
					if (role.RoleItems.OfType<RoleItem>().Any(i => i.GetType() == roleItem.GetType() && i.Name.Equals(roleItem.Name, StringComparison.OrdinalIgnoreCase)))
						Log.Write(String.Format("'{0}' already part of the role '{1}'.", roleItem.Name, role.Name));
					else
					{
						Log.Write(String.Format("Add '{0}' to role '{1}'.", roleItem.Name, role.Name));
						role.RoleItems.Add(roleItem);
						updateRole = true;
					}
				}

				if (updateRole)
				{
					Log.Write("Update using Role instance");
					urm.UpdateRole(role);
				}
			}
		}

		/// <summary>
		/// Appends a permission entry for the user to the server's current admin list and writes
		/// the whole list back, returning the server's result. The list is not searched for an
		/// existing entry for the same user before the append.
		/// </summary>
		internal bool AddServerUser(String username, Boolean adminRights, Boolean exportRights, Boolean canImpersonate)
		{
			Log.Write(String.Format("User: {0}", username));
			Log.Write(String.Format("Admin:{0}, Export: {1}, Impersonate: {2}", adminRights, exportRights, canImpersonate));

			bool success;

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{

				var client = ConnectionHelper.GetServerInstance<WorkflowManagementServer>(context);

				var permission = new AdminPermission
				{
					Admin = adminRights,
					CanImpersonate = canImpersonate,
					Export = exportRights,
					UserName = username
				};

				var list = client.GetAdminPermissions();
				list.Add(permission);

				success = client.UpdateAdminUsers(list);
			}

			Log.Write(String.Format("Updated admin permissions. Successful: {0}", success));

			return success;
		}

		[CommonAttribute.AvailableAsVariable()]
		public static String GetServerAdminUsers()
		{
			// The result is cached for the lifetime of the type: the first call runs the query and
			// sets the flag, and later calls return the cached comma-separated list.
			if (!_serverAdminUsersFetched)
			{
				Log.Write("Getting Server Admin Users");
				string hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

				// Selects enabled identities that are server users with admin set;
				// GetServerAdminGroups runs the same query with only the identity type filter
				// value changed.
				DBQueryResultList hostUsers = DBQuery.RunQuery("SELECT SU.[User] FROM [Server].[ServerUser] SU INNER JOIN [Identity].[Identity] I ON SU.[User] = I.[FQN] WHERE I.[Enabled] = 1 AND SU.[Admin] = 1 AND I.[Type] = 1", hostServerConnectionString);

				// Joins the first column of each row with commas; no rows give an empty string.
				_serverAdminUsers = String.Join(",", hostUsers.Select(r => r.FirstValue).ToArray());

				Log.Write(String.Format("adminUsers = {0}", _serverAdminUsers));

				if (String.IsNullOrEmpty(_serverAdminUsers))
					Log.Write("No admin users found.");

				_serverAdminUsersFetched = true;
			}

			return _serverAdminUsers;
		}

		[CommonAttribute.AvailableAsVariable()]
		public static String GetServerAdminGroups()
		{
			if (!_serverAdminGroupsFetched)
			{
				Log.Write("Getting Server Admin Groups");
				string hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

				DBQueryResultList hostGroups = DBQuery.RunQuery("SELECT SU.[User] FROM [Server].[ServerUser] SU INNER JOIN [Identity].[Identity] I ON SU.[User] = I.[FQN] WHERE I.[Enabled] = 1 AND SU.[Admin] = 1 AND I.[Type] = 3", hostServerConnectionString);
				_serverAdminGroups = String.Join(",", hostGroups.Select(r => r.FirstValue).ToArray());

				Log.Write(String.Format("adminGroups = {0}", _serverAdminGroups));

				if (String.IsNullOrEmpty(_serverAdminGroups))
					Log.Write("No admin groups found.");

				_serverAdminGroupsFetched = true;
			}

			return _serverAdminGroups;
		}

		/// <summary>
		/// Runs a stored procedure on the host server connection string from the variable store;
		/// callers read each row's Guid, Name and ServiceTypeGuid columns.
		/// </summary>
		internal DBQueryResultList GetServiceInstances()
		{
			Log.Write("Getting Service Instances");
			string hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
			var serviceInstances = DBQuery.RunQuery("EXEC [SmartBroker].[GetServiceInstances]", hostServerConnectionString);
			Log.Write($"Found {serviceInstances.Count} Service Instances");
			return serviceInstances;
		}

		/// <summary>
		/// Same pattern as GetServiceInstances with a different stored procedure; callers read the
		/// Guid and Name columns.
		/// </summary>
		internal DBQueryResultList GetServiceTypes()
		{
			Log.Write("Getting Service Types");
			string hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
			var serviceInstances = DBQuery.RunQuery("EXEC [SmartBroker].[GetServiceTypes]", hostServerConnectionString);
			Log.Write($"Found {serviceInstances.Count} Service Types");
			return serviceInstances;
		}

		/// <summary>
		/// Resolves an identity by name and type; an empty name throws ArgumentNullException and an
		/// unknown identity throws, so callers never receive null.
		/// </summary>
		internal IIdentityReference GetIdentityReference(String identityName, IdentityType identityType)
		{
			if (String.IsNullOrEmpty(identityName))
				throw new ArgumentNullException("identityName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				IIdentityReference identity = client.GetIdentity(identityName, identityType);
				if (identity == null)
					throw new Exception(String.Format(Resources.IdentityDoesNotExistException, identityName));

				return identity;
			}
		}

		/// <summary>
		/// Returns the authorization ID stored on the role; grants, denies and inheritance changes
		/// on a role act on the object with this ID.
		/// </summary>
		internal Guid GetRoleAuthorizationGuid(String roleName)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				Role role = ConnectionHelper.GetServerInstance<UserRoleManager>(context).GetRole(roleName);
				if (role == null)
					throw new Exception(String.Format(Resources.RoleNotFoundException, roleName));

				return role.AuthorizationGuid;
			}
		}

		/// <summary>
		/// Returns the Guid of a category found by system name and backslash-separated path; an
		/// empty path gives the root category's Guid. Callers use this Guid as an authorization
		/// object ID.
		/// </summary>
		internal Guid GetCategoryAuthorizationGuidByFullPath(String systemName, String path)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				Category cat;
				CategoryServer categoryServer = ConnectionHelper.GetServerInstance<CategoryServer>(context);
				CategoryManager categoryManager = categoryServer.GetCategoryManager(systemName, false);
				if (String.IsNullOrEmpty(path))
					return categoryManager.RootCategory.Guid;

				// The path is resolved to a numeric category ID first, then that single ID is
				// loaded through an explorer to read its Guid; no result means the path was not
				// found.
				int categoryId = categoryServer.FindCategoryIdByPathName(categoryManager, path, "\\", false);
				var list = new List<int>() { categoryId };
				CategoryExplorer explorer = categoryServer.GetCategoryExplorer(systemName, false, list);
				cat = explorer.Categories.FirstOrDefault();
				if (cat == null)
					throw new Exception(String.Format(Resources.errorCategoryNotFound, systemName, path));

				return cat.Guid;
			}
		}

		#region Grant, Deny, Revoke

		/// <summary>
		/// The overloads form a chain: the text-rights version resolves the class and parses the
		/// names, the identity-name version resolves the identity, and this version validates the
		/// class and grants.
		/// </summary>
		internal void GrantClassRight(Guid classID, string className, IIdentityReference identity, Int64 rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				IAuthorizationClass thisClass = client.GetClass(classID, className);
				if (thisClass == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, classID != Guid.Empty ? classID.ToString() : className));

				thisClass.Validate(classID, className);
				client.GrantClassRights(identity, thisClass.ID, rights);
			}
		}

		internal void GrantClassRight(Guid classID, string className, String identityName, IdentityType identityType, Int64 rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{

				IIdentityReference identity = GetIdentityReference(identityName, identityType);
				GrantClassRight(classID, className, identity, rights);
			}
		}

		internal void GrantClassRight(Guid classID, string className, String identityName, IdentityType identityType, String rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				IAuthorizationClass thisClass = client.GetClass(classID, className);
				if (thisClass == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, classID != Guid.Empty ? classID.ToString() : className));

				// ParseRights needs the real class ID, which classID may not hold when only
				// className was passed; the original arguments are still passed on, so the class
				// is looked up again further down.
				GrantClassRight(classID, className, identityName, identityType, ParseRights(rights, thisClass.ID));
			}
		}

		/// <summary>
		/// Revokes by the identity's FQN and type rather than by the reference itself; otherwise it
		/// follows the same lookup and validation as GrantClassRight.
		/// </summary>
		internal void RevokeClassRights(Guid classID, string className, IIdentityReference identity, Int64 rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);
				IAuthorizationClass thisClass = client.GetClass(classID, className);

				if (thisClass == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, classID != Guid.Empty ? classID.ToString() : className));

				thisClass.Validate(classID, className);
				client.RevokeClassRights(identity.FullyQualifiedName.FQN, identity.Type, thisClass.ID, rights);
			}
		}

		internal void RevokeClassRights(Guid classID, string className, String identityName, IdentityType identityType, Int64 rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				IIdentityReference identity = GetIdentityReference(identityName, identityType);
				RevokeClassRights(classID, className, identity, rights);
			}
		}

		internal void RevokeClassRights(Guid classID, string className, String identityName, IdentityType identityType, String rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				IAuthorizationClass thisClass = ConnectionHelper.GetServerInstance<AuthorizationClient>(context).GetClass(classID, className);

				if (thisClass == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, classID != Guid.Empty ? classID.ToString() : className));

				RevokeClassRights(classID, className, identityName, identityType, ParseRights(rights, thisClass.ID));
			}
		}

		/// <summary>
		/// Grants directly on the object ID; the existence check is done by the text-rights
		/// overload before it calls down to here.
		/// </summary>
		internal void GrantObjectRight(Guid objectID, IIdentityReference identity, Int64 rights)
		{
			if (objectID == Guid.Empty)
				throw new ArgumentNullException("objectID");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				ConnectionHelper.GetServerInstance<AuthorizationClient>(context).GrantObjectRights(identity, objectID, rights);
			}
		}

		/// <summary>
		/// Changes the mask of an existing action of a named class; both names are required and
		/// must exist, and when the mask already matches, nothing is written.
		/// </summary>
		internal void UpdateActionMask(string actionName, string className, Int64 rights)
		{
			if (String.IsNullOrEmpty(actionName))
				throw new ArgumentNullException("actionName");
			if (String.IsNullOrEmpty(className))
				throw new ArgumentNullException("className");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				//Validation
				var client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);
				var classObject = client.GetClass(className);
				if (classObject == null)
					throw new ArgumentOutOfRangeException("className", $"Class name '{className}' does not exist in the Authorization Framework");
				var action = client.GetAction(actionName, classObject.ID);
				if (action == null)
					throw new ArgumentOutOfRangeException("actionName", $"Action name '{actionName}' for Class '{className}' does not exist in the Authorization Framework");

				if (action.Mask == rights)
				{
					Log.Write("Action '{0}' for class '{1}': Rights are the same, skipping rights mask update.", actionName, className);
					return;
				}

				action.Mask = rights;
				client.Update(action);
			}
		}

		/// <summary>
		/// Grants rights on the categories root object and on every non-inheriting object below it,
		/// skipping the System subtree. Inheriting objects are skipped because the grant reaches
		/// them through their parents; each grant parses the rights against that object's own
		/// class, so the names must be valid for every class involved.
		/// </summary>
		internal void GrantObjectsRightOnClassTypeWhereInheritanceBroken(Guid classID, String identityName, IdentityType identityType, String rights)
		{
			if (classID == Guid.Empty)
				throw new ArgumentNullException(nameof(classID));

			using (var context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				var client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);
				var objects = client.GetObjects();
				// classID is matched against the IDs in the full object list and serves only as an
				// existence check here.
				var smartObjectRootAuthorizedClass = objects.FirstOrDefault(o => o.ID == classID);
				if (smartObjectRootAuthorizedClass == null)
					throw new ArgumentOutOfRangeException(nameof(classID), $"Class object '{classID}' does not exist in the Authorization tree");

				// The root is found by name: an object called 'root' whose parent has the name in
				// the literal, both compared ignoring case.
				var smartObjectRootCategory = objects.FirstOrDefault(o => o.Name.Equals("root", StringComparison.OrdinalIgnoreCase) && o.ParentObject.Name.Equals("SmartObject Categories", StringComparison.OrdinalIgnoreCase));
				if (smartObjectRootCategory == null)
					throw new ArgumentNullException("'SmartObject Categories\\\\root' does not exist in the Authorization tree");

				var smartObjectSystemCategory = objects.FirstOrDefault(o => o.Name.Equals("System", StringComparison.OrdinalIgnoreCase) && o.ParentObject.ID == smartObjectRootCategory.ID);
				if (smartObjectSystemCategory == null)
					throw new ArgumentNullException("'SmartObject Categories\\\\root\\\\System' does not exist in the Authorization tree");

				//Grant on the top-level class folder object
				client.GrantObjectRights(identityName, identityType, smartObjectRootCategory.ID, ParseRights(rights, smartObjectRootCategory.Class.ID));

				//Grant everything in the entire authz tree
				foreach (var obj in objects)
				{
					if (obj.Inherit)
						continue; //a class object whose inherit flag is TRUE will take all the granted/denied objects/rights from its parent objects

					//a class object whose inherit flag is FALSE:
					//(1) Object is a descendant of SmartObjects root category
					//And
					//(2) Object is NOT a descendant of the System category
					if (IsObjectEqualToOrChildOf(obj, smartObjectRootCategory, objects)
						&& !IsObjectEqualToOrChildOf(obj, smartObjectSystemCategory, objects))
					{
						client.GrantObjectRights(identityName, identityType, obj.ID, ParseRights(rights, obj.Class.ID));
					}
					//else - if inherit flag is FALSE and the above criteria is NOT met, then nothing to do
				}
			}
		}

		/// <summary>
		/// Walks up from obj through ParentObject IDs, looking each parent up in objectList; it
		/// returns false when it reaches an object that is its own parent or a parent missing from
		/// the list. Example: with P → root → A → B, asking whether B is under root checks B, then
		/// A, then root, and returns true.
		/// </summary>
		private bool IsObjectEqualToOrChildOf(IAuthorizationObject obj, IAuthorizationObject ancestorObject, IEnumerable<IAuthorizationObject> objectList)
		{
			if (obj.ID == ancestorObject.ID)
				return true;

			while (obj != null && obj.ParentObject != null && obj.ID != obj.ParentObject.ID)
			{
				if (obj.ID == ancestorObject.ID)
					return true;

				obj = objectList.FirstOrDefault(o => o.ID == obj.ParentObject.ID);
			}

			return false;
		}

		/// <summary>
		/// Queries the authorization object table on the host database with a parameterized query;
		/// any returned row means the ID exists.
		/// </summary>
		internal bool IsObjectExistsInAuthFramework(Guid objectId)
		{
			Log.Write($"IsObjectExists objectId: {objectId}");

			string hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
			List<DBQueryResultRow> results = DBQuery.RunQuery("SELECT ObjectID FROM [Authorization].[Object] WHERE ObjectID = @ObjectId", hostServerConnectionString, 5, true, CommandType.Text, new SqlParameter("ObjectId", objectId));
			bool exists = results.Count > 0;

			Log.Write($"IsObjectExists = {exists}");
			return exists;
		}

		internal void GrantObjectRight(Guid objectID, String identityName, IdentityType identityType, Int64 rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				IIdentityReference identity = GetIdentityReference(identityName, identityType);
				GrantObjectRight(objectID, identity, rights);
			}
		}

		/// <summary>
		/// Grants on the category's authorization object; the text-rights overload checks that the
		/// object exists and parses the rights against its class.
		/// </summary>
		internal void GrantCategoryObjectRight(String systemName, String fullPath, String identityName, IdentityType identityType, String rights)
		{
			var categoryID = GetCategoryAuthorizationGuidByFullPath(systemName, fullPath);
			GrantObjectRight(categoryID, identityName, identityType, rights);
		}

		internal void GrantObjectRight(Guid objectID, String identityName, IdentityType identityType, String rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				IAuthorizationObject thisObject = ConnectionHelper.GetServerInstance<AuthorizationClient>(context).GetObject(objectID);
				if (thisObject == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, objectID));

				GrantObjectRight(objectID, identityName, identityType, ParseRights(rights, thisObject.Class.ID));
			}
		}

		/// <summary>
		/// Role grants go to the role's authorization object, found by role name.
		/// </summary>
		internal void GrantRoleRight(String roleName, IIdentityReference identity, Int64 rights)
		{
			if (String.IsNullOrEmpty(roleName))
				throw new ArgumentNullException("roleName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				GrantObjectRight(GetRoleAuthorizationGuid(roleName), identity, rights);
			}
		}

		internal void GrantRoleRight(String roleName, String identityName, IdentityType identityType, Int64 rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				IIdentityReference identity = GetIdentityReference(identityName, identityType);
				GrantRoleRight(roleName, identity, rights);
			}
		}

		/// <summary>
		/// The role's object is loaded only to find its class, so the right names are parsed
		/// against that class.
		/// </summary>
		internal void GrantRoleRight(String roleName, String identityName, IdentityType identityType, String rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				Guid guid = GetRoleAuthorizationGuid(roleName);

				IAuthorizationObject thisObject = client.GetObject(guid);
				if (thisObject == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, guid));

				GrantRoleRight(roleName, identityName, identityType, ParseRights(rights, thisObject.Class.ID));
			}
		}

		/// <summary>
		/// Loads the category's object to parse the rights against its class, then calls the Int64
		/// overload, which resolves the category Guid again along with the identity.
		/// </summary>
		internal void GrantCategoryRight(String systemName, String fullPath, String identityName, IdentityType identityType, String rights)
		{
			if (String.IsNullOrEmpty(systemName))
				throw new ArgumentNullException("systemName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				Guid guid = GetCategoryAuthorizationGuidByFullPath(systemName, fullPath);

				IAuthorizationObject thisCategory = client.GetObject(guid);
				if (thisCategory == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, guid));

				GrantCategoryRight(systemName, fullPath, identityName, identityType, ParseRights(rights, thisCategory.Class.ID));
			}
		}

		internal void GrantCategoryRight(String systemName, String fullPath, String identityName, IdentityType identityType, Int64 rights)
		{
			if (String.IsNullOrEmpty(systemName))
				throw new ArgumentNullException("systemName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				GrantCategoryRight(systemName, fullPath, GetIdentityReference(identityName, identityType), rights);
			}
		}

		internal void GrantCategoryRight(String systemName, String fullPath, IIdentityReference identity, Int64 rights)
		{
			if (String.IsNullOrEmpty(systemName))
				throw new ArgumentNullException("systemName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				GrantObjectRight(GetCategoryAuthorizationGuidByFullPath(systemName, fullPath), identity, rights);
			}
		}

		/// <summary>
		/// Denies rights on an object by ID; the role-name overloads reach it through the role's
		/// authorization Guid.
		/// </summary>
		internal void DenyRoleRights(Guid objectID, IIdentityReference identity, Int64 rights)
		{
			if (objectID == Guid.Empty)
				throw new ArgumentNullException("objectID");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				ConnectionHelper.GetServerInstance<AuthorizationClient>(context).DenyObjectRights(identity, objectID, rights);
			}
		}

		internal void DenyRoleRights(String roleName, IIdentityReference identity, Int64 rights)
		{
			if (String.IsNullOrEmpty(roleName))
				throw new ArgumentNullException("roleName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				DenyRoleRights(GetRoleAuthorizationGuid(roleName), identity, rights);
			}
		}

		internal void DenyRoleRights(String roleName, String identityName, IdentityType identityType, Int64 rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				var identity = GetIdentityReference(identityName, identityType);
				DenyRoleRights(roleName, identity, rights);
			}
		}

		internal void DenyRoleRights(String roleName, String identityName, IdentityType identityType, String rights)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				Guid guid = GetRoleAuthorizationGuid(roleName);

				IAuthorizationObject thisObject = client.GetObject(guid);
				if (thisObject == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, guid));

				DenyRoleRights(roleName, identityName, identityType, ParseRights(rights, thisObject.Class.ID));
			}
		}

		/// <summary>
		/// Breaks inheritance on an object; option is passed through to the client unchanged.
		/// </summary>
		internal void BreakObjectInheritance(Guid objectID, InheritanceRightOption option)
		{
			if (objectID == Guid.Empty)
				throw new ArgumentException("objectID");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				ConnectionHelper.GetServerInstance<AuthorizationClient>(context).BreakObjectInheritance(objectID, option);
			}
		}

		internal void BreakClassInheritance(Guid classID)
		{
			if (classID == Guid.Empty)
				throw new ArgumentException("classID");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				ConnectionHelper.GetServerInstance<AuthorizationClient>(context).BreakClassInheritance(classID);
			}
		}

		/// <summary>
		/// Looks the class up by name and throws if it is missing, then breaks inheritance by its
		/// ID.
		/// </summary>
		internal void BreakClassInheritance(String name)
		{
			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);
				IAuthorizationClass thisClass = client.GetClass(name);
				if (thisClass == null)
					throw new Exception(String.Format(Resources.ErrorClassNameNotFound, name));

				client.BreakClassInheritance(thisClass.ID);
			}
		}

		internal void BreakRoleInheritance(String roleName, InheritanceRightOption option)
		{
			if (String.IsNullOrEmpty(roleName))
				throw new ArgumentNullException("roleName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				BreakObjectInheritance(GetRoleAuthorizationGuid(roleName), option);
			}
		}

		/// <summary>
		/// Checks that the category's authorization object exists before breaking inheritance on
		/// it.
		/// </summary>
		internal void BreakCategoryObjectInheritance(String systemName, String fullPath, InheritanceRightOption option)
		{
			if (String.IsNullOrEmpty(systemName))
				throw new ArgumentNullException("systemName");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);
				Guid guid = GetCategoryAuthorizationGuidByFullPath(systemName, fullPath);

				IAuthorizationObject thisCategory = client.GetObject(guid);
				if (thisCategory == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, guid));

				client.BreakObjectInheritance(guid, option);
			}
		}

		/// <summary>
		/// Replaces the owner of an existing object and saves the change with Update; the object is
		/// checked before the identity, so a missing object is reported first.
		/// </summary>
		internal void ChangeObjectOwner(Guid objectID, String identityName, IdentityType identityType)
		{
			if (objectID == Guid.Empty)
				throw new ArgumentNullException("objectID");

			using (ConnectionHelper.ConnectionContext context = new ConnectionHelper.ConnectionContext(ConnectionString))
			{
				AuthorizationClient client = ConnectionHelper.GetServerInstance<AuthorizationClient>(context);

				IAuthorizationObject thisObject = client.GetObject(objectID);
				if (thisObject == null)
					throw new Exception(String.Format(Resources.ItemDoesNotExistException, objectID));

				// GetIdentityReference throws for an unknown identity, so the owner is never set
				// to null here.
				thisObject.Owner = GetIdentityReference(identityName, identityType);
				client.Update(thisObject);
			}
		}
		#endregion
	}
}
