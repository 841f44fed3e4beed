/*
 * Looks up SmartObjects in the SmartBroker database by guid, system name, service instance, type,
 * creator, search text or dependency, checks name uniqueness, and stores cached object graphs,
 * each through one stored-procedure call made via DacSettings. Lists of guids, names or types are
 * sent as table-valued parameters built from DataTables. Most compact queries pass into a shared
 * GetSmartObjectsCompact helper that takes a procedure name and a parameter collection. Guid and
 * system-name lookups share two caches, one for each direction, which are read first and filled
 * from query results so repeat lookups skip the database. Calls that list objects for the current
 * user also send the identity, the SmartObject authorization class and an execute rights value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceBrokerStore.Properties;
using SourceCode.Authorization;
using SourceCode.Authorization.Constants;
using SourceCode.Authorization.DefinitionFS.Client;
using SourceCode.Authorization.DefinitionFS.Common;
using SourceCode.Authorization.Interfaces;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Model = SourceCode.SmartObjects.ServiceBrokerStore.Model;
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
    public partial class Store : IHostableType, ISmartObjectProvider
    {
        const long RightsSmartObjectExecute = 33554432L;

        #region Public API

        /// <summary>
        /// Builds a guid-to-system-name map from any mix of names and guids. It answers from the
        /// two resolution caches first and sends only the misses to one stored-procedure call.
        /// Example: with names {A, B}, guids {g1, g2} and A cached as g1, it maps g1 to A at once,
        /// queues B, skips g1 because it is already mapped, and queues g2; the procedure then
        /// returns rows for B and g2. Null inputs act as empty, and items the database cannot
        /// resolve are absent from the result.
        /// </summary>
        public IDictionary<Guid, string> GetSmartObjectIds(IEnumerable<Guid> guids, IEnumerable<string> systemNames)
        {
            var ids = new Dictionary<Guid, string>();
            // Lazy, so the table is only built when a name misses the cache; IsValueCreated then
            // shows whether any lookup is needed.
            var jobNames = new System.Lazy<DataTable>(() => CreateTable<string>(Enumerable.Empty<string>(), "SmartObjectNames", "SystemName", false));
            // Distinct drops repeated names so each is queued at most once; the default string
            // comparison here is ordinal and case-sensitive.
            foreach (var systemName in (systemNames != null) ? systemNames.Distinct() : Enumerable.Empty<string>())
            {
                if (!_smartObjectResolvedGuid.TryGetValue(systemName, out var smartObjectGuid))
                {
                    var row = jobNames.Value.NewRow();
                    row[0] = systemName;
                    jobNames.Value.Rows.Add(row);
                }
                else
                {
                    ids[smartObjectGuid] = systemName;
                }
            }

            var jobGuids = new System.Lazy<DataTable>(() => CreateTable<Guid>(Enumerable.Empty<Guid>(), "SmartObjectGuids", "SmartObjectGUID", false));
            foreach (var guid in (guids != null) ? guids.Distinct() : Enumerable.Empty<Guid>())
            {
                // A guid already mapped through a name needs neither a cache check nor a database
                // row.
                if (ids.ContainsKey(guid))
                {
                    continue;
                }

                if (!_smartObjectResolvedSystemName.TryGetValue(guid, out var systemName))
                {
                    var row = jobGuids.Value.NewRow();
                    row[0] = guid;
                    jobGuids.Value.Rows.Add(row);
                }
                else
                {
                    ids[guid] = systemName;
                }
            }

            // The database is reached only when at least one name or guid missed the cache; a
            // fully cached request returns without a query.
            if (jobNames.IsValueCreated || jobGuids.IsValueCreated)
            {
                using (var cmd = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectIds]", CommandType.StoredProcedure))
                {
                    // Reading .Value here creates an empty table for whichever list had no misses,
                    // so the procedure always receives both table-valued parameters.
                    cmd.Parameters.AddWithValue("@SmartObjectNames", DbArrayValue.FromTable("[SmartBroker].[StringTableType]", jobNames.Value));
                    cmd.Parameters.AddWithValue("@SmartObjectGuids", DbArrayValue.FromTable("[SmartBroker].[GuidTableType]", jobGuids.Value));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var guid = (Guid)reader["Guid"];
                            var systemName = (string)reader["Name"];
                            // Each returned row fills the result and is written into both caches,
                            // so later calls with either the name or the guid skip the query.
                            ids[guid] = systemName;
                            _smartObjectResolvedSystemName.SetValue(guid, systemName);
                            _smartObjectResolvedGuid.SetValue(systemName, guid);
                        }
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Only the first parsed object is taken, so the result is null when the procedure yields
        /// no row.
        /// </summary>
        public Model.SmartObject GetSmartObjectInfo(Guid smartObjectGuid)
        {
            using (DacParameterCollection Parameters = new DacParameterCollection())
            {
                Parameters.AddWithValue("@SmartObjectGUID", smartObjectGuid);
                Model::SmartObject result = GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectInfoByGuid]", Parameters, false).FirstOrDefault<Model::SmartObject>();
                return result;
            }
        }

        public Model.SmartObject GetSmartObjectInfo(Guid serviceInstanceGuid, string serviceObjectName)
        {
            // An empty guid or a null or empty object name returns null without touching the
            // database.
            if ((serviceInstanceGuid == Guid.Empty) || String.IsNullOrEmpty(serviceObjectName))
            {
                return null;
            }

            using (DacParameterCollection Parameters = new DacParameterCollection())
            {

                Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
                Parameters.AddWithValue("@ServiceObjectName", serviceObjectName);

                Model::SmartObject result = GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectInfo]", Parameters, true).FirstOrDefault<Model::SmartObject>();
                return result;
            }
        }

        /// <summary>
        /// Keys the metadata of each parsed row by its SmartObject guid. Null or empty input
        /// returns an empty dictionary without a query, and a later row with the same guid replaces
        /// an earlier one.
        /// </summary>
        internal Dictionary<Guid, Model.Metadata> GetSmartObjectsMetadata(Guid[] smartObjectGuids)
        {
            var result = new Dictionary<Guid, Model.Metadata>();
            if (smartObjectGuids == null || !smartObjectGuids.Any())
            {
                return result;
            }
            using (var dtSmartObjectGuids = CreateSmartObjectGuidsTable(smartObjectGuids))
            {
                using (var cmd = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsMetadata]", CommandType.StoredProcedure))
                {
                    cmd.Parameters.AddWithValue("@SmartObjectGuids", DbArrayValue.FromTable("[SmartBroker].[GuidTableType]", dtSmartObjectGuids));
                    using (var smartObjectReader = cmd.ExecuteReader())
                    {
                        while (smartObjectReader.Read())
                        {
                            var smartobject = new Model.SmartObject();
                            smartobject.Parse(smartObjectReader);
                            result[smartobject.Guid] = smartobject.Metadata;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Removes duplicate guids before building the table-valued parameter, then keeps the whole
        /// parsed SmartObject for each guid. Null or empty input returns an empty dictionary with
        /// no query.
        /// </summary>
        public Dictionary<Guid, Model.SmartObject> GetSmartObjectsLatestVersions(IEnumerable<Guid> smartObjectGuids)
        {
            var result = new Dictionary<Guid, Model.SmartObject>();

            if (smartObjectGuids == null || !smartObjectGuids.Any())
            {
                return result;
            }

            using (var dtSmartObjectGuids = CreateSmartObjectGuidsTable(smartObjectGuids.Distinct()))
            {
                using (var cmd = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsLatestVersions]", CommandType.StoredProcedure))
                {
                    cmd.Parameters.AddWithValue("@SmartObjectGuids", DbArrayValue.FromTable("[SmartBroker].[GuidTableType]", dtSmartObjectGuids));
                    using (var smartObjectReader = cmd.ExecuteReader())
                    {
                        while (smartObjectReader.Read())
                        {
                            var smartobject = new Model.SmartObject();
                            smartobject.Parse(smartObjectReader);
                            result[smartobject.Guid] = smartobject;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Lists the latest SmartObjects through ReadSmartObjects, sending the current identity ID,
        /// the authorization class and the execute rights value with the call.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjects()
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsLatest]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);
                return ReadSmartObjects(cmdSelect);
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(bool All)
        {
            using (DacParameterCollection Parameters = new DacParameterCollection())
            {
                Parameters.AddWithValue("@AllVersions", All);
                return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompact]", Parameters, true);
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(Guid serviceInstanceGuid)
        {
            using (DacParameterCollection Parameters = new DacParameterCollection())
            {
                Parameters.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
                return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactByServiceInstance]", Parameters, true);
            }
        }

        /// <summary>
        /// Resolves the name against ServiceInstanceCache by a linear scan that ignores case under
        /// the invariant culture, and takes the first match. An unknown name throws a plain
        /// Exception whose Data holds ServiceInstanceName = NotFound, which callers can inspect to
        /// tell this case apart from other failures.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(string serviceInstanceName)
        {
            IServiceInstance svc = null;
            foreach (var item in this.ServiceInstanceCache)
            {
                if (item.Value.Name.Equals(serviceInstanceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    svc = item.Value;
                    break;
                }
            }
            if (svc == null)
            {
                throw new Exception(string.Format(Resources.ErrorServiceInstanceNameNotFound, serviceInstanceName)) { Data = { { "ServiceInstanceName", "NotFound" } } };
            }
            using (DacParameterCollection Parameters = new DacParameterCollection())
            {
                Parameters.AddWithValue("@ServiceInstanceGUID", svc.Guid);
                return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactByServiceInstance]", Parameters, true);
            }
        }

        /// <summary>
        /// Makes two round trips. The first procedure returns the guids that match the instance and
        /// object name for the current identity and rights, and the by-guid overload then loads
        /// them with All set to false. When no guid comes back, that overload returns an empty
        /// sequence without a second query.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(Guid ServiceInstanceGuid, string ServiceObjectName)
        {
            List<Guid> guids = new List<Guid>();
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsCompactGuids]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@ServiceInstanceGuid", ServiceInstanceGuid);
                cmdSelect.Parameters.AddWithValue("@ServiceObjectName", ServiceObjectName);
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);

                using (IDataReader reader = cmdSelect.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first column is read, and it is cast directly to Guid.
                        guids.Add((Guid)reader[0]);
                    }
                }
            }
            return GetSmartObjectsCompact(guids.ToArray(), false);
        }

        /// <summary>
        /// A null or empty array short-circuits to an empty sequence, so an empty guid list never
        /// reaches the procedure.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(Guid[] guids, bool All)
        {
            if (guids == null || guids.Length == 0)
            {
                return Enumerable.Empty<Model.SmartObject>();
            }

            using (var dtGuids = CreateSmartObjectGuidsTable(guids))
            {
                using (DacParameterCollection Parameters = new DacParameterCollection())
                {

                    Parameters.AddWithValue("@SmartObjectGuids", DbArrayValue.FromTable("[SmartBroker].[GuidTableType]", dtGuids));
                    Parameters.AddWithValue("@AllVersions", All);
                    return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactByGuids]", Parameters, true);
                }
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(string[] names, bool All)
        {
            using (var dtOther = CreateSmartObjectSystemNamesTable(names))
            {
                using (DacParameterCollection Parameters = new DacParameterCollection())
                {

                    Parameters.AddWithValue("@SmartObjectNames", DbArrayValue.FromTable("[SmartBroker].[StringTableType]", dtOther));
                    Parameters.AddWithValue("@AllVersions", All);
                    return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactByNames]", Parameters, true);
                }
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(string createdBy, string modifiedBy, int lastNumberOfModified)
        {
            using (DacParameterCollection Parameters = new DacParameterCollection())
            {
                if (!string.IsNullOrEmpty(createdBy))
                {
                    Parameters.AddWithValue("@CreatedByUserName", createdBy);
                }
                if (!string.IsNullOrEmpty(modifiedBy))
                {
                    Parameters.AddWithValue("@ModifiedByUserName", modifiedBy);
                }
                if (lastNumberOfModified > 0)
                {
                    Parameters.AddWithValue("@LastNumberOfModified", lastNumberOfModified);
                }
                return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactByCreatedModified]", Parameters, true);
            }
        }

        /// <summary>
        /// Forwards with all set to false.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(SearchProperty searchProperty, SearchOperator searchOperator, string value)
        {
            return GetSmartObjectsCompact(searchProperty, searchOperator, value, false);
        }
        
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(SearchProperty searchProperty, SearchOperator searchOperator, string value, bool all)
        {
            string searchValue;
            // Turns the operator into a wildcard pattern before converting it to SQL LIKE form:
            // StartsWith on "ord" converts "ord*", EndsWith converts "*ord", and Contains converts
            // "*ord*". Equal and any other operator pass the value unchanged. For the three
            // wildcard cases a null value concatenates as empty, which gives patterns such as "*".
            switch (searchOperator)
            {
                case SearchOperator.StartsWith:
                    searchValue = SourceCode.Text.RegularExpressions.Wildcard.WildcardToSqlLike(value + "*");
                    break;
                case SearchOperator.EndsWith:
                    searchValue = SourceCode.Text.RegularExpressions.Wildcard.WildcardToSqlLike("*" + value);
                    break;
                case SearchOperator.Contains:
                    searchValue = SourceCode.Text.RegularExpressions.Wildcard.WildcardToSqlLike("*"+value+"*");
                    break;
                case SearchOperator.Equal:
                default:
                    searchValue = value;
                    break;
            }
            // The operator name is still sent alongside the converted value, so the procedure
            // receives both.
            return GetSmartObjectsCompactSearch(searchProperty, searchOperator, searchValue, all);
        }

        /// <summary>
        /// A null wildcard throws at once. Otherwise its pattern and options are converted to SQL
        /// LIKE form and searched with the Contains operator, whatever the shape of the pattern.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompact(SearchProperty searchProperty, SourceCode.Text.RegularExpressions.Wildcard searchValue, bool All)
        {
            if (searchValue == null)
            {
                throw new ArgumentNullException(nameof(searchValue));
            }
            return GetSmartObjectsCompactSearch(searchProperty, SearchOperator.Contains, SourceCode.Text.RegularExpressions.Wildcard.WildcardToSqlLike(searchValue.Pattern, searchValue.Options), All);
        }

        /// <summary>
        /// Shared by both search entry points. A null or empty value throws ArgumentNullException,
        /// so Equal with an empty string fails here before any database call. Both enum values are
        /// sent as their names through ToString.
        /// </summary>
        IEnumerable<Model.SmartObject> GetSmartObjectsCompactSearch(SearchProperty searchProperty, SearchOperator searchOperator, string searchValue, bool all)
        {
            if (string.IsNullOrEmpty(searchValue))
            {
                throw new ArgumentNullException(nameof(searchValue));
            }

            using (var Parameters = new DacParameterCollection())
            {
                Parameters.AddWithValue("@AllVersions", all);
                Parameters.AddWithValue("@SearchProperty", searchProperty.ToString());
                Parameters.AddWithValue("@SearchOperator", searchOperator.ToString());
                Parameters.AddWithValue("@SearchValue", searchValue);

                return this.GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactSearch]", Parameters, true);
            }
        }

        /// <summary>
        /// Sends the type list as a string table-valued parameter with the all-versions and
        /// distinct flags; it differs from GetSmartObjectsCompactByTypes only in the procedure it
        /// calls.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompactByType(string[] types, bool All, bool distinct)
        {
            using (var dtTypes = CreateSmartObjectSystemNamesTable(types))
            {
                using (DacParameterCollection Parameters = new DacParameterCollection())
                {

                    Parameters.AddWithValue("@Types", DbArrayValue.FromTable("[SmartBroker].[StringTableType]", dtTypes));
                    Parameters.AddWithValue("@AllVersions", All);
                    Parameters.AddWithValue("@Distinct", distinct);
                    return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactByType]", Parameters, true);
                }
            }
        }

        /// <summary>
        /// Uses the same parameters as GetSmartObjectsCompactByType but calls the ByTypes
        /// procedure.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsCompactByTypes(string[] types, bool All, bool distinct)
        {
            using (var dtTypes = CreateSmartObjectSystemNamesTable(types))
            {
                using (DacParameterCollection Parameters = new DacParameterCollection())
                {

                    Parameters.AddWithValue("@Types", DbArrayValue.FromTable("[SmartBroker].[StringTableType]", dtTypes));
                    Parameters.AddWithValue("@AllVersions", All);
                    Parameters.AddWithValue("@Distinct", distinct);
                    return GetSmartObjectsCompact("[SmartBroker].[GetSmartObjectsCompactByTypes]", Parameters, true);
                }
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsDependingOnMe(Guid SmartObjectGUID)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsDependingOnMe]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SmartObjectGUID", SmartObjectGUID);
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);
                return ReadDependSmartObjects(cmdSelect);
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsDependingOnMe(string SmartObjectName)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsDependingOnMe]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SystemName", SmartObjectName);
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);
                return ReadDependSmartObjects(cmdSelect);
            }
        }

        public String GetSmartObjectsDependingOnMeInfo(string SmartObjectName)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsDependingOnMeInfo]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SmartObjectName", SmartObjectName);
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);
                return BuildSmartObjectInfo(cmdSelect.ExecuteDataTable());
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsIDependOn(Guid SmartObjectGUID)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsIDependOn]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SmartObjectGUID", SmartObjectGUID);
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);
                return ReadDependSmartObjects(cmdSelect);
            }
        }

        public IEnumerable<Model.SmartObject> GetSmartObjectsIDependOn(string SmartObjectName)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsIDependOn]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SystemName", SmartObjectName);
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);
                return ReadDependSmartObjects(cmdSelect);
            }
        }

        /// <summary>
        /// String counterpart of the IDependOn lookups, which BuildSmartObjectInfo formats from the
        /// full result table.
        /// </summary>
        public String GetSmartObjectsIDependOnInfo(string SmartObjectName)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectsIDependOnInfo]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SmartObjectName", SmartObjectName);
                cmdSelect.Parameters.AddWithValue("@AuthorizationClassID", Store.AUTHORIZATION_SMARTOBJECT_CLASS);
                cmdSelect.Parameters.AddWithValue("@IdentityID", this.IdentityReference.ID);
                cmdSelect.Parameters.AddWithValue("@Rights", RightsSmartObjectExecute);
                return BuildSmartObjectInfo(cmdSelect.ExecuteDataTable());
            }
        }

        /// <summary>
        /// Delegates to a SystemName search with the StartsWith operator.
        /// </summary>
        public IEnumerable<Model.SmartObject> GetSmartObjectsStartsWithCompact(string name, bool All)
        {
            return GetSmartObjectsCompact(SearchProperty.SystemName, SearchOperator.StartsWith, name, false);
        }

        /// <summary>
        /// Reads the guid-to-name cache first and queries only on a miss. Only a non-empty result
        /// is stored, in both caches, so an unknown guid is queried again on every call and its
        /// null or empty result is returned as it is.
        /// </summary>
        public string GetSmartObjectSystemName(Guid smartObjectGuid)
        {
            if (!_smartObjectResolvedSystemName.TryGetValue(smartObjectGuid, out var systemName))
            {
                using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectSystemName]", CommandType.StoredProcedure))
                {
                    cmdSelect.Parameters.AddWithValue("@SmartObjectGuid", smartObjectGuid);
                    systemName = cmdSelect.ExecuteScalar<string>();
                }

                if (!string.IsNullOrEmpty(systemName))
                {
                    _smartObjectResolvedSystemName.SetValue(smartObjectGuid, systemName);
                    _smartObjectResolvedGuid.SetValue(systemName, smartObjectGuid);
                }
            }

            return systemName;
        }

        /// <summary>
        /// Stores the graph string under the given key and returns the affected-row count reported
        /// by ExecuteNonQuery.
        /// </summary>
        public int InsertCachedSmartObjectGraph(string smartObjectsKey, string smartObjectGraph)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[InsertCachedSmartObjectGraph]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SmartObjects", smartObjectsKey);
                cmdSelect.Parameters.AddWithValue("@SmartObjectsGraph", smartObjectGraph);
                return cmdSelect.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The object type is sent as its enum name, and ExecuteScalar&lt;Boolean&gt; converts the
        /// scalar result to bool.
        /// </summary>
        public bool IsSystemNameUnique(string systemName, StoreObjectType type)
        {
            using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[IsSystemNameUnique]", CommandType.StoredProcedure))
            {
                cmdSelect.Parameters.AddWithValue("@SystemName", systemName);
                cmdSelect.Parameters.AddWithValue("@StoreObjectType", type.ToString());
                return cmdSelect.ExecuteScalar<Boolean>();
            }
        }

        /// <summary>
        /// The guid list becomes a GuidTableType parameter, sent next to the display name and the
        /// type's enum name; the procedure's scalar answer is returned as bool.
        /// </summary>
        public bool CheckDisplayNameExists(string displayName, IEnumerable<Guid> guids, StoreObjectType type)
        {
            using (var dtSmartObjects = CreateSmartObjectGuidsTable(guids))
            {
                using (DacCommand cmdSelect = this.DacSettings.CreateCommand("[SmartBroker].[CheckDisplayNameExists]", CommandType.StoredProcedure))
                {
                    cmdSelect.Parameters.AddWithValue("@DisplayName", displayName);
                    cmdSelect.Parameters.AddWithValue("@StoreObjectType", type.ToString());
                    cmdSelect.Parameters.AddWithValue("@Guids", DbArrayValue.FromTable("[SmartBroker].[GuidTableType]", dtSmartObjects));
                    return cmdSelect.ExecuteScalar<Boolean>();
                }
            }
        }
        #endregion Public API
    }
}
