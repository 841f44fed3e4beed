/*
 * Reads and writes cached user, group and role records in the database named by the HostServerDB
 * connection, mostly through [Identity] stored procedures. Each method that touches the database
 * opens its own Dac through CreateDac and disposes it before returning, so no connection or reader
 * outlives a call. Identity rows share one column layout, ID at ordinal 0 through ProviderData at
 * 15, which LoadIdentityFromReader maps onto ICachedIdentity; LoadRoleFromReader adds the
 * authorization GUID and role items on top. Searches build text SQL in GetIdentityQuery, which
 * also fills the flat name/value parameter list later passed to ExecuteReader. Lock, expiry and
 * bulk-update calls send IdentityService.ServerID along.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Data;
using SourceCode.Data.Sql;
using System.IO;

namespace SourceCode.Hosting.Runtime.IdentityService
{
	class SqlCacheManager
	{
		/// <summary>
		/// DacSettings uses this name to choose the connection for every Dac this class creates.
		/// </summary>
		private const string IdentityConnectionName = "HostServerDB";

		/// <summary>
		/// When false, GetIdentityQuery forces a Resolved = True filter, rewrites SP and AAD name
		/// searches and widens the Label filter, and UpdateRole stores its own XML result without
		/// the role's Resolved flag.
		/// </summary>
		internal bool _resolvingEnabled = true;
		internal readonly IDataAccessProvider _provider;
		
		/// <summary>
		/// Uses the shared default SQL provider; the internal overload lets another
		/// IDataAccessProvider be supplied.
		/// </summary>
		public SqlCacheManager(bool resolvingEnabled = true) : this(SqlDataAccessProvider.Default, resolvingEnabled)
		{
		}

		internal SqlCacheManager(IDataAccessProvider provider, bool resolvingEnabled = true)
		{
			if (provider == null)
				throw new ArgumentNullException("provider");

			_provider = provider;
			_resolvingEnabled = resolvingEnabled;
		}

		/// <summary>
		/// Each call returns a new Dac, which the caller owns and must dispose; every caller here
		/// wraps it in a using block.
		/// </summary>
		internal Dac CreateDac()
		{
			DacSettings settings = new DacSettings(_provider, IdentityConnectionName);
			return settings.Create();
		}

		/// <summary>
		/// Fills identity from the first row returned for the ID, creating a new object of the
		/// row's type when identity is null. LoadIdentityFromReader returns true whenever it
		/// completes, so false here means no row came back.
		/// </summary>
		internal bool GetIdentity(int identityId, ref ICachedIdentity identity)
		{
			using (Dac dac = CreateDac())
			using (IDataReader reader = dac.ExecuteReader("[Identity].[GetIdentityById]", 
				"ID", identityId))
			{
				if (reader.Read())
				{
					if (LoadIdentityFromReader(reader, ref identity))
						return true;
				}
			}
			
			// An identity the caller passed in but the database no longer has is marked disabled
			// in memory; nothing is written back.
			if (identity != null)
				identity.Enabled = false;
			return false;
		}

		/// <summary>
		/// Looks up by full name, label and type byte instead of ID; a null identity returns false
		/// before any database call.
		/// </summary>
		internal bool GetIdentity(ref ICachedIdentity identity)
		{
			if (identity == null)
				return false;

			using (Dac dac = CreateDac())
			using (IDataReader reader = dac.ExecuteReader("[Identity].[GetIdentity]",
				"Name", identity.FullyQualifiedName.FullName,
				"Label", identity.FullyQualifiedName.Label,
				"Type", (byte)identity.Type))
			{
				if (reader.Read())
				{
					if (LoadIdentityFromReader(reader, ref identity))
						return true;
				}
			}

			if (identity != null)
				identity.Enabled = false;
			return false;
		}

		/// <summary>
		/// The procedure's result comes back through its return-value parameter, not through a
		/// result set.
		/// </summary>
		internal int GetIdentityIdFromName(FQName fqn, IdentityType type)
		{
			using (Dac dac = CreateDac())
			{
				DbRefValue<int> returnValue = DbRefValue.CreateReturn();
				dac.ExecuteNonQuery("[Identity].[GetIdentityIdFromName]",
					"Name", fqn.FullName,
					"Label", fqn.Label,
					"Type", (byte)type,
					"Return", returnValue);
				return returnValue.Result;
			}
		}

		/// <summary>
		/// The procedure returns at most batchSize rows expiring before the local current time;
		/// column 16, after the 16 standard columns, holds the section that expired.
		/// </summary>
		internal ICollection<Tuple<ICachedIdentity, IdentitySection>> GetExpiredIdentities(int batchSize)
		{
			var identities = new List<Tuple<ICachedIdentity, IdentitySection>>();
			using (Dac dac = CreateDac())
			using (IDataReader reader = dac.ExecuteReader("[Identity].[GetExpiredContainers]",
				"ExpiredBefore", DateTime.Now,
				"BatchSize", batchSize,
				"ServerID", IdentityService.ServerID))
			{
				while (reader.Read())
				{
					ICachedIdentity identity = null;
					if (LoadIdentityFromReader(reader, ref identity))
					{
						// An identity that expired in two sections can appear in two rows, giving
						// two tuples with separate identity objects.
						identities.Add(Tuple.Create(identity, (IdentitySection)reader.GetByte(16)));
					}
				}
			}

			return identities;
		}

		/// <summary>
		/// Only the identity IDs are sent; the section half of each tuple is not passed to the
		/// procedure.
		/// </summary>
		internal void CompleteExpiredIdentities(IEnumerable<Tuple<ICachedIdentity, IdentitySection>> items)
		{
			using (Dac dac = CreateDac())
			{
				dac.ExecuteNonQuery("[Identity].[RemoveResolvedBatch]",
					"IDs", new CachedIdentityIdArrayValue(items.Select(x => x.Item1.ID)),
					"ServerID", IdentityService.ServerID);
			}
		}

		/// <summary>
		/// Reads an identity row plus its role items. A null role is created from the row's type
		/// byte, and the cast below expects that object to be a RoleDefinition.
		/// </summary>
		internal bool LoadRoleFromReader(IDataReader reader, ref IRole role)
		{
			ICachedIdentity cachedIdentity = role;
			bool resolved = LoadIdentityFromReader(reader, ref cachedIdentity);
			if (resolved)
			{
				role = (RoleDefinition) cachedIdentity;
				// Column 17 follows the standard columns for role rows; a database NULL is stored
				// as Guid.Empty so the property is never left unset.
				Guid authGuid = (reader.IsDBNull(17) ? Guid.Empty : reader.GetGuid(17));
				role.Properties["AuthorizationGuid"] = authGuid;

				// Role items arrive in the next result set. The first item RoleItem.FromReader
				// rejects stops the loop and makes the method return false, though items read
				// before it stay added.
				if (reader.NextResult())
				{
					while (reader.Read())
					{
						IRoleItem roleItem = null;
						if (RoleItem.FromReader(reader, ref roleItem))
						{
							role.RoleItems.Add(roleItem);
						}
						else
						{
							resolved = false;
							break;
						}
					}
				}
			}

			return resolved;
		}

		/// <summary>
		/// Saves the role row and its items in one new transaction, then hands the reloaded role
		/// back through the ref parameter. The method returns true for any non-null role, whether
		/// or not the transaction committed.
		/// </summary>
		internal bool UpdateRole(ref IRole role)
		{
			if (role == null)
				return false;

			// One timestamp serves as the ExpireOn base and as the LastModified stamp of every
			// role item written below.
			DateTime lastModified = DateTime.Now;

			string props = String.Empty;
			bool resolved = role.GetPropertiesAsXml(out props);
			IRole roleParameter = role, roleReference = role;
			// With resolving enabled the stored flag needs both the role's Resolved state and a
			// successful XML conversion; otherwise only the conversion result counts.
			resolved = _resolvingEnabled 
				? roleReference.Resolved & resolved
				: resolved;
				
			using (var dac = CreateDac())
			{
				dac.ExecuteInTransaction(AmbientTransactionOption.New, t =>
				{
					// Resetting to the caller's role at the start of the callback means each run
					// of it starts from the same object, not from one loaded in an earlier run.
					roleReference = roleParameter;
					using (IDataReader reader = dac.ExecuteReader("[Identity].[UpdateIdentity]",
						"FQN", roleReference.FullyQualifiedName.FQN,
						"Name", roleReference.FullyQualifiedName.FullName,
						"Label", roleReference.FullyQualifiedName.Label,
						"Type", roleReference.Type,
						"Enabled", roleReference.Enabled,
						"Properties", props,
						"ExpireInterval", roleReference.ExpireInterval.TotalSeconds,
						"ExpireOn", lastModified.Add(roleReference.ExpireInterval),
						"ContainersExpireOn", roleReference.ContainersExpireOn,
						"MembersExpireOn", roleReference.MembersExpireOn,
						"Resolved", resolved,
						"MembersResolved", roleReference.MembersResolved,
						"ContainersResolved", roleReference.ContainersResolved,
						"Dynamic", roleReference.Dynamic,
						"ProviderData", roleReference.ProviderData,
						"ServerID", IdentityService.ServerID))
					{
						if (reader.Read())
						{
							// Reloading from the returned row picks up the ID assigned by the
							// database, which the role item writes below need.
							LoadRoleFromReader(reader, ref roleReference);
						}
					}

					// A missing or zero ID means the identity row was not saved, so items are not
					// written and the transaction is left uncommitted.
					if (roleReference != null && roleReference.ID != 0)
					{
						for (int i = 0; i < roleReference.RoleItems.Count; i++)
						{
							IRoleItem roleItem = roleReference.RoleItems[i];
							// A null ID goes to the procedure for each item; the row it returns
							// replaces the in-memory item when RoleItem.FromReader accepts it.
							using (IDataReader roleReader = dac.ExecuteReader("[Identity].[UpdateRoleItem]",
								"ID", null,
								"RoleID", roleReference.ID,
								"FQN", roleItem.FullyQualifiedName.FQN,
								"Type", (byte)roleItem.Type,
								"Data", roleItem.Data,
								"LastModified", lastModified))
							{
								if (roleReader.Read())
								{
									if (RoleItem.FromReader(roleReader, ref roleItem))
									{
										roleReference.RoleItems[i] = roleItem;
									}
								}
							}
						}

						// DeleteRoleItems receives the role ID and the same lastModified stamp
						// every UpdateRoleItem call above carried, and runs before the single
						// Commit.
						dac.ExecuteNonQuery("[Identity].[DeleteRoleItems]",
							"RoleId", roleReference.ID,
							"LastModified", lastModified);
						t.Commit();
					}
				});
			}            
			role = roleReference;
			return true;
		}

		/// <summary>
		/// Returns true for any non-null role without checking how many rows the procedure removed.
		/// </summary>
		internal bool DeleteRole(IRole role)
		{
			if (role == null)
				return false;
			
			using (Dac dac = CreateDac())
			{
				dac.ExecuteNonQuery("[Identity].[DeleteIdentity]",
					"IdentityId", role.ID);
			}
            return true;
		}

		/// <summary>
		/// Looks the role up by its FQN string; false when fqn is null or no row returns, otherwise
		/// the result of LoadRoleFromReader.
		/// </summary>
		internal bool GetRole(FQName fqn, ref IRole role)
		{
			if (fqn == null)
				return false;

			using (Dac dac = CreateDac())
			using (IDataReader roleReader = dac.ExecuteReader("[Identity].[GetRole]",
				"FQN", fqn.FQN))
			{
				if (roleReader.Read())
				{
					return LoadRoleFromReader(roleReader, ref role);
				}
			}

			return false;
		}
		
		/// <summary>
		/// Maps the shared column layout by ordinal: 0 ID, 1 FQN, 4 type byte, 5 Enabled, 6
		/// properties XML, 7 to 9 expiry and resolved state, 10 to 13 container and member state,
		/// 14 Dynamic, 15 ProviderData. A null identity is first created from the FQN and type
		/// columns.
		/// </summary>
		internal static bool LoadIdentityFromReader(IDataReader reader, ref ICachedIdentity identity)
		{
			if (identity == null)
			{
				identity = CreateIdentity(new FQName(reader.GetString(1)), (IdentityType)reader.GetByte(4));
			}

			identity.ID = reader.GetInt32(0);
			identity.Enabled = reader.GetBoolean(5);
			identity.Type = (IdentityType)reader.GetByte(4);

			var oProperties = reader[6];
			// A NULL or empty properties column leaves the identity's existing properties
			// untouched.
			if (oProperties != null && oProperties != DBNull.Value && !String.IsNullOrEmpty(oProperties.ToString()))
			{
				using (var stringReader = new StringReader(oProperties.ToString()))
				using (var xmlReader = XmlReader.Create(stringReader))
				{
					xmlReader.MoveToContent();
					while (xmlReader.Read())
					{
						// Each element carrying a name attribute and a value attribute adds one
						// property; ReadAttributeValue must succeed before the name text is read,
						// and elements without a value attribute are skipped.
						if (xmlReader.MoveToAttribute("name") && xmlReader.ReadAttributeValue())
						{
							var name = xmlReader.Value;
							if (xmlReader.MoveToAttribute("value"))
							{
								// Values pass through XmlConvert.DecodeName, so an escaped
								// "_x0020_" in the stored XML becomes a space in memory; an
								// existing entry with the same name is overwritten.
								identity.Properties[name] = XmlConvert.DecodeName(xmlReader.Value);
							}
						}
					}
				}
			}

			identity.ExpireOn = reader.GetDateTime(7);
			// The interval is stored in whole seconds, so a column value of 3600 becomes a
			// one-hour TimeSpan.
			identity.ExpireInterval = new TimeSpan(0, 0, reader.GetInt32(8));
			identity.Resolved = reader.GetBoolean(9);

			identity.ContainersExpireOn = reader.GetDateTime(10);
			identity.ContainersResolved = reader.GetBoolean(11);
			identity.MembersExpireOn = reader.GetDateTime(12);
			identity.MembersResolved = reader.GetBoolean(13);
			identity.Dynamic = reader.GetBoolean(14);
			identity.ProviderData = reader.IsDBNull(15) ? null : reader.GetString(15);
			return true;
		}

		/// <summary>
		/// Writes the identity row and reloads it from the row the procedure returns. ExpireOn is
		/// restarted from the current time, and Resolved is set on the caller's object from whether
		/// any properties XML exists before it goes to the database.
		/// </summary>
		internal bool UpdateIdentity(ref ICachedIdentity identity)
		{
			identity.ExpireOn = DateTime.Now.Add(identity.ExpireInterval);
			string props = String.Empty;
			bool resolved = identity.GetPropertiesAsXml(out props);
			identity.Resolved = (!String.IsNullOrEmpty(props));

			using (Dac dac = CreateDac())
			using (IDataReader reader = dac.ExecuteReader("[Identity].[UpdateIdentity]",
				"ID", identity.ID,
				"Name", identity.FullyQualifiedName.FullName,
				"FQN", identity.FullyQualifiedName.FQN,
				"Label", identity.FullyQualifiedName.Label,
				"Type", (byte)identity.Type,
				"Enabled", identity.Enabled,
				"Properties", props,
				"MembersExpireOn", identity.MembersExpireOn,
				"ContainersExpireOn", identity.ContainersExpireOn,
				"ExpireOn", identity.ExpireOn,
				"ExpireInterval", identity.ExpireInterval.TotalSeconds,
				"Resolved", identity.Resolved & resolved,
				"MembersResolved", identity.MembersResolved,
				"ContainersResolved", identity.ContainersResolved,
				"Dynamic", identity.Dynamic,
				"ProviderData", identity.ProviderData,
				"ServerID", IdentityService.ServerID))
			{
				if (reader.Read())
				{
					if (LoadIdentityFromReader(reader, ref identity))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns groups and roles that contain the identity, recursively when the Recursive
		/// option is set. The caller's properties dictionary is modified in place by this method
		/// and by GetIdentityQuery.
		/// </summary>
		internal ICollection<ICachedIdentity> GetIdentityContainers(ICachedIdentity identity, IDictionary<string, object> properties, IdentitySearchOptions options)
		{
			HashSet<ICachedIdentity> foundContainers = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

			if (properties == null)
				properties = new Dictionary<string, object>();
			// Unlike FindIdentities, this overwrites any Enabled value the caller supplied
			// whenever disabled identities are not requested.
			if (!((options & IdentitySearchOptions.IncludeDisabledIdentities) == IdentitySearchOptions.IncludeDisabledIdentities))
				properties["Enabled"] = "true";

			var searchGroups = ((options & IdentitySearchOptions.IncludeGroups) == IdentitySearchOptions.IncludeGroups);
			var searchRoles = ((options & IdentitySearchOptions.IncludeRoles) == IdentitySearchOptions.IncludeRoles);

			// The list holds alternating parameter names and values; GetIdentityQuery appends its
			// own pairs while the arguments below are evaluated, before ExecuteReader runs.
			var queryParameters = new List<object>();
			queryParameters.Add("ForIdentityID");
			queryParameters.Add(identity.ID);
			queryParameters.Add("Recursive");
			queryParameters.Add(((options & IdentitySearchOptions.Recursive) == IdentitySearchOptions.Recursive));

			using (var dac = CreateDac())
			using (var reader = dac.ExecuteReader(CommandType.Text,
				GetIdentityQuery("[Identity].[GetIdentityContainers](@ForIdentityID, @Recursive) AS [I] ",
					properties, /*includeUsers*/false, searchGroups, searchRoles, queryParameters,_resolvingEnabled),
				queryParameters))
			while (reader.Read())
			{
				var identityType = (IdentityType)reader.GetByte(4);
				// Users are excluded from the query, and rows are checked again by type so only
				// requested container kinds are loaded.
				if ((identityType == IdentityType.Groups & searchGroups)
					|| (identityType == IdentityType.Roles & searchRoles))
				{

					ICachedIdentity _identity = null;
					// The custom-property CROSS APPLY can return one identity several times; the
					// set, using IdentityEqualityComparer, keeps a single copy.
					if (LoadIdentityFromReader(reader, ref _identity)
						&& !foundContainers.Contains(_identity))
					{
						foundContainers.Add(_identity);
					}
				}
			}
			return foundContainers.ToList();
		}

		/// <summary>
		/// Maps a stored identity type to its concrete class; any other value gives null.
		/// </summary>
		internal static Identity CreateIdentity(FQName fqn, IdentityType type)
		{
			switch (type)
			{
				case IdentityType.Users:
					return new User(fqn);
					
				case IdentityType.Groups:
					return new Group(fqn);

				case IdentityType.Roles:
					return new RoleDefinition(fqn);
					
				default:
					return null;
			}
		}

		/// <summary>
		/// The identity a role item names: a user by SID or name, a group whose members belong to
		/// the role, or an attached role. Other items (values, SmartObjects) name no identity.
		/// </summary>
		internal static Identity CreateIdentity(FQName fqn, RoleItemType type)
		{
			switch (type)
			{
				case RoleItemType.Sid:
				case RoleItemType.SimpleIdentity:
					return new User(fqn);

				case RoleItemType.Member:
					return new Group(fqn);

				case RoleItemType.AttachedRole:
					return new RoleDefinition(fqn);

				default:
					return null;
			}
		}

		/// <summary>
		/// Returns every dynamic identity keyed by FQN with its type; for equal keys the later row
		/// replaces the earlier one.
		/// </summary>
		internal IDictionary<FQName, IdentityType> GetDynamicIdentities()
		{
			IDictionary<FQName, IdentityType> identities = new Dictionary<FQName, IdentityType>();
			using (Dac dac = CreateDac())
			using (IDataReader reader = dac.ExecuteReader("[Identity].[GetDynamicIdentities]"))
			{
				while (reader.Read())
				{
					identities[new FQName(reader.GetString(0))] = (IdentityType)reader.GetByte(1);
				}
			}
			return identities;
		}

		/// <summary>
		/// Searches the identity table itself, adding matches to items, which is created when null.
		/// Returns true whenever the query completes, even with no matches.
		/// </summary>
		internal bool FindIdentities(IDictionary<string, object> properties, ref HashSet<ICachedIdentity> items, IdentitySearchOptions options)
		{
			if (items == null)
				items = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

			if (properties == null)
				properties = new Dictionary<string, object>();
			
			// An Enabled value already supplied by the caller is kept; only a missing one gets the
			// enabled-only default.
			if (!((options & IdentitySearchOptions.IncludeDisabledIdentities) == IdentitySearchOptions.IncludeDisabledIdentities)
				&& !properties.ContainsKey("Enabled"))
				properties["Enabled"] = "true";
			// With disabled identities included, an empty Enabled entry adds no filter and keeps
			// the default enabled-only condition out.
			else if (!properties.ContainsKey("Enabled"))
				properties["Enabled"] = null;
			
			var searchUsers = ((options & IdentitySearchOptions.IncludeUsers) == IdentitySearchOptions.IncludeUsers);
			var searchGroups = ((options & IdentitySearchOptions.IncludeGroups) == IdentitySearchOptions.IncludeGroups);
			var searchRoles = ((options & IdentitySearchOptions.IncludeRoles) == IdentitySearchOptions.IncludeRoles);
			
			var queryParameters = new List<object>();
			
			// As in the other searches, GetIdentityQuery fills queryParameters during argument
			// evaluation, before ExecuteReader reads the list.
			using (var dac = CreateDac())
			using (var reader = dac.ExecuteReader(CommandType.Text,
				GetIdentityQuery("[Identity].[Identity] AS [I] ", properties, 
					searchUsers, searchGroups, searchRoles,
					queryParameters, _resolvingEnabled),
				queryParameters))
			{
				while (reader.Read())
				{
					ICachedIdentity _identity = null;
					if (LoadIdentityFromReader(reader, ref _identity)
						&& !items.Contains(_identity))
					{
						items.Add(_identity);
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Returns users, groups and roles contained in the identity; a null identity sends a null
		/// ForIdentityID. No Enabled default is set here, but GetIdentityQuery adds [Enabled] = 1
		/// when the dictionary has no Enabled key and any filter is written.
		/// </summary>
		internal ICollection<ICachedIdentity> GetIdentityMembers(ICachedIdentity identity, IDictionary<string, object> properties, IdentitySearchOptions options)
		{
			HashSet<ICachedIdentity> foundMembers = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

			if (properties == null)
				properties = new Dictionary<string, object>();

			var searchUsers = ((options & IdentitySearchOptions.IncludeUsers) == IdentitySearchOptions.IncludeUsers);
			var searchGroups = ((options & IdentitySearchOptions.IncludeGroups) == IdentitySearchOptions.IncludeGroups);
			var searchRoles = ((options & IdentitySearchOptions.IncludeRoles) == IdentitySearchOptions.IncludeRoles);

			var queryParameters = new List<object>();
			queryParameters.Add("ForIdentityID");
			queryParameters.Add(identity?.ID);
			queryParameters.Add("Recursive");
			queryParameters.Add(((options & IdentitySearchOptions.Recursive) == IdentitySearchOptions.Recursive));

			using (var dac = CreateDac())
			using (var reader = dac.ExecuteReader(CommandType.Text,
				GetIdentityQuery("[Identity].[GetIdentityMembers](@ForIdentityID, @Recursive) AS [I] ", properties, searchUsers, searchGroups, searchRoles, queryParameters, _resolvingEnabled),
				queryParameters))
			while (reader.Read())
			{
				var identityType = (IdentityType)reader.GetByte(4);
				// The row type is checked against the requested kinds before loading, so only
				// those kinds end up in the returned set.
				if ((identityType == IdentityType.Groups & searchGroups)
					|| (identityType == IdentityType.Roles & searchRoles)
					|| (identityType == IdentityType.Users & searchUsers))
				{
					
					ICachedIdentity _identity = null;
					if (LoadIdentityFromReader(reader, ref _identity)
						&& !foundMembers.Contains(_identity))
					{
						foundMembers.Add(_identity);
					}
				}
			}
			// Returns the set itself, while GetIdentityContainers returns a list copy.
			return foundMembers;
		}

		/// <summary>
		/// Builds a SELECT of the 16 columns LoadIdentityFromReader expects, from functionName,
		/// adding WHERE filters from properties and appending each parameter as a name then a value
		/// to parameters. A null dictionary yields the bare SELECT. Any value left in properties
		/// must be a string or null when the filter loop casts it.
		/// </summary>
		internal static string GetIdentityQuery(string functionName, IDictionary<string, object> properties, bool includeUsers, bool includeGroups, bool includeRoles, List<object> parameters, bool resolvingEnabled)
		{
			var identityQuery = new StringBuilder(";WITH XMLNAMESPACES('http://schemas.k2.com/identity/customProperties.xsd' AS n) " +
																						"SELECT [ID], [FQN], [Name], [Label], [Type], [Enabled], [Properties], [ExpireOn], [ExpireInterval], [Resolved], "+
																													 "[ContainersExpireOn], [ContainersResolved], [MembersExpireOn], [MembersResolved], [Dynamic], [ProviderData] " +
																						"FROM ");
			identityQuery.Append(functionName);

			StringBuilder whereClause = null;

			if (properties == null)
			{
				return identityQuery.ToString();				
			}

			string identityType = null;
			// An IdentityType enum value becomes one digit, replacing the enum in the dictionary
			// so the later string cast succeeds; otherwise the include flags build a list, so
			// users plus groups gives "1,3," and then "1,3".
			if (properties.ContainsKey("IdentityType") && properties["IdentityType"] is IdentityType)
			{
				switch ((IdentityType) properties["IdentityType"])
				{
					case IdentityType.Users: identityType = "1"; break;
					case IdentityType.Roles: identityType = "2"; break;
					case IdentityType.Groups: identityType = "3"; break;
				}
			}
			else
			{
				identityType = (includeUsers ? "1," : "") + (includeRoles ? "2," : "") + (includeGroups ? "3," : "");
			}

			if (identityType.Length > 0)
			{
				properties["IdentityType"] = identityType.EndsWith(",") ? identityType.Substring(0, identityType.Length - 1) : identityType;
			}

			bool firstWhere = true;
			int customPropertyIndex = 0;

			int rowCount = 0, pageNumber = 0;
			// With resolving off, an SP name without a provider part gets provider "*", an AAD
			// name gets a leading "*" that becomes a LIKE wildcard below, and only resolved rows
			// are returned.
			if (!resolvingEnabled)
			{
				object label = "";
				object identityName = "";
				string identityLabel = "";
				string identityNameValue = "";
				if (properties.TryGetValue("Label", out label))
				{
					identityLabel = (label ?? "").ToString();
				}
				if (properties.TryGetValue("Name", out identityName))
				{
					identityNameValue = (identityName ?? "").ToString();
				}

				if (identityLabel.Equals("SP", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(identityNameValue))
				{
					var fqn = new FQName("SP", identityNameValue);
					if (!fqn.HasProviderName)
					{
						fqn.ProviderName = "*";
						properties["Name"] = fqn.FullName;
					}
				}
				if (identityLabel.Equals("AAD", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(identityNameValue) && !new FQName("AAD", identityNameValue).HasProviderName && !identityNameValue.StartsWith("*"))
				{
					properties["Name"] = $"*{properties["Name"]}";
				}

				properties["Resolved"] = "True";
			}
			
			var orClause = String.Empty;
			var extendedWhereClauses = String.Empty;

			foreach (var property in properties)
			{
				// Null and empty values add no filter. A key that is present with no value still
				// counts for the Enabled default check further down.
				if (String.IsNullOrEmpty((string)property.Value))
					continue;

				// A "*" in a search value becomes the SQL LIKE wildcard, so "jo*" is sent as
				// "jo%".
				string value = ((string)property.Value).Replace('*', '%');
				string where = "";
				switch (property.Key)
				{
					case "IdentityId":

						// The first parse throws FormatException on a non-integer before anything
						// is added to the query or parameters.
						int.Parse(value); // Fail fast if this is not an int32
						where = "[ID] = @ID";
						extendedWhereClauses += " AND " + where;

						parameters.Add("ID");
						parameters.Add(int.Parse(value));
						break;

					case "FQN":
						where = "[FQN] LIKE @FQN";
						extendedWhereClauses += " AND " + where;
						
						parameters.Add("FQN");
						parameters.Add(value);
						break;

					case "Label":
						// With resolving on, Label is an ordinary filter. With it off, no direct
						// filter is written; the OR clause is saved and filled in after the loop.
						if (resolvingEnabled)
						{
							where = "[Label] LIKE @Label";
						}
						else
						{
							// The {0} placeholder later receives every other filter collected in
							// extendedWhereClauses, so the SP branch of the OR repeats them.
							orClause = @"[Label] LIKE @Label OR ( EXISTS (SELECT 1 FROM [HostServer].[GroupProvider] AS [GP] INNER JOIN [HostServer].[SecurityLabel] AS [SL] ON [GP].[SecurityLabelID] = [SL].[SecurityLabelID] WHERE [SL].[SecurityLabelName] = @Label AND [GP].[Name] = '*') AND [Label] = 'SP' {0} )";
						}
						parameters.Add("Label");
						parameters.Add(value);
						break;

					case "Name":
						where = "[Name] LIKE @Name";
						extendedWhereClauses += " AND " + where;
						parameters.Add("Name");
						parameters.Add(value);
						break;

					case "IdentityType":
						// The type list is pasted into the SQL text instead of passed as a
						// parameter, so it must pass ValidateIdentityType or the query is refused
						// with an exception.
						if (ValidateIdentityType(value))
						{
							where = "[Type] IN (" + value + ")";
							extendedWhereClauses += " AND " + where;
						}
						else
						{
							throw new Exception(Resources.ErrorIdentityTypeNotExpected);
						}
						break;

					case "Enabled":
						where = "[Enabled] = @Enabled";
						extendedWhereClauses += " AND " + where;
						parameters.Add("Enabled");
						// Boolean.Parse accepts "true" or "false" in any case and throws
						// FormatException on other text; the result is sent as "1" or "0".
						parameters.Add(Boolean.Parse(value) ? "1" : "0");
						break;

					case "Resolved":
						where = "[Resolved] = @Resolved";
						extendedWhereClauses += " AND " + where;
						parameters.Add("Resolved");
						parameters.Add(Boolean.Parse(value) ? "1" : "0");
						break;

					case "Email":
						where = "[Email] LIKE @Email";
						extendedWhereClauses += " AND " + where;
						parameters.Add("Email");
						parameters.Add(value);
						break;

					case "DisplayName":
						where = "[DisplayName] LIKE @DisplayName";
						extendedWhereClauses += " AND " + where;
						parameters.Add("DisplayName");
						parameters.Add(value);
						break;

					case "RowCount":
						// A value that fails to parse leaves the count at zero, which turns paging
						// off.
						int.TryParse(value, out rowCount);
						break;
					case "PageNumber":
						int.TryParse(value, out pageNumber);
						break;

					/* Stand-alone property and value where-clauses */
					default:
						// Any other key is matched against the custom property XML. Each such key
						// gets its own CROSS APPLY (Props(Prop), then Prop1s(Prop1) and so on),
						// added before the WHERE is appended, so it stays in the FROM clause. It
						// yields one row per property item, so an identity may appear more than
						// once; callers remove duplicates with a HashSet.
						var prop = customPropertyIndex == 0 ? "Prop" : "Prop" + customPropertyIndex;
						identityQuery.AppendFormat("CROSS APPLY I.Properties.nodes('/n:properties/n:item') AS {0}s({0}) ", prop);
						// The property name is placed in the SQL literal with single quotes
						// doubled, while the value is passed as its own parameter.
						var escpropName = property.Key.Replace("'", "''");
						var paramName = "CustomProperty" + customPropertyIndex++;
						where = String.Format("(({2}.value('@name','NVARCHAR(512)') = '{0}') AND ({2}.value('@value','NVARCHAR(512)') LIKE {1}))", escpropName, "@" + paramName, prop);
						extendedWhereClauses += " AND " + where;

						parameters.Add(paramName);
						parameters.Add(value);
						break;
				}

				if (!String.IsNullOrEmpty(where))
				{
					// The first filter creates the clause. Without an Enabled key it starts with
					// [Enabled] = 1, so later filters are joined with AND.
					if (whereClause == null)
					{
						if (properties.ContainsKey("Enabled") == false)
						{
							whereClause = new StringBuilder(" WHERE [Enabled] = 1 ");
							firstWhere = false;
						}
						else
						{
							whereClause = new StringBuilder(" WHERE ");
						}
					}

					whereClause.AppendFormat("{0}{1}",
						firstWhere ? " " : " AND ",
						where);

					firstWhere = false;
				}
			}

			// The OR clause is added only when at least one other filter started a WHERE; with
			// resolving off the forced Resolved filter ensures one exists.
			if (!String.IsNullOrEmpty(orClause))
			{
				orClause = " AND " + string.Format(orClause, (string.IsNullOrEmpty(extendedWhereClauses) ? "" : extendedWhereClauses));
				if (whereClause != null)
				{
					whereClause.Append(orClause);
				}
			}
			if (whereClause != null)
			{
				identityQuery.AppendLine();
				identityQuery.Append(whereClause.ToString());
			}

			// Paging needs a positive row count; page 3 of 50 rows gives OFFSET 100 and FETCH NEXT
			// 50, and a page number of zero or less reads from the start.
			if (rowCount > 0)
			{
				identityQuery.AppendFormat(" \r\nORDER BY [ID] \r\nOFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY;",
					(pageNumber > 0 ? (pageNumber - 1) * rowCount : 0),
					rowCount
				);
			}
			return identityQuery.ToString();
		}

		/// <summary>
		/// Accepts only "1", "2", "3" or a comma-separated list of them, because the value is
		/// pasted into the query text. "1,3" and "1,1" pass; "1,,3", " 1" and "4" fail.
		/// </summary>
		internal static bool ValidateIdentityType(string value)
		{
			//Make sure we are not finding anything except for: 1, 2, or 3
			//  *, % and _ are wildcardish, -1, -2 etc are silly, and any other charachter is silly
			if (value.Contains("*"))
			{
				return false;
			}
			if (value.Contains("%"))
			{
				return false;
			}
			if (value.Contains("_"))
			{
				return false;
			}
			if (value.Contains("'"))
			{
				return false;
			}
			if (value.Contains("-"))
			{
				return false;
			}
			if (value.StartsWith(","))
			{
				return false;
			}
			if (value.EndsWith(","))
			{
				return false;
			}
			if (value.Contains(","))
			{
				// An empty entry from a doubled comma is not one of the three digits, so it fails
				// here.
				var list = value.Split(',');
				foreach (var entry in list)
				{
					if (entry != "1" && entry != "2" && entry != "3")
					{
						return false;
					}
				}
			}
			else
			{
				if (value != "1" && value != "2" && value != "3")
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Replaces or adds the container's members in one transaction; the replace flags are
		/// passed to the procedure per identity kind. MembersResolved is set on the in-memory
		/// container before the write, and stays set if the write throws.
		/// </summary>
		internal void BulkUpdateIdentityMembers(IEnumerable<ICachedIdentity> identities, IdentityResolveRequest request, DateTime lastModified, bool replaceUsers, bool replaceGroups, bool replaceRoles)
		{
			var container = request.Identity;
			container.MembersResolved = true;

			using (var dac = CreateDac())
			{
				dac.ExecuteInTransaction(AmbientTransactionOption.New, t =>
				{ 
					dac.ExecuteNonQuery("[Identity].[BulkIdentityMemberUpdate]",
						"IdentityUpdate", new CachedIdentityArrayValue(identities),
						"ContainerId", container.ID,
						"LastModified", lastModified,
						"ExpireOn", container.MembersExpireOn,
						"ReplaceUsers", replaceUsers,
						"ReplaceGroups", replaceGroups,
						"ReplaceRoles", replaceRoles,
						"ServerID", IdentityService.ServerID);
					t.Commit();
				});
			}
		}

		/// <summary>
		/// Container counterpart of BulkUpdateIdentityMembers: records the groups and roles holding
		/// the member, marking ContainersResolved in memory before the transactional write.
		/// </summary>
		internal void BulkUpdateIdentityContainer(IEnumerable<ICachedIdentity> identities, IdentityResolveRequest request, DateTime lastModified, bool replaceGroups, bool replaceRoles)
		{
			var member = request.Identity;
			member.ContainersResolved = true;

			using (var dac = CreateDac())
			{
				dac.ExecuteInTransaction(AmbientTransactionOption.New, t =>
				{
					dac.ExecuteNonQuery("[Identity].[BulkIdentityContainerUpdate]",
						"IdentityUpdate", new CachedIdentityArrayValue(identities),
						"MemberId", member.ID,
						"LastModified", lastModified,
						"ExpireOn", member.ContainersExpireOn,
						"ReplaceGroups", replaceGroups,
						"ReplaceRoles", replaceRoles,
						"ServerID", IdentityService.ServerID);
					t.Commit();
				});
			}
		}

		/// <summary>
		/// A null scalar result, meaning the procedure returned no value for the server name, is
		/// reported as -1.
		/// </summary>
		internal Int32 GetServerID(String server)
		{
			using (Dac dac = CreateDac())
			{
				return dac.ExecuteScalar<Int32?>("[Identity].[GetServerID]",
					"Server", server) 
					?? -1;
			}
		}

		/// <summary>
		/// Passes only this server's ID to the procedure, so the call is scoped to that server.
		/// </summary>
		internal void FreeServerLocks()
		{
			using (Dac dac = CreateDac())
			{
				dac.ExecuteNonQuery("[Identity].[FreeServerLocks]",
					"ServerID", IdentityService.ServerID);
			}
		}

		/// <summary>
		/// True when the procedure reports at least one affected row. PreserveDisabledIdentity is
		/// sent as true unless the search options include ReleaseLockOnDisabledIdentity.
		/// </summary>
		internal bool ReleaseLockForIdentity(int id, IdentitySection section, IdentitySearchOptions searchOptions)
		{
			using (Dac dac = CreateDac())
			{
				return dac.ExecuteNonQuery("[Identity].[ReleaseLockForIdentity]",
					"ID", id,
					"ServerID", IdentityService.ServerID,
					"Section", (int)section,
					"PreserveDisabledIdentity", !(searchOptions.Contains(IdentitySearchOptions.ReleaseLockOnDisabledIdentity)))
					> 0;
			}
		}

		/// <summary>
		/// Asks the database for a lock on one section of the identity and returns the procedure's
		/// first integer. Only a positive result loads the row from the second result set into
		/// identity; otherwise the object is left as it was.
		/// </summary>
		internal int WaitForIdentityLock(ref ICachedIdentity identity, IdentitySection section)
		{
			int lockResult = 0;

			// ID zero means the identity has no row yet, so a procedure that inserts the row while
			// taking the lock is used instead.
			if (identity.ID == 0)
			{
				identity.ExpireOn = DateTime.Now.Add(identity.ExpireInterval);
				string props = String.Empty;
				bool resolved = identity.GetPropertiesAsXml(out props);
				var authGuid = Guid.NewGuid();
				if (identity.Properties.ContainsKey("AuthorizationGuid"))
				{
					// TryParse sets authGuid to Guid.Empty on failure, so a fresh GUID is chosen
					// instead.
					authGuid = Guid.TryParse(identity.Properties["AuthorizationGuid"].ToString(), out authGuid) ? authGuid : Guid.NewGuid();
				}
				using (Dac dac = CreateDac())
				using (IDataReader insertAtomicReader = dac.ExecuteReader("[Identity].[WaitForNewIdentityLock]",
					"ID", identity.ID,
					"Name", identity.FullyQualifiedName.FullName,
					"FQN", identity.FullyQualifiedName.FQN,
					"Label", identity.FullyQualifiedName.Label,
					"Type", (byte)identity.Type,
					"Enabled", identity.Enabled,
					"Properties", props == string.Empty ? null : props,
					"MembersExpireOn", System.Data.SqlTypes.SqlDateTime.MinValue.Value,
					"ContainersExpireOn", System.Data.SqlTypes.SqlDateTime.MinValue.Value,
					"ExpireOn", System.Data.SqlTypes.SqlDateTime.MinValue.Value,
					"ExpireInterval", identity.ExpireInterval.TotalSeconds,
					"Resolved", identity.Resolved & resolved,
					"MembersResolved", 0,
					"ContainersResolved", 0,
					"Dynamic", identity.Dynamic,
					"ProviderData", identity.ProviderData,
					"AuthorizationGuid", authGuid,
					"ServerID", IdentityService.ServerID,
					"Section", (int)section))
				{
					if (insertAtomicReader.Read())
					{
						lockResult = insertAtomicReader.GetInt32(0);
					}
					if (insertAtomicReader.NextResult() && insertAtomicReader.Read() && lockResult > 0)
					{
						LoadIdentityFromReader(insertAtomicReader, ref identity);
					}
					return lockResult;
				}
			}

			// Rows that already exist are locked by ID and section alone, without rewriting any
			// stored fields.
			using (Dac dac = CreateDac())
			using (var reader = dac.ExecuteReader("[Identity].[WaitForIdentityLock]",
				"ID", identity.ID,
				"ServerID", IdentityService.ServerID,
				"Section", (int)section))
			{
				if (reader.Read())
				{
					lockResult = reader.GetInt32(0);
				}
				if (reader.NextResult() && reader.Read() && lockResult > 0)
				{
					LoadIdentityFromReader(reader, ref identity);
				}
				return lockResult;
			}
		}

		/// <summary>
		/// The options value is sent as its integer value; the procedure decides which identities
		/// expire.
		/// </summary>
		internal void ExpireIdentities(IdentityExpireOptions options)
		{
			using (var dac = CreateDac())
			{
				dac.ExecuteNonQuery("[Identity].[ExpireIdentities]",
					"Options", (int)options
					);
			}
		}


		/// <summary>
		/// Calls the role member caching procedure once for the given role ID, with no result
		/// returned to the caller.
		/// </summary>
		public void CacheRoleMembers(int roleId)
		{
			using (var dac = CreateDac())
			{
				dac.ExecuteNonQuery("[Identity].[CacheRoleMembers]",
					"ID", roleId);
			}
		}
	}
}
