/*
 * Reads and writes the Web API settings data (CORS entries, published SmartObject records,
 * permission checks and named settings), mostly through stored procedures in the WebAPI schema. It
 * also checks the SmartObject management server for changes. Every database method asks the
 * factory for a new Dac, runs one command and disposes it, so no connection or state is shared
 * between calls. Readers are turned into models by a lazy row mapper, and each method materializes
 * the rows before its using block closes the reader. Partial updates collect only the supplied or
 * explicitly cleared fields, render SQL text from a query template keyed by those names, and send
 * the fields flattened into alternating name and value arguments.
 */
using SourceCode.Data;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.WebApiSettings.Data;
using SourceCode.SmartObjects.Services.WebApiSettings.Data.Models;
using SourceCode.SmartObjects.Services.WebApiSettings.Data.Queries;
using SourceCode.SmartObjects.Services.WebApiSettings.Extensions;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;
using SourceCode.SmartObjects.Services.WebApiSettings.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Contexts
{
    internal class K2DbContext : IK2DbContext
    {
        /// <summary>
        /// Source of one new Dac per call; it is never null after construction because the
        /// constructor falls back to a new DacFactory.
        /// </summary>
        private readonly IDacFactory _k2DbDacFactory;

        public K2DbContext() : this(null)
        {
        }

        public K2DbContext(IDacFactory dacFactory)
        {
            _k2DbDacFactory = dacFactory ?? new DacFactory();
        }

        #region ICorsContext

        public int AddCorsSetting(CorsSetting corsSetting)
        {
            // A null setting returns -1 without touching the database instead of throwing;
            // otherwise the result is the integer the procedure returns through the ReturnValue
            // parameter.
            if (corsSetting == null) {
                return -1;
            }

            using (var dac = _k2DbDacFactory.Create()) {
                DbRefValue<int> returnValue = DbRefValue.CreateReturn();
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[AddCORSSetting]", "Value", corsSetting.Value, "ReturnValue", returnValue);
                return returnValue.Result;
            }
        }

        public IEnumerable<int> AddCorsSettings(IEnumerable<CorsSetting> corsSettings)
        {
            // Null or empty input returns an empty array with no database call.
            if (corsSettings == null || !corsSettings.Any()) {
                return new int[0];
            }

            using (Dac dac = _k2DbDacFactory.Create())
            using (IDataReader reader = dac.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[AddCORSSettings]", "TableType", new CorsSettingTableType(corsSettings))) {
                // Each returned row carries one ID column. ToList forces the lazy enumeration
                // while the reader is still open, since the using block disposes it right after.
                return reader.GetEnumerable(a => a.GetInt32(a.GetOrdinal("ID"))).ToList();
            }
        }

        public void DeleteCorsSetting(int id)
        {
            using (var dac = _k2DbDacFactory.Create()) {
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[DeleteCORSSetting]", "ID", id);
            }
        }

        public void DeleteCorsSettings(IEnumerable<int> ids)
        {
            // Null or empty ids skip the call; otherwise all ids go as one IntArray parameter in a
            // single call.
            if (ids == null || !ids.Any()) {
                return;
            }

            using (var dac = _k2DbDacFactory.Create()) {
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[DeleteCORSSettings]", "Ids", new IntArray(ids));
            }
        }

        public CorsSetting GetCorsSetting(int id)
        {
            using (var dac = _k2DbDacFactory.Create())
            using (IDataReader reader = dac.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[GetCORSSetting]", "ID", id)) {
                // SingleOrDefault gives null when no row matches and throws
                // InvalidOperationException if the procedure returns more than one row.
                return reader.GetEnumerable(CorsSetting.MapToDataModel).SingleOrDefault();
            }
        }

        public IList<CorsSetting> GetCorsSettings()
        {
            using (var dac = _k2DbDacFactory.Create())
            using (IDataReader reader = dac.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[GetCORSSettings]")) {
                return reader.GetEnumerable(CorsSetting.MapToDataModel).ToList();
            }
        }

        public void UpdateCorsSetting(CorsSetting corsSetting)
        {
            if (corsSetting == null) {
                throw new ArgumentNullException(nameof(corsSetting));
            }

            using (var dac = _k2DbDacFactory.Create()) {
                var parameters = new Dictionary<string, object>() { { "ID", corsSetting.Id } };

                // Only a non-null Value is sent, so this method can change the value but never set
                // it to null.
                if (corsSetting.Value != null) {
                    parameters.Add(nameof(corsSetting.Value), corsSetting.Value);
                }

                // A null Value leaves only the ID key, so the method returns here without running
                // anything.
                if (parameters.Count <= 1) {
                    return;
                }

                // The command text comes from the UpdateCorsSetting query class. The flattened
                // dictionary, for example [ID, 7, Value, "x"], supplies its parameters.
                string command = new UpdateCorsSetting().TransformText();
                dac.ExecuteNonQuery(CommandType.Text, command, parameters.ToFlatObjectList());
            }
        }

        #endregion ICorsContext

        #region IPublishedObjectsContext

        public void AddPublishedObject(PublishedObject publishedObject)
        {
            // Null is ignored silently. Each property is sent as a parameter named after that
            // property, so the procedure parameter names must match the model's property names.
            if (publishedObject == null) {
                return;
            }

            using (var dac = _k2DbDacFactory.Create()) {
                DbRefValue<int> returnValue = DbRefValue.CreateReturn();
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[AddPublishedObject]"
                    , nameof(PublishedObject.SmartObjectGUID), publishedObject.SmartObjectGUID
                    , nameof(PublishedObject.SmartObjectMethod), publishedObject.SmartObjectMethod
                    , nameof(PublishedObject.SmartObjectPrimaryKey), publishedObject.SmartObjectPrimaryKey
                    , nameof(PublishedObject.ODataIsIncluded), publishedObject.ODataIsIncluded
                    , nameof(PublishedObject.ODataIsExcluded), publishedObject.ODataIsExcluded
                    , nameof(PublishedObject.RESTIsIncluded), publishedObject.RESTIsIncluded
                    , nameof(PublishedObject.RESTIsExcluded), publishedObject.RESTIsExcluded
                    , "ReturnValue", returnValue);
            }
        }

        public void AddPublishedObjects(IEnumerable<PublishedObject> publishedObjects)
        {
            if (publishedObjects == null || !publishedObjects.Any()) {
                return;
            }

            using (var dac = _k2DbDacFactory.Create()) {
                // The whole batch goes as one PublishedObjectTableType parameter in a single call;
                // null or empty input makes no call.
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[AddPublishedObjects]", "TableType", new PublishedObjectTableType(publishedObjects));
            }
        }

        public void DeletePublishedObject(Guid smartObjectGuid)
        {
            using (var dac = _k2DbDacFactory.Create()) {
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[DeletePublishedObject]", nameof(PublishedObject.SmartObjectGUID), smartObjectGuid);
            }
        }

        public void DeletePublishedObjects(IEnumerable<Guid> smartObjectGuids)
        {
            if (smartObjectGuids == null || !smartObjectGuids.Any()) {
                return;
            }

            using (var dac = _k2DbDacFactory.Create()) {
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[DeletePublishedObjects]", "SmartObjectGuids", new GuidArray(smartObjectGuids));
            }
        }

        public PublishedObject GetPublishedObject(Guid smartObjectGuid)
        {
            using (var dac = _k2DbDacFactory.Create())
            using (IDataReader reader = dac.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[GetPublishedObject]", nameof(PublishedObject.SmartObjectGUID), smartObjectGuid)) {
                return reader.GetEnumerable(PublishedObject.MapToDataModel).SingleOrDefault();
            }
        }

        public IList<PublishedObject> GetPublishedObjects()
        {
            using (var dac = _k2DbDacFactory.Create())
            using (IDataReader reader = dac.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[GetPublishedObjects]")) {
                return reader.GetEnumerable(PublishedObject.MapToDataModel).ToList();
            }
        }

        public IList<PublishedObject> GetSmartObjectsWithPublishedObjects()
        {
            using (var dac = _k2DbDacFactory.Create())
            using (IDataReader reader = dac.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[GetSmartObjectsWithPublishedObjects]")) {
                return reader.GetEnumerable(PublishedObject.MapToDataModel).ToList();
            }
        }

        public void UpsertPublishedObject(PublishedObject publishedObject)
        {
            if (publishedObject == null) {
                throw new ArgumentNullException("publishedObject");
            }

            using (var dac = _k2DbDacFactory.Create()) {

                // SmartObjectGUID must have a value, since Nullable.Value throws
                // InvalidOperationException when it is null. The single GUID is wrapped in a
                // GuidArray under SmartObjectGuids.
                var parameters = new Dictionary<string, object>() {
                    { "SmartObjectGuids", new GuidArray(new List<Guid> { publishedObject.SmartObjectGUID.Value }) } };

                // Each optional field is sent when it has a value, or when its name is in
                // ClearProperties, in which case null is sent. For example, ODataIsIncluded null
                // with ClearProperties {"ODataIsIncluded"} adds ODataIsIncluded = null, while a
                // field that is null and not listed is left out of the command.
                if (publishedObject.SmartObjectMethod != null || (publishedObject.ClearProperties?.Contains(nameof(PublishedObject.SmartObjectMethod)) ?? false)) {
                    parameters.Add(nameof(PublishedObject.SmartObjectMethod), publishedObject.SmartObjectMethod);
                }

                if (publishedObject.SmartObjectPrimaryKey != null || (publishedObject.ClearProperties?.Contains(nameof(PublishedObject.SmartObjectPrimaryKey)) ?? false)) {
                    parameters.Add(nameof(PublishedObject.SmartObjectPrimaryKey), publishedObject.SmartObjectPrimaryKey);
                }

                if (publishedObject.ODataIsIncluded.HasValue || (publishedObject.ClearProperties?.Contains(nameof(PublishedObject.ODataIsIncluded)) ?? false)) {
                    parameters.Add(nameof(PublishedObject.ODataIsIncluded), publishedObject.ODataIsIncluded);
                }

                if (publishedObject.ODataIsExcluded.HasValue || (publishedObject.ClearProperties?.Contains(nameof(PublishedObject.ODataIsExcluded)) ?? false)) {
                    parameters.Add(nameof(PublishedObject.ODataIsExcluded), publishedObject.ODataIsExcluded);
                }

                if (publishedObject.RESTIsIncluded.HasValue || (publishedObject.ClearProperties?.Contains(nameof(PublishedObject.RESTIsIncluded)) ?? false)) {
                    parameters.Add(nameof(PublishedObject.RESTIsIncluded), publishedObject.RESTIsIncluded);
                }

                if (publishedObject.RESTIsExcluded.HasValue || (publishedObject.ClearProperties?.Contains(nameof(PublishedObject.RESTIsExcluded)) ?? false)) {
                    parameters.Add(nameof(PublishedObject.RESTIsExcluded), publishedObject.RESTIsExcluded);
                }

                // The template receives the exact key set, so the SQL names only the supplied
                // columns. SmartObjectGuids is always in it, so there is no early return here and
                // the command runs even when no optional field is present.
                var updatePublishedObject = new UpsertPublishedObject(new HashSet<String>(parameters.Keys));
                string command = updatePublishedObject.TransformText();
                dac.ExecuteNonQuery(CommandType.Text, command, parameters.ToFlatObjectList());
            }
        }

        public void UpsertPublishedObjectsLists(IEnumerable<Guid> smartObjectGuids, bool? isIncluded, bool? isExcluded)
        {
            if (smartObjectGuids == null || !smartObjectGuids.Any()) {
                return;
            }

            // The arguments alternate name and value. A null flag is not sent at all, so the
            // procedure receives only the flags the caller set.
            var parameters = new List<object>();
            parameters.Add("SmartObjectGuids");
            parameters.Add(new GuidArray(smartObjectGuids));

            if (isIncluded.HasValue) {
                parameters.Add("IsIncluded");
                parameters.Add(isIncluded.Value);
            }

            if (isExcluded.HasValue) {
                parameters.Add("IsExcluded");
                parameters.Add(isExcluded.Value);
            }

            using (var dac = _k2DbDacFactory.Create()) {
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[UpsertPublishedObjectsLists]", parameters.ToArray());
            }
        }

        public void DeletePublishedObjectsLists(IEnumerable<Guid> smartObjectGuids)
        {
            if (smartObjectGuids == null || !smartObjectGuids.Any()) {
                return;
            }

            using (var dac = _k2DbDacFactory.Create()) {
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[DeletePublishedObjectsLists]", "SmartObjectGuids", new GuidArray(smartObjectGuids));
            }
        }

        /// <summary>
        /// Compares the caller's last checksum with the server's current one and fills changes only
        /// when they differ. The checksum is overwritten with the server value, so the caller
        /// passes it back on the next call.
        /// </summary>
        public bool TryGetSmartObjectChanges(IList<Guid> smartObjectsKnown, ref int? checksum, out IDictionary<Guid, DateTime> changes)
        {
            changes = null;
            var api = new SmartObjectManagementServer();

            bool areSmartObjectsKnown = smartObjectsKnown != null && smartObjectsKnown.Any();

            using (var connection = api.CreateConnection()) {
                // checksumCopy keeps the caller's value because checksum is replaced by the
                // server's value two lines below, and both the comparison and the rollback need
                // the old one.
                int? checksumCopy = checksum;
                connection?.Open(Broker.HostServerConnectionString);
                checksum = api.GetCheckSum();

                try {
                    // For example, if the caller passes 42 and the server returns 42, the result
                    // is false and changes stays null. With 42 against 57 and three known GUIDs,
                    // changes holds the changes since 42 for those GUIDs. With no checksum but
                    // known GUIDs, it holds the changes for those GUIDs. With no known GUIDs, with
                    // or without a checksum, it holds all changes.
                    if (checksumCopy.HasValue && checksum == checksumCopy) {
                        return false;
                    }
                    else if (checksumCopy.HasValue && areSmartObjectsKnown == true) {
                        changes = api.GetSmartObjectChanges(checksumCopy.Value, smartObjectsKnown);
                    }
                    else if (!checksumCopy.HasValue && areSmartObjectsKnown == true) {
                        changes = api.GetSmartObjectChanges(smartObjectsKnown);
                    }
                    else if (areSmartObjectsKnown == false) {
                        changes = api.GetSmartObjectChanges();
                    }
                }
                catch (Exception) {
                    // The check failed, restore the backup checksum as we can't trust the checksum
                    // Or we can, but if the checksum is trusted now, the next check will fail
                    checksum = checksumCopy;

                    // The bare throw rethrows the original exception with its stack trace after
                    // the rollback.
                    throw;
                }
            }

            // True only when a branch produced a non-empty dictionary; a null or empty result
            // returns false even though checksum was updated.
            return changes?.Any() ?? false;
        }

        #endregion IPublishedObjectsContext

        #region ISecurityContext

        public bool ValidateServiceObjectPermissions(string userName, string serviceObjectName, ActionName[] actionNames)
        {

            // A null actionNames makes Select throw ArgumentNullException. Each action is sent as
            // its ToString() text inside one NVarcharArray parameter.
            string[] columns = actionNames.Select(a => a.ToString()).ToArray();

            using (var dac = _k2DbDacFactory.Create()) {
                DbRefValue<int> returnValue = DbRefValue.CreateReturn();
                dac.ExecuteNonQuery(CommandType.StoredProcedure, "[WebAPI].[ValidateServiceObjectPermissions]"
                    , "ServiceObjectName", serviceObjectName
                    , "UserName", userName
                    , "ActionNames", new NVarcharArray(columns)
                    , "ReturnValue", returnValue);

                // Any return value other than 1, including 0, counts as not permitted.
                return returnValue?.Result == 1;
            }
        }

        #endregion ISecurityContext

        #region ISettingsContext

        public Setting GetSetting(String name)
        {
            using (var dac = _k2DbDacFactory.Create())
            using (IDataReader reader = dac.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[GetSetting]", nameof(Setting.Name), name)) {
                return reader.GetEnumerable(Setting.MapToDataModel).SingleOrDefault();
            }
        }

        public IList<Setting> GetSettings()
        {
            // The public overload passes DataConstants.SqlMinDateTime as the timestamp to the
            // private overload.
            return GetSettings(DataConstants.SqlMinDateTime);
        }

        public void UpdateSetting(Setting setting)
        {
            if (setting == null) {
                throw new ArgumentNullException(nameof(setting));
            }

            using (var dac = _k2DbDacFactory.Create()) {
                // Name identifies the row and is always present. Description and Value follow the
                // same send-or-clear rule as UpsertPublishedObject: Value "x", Description null
                // and ClearProperties {"Description"} send Name, Description = null and Value =
                // "x".
                var parameters = new Dictionary<string, object>() { { nameof(Setting.Name), setting.Name } };

                if (setting.Description != null || (setting.ClearProperties?.Contains(nameof(Setting.Description)) ?? false)) {
                    parameters.Add(nameof(setting.Description), setting.Description);
                }

                if (setting.Value != null || (setting.ClearProperties?.Contains(nameof(Setting.Value)) ?? false)) {
                    parameters.Add(nameof(setting.Value), setting.Value);
                }

                // Only Name present means there is nothing to change, so no command runs.
                if (parameters.Count <= 1) {
                    return;
                }

                string command = new UpdateSetting(new HashSet<String>(parameters.Keys)).TransformText();
                dac.ExecuteNonQuery(CommandType.Text, command, parameters.ToFlatObjectList());
            }
        }

        #endregion ISettingsContext

        private IList<Setting> GetSettings(DateTime timestamp)
        {
            using (var dac = _k2DbDacFactory?.Create())
            using (IDataReader reader = dac?.ExecuteReader(CommandType.StoredProcedure, "[WebAPI].[GetSettings]", "Timestamp", timestamp.EnsureUtc())) {
                return reader?.GetEnumerable(Setting.MapToDataModel).ToList();
            }
        }
    }
}
