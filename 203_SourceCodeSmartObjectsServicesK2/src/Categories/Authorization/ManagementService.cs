/*
 * Exposes authorization operations as broker-callable methods: listing actions and implemented
 * rights, listing identities that hold rights on an object, turning rights masks into access
 * strings, tracing where a right comes from, reading the audit log, and granting, denying or
 * revoking rights. Most public methods first call CheckUserAccess, then take an
 * AuthorizationClient from GetBaseAPIServer and use its connection inside a using block. Class
 * hierarchies are walked through the shared Cache, which supplies base classes and the actions of
 * each class. Rights travel as bit masks and are turned into strings such as "Allow", "Inherited
 * Deny" or "True". The write paths turn those strings back into masks, and SetUserPermissions and
 * ClearUserPermissions read the current strings through GetUserRights before writing.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using SourceCode.Authorization.Client;
	using SourceCode.Authorization.Filters;
	using SourceCode.Authorization.Interfaces;
	using SourceCode.Categories.Client;
	using SourceCode.Hosting.Server.Interfaces;
	using SourceCode.SmartObjects.Services.K2Management.Attributes;
	using SourceCode.SmartObjects.Services.K2Management.Data;
	using SourceCode.SmartObjects.Services.K2Management.Extensions;
	using SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;
	using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;

	/// <summary>
	/// Each instance owns one Cache built from its broker. The broker supplies the caller's name,
	/// site permission, paging state and service filter, which several methods read or set.
	/// </summary>
	public class ManagementService : K2ManagementServer<AuthorizationClient>
	{
		/// <summary>
		/// Passed to both GetCategoryManager and GetCategoryExplorer in GetCategoryObjectsInfo, so
		/// child categories and data items come from the same category system.
		/// </summary>
		private const int _categorySystemId = 1;

		/// <summary>
		/// Supplies action lists per class id and base-class sequences; every hierarchy walk in
		/// this class reads from it rather than from the client.
		/// </summary>
		private Cache _cache;

		/// <summary>
		/// Public dictionary of accepted IdentityTypes and their values
		/// </summary>
		public static Dictionary<string, IdentityType> IdentityTypes =
			new Dictionary<string, IdentityType>()
				{
					{ "User", IdentityType.User },
					{ "Group", IdentityType.Group },
					{ "Role", IdentityType.Role },
				};

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagementService" /> class.
		/// </summary>
		/// <param name="brokerBase">The broker base.</param>
		public ManagementService(BrokerBase brokerBase)
			: base(brokerBase)
		{
			// The cache is created once here, so every call made through this instance uses the
			// same lookups.
			this._cache = new Cache(brokerBase);
		}

		/// <summary>
		/// Gets the class actions.
		/// </summary>
		/// <param name="ClassId">The class id.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<string> GetClassActions(Guid ClassId)
		{
			List<string> list = new List<string>();
			// Actions come from the cache, not the client, and no CheckUserAccess runs; the list
			// keeps the cache's order and any repeated names.
			foreach (IAuthorizationAction item in this._cache.GetActions(ClassId))
			{
				list.Add(item.Name);
			}
			return list;
		}

		/// <summary>
		/// Gets the rights implemented by class ID.
		/// </summary>
		/// <param name="objectID">The object ID.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public Permissions GetImplementedRightsByClassID(Guid objectID)
		{
			// The repository is scoped by the broker type's schema and object prefix, so the class
			// id is looked up in the store that matches this broker.
			SitesRepository sitesRepository = new SitesRepository(this.BrokerBase.BrokerType.GetSchema(), this.BrokerBase.BrokerType.GetObjectPrefix());
			Permissions permissions = new Permissions();
			// The using block disposes the reader even when a column read throws.
			using (IDataReader dataReader = sitesRepository.GetImplementedRightsByClassID(objectID))
			{
				// Only the first row is read; with no row the new Permissions object is returned
				// as constructed. GetObjectUsers and ClearUserPermissions compare these strings
				// with "True", ignoring case, to decide whether a right is implemented.
				if (dataReader.Read())
				{
					permissions.CreateRights = dataReader.GetValueOrDefault<string>("Create");
					permissions.DeleteRights = dataReader.GetValueOrDefault<string>("Delete");
					permissions.ExecuteRights = dataReader.GetValueOrDefault<string>("Execute");
					permissions.ModifyRights = dataReader.GetValueOrDefault<string>("Modify");
					permissions.SecurityRights = dataReader.GetValueOrDefault<string>("Security");
					permissions.ViewRights = dataReader.GetValueOrDefault<string>("View");
				}
			}
			return permissions;
		}

		/// <summary>
		/// Gets the object actions.
		/// </summary>
		/// <param name="ID">The id.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<string> GetObjectActions(Guid ID)
		{
			// The access check runs before any client call, so an unauthorized caller gets an
			// exception without the object being looked up.
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			List<string> sitePermMaps = new List<string>();
			// The connection is disposed when the block ends, including when the not-found
			// exception below is thrown.
			using (authorizationClient.Connection)
			{
				IAuthorizationObject authObj = authorizationClient.GetObject(ID);
				if (authObj == null)
				{
					throw new ArgumentException("Object ID not valid");
				}

				// The class is fetched again by id to get the full class whose base-class chain
				// the cache can walk.
				IAuthorizationClass cls = authorizationClient.GetClass(authObj.Class.ID);

				// Each base class, in cache order, contributes its action names. For two classes
				// with actions View, Modify and View, Delete the result is View, Modify, View,
				// Delete, with the repeats kept.
				foreach (IAuthorizationClass baseClass in GetBaseClasses(cls))
				{
					List<string> actions = GetClassActions(baseClass.ID);
					// Concat followed by ToList builds a new list on each pass and keeps the class
					// order.
					sitePermMaps = sitePermMaps.Concat(actions).ToList();
				}
			}

			return sitePermMaps;
		}

		/// <summary>
		/// Gets the object.
		/// </summary>
		/// <param name="ID">The id.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public ObjectInfo GetObject(Guid ID)
		{
			// A single lookup: the access check, then conversion of the client's object while the
			// connection is still open.
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				return ObjectInfo.Convert(authorizationClient.GetObject(ID));
			}
		}

		/// <summary>
		/// Returns a list of the explicit users with permissions on the specified object.
		/// </summary>
		/// <param name="ID">The Object ID</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<Identity> GetObjectUsers(Guid ID)
		{
			// The result holds only enabled identities from the object's ACL that have at least
			// one right the object's class implements.
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			List<Identity> identityResultList = new List<Identity>();

			using (authorizationClient.Connection)
			{
				// Find the object
				IAuthorizationObject authObj = authorizationClient.GetObject(ID);
				// The ACL and the implemented rights are each read once and reused for every
				// entry.
				IEnumerable<IAuthorizationAce> identityList = authorizationClient.GetObjectAcl(ID);
				// Implemented rights come from the repository by class id, not from the client.
				Permissions impRights = GetImplementedRightsByClassID(authObj.Class.ID);
				foreach (IAuthorizationAce identityObj in identityList)
				{
					// Entries with no identity or with a disabled identity are skipped before any
					// rights lookup.
					if (identityObj.Identity != null && identityObj.Identity.Enabled == true)
					{
						// The identity type name goes through GetUserRights, which accepts only
						// "User", "Group" and "Role", so any other enum name makes that call throw
						// ArgumentOutOfRangeException. GetUserRights also repeats CheckUserAccess
						// for each entry.
						Permissions userRights = GetUserRights(identityObj.Identity.FullyQualifiedName.FQN, identityObj.Identity.Type.ToString(), ID);
						// A right counts when the identity's string for it is anything but "None",
						// so Allow, Deny and inherited values all count, and the implemented flag
						// for the same right is "True". Example: View "Inherited Deny" with
						// implemented View "True" adds the identity even when every other right is
						// "None".
						if ((!userRights.CreateRights.Equals("None", StringComparison.OrdinalIgnoreCase) && impRights.CreateRights.Equals("True", StringComparison.OrdinalIgnoreCase)) ||
							(!userRights.DeleteRights.Equals("None", StringComparison.OrdinalIgnoreCase) && impRights.DeleteRights.Equals("True", StringComparison.OrdinalIgnoreCase)) ||
							(!userRights.ExecuteRights.Equals("None", StringComparison.OrdinalIgnoreCase) && impRights.ExecuteRights.Equals("True", StringComparison.OrdinalIgnoreCase)) ||
							(!userRights.ModifyRights.Equals("None", StringComparison.OrdinalIgnoreCase) && impRights.ModifyRights.Equals("True", StringComparison.OrdinalIgnoreCase)) ||
							(!userRights.SecurityRights.Equals("None", StringComparison.OrdinalIgnoreCase) && impRights.SecurityRights.Equals("True", StringComparison.OrdinalIgnoreCase)) ||
							(!userRights.ViewRights.Equals("None", StringComparison.OrdinalIgnoreCase) && impRights.ViewRights.Equals("True", StringComparison.OrdinalIgnoreCase)))
						{
							// Only add identity to result list if it has implemented rights
							identityResultList.Add(Identity.Convert(identityObj, identityObj.Identity, userRights, authObj));
						}
					}
				}
			}
			return identityResultList;
		}

		/// <summary>
		/// Checks whether there are any explicit users on the specified object.
		/// </summary>
		/// <param name="ID">The Object ID</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public bool DoesObjectContainExplictUsers(Guid ID)
		{
			// The access check runs here and again inside GetObjectUsers.
			CheckUserAccess(ID);

			// Returns false when no identity qualifies; HasExplicitRights is whatever
			// Identity.Convert set.
			return GetObjectUsers(ID).Any(u => u.HasExplicitRights);
		}

		/// <summary>
		/// Returns a string array of the explicit users with permissions on the specified object.
		/// </summary>
		/// <param name="ID">The Object ID</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public string GetSerializedObjectUsers(Guid ID)
		{
			CheckUserAccess(ID);

			// Serializes the whole list as a JSON array, the same shape that
			// DeserializeSerializationGridIdentityRow reads back.
			return Newtonsoft.Json.JsonConvert.SerializeObject(GetObjectUsers(ID));
		}

		/// <summary>
		/// Deserializes the serialization grid identity row.
		/// </summary>
		/// <param name="SerializedIdentity">The serialized identity.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public Identity DeserializeSerializationGridIdentityRow(string SerializedIdentity)
		{
			// Expects a JSON array of identities and returns its first element; an empty array
			// yields null.
			return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Identity>>(SerializedIdentity).FirstOrDefault();
		}

		/// <summary>
		/// Returns a list of the permission options available depending on what permissions the user in the request has for the object.
		/// </summary>
		/// <param name="Username">The Fully Qualified Name of the User</param>
		/// <param name="IdentityType">The type of identity to be returned</param>
		/// <param name="ID">The Object ID</param>
		/// <param name="ActionName">Name of the action.</param>
		/// <param name="InheritPermissions">if set to <c>true</c> [inherit permissions].</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<PermissionOption> GetObjectPermissionOptions(string Username, string IdentityType, Guid ID, GeneralAction ActionName, bool InheritPermissions)
		{
			CheckUserAccess(ID);

			IdentityType validIdentityType;

			// The lookup uses the dictionary's default comparer, so the name must match "User",
			// "Group" or "Role" exactly, case included; "user" throws.
			if (!IdentityTypes.TryGetValue(IdentityType, out validIdentityType))
			{
				throw new ArgumentOutOfRangeException("IdentityType");
			}

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			// Stays "None" when no action in the class chain has the requested mask or when the
			// identity holds no matching bits, which gives the three-option list.
			string CurrentAccess = "None";

			using (authorizationClient.Connection)
			{
				// The identity is resolved first, so the ACE lookup below uses its fully qualified
				// name and type.
				IIdentityReference ident = authorizationClient.GetIdentity(Username, validIdentityType);
				if (ident == null)
				{
					throw new ArgumentException("Invalid Identity.");
				}

				IAuthorizationObject authObj = authorizationClient.GetObject(ID);
				if (authObj == null)
				{
					throw new ArgumentException("Object ID not valid");
				}

				// A null ACE means the identity has no entry on the object; all four masks then
				// become 0 and CurrentAccess stays "None".
				IAuthorizationAce ace = authorizationClient.GetObjectAce(ident.FullyQualifiedName.FQN, ident.Type, ID);
				IAuthorizationClass cls = authorizationClient.GetClass(authObj.Class.ID);

				long allow = ace != null ? ace.Granted : 0;
				long deny = ace != null ? ace.Denied : 0;
				long inheritedAllow = ace != null ? ace.InheritedGranted : 0;
				long inheritedDeny = ace != null ? ace.InheritedDenied : 0;

				long Rights = 0;

				// Base classes are walked in cache order, and only actions whose mask equals the
				// requested action value are considered.
				foreach (IAuthorizationClass baseClass in GetBaseClasses(cls))
				{
					foreach (IAuthorizationAction action in this._cache.GetActions(baseClass.ID))
					{
						if (action.Mask == (long)ActionName)
						{
							// Rights records the masks already handled, so once a base class has
							// decided the value for a mask, the same mask in later classes is
							// skipped.
							if ((Rights & action.Mask) != action.Mask)
							{
								// In the allow pair the inherited bit is tested first, so when
								// both inheritedAllow and allow hold the mask the value is
								// "Inherited Allow".
								if ((inheritedAllow & action.Mask) == action.Mask)
								{
									CurrentAccess = "Inherited Allow";
								}
								else if ((allow & action.Mask) == action.Mask)
								{
									CurrentAccess = "Allow";
								}

								// The deny tests run after the allow tests and overwrite them.
								// Example for mask 4 with inheritedAllow 4 and deny 4: the first
								// test gives "Inherited Allow", then this block sets "Deny".
								if ((inheritedDeny & action.Mask) == action.Mask)
								{
									CurrentAccess = "Inherited Deny";
								}
								else if ((deny & action.Mask) == action.Mask)
								{
									CurrentAccess = "Deny";
								}

								// Marks the mask as handled for the remaining base classes.
								Rights |= action.Mask;
							}
						}
					}
				}
			}

			List<PermissionOption> DropdownOptions = new List<PermissionOption>();

			// Each option is a name with an id from 1 to 3. Explicit Allow, explicit Deny and no
			// access all get the same None/Allow/Deny choice.
			switch (CurrentAccess)
			{
				case "Allow":
				case "Deny":
				case "None":
					DropdownOptions.Add(new PermissionOption("None", 1));
					DropdownOptions.Add(new PermissionOption("Allow", 2));
					DropdownOptions.Add(new PermissionOption("Deny", 3));
					break;

				// With an inherited allow, the first option shows the inherited state in place of
				// None, and explicit Allow and Deny stay selectable.
				case "Inherited Allow":
					DropdownOptions.Add(new PermissionOption("Inherited Allow", 1));
					DropdownOptions.Add(new PermissionOption("Allow", 2));
					DropdownOptions.Add(new PermissionOption("Deny", 3));
					break;

				// An inherited deny offers only its own option. CurrentAccess can hold only the
				// five values set above, so every case of the switch adds at least one option.
				case "Inherited Deny":
					DropdownOptions.Add(new PermissionOption("Inherited Deny", 1));
					break;
			}

			return DropdownOptions;
		}

		/// <summary>
		/// Returns the object and identity rights for the specified object with the specified user fully qualified name.
		/// </summary>
		/// <param name="Username">The fully qualified name of the user.</param>
		/// <param name="IdentityType">Type of the identity.</param>
		/// <param name="ID">The Object ID</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public Permissions GetUserRights(string Username, string IdentityType, Guid ID)
		{
			CheckUserAccess(ID);

			IdentityType validIdentityType;

			// The same exact, case-sensitive key lookup as in GetObjectPermissionOptions.
			if (!IdentityTypes.TryGetValue(IdentityType, out validIdentityType))
			{
				throw new ArgumentOutOfRangeException("IdentityType");
			}

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			Permissions PermissionsObj = new Permissions();

			using (authorizationClient.Connection)
			{
				IAuthorizationObject authObj = authorizationClient.GetObject(ID);
				if (authObj == null)
				{
					throw new ArgumentException("Object ID not valid");
				}

				// Unlike GetObjectPermissionOptions, the name is passed to GetObjectAce as given,
				// with no GetIdentity lookup first.
				IAuthorizationAce ace = authorizationClient.GetObjectAce(Username, validIdentityType, ID);
				IAuthorizationClass cls = authorizationClient.GetClass(authObj.Class.ID);

				// A missing ACE gives zero masks, so every action stays "None" and SetPermission
				// is never called.
				long allow = ace != null ? ace.Granted : 0;
				long deny = ace != null ? ace.Denied : 0;
				long inheritedAllow = ace != null ? ace.InheritedGranted : 0;
				long inheritedDeny = ace != null ? ace.InheritedDenied : 0;

				long Rights = 0;

				foreach (IAuthorizationClass baseClass in GetBaseClasses(cls))
				{
					// addedActions is rebuilt for each base class, so it remembers only the names
					// handled within the current class.
					var actions = this._cache.GetActions(baseClass.ID);
					var addedActions = new List<IAuthorizationAction>();

					foreach (IAuthorizationAction action in actions)
					{
						string CurrentAccess = "None";

						// An action is skipped only when its mask bits are already in Rights and
						// an action with the same name was already handled in this same class.
						// Example: class A's "View" with mask 1 sets Rights to 1. Class B's "View"
						// with mask 1 is covered, but B's addedActions is empty, so it is
						// evaluated again with the same masks and produces the same value.
						if ((Rights & action.Mask) != action.Mask || ((Rights & action.Mask) == action.Mask && !addedActions.Where(a => a.Name.Equals(action.Name)).Any()))
						{
							if ((inheritedAllow & action.Mask) == action.Mask)
							{
								CurrentAccess = "Inherited Allow";
							}
							else if ((allow & action.Mask) == action.Mask)
							{
								CurrentAccess = "Allow";
							}

							// The deny tests overwrite the allow tests, and an inherited deny wins
							// over an explicit one. Example: allow 2 and inheritedDeny 2 for mask
							// 2 gives "Inherited Deny".
							if ((inheritedDeny & action.Mask) == action.Mask)
							{
								CurrentAccess = "Inherited Deny";
							}
							else if ((deny & action.Mask) == action.Mask)
							{
								CurrentAccess = "Deny";
							}

							// "None" is never written, so rights without matching bits keep
							// whatever value the new Permissions object starts with.
							if (!CurrentAccess.Equals("None"))
							{
								PermissionsObj.SetPermission(action.Mask, CurrentAccess);
							}

							// once the permission is set, add the action to our added actions collection
							addedActions.Add(action);
							// Recorded even when the value was "None", so a later action with the
							// same mask and name in this class is skipped.
							Rights |= action.Mask;
						}
					}
				}
			}

			return PermissionsObj;
		}

		/// <summary>
		/// Returns the object and identity rights for a user assigned the ViewRights on the specified object with the specified user fully qualified name.
		/// </summary>
		/// <param name="Username">The fully qualified name of the user.</param>
		/// <param name="ID">The Object ID</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public Permissions GetUserEffectiveRights(string Username, Guid ID)
		{
			// A caller asking about their own name, compared ignoring case and culture, skips the
			// access check. Any other name goes through CheckUserAccess.
			if (!this.BrokerBase.UserName.Equals(Username, StringComparison.InvariantCultureIgnoreCase))
			{
				CheckUserAccess(ID);
			}

			AuthorizationClient authClient = GetBaseAPIServer<AuthorizationClient>();

			Permissions PermissionsObj = new Permissions();

			using (authClient.Connection)
			{
				// Rights are always read for a User identity, whatever kind of name is passed.
				long MyRights = authClient.GetObjectRights(Username, IdentityType.User, ID);

				// Each flag needs every bit of its right's mask. The flags become "True" or
				// "False" through bool.ToString, not the Allow and Deny strings that GetUserRights
				// produces.
				bool canView = (MyRights & (long)CategoryRights.View) == (long)CategoryRights.View;
				bool hasSecurity = (MyRights & (long)CategoryRights.Security) == (long)CategoryRights.Security;
				bool canExecute = (MyRights & (long)CategoryRights.Execute) == (long)CategoryRights.Execute;
				bool canModify = (MyRights & (long)CategoryRights.Modify) == (long)CategoryRights.Modify;
				bool canDelete = (MyRights & (long)CategoryRights.Delete) == (long)CategoryRights.Delete;
				bool canCreate = (MyRights & (long)CategoryRights.Create) == (long)CategoryRights.Create;

				// Only these six rights are set; ChangeOwner and Impersonate keep whatever the new
				// Permissions object holds.
				PermissionsObj.SetPermission((long)CategoryRights.View, canView.ToString());
				PermissionsObj.SetPermission((long)CategoryRights.Security, hasSecurity.ToString());
				PermissionsObj.SetPermission((long)CategoryRights.Execute, canExecute.ToString());
				PermissionsObj.SetPermission((long)CategoryRights.Modify, canModify.ToString());
				PermissionsObj.SetPermission((long)CategoryRights.Delete, canDelete.ToString());
				PermissionsObj.SetPermission((long)CategoryRights.Create, canCreate.ToString());
			}

			return PermissionsObj;
		}

		/// <summary>
		/// Returns a collection of audit entries that match the criteria passed as parameters.
		/// </summary>
		/// <param name="AuditID">The ID of the audit entry.</param>
		/// <param name="LogTimeStampUtc">The audit's date/time stamp.</param>
		/// <param name="ModifiedBy">The user name of the user making the change.</param>
		/// <param name="ModifiedByType">The type of identity of the user making the change.</param>
		/// <param name="AuditActionName">The name of the action for this audit.</param>
		/// <param name="ClassName">The name of the entity class for the entity being audited.</param>
		/// <param name="ClassID">The ID of the entity class for the entity being audited.</param>
		/// <param name="ObjectName">The name of the entity being audited.</param>
		/// <param name="ObjectDisplayName">The display name of the entity being audited.</param>
		/// <param name="ObjectID">The ID of the entity being audited.</param>
		/// <param name="ActionName">The name of the action being audited.</param>
		/// <param name="ActionID">The ID of the action being audited.</param>
		/// <param name="AffectedIdentity">The fully qualified name of the user or group for whom the rights are applicable.</param>
		/// <param name="AffectedIdentityType">The type of identity of the user/group.</param>
		/// <param name="Rights">The mask of the assigned rights.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
		public List<AuditEntry> GetAuditEntries(int? AuditID = null, DateTime? LogTimeStampUtc = null, string ModifiedBy = null, string ModifiedByType = null,
												string AuditActionName = null, string ClassName = null, Guid? ClassID = null, string ObjectName = null,
												string ObjectDisplayName = null, Guid? ObjectID = null, string ActionName = null, Guid? ActionID = null,
												string AffectedIdentity = null, string AffectedIdentityType = null, long? Rights = null)
		{
			// Besides the ServerAdmin attribute, the broker's category security check must pass;
			// otherwise a plain Exception is thrown before any client is taken.
			if (!this.BrokerBase.CheckCategoriesForSecurityAdministrator())
			{
				throw new Exception("User not Authorized");
			}

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				Criteria criteria = new Criteria();

				// Any supplied parameter (non-null, or non-empty for strings) switches to
				// parameter criteria and the method filter is ignored. With none supplied, the
				// filter of the first method on the first service object is used. With neither,
				// the new Criteria is used as constructed.
				if (AuditID != null || LogTimeStampUtc != null || !string.IsNullOrEmpty(ModifiedBy) || !string.IsNullOrEmpty(ModifiedByType) ||
					!string.IsNullOrEmpty(AuditActionName) || !string.IsNullOrEmpty(ClassName) || ClassID != null || !string.IsNullOrEmpty(ObjectName) ||
					!string.IsNullOrEmpty(ObjectDisplayName) || ObjectID != null || !string.IsNullOrEmpty(ActionName) || ActionID != null ||
					!string.IsNullOrEmpty(AffectedIdentity) || !string.IsNullOrEmpty(AffectedIdentityType) || Rights != null)
				{
					criteria = AuditEntry.BuildCriteria(AuditID, LogTimeStampUtc, ModifiedBy, ModifiedByType, AuditActionName, ClassName, ClassID, ObjectName,
						ObjectDisplayName, ObjectID, ActionName, ActionID, AffectedIdentity, AffectedIdentityType, Rights);
				}
				else
				{
					string filter = this.BrokerBase.Service.ServiceObjects[0].Methods[0].Filter;

					if (!string.IsNullOrEmpty(filter))
					{
						criteria = AuditEntry.BuildCriteria(filter);
					}
				}

				// HandledPaging is set to HasPaging, and the package's page size and page number
				// go into the criteria, so paging is applied by the audit query itself.
				this.BrokerBase.HandledPaging = this.BrokerBase.HasPaging;
				criteria.PageSize = this.BrokerBase.ServicePackage.PageSize;
				criteria.PageIndex = this.BrokerBase.ServicePackage.PageNumber;
				// Sorters come from the package's OrderBy.
				AuditEntry.AddSorters(criteria.Sorters, this.BrokerBase.ServicePackage.OrderBy);

				// When OrderBy adds no sorter, entries come newest first by LogTimeStampUtc.
				if (criteria.Sorters.Count == 0)
				{
					criteria.Sorters.Add(new Sorter(SortProperty.LogTimeStampUtc, SortDirection.Descending));
				}

				// The Select is deferred. AuditEntry objects are built at ToList, which runs
				// before the connection's using block ends.
				var AuditEntries = authorizationClient.GetAuditLog(criteria)
									   .Select(e => new AuditEntry(e));

				// TotalResults is read from the same criteria object that was passed to
				// GetAuditLog, after that call.
				if (this.BrokerBase.ServicePackage.IncludeTotalRecordCount)
				{
					this.BrokerBase.TotalRecordCount = criteria.TotalResults;
				}

				// The filter is cleared after use, so a later call on the same service object
				// finds none and does not apply it again.
				this.BrokerBase.Service.ServiceObjects[0].Methods[0].Filter = null;

				return AuditEntries.ToList();
			}
		}

		/// <summary>
		/// Returns a collection of category objects that have action rights that match the requested action.
		/// </summary>
		/// <param name="Username">The fully qualified name of the user or group for which to get rights.</param>
		/// <param name="IdentityType">The type of identity of the specified user/group.</param>
		/// <param name="ID">The ID of the object for which to check rights.</param>
		/// <param name="Action">The action for which to check rights.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<PermissionTrace> GetPermissionsTrace(string Username, string IdentityType, Guid ID, GeneralAction Action)
		{
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			List<PermissionTrace> traceEntries = new List<PermissionTrace>();

			using (authorizationClient.Connection)
			{
				IdentityType validIdentityType;

				if (!IdentityTypes.TryGetValue(IdentityType, out validIdentityType))
				{
					throw new ArgumentOutOfRangeException("IdentityType");
				}

				IIdentityReference ident = authorizationClient.GetIdentity(Username, validIdentityType);
				if (ident == null)
				{
					throw new ArgumentException("Invalid Identity.");
				}

				IAuthorizationObject authObj = authorizationClient.GetObject(ID);
				// All classes are loaded once to find the class named "Category" and the classes
				// whose parent class is "Category Item". The objects of the category class are
				// then used to turn ids into category names for paths.
				var classes = authorizationClient.GetClasses();
				var categoryClass = classes.FirstOrDefault(c => c.Name.Equals("Category"));
				var categoryItemSubclasses = classes.Where(c => c.ParentClass.Name.Equals("Category Item"));
				var objects = authorizationClient.GetObjects(categoryClass);

				// ACEs are requested by the object id and the resolved identity's numeric id, with
				// the boolean argument set to true.
				var aces = authorizationClient.GetEntityAclForIdentityAndContainers(ID, ident.ID, true);

				foreach (var ace in aces)
				{
					// An entry is kept when its identity id is 0, which this method treats as an
					// owner entry, or when it grants or denies any bit of Action. A partial
					// overlap passes this test but not the full-mask tests below: for Action 3 and
					// Granted 1 the entry is listed with "None".
					if (ace.Identity.ID == 0 || (ace.Granted & (long)Action) != 0 || (ace.Denied & (long)Action) != 0)
					{
						var traceEntry = new PermissionTrace();

						// Class-level entries are labelled "Class" and all others "Object".
						traceEntry.EntityType = ace.Entity.EntityType == EntityType.Class ? "Class" : "Object";
						// The class entity's name is used first. When that is null, the entity's
						// display name is used, or its name if the display name is empty.
						traceEntry.ClassName = ace.ClassEntity.Name != null ? ace.ClassEntity.Name : string.IsNullOrEmpty(ace.Entity.DisplayName) ? ace.Entity.Name : ace.Entity.DisplayName;
						traceEntry.ActionRight = "None";

						if (ace.Entity.EntityType == EntityType.Object)
						{
							// Objects of the category class get the category name as their path.
							// Objects of a "Category Item" subclass get the parent category name,
							// a backslash and the entity's display name or name.
							if (ace.ClassEntity.ID == categoryClass.ID)
							{
								traceEntry.Path = objects.Where(c => c.ID == ace.Entity.ID)
														 .Select(c => c.Name)
														 .FirstOrDefault();
							}
							else if (categoryItemSubclasses.Any(c => c.ID == ace.ClassEntity.ID))
							{
								// The parent is taken from the requested object, not from the
								// ACE's entity. If no category matches, FirstOrDefault gives null,
								// which string concatenation treats as empty, so the path starts
								// with the backslash, as in "\Report".
								traceEntry.Path = objects.Where(c => c.ID == authObj.ParentObject.ID)
														 .Select(c => c.Name)
														 .FirstOrDefault()
												+ "\\"
												+ (!string.IsNullOrEmpty(ace.Entity.DisplayName) ? ace.Entity.DisplayName : ace.Entity.Name);
							}
						}

						// Class entries, and objects whose path stayed empty, use the entity's
						// display name, or its name.
						if (string.IsNullOrEmpty(traceEntry.Path))
						{
							traceEntry.Path = !string.IsNullOrEmpty(ace.Entity.DisplayName) ? ace.Entity.DisplayName : ace.Entity.Name;
						}

						// Owner entries take their identity details from OwnerIdentity and are
						// reported as "Owner" whatever their masks hold.
						if (ace.Identity.ID == 0)
						{
							traceEntry.IdentityDisplayName = ace.OwnerIdentity.DisplayName;
							traceEntry.FullyQualifiedName = ace.OwnerIdentity.FullyQualifiedName.FQN;
							traceEntry.IdentityType = ace.OwnerIdentity.Type.ToString();
							traceEntry.ActionRight = "Owner";
						}
						else
						{
							traceEntry.IdentityDisplayName = ace.Identity.DisplayName;
							traceEntry.FullyQualifiedName = ace.Identity.FullyQualifiedName.FQN;
							traceEntry.IdentityType = ace.Identity.Type.ToString();

							// Deny is tested before grant, so an entry that both grants and denies
							// the full Action reports a deny.
							if ((ace.Denied & (long)Action) == (long)Action)
							{
								// The result is "Deny" only when the inherited denied mask shares
								// no bit with Action; any shared bit gives "Inherited Deny".
								if ((ace.InheritedDenied & (long)Action) == 0)
								{
									traceEntry.ActionRight = "Deny";
								}
								else
								{
									traceEntry.ActionRight = "Inherited Deny";
								}
							}
							else if ((ace.Granted & (long)Action) == (long)Action)
							{
								// The same split applies to grants: any inherited granted bit of
								// Action gives "Inherited Allow".
								if ((ace.InheritedGranted & (long)Action) == 0)
								{
									traceEntry.ActionRight = "Allow";
								}
								else
								{
									traceEntry.ActionRight = "Inherited Allow";
								}
							}
						}

						traceEntries.Add(traceEntry);
					}
				}
			}

			return traceEntries;
		}

		/// <summary>
		/// Retrieves a list of object info for objects of type CategoryObject.
		/// </summary>
		/// <param name="ParentObjectId"></param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<ObjectInfo> GetCategoryObjectsInfo(Guid ParentObjectId = default(Guid))
		{
			// Results come in two groups: first the direct child categories, then the data items
			// of the explored categories, each linked to its parent through ParentObjectId.
			List<ObjectInfo> categoriesList = new List<ObjectInfo>();

			CategoryServer categoryServer = GetBaseAPIServer<CategoryServer>();

			using (categoryServer.Connection)
			{
				// The manager and the explorer below both use _categorySystemId.
				CategoryManager categoryManager = categoryServer.GetCategoryManager(_categorySystemId, false);

				// With the default Guid only root categories match; with a real id only categories
				// whose parent has that Guid match. For an empty ParentObjectId and roots A and B,
				// both are added with ParentObjectId Guid.Empty.
				List<Category> categories = categoryManager.Categories.Where(c => (c.ParentCategory == null && ParentObjectId == Guid.Empty) ||
										   (c.ParentCategory != null && c.ParentCategory.Guid.Equals(ParentObjectId))).ToList();

				foreach (Category category in categories)
				{
					ObjectInfo objectInfo = new ObjectInfo
					{
						ObjectId = category.Guid,
						Name = category.Metadata.DisplayName,
						ParentObjectId = category.ParentCategory != null ? category.ParentCategory.Guid : Guid.Empty
					};
					categoriesList.Add(objectInfo);
				}

				//get categories first
				IEnumerable<int> categoriesId =
					categoryManager.Categories.Where(c => (c.ParentCategory == null && ParentObjectId == Guid.Empty) || c.Guid == ParentObjectId)
								   .Select(c => c.Id);

				//explore categories and add CategoryData
				CategoryExplorer categoryExplorerResults = categoryServer.GetCategoryExplorer(_categorySystemId, true, new List<int>(categoriesId));
				// The explorer was given the root categories when ParentObjectId is empty, or the
				// category with that Guid otherwise. Data items therefore come from the parent
				// itself, not from the children listed above, and each item's ParentObjectId is
				// the Guid of the category that holds it.
				foreach (Category category in categoryExplorerResults.Categories)
				{
					foreach (CategoryData categoryData in category.DataList)
					{
						ObjectInfo objectInfo = new ObjectInfo
						{
							ObjectId = categoryData.Guid,
							Name = categoryData.Name,
							ParentObjectId = category.Guid
						};
						categoriesList.Add(objectInfo);
					}
				}
			}
			return categoriesList;
		}

		/// <summary>
		/// Takes the specified fully qualified name of the user and will set the permissions of the user based on the pipe ( | ) delimitted permissions string.
		/// </summary>
		/// <param name="Username">The fully qualified name of the user.</param>
		/// <param name="IdentityType">Type of the identity.</param>
		/// <param name="ID">The id.</param>
		/// <param name="Permissions">The permissions.</param>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public void SetUserPermissions(string Username, IdentityType IdentityType, Guid ID, Permissions Permissions)
		{
			// The current rights are read first and passed as the old state, so only rights whose
			// string differs from the stored value are written.
			Permissions OldPermissions = GetUserRights(Username, IdentityType.ToString(), ID);
			SetUserPermissions(Username, IdentityType, ID, OldPermissions, Permissions);
		}

		/// <summary>
		/// Modifies the specified user permissions.
		/// </summary>
		/// <param name="Username">The fully qualified name of the user.</param>
		/// <param name="IdentityType">Type of the identity.</param>
		/// <param name="ID">The id.</param>
		/// <param name="OldPermissions">The old permissions.</param>
		/// <param name="NewPermissions">The new permissions.</param>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public void SetUserPermissions(string Username, IdentityType IdentityType, Guid ID, Permissions OldPermissions, Permissions NewPermissions)
		{
			// Old and new Permissions are compared right by right, and each changed right goes
			// into exactly one of three masks according to its new string.
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				IIdentityReference ident = authorizationClient.GetIdentity(Username, IdentityType);
				if (ident == null)
				{
					throw new ArgumentException("Invalid Identity.");
				}

				// allow, deny and none collect the bits to grant, deny and revoke. A right whose
				// old and new strings are equal adds nothing.
				long allow = 0;
				long deny = 0;
				long none = 0;

				// The comparisons here are exact and case-sensitive. Example: old View "Allow" and
				// new View "Deny" adds View to deny. Any other new value, such as "None" or
				// "Inherited Allow", adds View to none, so that right is revoked.
				if (OldPermissions.ViewRights != NewPermissions.ViewRights)
				{
					if (NewPermissions.ViewRights == "Allow")
					{
						allow |= (long)CategoryRights.View;
					}
					else if (NewPermissions.ViewRights == "Deny")
					{
						deny |= (long)CategoryRights.View;
					}
					else
					{
						none |= (long)CategoryRights.View;
					}
				}

				if (OldPermissions.CreateRights != NewPermissions.CreateRights)
				{
					if (NewPermissions.CreateRights == "Allow")
					{
						allow |= (long)CategoryRights.Create;
					}
					else if (NewPermissions.CreateRights == "Deny")
					{
						deny |= (long)CategoryRights.Create;
					}
					else
					{
						none |= (long)CategoryRights.Create;
					}
				}

				if (OldPermissions.ModifyRights != NewPermissions.ModifyRights)
				{
					if (NewPermissions.ModifyRights == "Allow")
					{
						allow |= (long)CategoryRights.Modify;
					}
					else if (NewPermissions.ModifyRights == "Deny")
					{
						deny |= (long)CategoryRights.Modify;
					}
					else
					{
						none |= (long)CategoryRights.Modify;
					}
				}

				if (OldPermissions.ExecuteRights != NewPermissions.ExecuteRights)
				{
					if (NewPermissions.ExecuteRights == "Allow")
					{
						allow |= (long)CategoryRights.Execute;
					}
					else if (NewPermissions.ExecuteRights == "Deny")
					{
						deny |= (long)CategoryRights.Execute;
					}
					else
					{
						none |= (long)CategoryRights.Execute;
					}
				}

				if (OldPermissions.DeleteRights != NewPermissions.DeleteRights)
				{
					if (NewPermissions.DeleteRights == "Allow")
					{
						allow |= (long)CategoryRights.Delete;
					}
					else if (NewPermissions.DeleteRights == "Deny")
					{
						deny |= (long)CategoryRights.Delete;
					}
					else
					{
						none |= (long)CategoryRights.Delete;
					}
				}

				if (OldPermissions.SecurityRights != NewPermissions.SecurityRights)
				{
					if (NewPermissions.SecurityRights == "Allow")
					{
						allow |= (long)CategoryRights.Security;
					}
					else if (NewPermissions.SecurityRights == "Deny")
					{
						deny |= (long)CategoryRights.Security;
					}
					else
					{
						none |= (long)CategoryRights.Security;
					}
				}

				if (OldPermissions.ChangeOwnerRights != NewPermissions.ChangeOwnerRights)
				{
					if (NewPermissions.ChangeOwnerRights == "Allow")
					{
						allow |= (long)CategoryRights.ChangeOwner;
					}
					else if (NewPermissions.ChangeOwnerRights == "Deny")
					{
						deny |= (long)CategoryRights.ChangeOwner;
					}
					else
					{
						none |= (long)CategoryRights.ChangeOwner;
					}
				}

				if (OldPermissions.ImpersonateRights != NewPermissions.ImpersonateRights)
				{
					if (NewPermissions.ImpersonateRights == "Allow")
					{
						allow |= (long)CategoryRights.Impersonate;
					}
					else if (NewPermissions.ImpersonateRights == "Deny")
					{
						deny |= (long)CategoryRights.Impersonate;
					}
					else
					{
						none |= (long)CategoryRights.Impersonate;
					}
				}

				// NOTE: Deny must happen first and then allow or else the allow rights will be removed due to global denies (only really when SetUserPermissions called using the same identity object)
				if (deny != 0)
				{
					SetUserRights(ident, ID, "Deny", deny);
				}

				if (allow != 0)
				{
					SetUserRights(ident, ID, "Allow", allow);
				}

				// Revokes run last, after denies and grants. Each of the three calls goes through
				// SetUserRights, which takes its own client and repeats CheckUserAccess.
				if (none != 0)
				{
					SetUserRights(ident, ID, "None", none);
				}
			}
		}

		/// <summary>
		/// Takes the specified fully qualified name of the user and will set the permission of the user based on the specified individual right
		/// </summary>
		/// <param name="Username">The username.</param>
		/// <param name="IdentityType">Type of the identity.</param>
		/// <param name="ID">The id.</param>
		/// <param name="ActionName">Name of the action.</param>
		/// <param name="Permission">The permission.</param>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public void SetUserPermission(string Username, IdentityType IdentityType, Guid ID, GeneralAction ActionName, string Permission)
		{
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				IIdentityReference ident = authorizationClient.GetIdentity(Username, IdentityType);
				if (ident == null)
				{
					throw new ArgumentException("Invalid Identity.");
				}

				// The action enum value is used directly as the rights mask. "Allow" grants,
				// "Deny" denies, and any other Permission string revokes.
				SetUserRights(ident, ID, Permission, (long)ActionName);
			}
		}

		/// <summary>
		/// Disables permission inheritance on the specified object.
		/// </summary>
		/// <param name="ID">The Object ID</param>
		/// <param name="inheritanceRightOption">The inheritance right option.</param>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public void DisablePermissionInheritance(Guid ID, InheritanceRightOption inheritanceRightOption)
		{
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				// The inheritance option is passed to the client unchanged, as in
				// EnablePermissionInheritance.
				authorizationClient.BreakObjectInheritance(ID, inheritanceRightOption);
			}
		}

		/// <summary>
		/// Enables permission inheritance on the specified object.
		/// </summary>
		/// <param name="ID">The Object ID</param>
		/// <param name="inheritanceRightOption">The inheritance right option.</param>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public void EnablePermissionInheritance(Guid ID, InheritanceRightOption inheritanceRightOption)
		{
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				authorizationClient.RestoreObjectInheritance(ID, inheritanceRightOption);
			}
		}

		/// <summary>
		/// Will take 2 identity lists and return a merged list of unique values
		/// </summary>
		/// <param name="List1">A list of identites object</param>
		/// <param name="List2">A list of identites object</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<Identity> MergeUniqueIdentityLists(List<Identity> List1, List<Identity> List2)
		{
			// Union keeps the order of List1 and then appends the items of List2 not already seen,
			// judging equality by Identity's Equals and GetHashCode. A null list throws
			// ArgumentNullException.
			return List1.Union(List2).ToList();
		}

		/// <summary>
		/// Performs a User Manager search for the specified security label, search string and other criteria supplied.
		/// </summary>
		/// <param name="SecurityLabel">The security label that should be used for the search.</param>
		/// <param name="SearchString">The security domain name that should be used to filter the search.</param>
		/// <param name="SearchMode">Specify whether to include external users in the search.</param>
		/// <param name="SearchType">Specify what type of search is to be performed, i.e. if the search is going to return results which are an exact match.</param>
		/// <param name="Domain">The security label name.</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public List<Identity> SearchSecurityIdentities(string SecurityLabel, string SearchString = null, SearchMode SearchMode = SearchMode.All, string SearchType = "Contains", string Domain = null)
		{
			SearchMode SearchMode2 = SearchMode;
			Security.UserRoleManager.Client.ManagementService service = new Security.UserRoleManager.Client.ManagementService(this.BrokerBase);
			// The search goes to the user role manager service built on the same broker, with the
			// arguments unchanged. Each returned UserGroup becomes one Identity, in the same
			// order.
			UserGroup[] users = service.SearchUsersGroupsAndRoles(SecurityLabel, SearchString, SearchMode2, SearchType, Domain);
			List<Identity> identityResultList = new List<Identity>();
			UserGroup[] userGroupArray = users;
			for (int index = 0; index < userGroupArray.Length; ++index)
			{
				UserGroup user = userGroupArray[index];
				Identity identity = Identity.Convert(user);
				identityResultList.Add(identity);
			}
			return identityResultList;
		}

		/// <summary>
		/// Clears the permissions of the user with the specified fully qualified name on the specified object.
		/// </summary>
		/// <param name="Username">The fully qualified name of the user.</param>
		/// <param name="IdentityType">Type of the identity.</param>
		/// <param name="ID">The Object ID</param>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public void ClearUserPermissions(string Username, IdentityType IdentityType, Guid ID)
		{
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				// The object's class supplies the implemented rights that limit what is revoked.
				IAuthorizationObject authObj = authorizationClient.GetObject(ID);
				// GetUserRights repeats CheckUserAccess and throws for an identity type name other
				// than "User", "Group" or "Role".
				Permissions userRights = GetUserRights(Username, IdentityType.ToString(), ID);
				Permissions impRights = GetImplementedRightsByClassID(authObj.Class.ID);

				long Rights = 0;

				// Only explicit "Allow" or "Deny", ignoring case, counts; inherited values and
				// "None" are left alone, and the class must also implement the right ("True").
				// Example: View "Allow" and Delete "Inherited Deny", both implemented, give a mask
				// with only View.
				if (userRights.CreateRights.Equals("Allow", StringComparison.OrdinalIgnoreCase) || userRights.CreateRights.Equals("Deny", StringComparison.OrdinalIgnoreCase))
				{
					if (impRights.CreateRights.Equals("True", StringComparison.OrdinalIgnoreCase))
					{
						Rights |= (long)CategoryRights.Create;
					}
				}

				if (userRights.DeleteRights.Equals("Allow", StringComparison.OrdinalIgnoreCase) || userRights.DeleteRights.Equals("Deny", StringComparison.OrdinalIgnoreCase))
				{
					if (impRights.DeleteRights.Equals("True", StringComparison.OrdinalIgnoreCase))
					{
						Rights |= (long)CategoryRights.Delete;
					}
				}

				if (userRights.ExecuteRights.Equals("Allow", StringComparison.OrdinalIgnoreCase) || userRights.ExecuteRights.Equals("Deny", StringComparison.OrdinalIgnoreCase))
				{
					if (impRights.ExecuteRights.Equals("True", StringComparison.OrdinalIgnoreCase))
					{
						Rights |= (long)CategoryRights.Execute;
					}
				}

				if (userRights.ModifyRights.Equals("Allow", StringComparison.OrdinalIgnoreCase) || userRights.ModifyRights.Equals("Deny", StringComparison.OrdinalIgnoreCase))
				{
					if (impRights.ModifyRights.Equals("True", StringComparison.OrdinalIgnoreCase))
					{
						Rights |= (long)CategoryRights.Modify;
					}
				}

				if (userRights.SecurityRights.Equals("Allow", StringComparison.OrdinalIgnoreCase) || userRights.SecurityRights.Equals("Deny", StringComparison.OrdinalIgnoreCase))
				{
					if (impRights.SecurityRights.Equals("True", StringComparison.OrdinalIgnoreCase))
					{
						Rights |= (long)CategoryRights.Security;
					}
				}

				if (userRights.ViewRights.Equals("Allow", StringComparison.OrdinalIgnoreCase) || userRights.ViewRights.Equals("Deny", StringComparison.OrdinalIgnoreCase))
				{
					if (impRights.ViewRights.Equals("True", StringComparison.OrdinalIgnoreCase))
					{
						Rights |= (long)CategoryRights.View;
					}
				}

				// With nothing to clear, no revoke call is made. Otherwise all the collected bits
				// are revoked in one call, by name and type.
				if (Rights != 0)
				{
					authorizationClient.RevokeObjectRights(Username, IdentityType, ID, Rights);
				}
			}
		}

		/// <summary>
		/// Checks if the current user has security rights on the object with the specified Object ID.
		/// </summary>
		/// <param name="ID">The Object ID</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		public bool CurrentUserHasSecurityRightsOnObject(Guid ID)
		{
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				// This check uses the connection's current identity, while CheckUserAccess uses
				// the broker's user name as a User identity.
				IIdentityReference currentIdentity = authorizationClient.GetCurrentIdentity();
				long securityMask = authorizationClient.GetObjectRights(currentIdentity.FullyQualifiedName.FQN, currentIdentity.Type, ID);

				// True only when every bit of the Security mask is present.
				return (securityMask & (long)CategoryRights.Security) == (long)CategoryRights.Security;
			}
		}

		/// <summary>
		/// Check if current user has a specific right(s) assigned to the specified class using a "|" delimitted string of action names.
		/// </summary>
		/// <param name="ClassName">The class to check for permissions.</param>
		/// <param name="Rights">A pipe (|) delimitted string of action names</param>
		/// <returns></returns>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		[AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
		public bool IsCurrentUserAuthorizedForClass(string ClassName, string Rights)
		{
			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				// Empty pieces from doubled or trailing pipes are dropped, so "View||Modify|"
				// yields View and Modify.
				string[] rsplit = Rights.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

				long maskBit = 0;

				// The class is looked up by name, and an unknown name throws before any rights are
				// read.
				IAuthorizationClass cls = authorizationClient.GetClass(ClassName);
				if (cls == null)
				{
					throw new ArgumentException(string.Format("Class '{0}' not found.", ClassName));
				}

				foreach (IAuthorizationClass baseClass in GetBaseClasses(cls))
				{
					foreach (IAuthorizationAction action in this._cache.GetActions(baseClass.ID))
					{
						// Names are matched exactly and case-sensitively against the action names
						// of the whole base-class chain. Names that match nothing are ignored as
						// long as at least one name matches.
						if (rsplit.Contains(action.Name))
						{
							maskBit |= action.Mask;
						}
					}
				}

				// When no action matches at all, an ArgumentException is thrown rather than false
				// returned.
				if (maskBit == 0)
				{
					throw new ArgumentException(string.Format("No Actions found for Class '{0}' matching '{1}'.", ClassName, Rights));
				}

				IIdentityReference currentIdentity = authorizationClient.GetCurrentIdentity();
				// Rights are read on the class id itself, not on an object.
				long securityMask = authorizationClient.GetObjectRights(currentIdentity.FullyQualifiedName.FQN, currentIdentity.Type, cls.ID);

				// Every requested bit must be held. Example: View and Modify with masks 1 and 2
				// give maskBit 3, so a user holding only 1 gets false.
				return (securityMask & maskBit) == maskBit;
			}
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		private IEnumerable<IAuthorizationClass> GetBaseClasses(IAuthorizationClass Cls)
		{
			// Passes straight to the cache, so every hierarchy walk in this class follows the
			// cache's order.
			return this._cache.GetBaseClasses(Cls);
		}

		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		private void SetUserRights(IIdentityReference Identity, Guid ID, string Rights, long RightsMask)
		{
			// The access check runs on every call, so a deny, allow and revoke sequence from
			// SetUserPermissions checks the object again each time.
			CheckUserAccess(ID);

			AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

			using (authorizationClient.Connection)
			{
				// "Allow" grants and "Deny" denies through the identity reference; every other
				// string revokes by the identity's fully qualified name and type.
				if (Rights == "Allow")
				{
					authorizationClient.GrantObjectRights(Identity, ID, RightsMask);
				}
				else if (Rights == "Deny")
				{
					authorizationClient.DenyObjectRights(Identity, ID, RightsMask);
				}
				else
				{
					authorizationClient.RevokeObjectRights(Identity.FullyQualifiedName.FQN, Identity.Type, ID, RightsMask);
				}
			}
		}

		/// <summary>
		/// Checks the user access.
		/// </summary>
		/// <param name="Id">The id.</param>
		/// <exception cref="Exception">User not Authorized</exception>
		[AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
		private void CheckUserAccess(Guid Id)
		{
			// The per-object check applies only when the broker's management site permission is
			// None or WorkflowAdmin. At any other level the method returns without calling the
			// client.
			if (this.BrokerBase.ManagementSitePermission == ManagementSitePermission.None ||
				this.BrokerBase.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin)
			{
				AuthorizationClient authorizationClient = GetBaseAPIServer<AuthorizationClient>();

				using (authorizationClient.Connection)
				{
					// The broker's user, checked as a User identity, must hold every bit of the
					// Security right on the object; otherwise a plain Exception with "User not
					// Authorized" is thrown.
					if ((authorizationClient.GetObjectRights(this.BrokerBase.UserName, IdentityType.User, Id) &
						(long)CategoryRights.Security) != (long)CategoryRights.Security)
					{
						throw new Exception("User not Authorized");
					}
				}
			}
		}
	}
}
