/*
 * Reads and writes cached user, group and role identities in a SQL Server database, using stored
 * procedures and dynamically built queries. Each call uses a fresh Dac from the injected data
 * access provider. Most reads turn a result row into an identity object through
 * LoadIdentityFromReader, which depends on the fixed column order of the SELECT built by
 * GetIdentityQuery. The searches FindIdentities, GetIdentityMembers and GetIdentityContainers turn
 * a property dictionary into WHERE conditions, custom-property XML matches and optional paging,
 * and drop duplicates with IdentityEqualityComparer. Update methods reload the identity from the
 * row the procedure returns, and several lock, expiry and bulk calls also pass
 * IdentityService.ServerID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Client;
namespace SourceCode.Hosting.Runtime
{
    /// <summary>
    /// Holds no state besides the provider, so each operation opens and disposes its own Dac and
    /// can be called on its own. Methods taking ref parameters may replace or change the caller's
    /// identity object.
    /// </summary>
    class SqlCacheManager
    {
        /// <summary>
        /// Connection name passed to DacSettings in CreateDac; every database call in this class
        /// goes through this named connection.
        /// </summary>
        const string IdentityConnectionName = "HostServerDB";
        /// <summary>
        /// Provider used by CreateDac; set once in the constructor and never changed.
        /// </summary>
        internal readonly IDataAccessProvider _provider = null;
        /// <summary>
        /// Uses SqlDataAccessProvider.Default; the internal overload lets another
        /// IDataAccessProvider be supplied.
        /// </summary>
        public SqlCacheManager()
            : this(SqlDataAccessProvider.Default)
        {
        }
        internal SqlCacheManager(IDataAccessProvider provider)
        {
            // A null provider is rejected here, so CreateDac never builds settings without one.
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            _provider = provider;
        }
        /// <summary>
        /// Builds a new Dac on each call; callers wrap it in using so it is disposed when the
        /// operation ends.
        /// </summary>
        internal Dac CreateDac()
        {
            return new DacSettings((IDataAccessProvider)_provider, IdentityConnectionName).Create();
        }
        /// <summary>
        /// Looks up an identity by database ID. When a row comes back, it fills the passed
        /// identity, or creates one of the matching type if identity is null, and returns true.
        /// When no row is found, an existing identity is marked disabled and false is returned.
        /// </summary>
        internal bool GetIdentity(int identityId, ref ICachedIdentity identity)
        {
            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader("[Identity].[GetIdentityById]", new object[] { "ID", identityId }))
                {
                    if (reader.Read() && LoadIdentityFromReader(reader, ref identity))
                    {
                        return true;
                    }
                }
            }

            // Reached only when no row was loaded; a non-null identity is disabled rather than
            // cleared.
            if (identity != null)
            {
                identity.Enabled = false;
            }

            return false;
        }
        /// <summary>
        /// Same lookup as the ID overload, but keyed on the identity's own full name, label and
        /// type. A null identity returns false without touching the database. On a hit, the
        /// identity's ID and stored fields are overwritten from the row.
        /// </summary>
        internal bool GetIdentity(ref ICachedIdentity identity)
        {
            if (identity == null)
                return false;

            using (Dac dac = CreateDac())
            {
                // Type is sent as a byte, matching how it is read back from column 4.
                using (IDataReader reader = dac.ExecuteReader("[Identity].[GetIdentity]", new object[] { "Name", identity.FullyQualifiedName.FullName, "Label", identity.FullyQualifiedName.Label, "Type", (Byte)identity.Type }))
                {
                    if (reader.Read() && LoadIdentityFromReader(reader, ref identity))
                    {
                        return true;
                    }
                }
            }

            if (identity != null)
            {
                identity.Enabled = false;
            }

            return false;
        }
        /// <summary>
        /// Resolves a name, label and type to an identity ID through the procedure's return value,
        /// not a result set; the int is read from the DbRefValue after ExecuteNonQuery completes.
        /// </summary>
        internal int GetIdentityIdFromName(FQName fqn, IdentityType type)
        {
            using (Dac dac = CreateDac())
            {
                var result = DbRefValue.CreateReturn<int>();
                dac.ExecuteNonQuery("[Identity].[GetIdentityIdFromName]", new object[] { "Name", fqn.FullName, "Label", fqn.Label, "Type", (Byte)type, "Return", result });
                return result.Result;
            }
        }
        /// <summary>
        /// Fetches up to batchSize identities for this server whose expiry is before the current
        /// local time. Each is paired with the section in column 16, which sits just past the
        /// columns 0 to 15 that LoadIdentityFromReader reads. Each row builds a new identity object
        /// because identity starts as null.
        /// </summary>
        internal ICollection<Tuple<ICachedIdentity, IdentitySection>> GetExpiredIdentities(int batchSize)
        {
            var result = new List<Tuple<ICachedIdentity, IdentitySection>>();
            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader("[Identity].[GetExpiredContainers]", new object[] { "ExpiredBefore", DateTime.Now, "BatchSize", batchSize, "ServerID", IdentityService.ServerID }))
                {
                    while (reader.Read())
                    {
                        ICachedIdentity identity = null;
                        if (LoadIdentityFromReader(reader, ref identity))
                        {
                            result.Add(Tuple.Create<ICachedIdentity,IdentitySection>(identity, (IdentitySection)reader.GetByte(16)));
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Takes the tuple shape that GetExpiredIdentities returns and sends only the IDs from
        /// Item1 as one array parameter, together with this server's ID; the section half of each
        /// pair is not sent.
        /// </summary>
        internal void CompleteExpiredIdentities(IEnumerable<Tuple<ICachedIdentity, IdentitySection>> items)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Identity].[tmp_RemoveResolvedBatch]", new object[] {"IDs", new CachedIdentityIdArrayValue( items.Select(x => x.Item1.ID) ), "ServerID", IdentityService.ServerID });
            }
        }

        /// <summary>
        /// Loads a role from two result sets: the current row holds the identity columns, and the
        /// next result set holds one row per role item. The identity must be, or be created as, a
        /// RoleDefinition because it is cast to one. If any item row fails RoleItem.FromReader,
        /// reading stops and false is returned, and items already added stay on the role.
        /// </summary>
        internal bool LoadRoleFromReader(System.Data.IDataReader reader, ref IRole role)
        {
            ICachedIdentity identity = role;
            bool result = LoadIdentityFromReader(reader, ref identity);
            if (result)
            {
                role = (RoleDefinition)identity;

                // Items are appended to the existing RoleItems collection, so a role that already
                // holds items keeps them and gains the loaded ones.
                if (reader.NextResult())
                {
                    while (reader.Read())
                    {
                        IRoleItem item = null;
                        if (RoleItem.FromReader(reader, ref item))
                        {
                            role.RoleItems.Add(item);
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Saves a role and its items in a transaction that joins any ambient one. The identity row
        /// is written and reloaded first. Each role item is then upserted in order and replaced by
        /// the returned copy, and DeleteRoleItems runs last. The commit happens only when the
        /// reloaded role has a non-zero ID. The method returns true for any non-null role and hands
        /// the reloaded object back through the ref parameter.
        /// </summary>
        internal bool UpdateRole(ref IRole role)
        {
            if (role == null)
            {
                return false;
            }

            // One timestamp is captured here and reused for ExpireOn and for every item's
            // LastModified, so all writes in this call share the same value.
            DateTime lastModified = DateTime.Now;
            string props = string.Empty;
            // isvalid gates the Resolved flag sent below: Resolved is stored as true only when
            // both the role's Resolved flag and the result of GetPropertiesAsXml are true.
            bool isvalid = IdentityExtensions.GetPropertiesAsXml(role, out props);

            // Two locals are needed because a ref parameter cannot be captured by the lambda
            // below; roleReference carries the reloaded role out of the transaction.
            IRole roleReference = role;
            IRole roleParameter = role;


            using (Dac dac = CreateDac())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.Participate, t =>
                {
                    roleReference = roleParameter;

                    using (IDataReader reader = dac.ExecuteReader("[Identity].[UpdateIdentity]", new object[] { "FQN", roleReference.FullyQualifiedName.FQN, "Name", roleReference.FullyQualifiedName.FullName, "Label", roleReference.FullyQualifiedName.Label, "Type", roleReference.Type, "Enabled", roleReference.Enabled, "Properties", props, "ExpireInterval", roleReference.ExpireInterval.TotalSeconds, "ExpireOn", lastModified.Add(roleReference.ExpireInterval), "ContainersExpireOn", roleReference.ContainersExpireOn, "MembersExpireOn", roleReference.MembersExpireOn, "Resolved", roleReference.Resolved & isvalid, "MembersResolved", roleReference.MembersResolved, "ContainersResolved", roleReference.ContainersResolved, "Dynamic", roleReference.Dynamic, "ProviderData", roleReference.ProviderData, "ServerID", IdentityService.ServerID }))
                    {
                        if (reader.Read())
                        {
                            this.LoadRoleFromReader(reader, ref roleReference);
                        }
                    }

                    // Items are written only when the identity update produced an ID; otherwise
                    // nothing is committed.
                    if (roleReference != null && roleReference.ID != 0)
                    {
                        //Update the role items
                        for (int i = 0; i < roleReference.RoleItems.Count; i++)
                        {
                            IRoleItem item = roleReference.RoleItems[i];

                            // Each item is sent with a null ID, the role ID, its FQN, its type as
                            // a byte, its data and the shared timestamp. When a row comes back,
                            // the returned item replaces the one at the same index.
                            using (IDataReader reader = dac.ExecuteReader("[Identity].[UpdateRoleItem]", new object[] { "ID", null, "RoleID", roleReference.ID, "FQN", item.FullyQualifiedName.FQN, "Type", (Byte)item.Type, "Data", item.Data, "LastModified", lastModified }))
                            {
                                if (reader.Read() && RoleItem.FromReader(reader, ref item))
                                {
                                    roleReference.RoleItems[i] = item;
                                }
                            }
                        }

                        // Runs after every item has been written with lastModified, and passes
                        // that same value along with the role ID.
                        dac.ExecuteNonQuery("[Identity].[DeleteRoleItems]", new object[] { "RoleId", roleReference.ID, "LastModified", lastModified });

                        t.Commit();
                    }
                });
            }

            // The caller's reference is replaced even when the transaction did not commit.
            role = roleReference;

            return true;
        }
        /// <summary>
        /// Deletes the identity row by the role's ID. Returns false only for a null role and true
        /// otherwise, without looking at the affected row count.
        /// </summary>
        internal bool DeleteRole(IRole role)
        {
            if (role == null)
            {
                return false;
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Identity].[DeleteIdentity]", new object[] { "IdentityId", role.ID });
            }

            return true;
        }
        /// <summary>
        /// Fetches a role by FQN and loads it with its items through LoadRoleFromReader; returns
        /// false when fqn is null or no row comes back.
        /// </summary>
        internal bool GetRole(FQName fqn, ref IRole role)
        {
            if (fqn == null)
            {
                return false;
            }

            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader("[Identity].[GetRole]", new object[] { "FQN", fqn.FQN }))
                {
                    if (reader.Read())
                    {
                        return LoadRoleFromReader(reader, ref role);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps one row onto an identity by fixed column positions: 0 ID, 1 FQN, 4 Type, 5 Enabled,
        /// 6 Properties XML, 7 ExpireOn, 8 ExpireInterval in seconds, 9 Resolved, 10 and 11
        /// container expiry and state, 12 and 13 member expiry and state, 14 Dynamic, 15
        /// ProviderData. Columns 2 and 3 are not read. It returns true whenever it finishes.
        /// </summary>
        internal static bool LoadIdentityFromReader(IDataReader reader, ref ICachedIdentity identity)
        {
            // Only a missing identity gets a new object, built from the FQN and type columns; a
            // caller passing an existing instance keeps the same reference, with its fields
            // overwritten.
            if (identity == null)
            {
                identity = CreateIdentity(new FQName(reader.GetString(1)), (IdentityType)reader.GetByte(4));
            }

            identity.ID = reader.GetInt32(0);
            identity.Enabled = reader.GetBoolean(5);
            identity.Type = (IdentityType)reader.GetByte(4);

            #region Load and validate properties

            // Properties come back as an XML string; a null, DBNull or empty value leaves
            // identity.Properties untouched.
            object properties = reader[6];

            if (properties != null && properties != DBNull.Value && !string.IsNullOrEmpty(properties.ToString()))
            {
                using (StringReader stringReader = new StringReader(properties.ToString()))
                {
                    using (XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader))
                    {
                        xmlReader.MoveToContent();
                        // Each element with a name attribute adds one entry, storing its value
                        // attribute after XmlConvert.DecodeName. Elements without a name, or with
                        // a name but no value, add nothing. A repeated name keeps the last value,
                        // and existing entries not named in the XML are kept.
                        while (xmlReader.Read())
                        {
                            if (xmlReader.MoveToAttribute("name") && xmlReader.ReadAttributeValue())
                            {
                                string name = xmlReader.Value;

                                if (xmlReader.MoveToAttribute("value"))
                                {
                                    identity.Properties[name] = XmlConvert.DecodeName(xmlReader.Value);
                                }
                            }
                        }
                    }
                }
            }

            #endregion Load and validate properties

            identity.ExpireOn = reader.GetDateTime(7);
            // The stored interval is a whole number of seconds; for example, 3600 becomes a
            // one-hour TimeSpan.
            identity.ExpireInterval = new TimeSpan(0, 0, reader.GetInt32(8));
            identity.Resolved = reader.GetBoolean(9);
            identity.ContainersExpireOn = reader.GetDateTime(10);
            identity.ContainersResolved = reader.GetBoolean(11);
            identity.MembersExpireOn = reader.GetDateTime(12);
            identity.MembersResolved = reader.GetBoolean(13);
            identity.Dynamic = reader.GetBoolean(14);
            // Among the typed column reads, only ProviderData is checked for DBNull; a null there
            // becomes a null string.
            identity.ProviderData = reader.IsDBNull(15) ? null : reader.GetString(15);
            return true;
        }

        /// <summary>
        /// Writes the identity back and reloads it from the returned row. Before the call, ExpireOn
        /// is reset to now plus ExpireInterval, and Resolved is set from whether any property XML
        /// was produced. Both changes stay on the caller's object even when no row comes back, in
        /// which case false is returned. identity must not be null.
        /// </summary>
        internal bool UpdateIdentity(ref ICachedIdentity identity)
        {
            identity.ExpireOn = DateTime.Now.Add(identity.ExpireInterval);

            string props = string.Empty;
            bool isValid = IdentityExtensions.GetPropertiesAsXml(identity, out props);
            // Resolved is then sent as Resolved && isValid, so a stored true needs both non-empty
            // XML and a true result from GetPropertiesAsXml.
            identity.Resolved = !string.IsNullOrEmpty(props);
            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader("[Identity].[UpdateIdentity]",
                    new object[] {
                            "ID", identity.ID,
                            "Name", identity.FullyQualifiedName.FullName,
                            "FQN", identity.FullyQualifiedName.FQN,
                            "Label", identity.FullyQualifiedName.Label,
                            "Type", (Byte)identity.Type,
                            "Enabled", identity.Enabled,
                            "Properties", props,
                            "MembersExpireOn", identity.MembersExpireOn,
                            "ContainersExpireOn", identity.ContainersExpireOn,
                            "ExpireOn", identity.ExpireOn,
                            "ExpireInterval", identity.ExpireInterval.TotalSeconds,
                            "Resolved", identity.Resolved && isValid,
                            "MembersResolved", identity.MembersResolved,
                            "ContainersResolved", identity.ContainersResolved,
                            "Dynamic", identity.Dynamic,
                            "ProviderData", identity.ProviderData,
                            "ServerID", IdentityService.ServerID
                    }))
                {
                    if (reader.Read())
                    {
                        return LoadIdentityFromReader(reader, ref identity);
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the groups and roles that contain identity, walking up recursively when
        /// QueryContainersRecursively is set. Unless IncludeDisabled is set, Enabled is forced to
        /// "true", overwriting any caller value. The caller's dictionary is changed in place, and
        /// GetIdentityQuery may also write an IdentityType entry into it. Users are never
        /// requested, and rows of a type not asked for are skipped again in code. identity must be
        /// non-null because its ID is read.
        /// </summary>
        internal ICollection<ICachedIdentity> GetIdentityContainers(ICachedIdentity identity, IDictionary<string, object> properties, IdentitySearchOptions options)
        {
            HashSet<ICachedIdentity> items = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

            if (properties == null)
            {
                properties = new Dictionary<string, object>();
            }

            if ((options & IdentitySearchOptions.IncludeDisabled) != IdentitySearchOptions.IncludeDisabled)
            {
                properties["Enabled"] = "true";
            }

            bool includeGroups = (options & IdentitySearchOptions.IncludeGroups) == IdentitySearchOptions.IncludeGroups;
            bool includeRoles = (options & IdentitySearchOptions.IncludeRoles) == IdentitySearchOptions.IncludeRoles;

            // Parameters are a flat list of alternating names and values. GetIdentityQuery appends
            // its own pairs to the same list, which is then passed to ExecuteReader.
            List<object> parameters = new List<object>();

            parameters.Add("ForIdentityID");
            parameters.Add(identity.ID);

            parameters.Add("Recursive");
            parameters.Add((options & IdentitySearchOptions.QueryContainersRecursively) == IdentitySearchOptions.QueryContainersRecursively);

            using (Dac dac = CreateDac())
            {
                // includeUsers is passed as false, so the type filter lists at most roles and
                // groups; for example, both flags give [Type] IN (2,3).
                using (IDataReader reader = dac.ExecuteReader(CommandType.Text, GetIdentityQuery("[Identity].[GetIdentityContainers](@ForIdentityID, @Recursive) AS [I] ", properties, false, includeGroups, includeRoles, parameters), parameters))
                {
                    while (reader.Read())
                    {
                        IdentityType type = (IdentityType)reader.GetByte(4);
                        if (((type == IdentityType.Group) && includeGroups) || ((type == IdentityType.Role) && includeRoles))
                        {
                            ICachedIdentity item = null;
                            // Duplicates, as judged by IdentityEqualityComparer, are dropped, so
                            // an identity that appears in several rows is returned once.
                            if (LoadIdentityFromReader(reader, ref item) && !items.Contains(item))
                            {
                                items.Add(item);
                            }
                        }
                    }
                }
            }

            // A list copy is returned, separate from the internal set.
            return items.ToList();
        }
        /// <summary>
        /// Maps User, Group and Role to their concrete classes; any other type returns null.
        /// </summary>
        internal static Identity CreateIdentity(FQName fqn, IdentityType type)
        {
            switch (type)
            {
                case IdentityType.User: return new User(fqn);
                case IdentityType.Group: return new Group(fqn);
                case IdentityType.Role: return new RoleDefinition(fqn);
                default: break;
            }

            return null;
        }
        /// <summary>
        /// Reads FQN and type pairs for dynamic identities into a dictionary keyed by FQName, so a
        /// later row with an equal key overwrites an earlier one.
        /// </summary>
        internal IDictionary<FQName, IdentityType> GetDynamicIdentities()
        {
            IDictionary<FQName, IdentityType> result = new Dictionary<FQName, IdentityType>();
            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader("[Identity].[GetDynamicIdentities]"))
                {
                    while (reader.Read())
                    {
                        result[new FQName(reader.GetString(0))] = (IdentityType)reader.GetByte(1);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Searches the identity table with the given property filters and adds matches to items,
        /// creating the set if it is null. Existing entries stay, and duplicates are skipped
        /// through IdentityEqualityComparer. Returns true whenever no exception is thrown.
        /// </summary>
        internal bool FindIdentities(IDictionary<string, object> properties, ref HashSet<ICachedIdentity> items, IdentitySearchOptions options)
        {
            if (items == null)
            {
                items = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);
            }

            if (properties == null)
            {
                properties = new Dictionary<string, object>();
            }

            // A caller-supplied Enabled entry is never overwritten. Without one, the default is
            // "true" unless IncludeDisabled is set.
            if ((options & IdentitySearchOptions.IncludeDisabled) != IdentitySearchOptions.IncludeDisabled && !properties.ContainsKey("Enabled"))
            {
                properties["Enabled"] = "true";
            }
            else if (!properties.ContainsKey("Enabled"))
            {
                // An empty Enabled entry adds no filter and keeps the default enabled-only condition out.
                properties["Enabled"] = null;
            }
            bool includeUsers = (options & IdentitySearchOptions.IncludeUsers) == IdentitySearchOptions.IncludeUsers;
            bool includeGroups = (options & IdentitySearchOptions.IncludeGroups) == IdentitySearchOptions.IncludeGroups;
            bool includeRoles = (options & IdentitySearchOptions.IncludeRoles) == IdentitySearchOptions.IncludeRoles;


            List<object> parameters = new List<object>();

            using (Dac dac = CreateDac())
            {
                // All three include flags feed the type filter; for example, users only gives
                // [Type] IN (1). Rows are not filtered by type again afterwards, unlike in the
                // member and container searches.
                using (IDataReader reader = dac.ExecuteReader(CommandType.Text, GetIdentityQuery("[Identity].[Identity] AS [I] ", properties, includeUsers, includeGroups, includeRoles, parameters), parameters))
                {
                    while (reader.Read())
                    {
                        ICachedIdentity item = null;
                        if (LoadIdentityFromReader(reader, ref item) && !items.Contains(item))
                        {
                            items.Add(item);
                        }
                    }

                    return true;
                }
            }
        }
        /// <summary>
        /// Returns the members of identity, recursively when QueryMembersRecursively is set; a null
        /// identity sends a null ForIdentityID. No Enabled entry is added here, so when the caller
        /// gives none and at least one condition is built, GetIdentityQuery starts the WHERE clause
        /// with [Enabled] = 1. The HashSet itself is returned.
        /// </summary>
        internal ICollection<ICachedIdentity> GetIdentityMembers(ICachedIdentity identity, IDictionary<string, object> properties, IdentitySearchOptions options)
        {
            HashSet<ICachedIdentity> items = new HashSet<ICachedIdentity>(IdentityEqualityComparer.Default);

            if (properties == null)
            {
                properties = new Dictionary<string, object>();
            }

            bool includeUsers = (options & IdentitySearchOptions.IncludeUsers) == IdentitySearchOptions.IncludeUsers;
            bool includeGroups = (options & IdentitySearchOptions.IncludeGroups) == IdentitySearchOptions.IncludeGroups;
            bool includeRoles = (options & IdentitySearchOptions.IncludeRoles) == IdentitySearchOptions.IncludeRoles;

            List<object> parameters = new List<object>();

            parameters.Add("ForIdentityID");
            parameters.Add(identity != null ? (object)identity.ID : null);

            parameters.Add("Recursive");
            parameters.Add((options & IdentitySearchOptions.QueryMembersRecursively) == IdentitySearchOptions.QueryMembersRecursively);

            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader(CommandType.Text, GetIdentityQuery("[Identity].[GetIdentityMembers](@ForIdentityID, @Recursive) AS [I] ", properties, includeUsers, includeGroups, includeRoles, parameters), parameters))
                {
                    while (reader.Read())
                    {
                        IdentityType type = (IdentityType)reader.GetByte(4);
                        // Rows are kept only for the types requested in options, even when the
                        // query's type filter came from a caller-supplied IdentityType entry.
                        if (((type == IdentityType.Group) && includeGroups) || ((type == IdentityType.Role) && includeRoles) || ((type == IdentityType.User) && includeUsers))
                        {
                            ICachedIdentity item = null;
                            if (LoadIdentityFromReader(reader, ref item) && !items.Contains(item))
                            {
                                items.Add(item);
                            }
                        }
                    }
                }
            }

            return items;
        }
        /// <summary>
        /// Builds the SELECT text for the given row source, listing the columns in the order
        /// LoadIdentityFromReader reads them. Each supported key in properties becomes one
        /// condition joined with AND, and its value is bound as a name/value pair appended to
        /// parameters. An asterisk in a value becomes the SQL wildcard %. A null dictionary returns
        /// the bare SELECT.
        /// </summary>
        private static string GetIdentityQuery(string functionName, IDictionary<string, object> properties, bool includeUsers, bool includeGroups, bool includeRoles, List<object> parameters)
        {
            StringBuilder query = new StringBuilder(";WITH XMLNAMESPACES('http://schemas.example/identity/customProperties.xsd' AS n) SELECT [ID], [FQN], [Name], [Label], [Type], [Enabled], [Properties], [ExpireOn], [ExpireInterval], [Resolved], [ContainersExpireOn], [ContainersResolved], [MembersExpireOn], [MembersResolved], [Dynamic], [ProviderData] FROM ");

            query.Append(functionName);

            StringBuilder filters = null;


            if (properties == null) return query.ToString();

            string identityType = null;

            // An IdentityType enum value in properties takes precedence over the include flags and
            // narrows the filter to one type code. Otherwise the flags build a list; for example,
            // users and groups give "1,3,".
            if (properties.ContainsKey("IdentityType") && properties["IdentityType"] is IdentityType)
            {
                switch ((IdentityType)properties["IdentityType"])
                {
                    case IdentityType.User:
                        identityType = "1";
                        break;
                    case IdentityType.Role:
                        identityType = "2";
                        break;
                    case IdentityType.Group:
                        identityType = "3";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                identityType = (includeUsers ? "1," : "") + (includeRoles ? "2," : "") + (includeGroups ? "3," : "");
            }

            // The trailing comma is trimmed and the text overwrites the dictionary entry, so the
            // loop below reads it as a string; for example, "1,3," becomes "1,3". An empty list
            // writes nothing.
            if (identityType.Length > 0)
            {
                properties["IdentityType"] = identityType.EndsWith(",") ? identityType.Substring(0, identityType.Length - 1) : identityType;
            }


            bool first = true;
            int rowCount = 0;
            int pageNumber = 0;

            // Check all of the Filters that we support.
            foreach (KeyValuePair<string, object> entry in properties)
            {
                // Null and empty values add no condition; every value is cast to string.
                if (string.IsNullOrEmpty((string)entry.Value)) continue;

                string condition = "";
                string value = ((string)entry.Value).Replace("*", "%");

                switch (entry.Key)
                {

                    // IdentityId must parse as an integer, or int.Parse throws FormatException.
                    case "IdentityId": int.Parse(value); condition = "[ID] = @ID"; parameters.Add("ID"); parameters.Add(int.Parse(value)); break;
                    case "FQN": condition = "[FQN] LIKE @FQN"; parameters.Add("FQN"); parameters.Add(value); break;
                    case "Label": condition = "[Label] LIKE @Label"; parameters.Add("Label"); parameters.Add(value); break;
                    case "Name": condition = "[Name] LIKE @Name"; parameters.Add("Name"); parameters.Add(value); break;
                    case "IdentityType":
                        // The type list goes straight into the SQL text instead of being bound, so
                        // it must first pass ValidateIdentityType; a value that fails throws with
                        // the resource message.
                        if (ValidateIdentityType(value))
                        {
                            condition = "[Type] IN (" + value + ")";
                        }
                        else
                        {
                            throw new Exception(Hosting.Runtime.Resources.ErrorIdentityTypeNotExpected);
                        }
                        break;
                    // Enabled and Resolved must be "true" or "false" in any case and are bound as
                    // "1" or "0"; any other text makes bool.Parse throw.
                    case "Enabled": condition = "[Enabled] = @Enabled"; parameters.Add("Enabled"); parameters.Add(bool.Parse(value) ? "1" : "0"); break;
                    case "Resolved": condition = "[Resolved] = @Resolved"; parameters.Add("Resolved"); parameters.Add(bool.Parse(value) ? "1" : "0"); break;
                    case "Email": condition = "[Email] LIKE @Email"; parameters.Add("Email"); parameters.Add(value); break;
                    case "DisplayName": condition = "[DisplayName] LIKE @DisplayName"; parameters.Add("DisplayName"); parameters.Add(value); break;
                    // A paging value that fails to parse leaves its counter at 0, and a RowCount
                    // of 0 turns paging off.
                    case "RowCount": int.TryParse(value, out rowCount); break;
                    case "PageNumber": int.TryParse(value, out pageNumber); break;

                    // Any unrecognised key is treated as a custom property and matched inside the
                    // Properties XML. Each such key gets its own CROSS APPLY alias.
                    default:
                        {
                            // The alias uses the current parameter count, which grows by four for
                            // each custom key, so aliases never clash. For example, with no
                            // earlier bound parameters the first custom key gets Prop0 and the
                            // next gets Prop4.
                            var prop = "Prop" + parameters.Count;
                            // The alias and the namespace prefix n rely on the WITH XMLNAMESPACES
                            // header and on the [I] alias, which every source passed in provides.
                            query.Append(string.Format("CROSS APPLY I.Properties.nodes('/n:properties/n:item') AS {0}s({0}) ", prop));
                            // Matches an item whose name equals the key and whose value is LIKE
                            // the given value; for example, key Department with "Sales*" matches
                            // values starting with Sales.
                            condition = string.Format("(({2}.value('@name','NVARCHAR(512)') = {0}) AND ({2}.value('@value','NVARCHAR(512)') LIKE {1}))", "@" + prop + "Name", "@" + prop + "Value", prop);
                            parameters.Add(prop + "Name");
                            parameters.Add(entry.Key);
                            parameters.Add(prop + "Value");
                            parameters.Add(value);
                            break;
                        }

                }

                if (!string.IsNullOrEmpty(condition))
                {
                    // The WHERE clause starts at the first condition. When there is no Enabled
                    // key, the enabled-only check goes first and the condition after it is joined
                    // with AND.
                    if (filters == null) // do this only once
                    {
                        if (!properties.ContainsKey("Enabled"))
                        {
                            filters = new StringBuilder(" WHERE [Enabled] = 1 ");
                            first = false;
                        }
                        else
                        {
                            filters = new StringBuilder(" WHERE ");
                        }
                    }
                    // first stays true only until one condition is written, so every later
                    // condition gets an AND prefix.
                    filters.AppendFormat("{0}{1}", first ? " " : " AND ", condition);
                    first = false;
                }
            }

            // With no conditions, no WHERE is emitted, so even the default enabled-only check is
            // absent. Paging comes next: RowCount 20 with PageNumber 3 gives OFFSET 40 ROWS FETCH
            // NEXT 20, and a PageNumber of 0 or below starts at offset 0.
            if (filters != null)
            {
                query.AppendLine();
                query.Append(filters.ToString());
            }

            // appending paging paramenrs
            if (rowCount > 0)
                query.AppendFormat(" \r\nORDER BY [ID] \r\nOFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY;", pageNumber > 0 ? (pageNumber - 1) * rowCount : 0, rowCount);

            return query.ToString();
        }

        /// <summary>
        /// Accepts only the codes 1, 2 and 3, alone or as a comma list with no empty items; for
        /// example, "1,3" passes, while "1,,3", "4" and " 1" fail. The character checks run before
        /// the split and reject wildcard, quote and dash characters and leading or trailing commas.
        /// </summary>
        internal static bool ValidateIdentityType(string value)
        {
            // check if contains known regex patterns and return false ( indicate a potential SQL injection )

            if (value.Contains("*")) return false;
            if (value.Contains("%")) return false;
            if (value.Contains("_")) return false;
            if (value.Contains("'")) return false;
            if (value.Contains("-")) return false;
            if (value.StartsWith(",")) return false;
            if (value.EndsWith(",")) return false;

            if (value.Contains(","))
            {
                foreach (var val in value.Split(','))
                {
                    if (val != "1" && val != "2" && val != "3")
                    {
                        return false;
                    }
                }
            }

            else if (value != "1" && value != "2" && value != "3")
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Sends the given identities as members of request.Identity in one procedure call, inside
        /// a transaction that joins any ambient one. MembersResolved is set on the in-memory
        /// identity before the call, so it stays true even if the call throws. The replace flags
        /// and the identity's MembersExpireOn are passed through unchanged.
        /// </summary>
        internal void BulkUpdateIdentityMembers(IEnumerable<ICachedIdentity> identities, IdentityResolveRequest request, DateTime lastModified, bool replaceUsers, bool replaceGroups, bool replaceRoles)
        {
            var identity = request.Identity;
            identity.MembersResolved = true;
            using (var dac = this.CreateDac())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.Participate, t =>
                {
                    dac.ExecuteNonQuery("[Identity].[BulkIdentityMemberUpdate]", new object[] { "IdentityUpdate", new CachedIdentityArrayValue(identities), "ContainerId", identity.ID, "LastModified", lastModified, "ExpireOn", identity.MembersExpireOn, "ReplaceUsers", replaceUsers, "ReplaceGroups", replaceGroups, "ReplaceRoles", replaceRoles, "ServerID", IdentityService.ServerID });
                    t.Commit();
                });
            }
        }
        /// <summary>
        /// Container version of BulkUpdateIdentityMembers: the identity is sent as MemberId,
        /// ContainersResolved is set first, ContainersExpireOn is passed, and there is no flag for
        /// replacing users.
        /// </summary>
        internal void BulkUpdateIdentityContainer(IEnumerable<ICachedIdentity> identities, IdentityResolveRequest request, DateTime lastModified, bool replaceGroups, bool replaceRoles)
        {
            var identity = request.Identity;
            identity.ContainersResolved = true;
            using (var dac = this.CreateDac())
            {

                dac.ExecuteInTransaction(AmbientTransactionOption.Participate, t =>
                {
                    dac.ExecuteNonQuery("[Identity].[BulkIdentityContainerUpdate]", new object[] { "IdentityUpdate", new CachedIdentityArrayValue(identities), "MemberId", identity.ID, "LastModified", lastModified, "ExpireOn", identity.ContainersExpireOn, "ReplaceGroups", replaceGroups, "ReplaceRoles", replaceRoles, "ServerID", IdentityService.ServerID });
                    t.Commit();
                });
            }
        }
        /// <summary>
        /// Returns the ID registered for a server name, or -1 when the procedure returns null.
        /// </summary>
        internal int GetServerID(string server)
        {
            using (Dac dac = CreateDac())
            {
                int? value = dac.ExecuteScalar<int?>("[Identity].[GetServerID]", new object[] { "Server", server });
                return value.GetValueOrDefault(-1);
            }
        }
        internal void FreeServerLocks(int serverId)
        {
            using (Dac dac = CreateDac())
            {
                // Passes the server ID as one name/value pair directly instead of in an object
                // array.
                dac.ExecuteNonQuery("[Identity].[FreeServerLocks]", "ServerID", serverId);
            }
        }
        /// <summary>
        /// Returns true when the procedure reports at least one affected row; the section is sent
        /// as its int value.
        /// </summary>
        internal bool ReleaseLockForIdentity(int id, IdentitySection section)
        {
            using (Dac dac = CreateDac())
            {
                return dac.ExecuteNonQuery("[Identity].[ReleaseLockForIdentity]", new object[] { "ID", id, "ServerID", IdentityService.ServerID, "Section", (int)section }) > 0;
            }
        }
        /// <summary>
        /// Asks the database for a lock on one section of an identity for this server and returns
        /// the integer from the first result set, or 0 when that set is empty. An identity with ID
        /// 0 is first inserted through WaitForNewIdentityLock; otherwise the existing row is locked
        /// by its ID. In both cases, a second result set refreshes the identity through
        /// LoadIdentityFromReader, but only when the first value is positive.
        /// </summary>
        internal int WaitForIdentityLock(ref ICachedIdentity identity, IdentitySection section)
        {
            int result = 0;
            if (identity.ID == 0)
            {
                // ExpireOn is set on the in-memory object, but the new row is sent with all three
                // expiry dates at SqlDateTime.MinValue and with member and container resolved
                // flags at 0.
                identity.ExpireOn = DateTime.Now.Add(identity.ExpireInterval);

                string props = string.Empty;
                bool isValid = IdentityExtensions.GetPropertiesAsXml(identity, out props);

                using (Dac dac = CreateDac())
                {
                    // Empty property XML is sent as null, and the name/value pairs are passed
                    // directly as arguments instead of in an array.
                    using (IDataReader reader = dac.ExecuteReader("[Identity].[WaitForNewIdentityLock]",
                        "ID", identity.ID,
                        "Name", identity.FullyQualifiedName.FullName,
                        "FQN", identity.FullyQualifiedName.FQN,
                        "Label", identity.FullyQualifiedName.Label,
                        "Type", (Byte)identity.Type,
                        "Enabled", identity.Enabled,
                        "Properties", props == string.Empty ? (object)null : props,
                        "MembersExpireOn", SqlDateTime.MinValue.Value,
                        "ContainersExpireOn", SqlDateTime.MinValue.Value,
                        "ExpireOn", SqlDateTime.MinValue.Value,
                        "ExpireInterval", identity.ExpireInterval.TotalSeconds,
                        "Resolved", identity.Resolved && isValid,
                        "MembersResolved", 0,
                        "ContainersResolved", 0,
                        "Dynamic", identity.Dynamic,
                        "ProviderData", identity.ProviderData,
                        "ServerID", IdentityService.ServerID,
                        "Section", (int)section))
                    {
                        if (reader.Read())
                        {
                            result = reader.GetInt32(0);
                        }

                        // The identity is refreshed only when the lock call returned a positive
                        // value and a second result set with a row exists.
                        if (reader.NextResult() && reader.Read() && result > 0)
                        {
                            LoadIdentityFromReader(reader, ref identity);
                        }

                        return result;
                    }
                }
            }

            // An existing identity is locked by ID alone; its name, type and properties are not
            // sent.
            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader("[Identity].[WaitForIdentityLock]", new object[] { "ID", identity.ID, "ServerID", IdentityService.ServerID, "Section", (int)section }))
                {
                    if (reader.Read())
                    {
                        result = reader.GetInt32(0);
                    }

                    if (reader.NextResult() && reader.Read() && result > 0)
                    {
                        LoadIdentityFromReader(reader, ref identity);
                    }

                    return result;
                }
            }
        }
        /// <summary>
        /// Passes the expire options as their int value; no server ID is sent.
        /// </summary>
        internal void ExpireIdentities(IdentityExpireOptions options)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Identity].[ExpireIdentities]", "Options", (int)options);
            }
        }
    }
}
