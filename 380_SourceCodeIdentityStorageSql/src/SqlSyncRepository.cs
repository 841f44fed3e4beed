/*
 * Sends identity sync data to SQL Server through stored procedures in the Badger schema.
 * ProcessAsync sorts a page's instructions into identity, property and link lists. The static
 * helpers turn each list into table-valued parameter rows keyed by a 64-bit CityHash of the
 * instruction key, collapsing duplicates and folding deletes. The rows go to a single
 * BulkInstructionUpdate call. RemoveAsync and ProcessSyncStateAsync each run their own procedures.
 * Each public method opens its own connection inside RetryPolicy and logs start, failure and stop
 * through Logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Globalization;
using SourceCode.Sync;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Interfaces;
using Microsoft.SqlServer.Server;
using SourceCode.Identity.Sync;
using SourceCode.Identity.Sync.Enums;
using SourceCode.Identity.Sync.Interfaces;
using System.Data;
using System.Security.Cryptography;
using System.Data.HashFunction.CityHash;

namespace SourceCode.Identity.Storage.Sql
{
    /// <summary>
    /// Every operation opens a fresh connection from ConnectionString and runs through RetryPolicy,
    /// so no connection is kept between calls.
    /// </summary>
    public class SqlSyncRepository : SqlSyncSchema, IProviderRepository
    {
        /// <summary>
        /// Passed to every Logger call to tie log events to one environment; the constructor
        /// guarantees it is never Guid.Empty.
        /// </summary>
        internal readonly Guid EnvironmentId;

        /// <summary>
        /// The string is parsed by SqlConnectionStringBuilder first, so a malformed connection
        /// string throws there before the environment id is checked.
        /// </summary>
        public SqlSyncRepository(Guid environmentId, string sqlConnectionString)
            : this(environmentId, new SqlConnectionStringBuilder(sqlConnectionString))
        { }

        public SqlSyncRepository(Guid environmentId, SqlConnectionStringBuilder builder)
            : base(builder)
        {
            // An empty Guid is rejected; the exception message is only the parameter name.
            if (environmentId.Equals(Guid.Empty))
                throw new ArgumentException(nameof(environmentId));

            EnvironmentId = environmentId;

            // Logs the new instance together with the connection string the builder normalised.
            Logger.CreateSyncInstance(environmentId, builder.ConnectionString);
        }

        /// <summary>
        /// Splits the page into three typed lists, then sends all of them plus the provider fields
        /// and sync state in one stored procedure call. A failure is logged and rethrown, and the
        /// stop event is logged either way.
        /// </summary>
        public async Task ProcessAsync(SyncRepositoryPage page, CancellationToken cancellationToken)
        {
            try
            {
                // A token that is already cancelled throws here and goes through the catch, so it
                // is logged as a failure and as a stop.
                cancellationToken.ThrowIfCancellationRequested();

                Logger.ProcessAsyncStart(EnvironmentId, page.InstructionCount, page.ProviderInstanceName, page.ProviderName);

                // An instruction that is none of these three types matches no branch below and is
                // not added to any list, so it is never sent.
                List<IdentityInstruction> IdentityInstructions = new List<IdentityInstruction>();
                List<LinkInstruction> LinkInstructions = new List<LinkInstruction>();
                List<PropertyInstruction> PropertyInstructions = new List<PropertyInstruction>();

                foreach (ISyncInstruction page_ in page.Instructions)
                {
                    IdentityInstruction identityInstruction = page_ as IdentityInstruction;
                    if (identityInstruction != null)
                    {
                        IdentityInstructions.Add(identityInstruction);
                        continue;
                    }

                    LinkInstruction linkInstruction = page_ as LinkInstruction;
                    if (linkInstruction != null)
                    {
                        LinkInstructions.Add(linkInstruction);
                        continue;
                    }

                    PropertyInstruction propertyInstruction = page_ as PropertyInstruction;
                    if (propertyInstruction != null)
                    {
                        PropertyInstructions.Add(propertyInstruction);
                        continue;
                    }
                }

                // The connection, command and table-valued rows are all created inside the
                // delegate, so each retry rebuilds them on a fresh connection from the same three
                // lists.
                await RetryPolicy.ExecuteAsync(async () =>
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                        using (SqlCommand command = connection.CreateCommand())
                        {
                            // A timeout of 0 means ADO.NET waits indefinitely; only the
                            // cancellation token can stop a long-running call.
                            command.CommandTimeout = 0;
                            command.CommandText = "[Badger].[BulkInstructionUpdate]";
                            command.CommandType = CommandType.StoredProcedure;

                            //// Identity Instructions
                            BuildIdentityInstructionBatch(command, IdentityInstructions);

                            //// Property Instructions
                            BuildPropertyInstructionBatch(command, PropertyInstructions);

                            //// Link Instructions
                            BuildLinkInstructionBatch(command, LinkInstructions);

                            // These scalar parameters are always sent. The @Identities,
                            // @Properties and @Links parameters are added only when their list
                            // produced rows, so the procedure can receive any subset of them.
                            command.Parameters.AddWithValue("@ProviderName", page.ProviderName);
                            command.Parameters.AddWithValue("@ProviderType", page.ProviderType);
                            command.Parameters.AddWithValue("@ProviderInstanceName", page.ProviderInstanceName);
                            command.Parameters.AddWithValue("@SyncState", page.State);
                            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                        }
                    }
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.ProcessAsyncFailed(EnvironmentId, ex);
                throw;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so every start event is paired
                // with a stop.
                Logger.ProcessAsyncStop(EnvironmentId);
            }
        }

        /// <summary>
        /// Removes all identities for a specific sync provider.
        /// </summary>
        /// <param name="providerName">The sync provider name.</param>
        /// <param name="providerInstanceName">The sync provider instance name.</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
        public async Task RemoveAsync(string providerName, string providerInstanceName, CancellationToken cancellationToken)
        {
            // Follows the same log, retry and rethrow pattern as ProcessAsync but makes one
            // RemoveIdentities call keyed only by provider name and instance name.
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                Logger.RemoveIdentitiesAsyncStart(EnvironmentId, providerInstanceName, providerName);

                await RetryPolicy.ExecuteAsync(async () =>
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 0;
                            command.CommandText = "[Badger].[RemoveIdentities]";
                            command.CommandType = CommandType.StoredProcedure;

                            command.Parameters.AddWithValue("@ProviderName", providerName);
                            command.Parameters.AddWithValue("@ProviderInstanceName", providerInstanceName);
                            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                        }
                    }
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.RemoveIdentitiesAsyncFailed(EnvironmentId, ex);
                throw;
            }
            finally
            {
                Logger.RemoveIdentitiesAsyncStop(EnvironmentId);
            }
        }

        /// <summary>
        /// Processes the latest sync state ensuring registered provider instance.
        /// </summary>
        /// <param name="page">The instruction page.</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
        public async Task ProcessSyncStateAsync(SyncRepositoryPage page, CancellationToken cancellationToken)
        {
            // Runs two procedures in order on one connection. The second procedure needs the
            // instance id that the first one returns. They are not wrapped in a transaction, so a
            // retry runs both calls again from the start.
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                Logger.ProcessSyncStateAsyncStart(EnvironmentId, page.ProviderInstanceName, page.ProviderName, page.State);

                await RetryPolicy.ExecuteAsync(async () =>
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                        // Set to 0 at the start of every attempt and overwritten by the output
                        // parameter before the second command uses it.
                        int registeredInstanceId = 0;
                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 0;
                            command.CommandText = "[Badger].[GetOrAddRegisteredInstance]";
                            command.CommandType = CommandType.StoredProcedure;

                            command.Parameters.AddWithValue("@ProviderName", page.ProviderName);
                            command.Parameters.AddWithValue("@ProviderType", page.ProviderType);
                            command.Parameters.AddWithValue("@Name", page.ProviderInstanceName);

                            // An Int output parameter that the procedure fills with the registered
                            // instance id.
                            SqlParameter registeredInstanceIdParam = new SqlParameter();
                            registeredInstanceIdParam.SqlDbType = SqlDbType.Int;
                            registeredInstanceIdParam.ParameterName = "@ID";
                            registeredInstanceIdParam.Direction = ParameterDirection.Output;
                            command.Parameters.Add(registeredInstanceIdParam);

                            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                            // If the procedure leaves @ID unassigned, Value is DBNull and this
                            // unboxing cast throws InvalidCastException.
                            registeredInstanceId = (int)registeredInstanceIdParam.Value;
                        }

                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.CommandTimeout = 0;
                            command.CommandText = "[Badger].[SetRegisteredInstanceSyncState]";
                            command.CommandType = CommandType.StoredProcedure;

                            // Uses the id returned by the first command, so that command must
                            // finish before this one runs.
                            command.Parameters.AddWithValue("@ID", registeredInstanceId);
                            command.Parameters.AddWithValue("@SyncState", page.State);

                            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                        }
                    }
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.ProcessSyncStateAsyncFailed(EnvironmentId, ex);
                throw;
            }
            finally
            {
                Logger.ProcessSyncStateAsyncStop(EnvironmentId);
            }
        }

        #region Helper methods

        /// <summary>
        /// Builds one row per distinct key hash. When two instructions share a hash, the later one
        /// replaces the earlier row, so the last instruction wins. Null arguments throw
        /// ArgumentException, and a key longer than 64 bytes makes GenerateHash throw.
        /// </summary>
        internal static void BuildIdentityInstructionBatch(SqlCommand command, IReadOnlyList<IdentityInstruction> identityInstructions)
        {
            if (command == null) throw new ArgumentException(nameof(command));
            if (identityInstructions == null) throw new ArgumentException(nameof(identityInstructions));

            Dictionary<long, SqlDataRecord> IdentityDataRecords = new Dictionary<long, SqlDataRecord>(identityInstructions.Count);
            foreach (var inst in identityInstructions)
            {
                // This hash is both the row's HashKey column and the dictionary key used to remove
                // duplicates.
                var hashKey = GenerateHash(inst.Key.Value);

                // The column order and types here must match the
                // [Badger].[IdentityInstructionBatch] table type, because rows are sent by
                // position.
                var record = new SqlDataRecord(
                    new SqlMetaData(nameof(inst.Key), SqlDbType.NVarChar, 200),
                    new SqlMetaData("HashKey", SqlDbType.BigInt),
                    new SqlMetaData("Status", SqlDbType.TinyInt),
                    new SqlMetaData("Type", SqlDbType.TinyInt),
                    new SqlMetaData(nameof(inst.Name), SqlDbType.NVarChar, 200),
                    new SqlMetaData(nameof(inst.DisplayName), SqlDbType.NVarChar, 200),
                    new SqlMetaData(nameof(inst.Description), SqlDbType.NVarChar, 255),
                    new SqlMetaData(nameof(inst.Email), SqlDbType.NVarChar, 200),
                    new SqlMetaData("Manager", SqlDbType.NVarChar, 200),
                    new SqlMetaData("ManagerHashKey", SqlDbType.BigInt)
                );

                // The readable key is stored next to its hash, so the database receives both
                // forms.
                record.SetValue(0, inst.Key.StringValue);
                record.SetInt64(1, hashKey);
                record.SetByte(2, (byte)inst.IdentityStatus);
                record.SetByte(3, (byte)inst.IdentityType);
                // Null text fields become empty strings, so these four columns are never NULL.
                record.SetString(4, inst.Name ?? string.Empty);
                record.SetString(5, inst.DisplayName ?? string.Empty);
                record.SetString(6, inst.Description ?? string.Empty);
                record.SetString(7, inst.Email ?? string.Empty);

                // Covers three manager cases. A null reference gives an empty string, and a key
                // with a value gives its string form. A key equal to SyncKey.Empty gives DBNull. A
                // key with no value that is not SyncKey.Empty matches none of these, and column 8
                // is not set here.
                if (inst.ManagerKey == null)
                {
                    record.SetString(8, string.Empty);
                }
                else if (inst.ManagerKey.HasValue)
                {
                    record.SetString(8, inst.ManagerKey.StringValue);
                }
                else if (inst.ManagerKey.Equals(SyncKey.Empty))
                {
                    record.SetDBNull(8);
                }

                // The hash is filled only when a manager key has a value, so a null ManagerKey
                // gives an empty Manager string but a NULL ManagerHashKey.
                record.SetSqlInt64(9, inst.ManagerKey != null && inst.ManagerKey.HasValue ? GenerateHash(inst.ManagerKey.Value) : System.Data.SqlTypes.SqlInt64.Null);

                // The indexer overwrites on purpose. For example, instructions A then B with equal
                // key bytes produce the single row B.
                IdentityDataRecords[hashKey] = record;
            }

            // The parameter is added only when there are rows, so an empty record set is never
            // sent as a table-valued parameter.
            if (IdentityDataRecords.Count > 0)
            {
                // Setting Structured and the type name makes ADO.NET send the records as a
                // table-valued parameter of that SQL type.
                var param = command.Parameters.AddWithValue("@Identities", IdentityDataRecords.Values.ToArray());
                param.SqlDbType = SqlDbType.Structured;
                param.TypeName = "[Badger].[IdentityInstructionBatch]";
            }
        }

        /// <summary>
        /// Groups rows by identity hash and then by property name. A Delete instruction discards
        /// every earlier row for that hash and adds an empty-named Delete marker. Its own
        /// properties are then sent as Create rows, so the whole instruction means "replace all
        /// properties with these." Null arguments throw ArgumentException.
        /// </summary>
        internal static void BuildPropertyInstructionBatch(SqlCommand command, IReadOnlyList<PropertyInstruction> propertyInstructions)
        {
            if (command == null) throw new ArgumentException(nameof(command));
            if (propertyInstructions == null) throw new ArgumentException(nameof(propertyInstructions));

            Dictionary<long, IDictionary<string, SqlDataRecord>> PropertyDataRecords = new Dictionary<long, IDictionary<string, SqlDataRecord>>(propertyInstructions.Count);
            foreach (var inst in propertyInstructions)
            {
                var hashKey = GenerateHash(inst.Key.Value);

                // delete all properties for a hashKey ensuring no other records are read in.

                if (inst.Operation == SyncOperation.Delete)
                {
                    // Removes rows collected from earlier instructions for this identity, so they
                    // are not sent after the wipe.
                    PropertyDataRecords.Remove(hashKey);

                    var record = BuildPropertyRecord(hashKey, string.Empty, string.Empty, default(PropertyType), default(CoreProperty), SyncOperation.Delete);
                    // The marker sits under the empty name with empty value and default type, and
                    // the inner dictionary compares names ordinally and case-sensitively.
                    PropertyDataRecords[hashKey] = new Dictionary<string, SqlDataRecord>(inst.Properties.Count) { [string.Empty] = record };
                }

                foreach (var prop in inst.Properties)
                {
                    // In the Delete path the hash was just added and is never removed in this
                    // loop, so every property of a Delete instruction becomes Create. Other
                    // operations pass through unchanged.
                    var operation = inst.Operation == SyncOperation.Delete && PropertyDataRecords.ContainsKey(hashKey) ? SyncOperation.Create : inst.Operation;

                    var propName = prop.Name;
                    // Values are formatted with the invariant culture, so 1.5 becomes "1.5" on
                    // every host. A null value becomes an empty string.
                    var record = BuildPropertyRecord(hashKey, propName, Convert.ToString(prop.Value, CultureInfo.InvariantCulture), prop.PropertyType, prop.CoreProperty, operation);
                    if (PropertyDataRecords.ContainsKey(hashKey))
                    {
                        // A repeat of the same identity and name is merged. The newer row wins,
                        // and it becomes Delete if the older row was Delete. A property named with
                        // the empty string lands on the marker slot and so becomes a Delete row.
                        if (PropertyDataRecords[hashKey].ContainsKey(propName))
                        {
                            var sourceRecord = PropertyDataRecords[hashKey][propName];
                            PropertyDataRecords[hashKey][propName] = MergeRecords(sourceRecord, record);

                            continue;
                        }

                        PropertyDataRecords[hashKey][propName] = record;
                        continue;
                    }

                    // This is the first row for this identity in the batch, so a new inner
                    // dictionary is started for it.
                    PropertyDataRecords[hashKey] = new Dictionary<string, SqlDataRecord>(inst.Properties.Count) { { propName, record } };
                }
            }

            if (PropertyDataRecords.Count > 0)
            {
                // SelectMany is lazy, so the grouped rows are flattened when the command
                // enumerates the parameter during execution.
                var param = command.Parameters.AddWithValue("@Properties", PropertyDataRecords.Values.SelectMany(x => x.Values));
                param.SqlDbType = SqlDbType.Structured;
                param.TypeName = "[Badger].[PropertyInstructionBatch]";
            }
        }

        /// <summary>
        /// Works like the property batch, with each source identity's rows keyed by target hash. A
        /// Delete instruction wipes the source's earlier rows and adds a marker with target 0 and
        /// type All. Its links become Create rows. Null arguments throw ArgumentException.
        /// </summary>
        internal static void BuildLinkInstructionBatch(SqlCommand command, IReadOnlyList<LinkInstruction> linkInstructions)
        {
            if (command == null) throw new ArgumentException(nameof(command));
            if (linkInstructions == null) throw new ArgumentException(nameof(linkInstructions));

            Dictionary<long, IDictionary<long, SqlDataRecord>> LinkDataRecords = new Dictionary<long, IDictionary<long, SqlDataRecord>>(linkInstructions.Count);
            foreach (var inst in linkInstructions)
            {
                var sourceHashKey = GenerateHash(inst.Key.Value);

                // delete all links for a source hashKey ensuring no other records are read in.

                if (inst.SyncOperation == SyncOperation.Delete)
                {
                    LinkDataRecords.Remove(sourceHashKey);

                    // The marker uses target hash 0 and IdentityLinkType.All to stand for every
                    // link of this source.
                    var record = BuildLinkRecord(sourceHashKey, targetHashKey: 0, type: IdentityLinkType.All, operation: SyncOperation.Delete);
                    LinkDataRecords[sourceHashKey] = new Dictionary<long, SqlDataRecord>(inst.LinkedKeys.Count) { [0] = record };
                }

                foreach (var link in inst.LinkedKeys)
                {
                    var targetHashKey = GenerateHash(link.Value);
                    // A link whose target hashes to the source itself is skipped, so no self-link
                    // row is ever produced.
                    if (targetHashKey == sourceHashKey) continue;

                    // Unlike the property path there is no lookup here, and any link in a Delete
                    // instruction is sent as Create.
                    var operation = inst.SyncOperation == SyncOperation.Delete ? SyncOperation.Create : inst.SyncOperation;
                    var record = BuildLinkRecord(sourceHashKey, targetHashKey, inst.IdentityLinkType, operation);
                    if (LinkDataRecords.ContainsKey(sourceHashKey))
                    {
                        // A duplicate source and target pair is merged, so the newer row wins but
                        // keeps Delete if the older row was Delete.
                        if (LinkDataRecords[sourceHashKey].ContainsKey(targetHashKey))
                        {
                            var sourceRecord = LinkDataRecords[sourceHashKey][targetHashKey];
                            LinkDataRecords[sourceHashKey][targetHashKey] = MergeRecords(sourceRecord, record);

                            continue;
                        }

                        LinkDataRecords[sourceHashKey][targetHashKey] = record;
                        continue;
                    }

                    // This is the first link for this source in the batch, so a new inner
                    // dictionary is started for it.
                    LinkDataRecords[sourceHashKey] = new Dictionary<long, SqlDataRecord>(inst.LinkedKeys.Count) { [targetHashKey] = record };
                }
            }

            if (LinkDataRecords.Count > 0)
            {
                // The link rows are flattened lazily just like the property rows and sent as
                // [Badger].[LinkInstructionBatch].
                var param = command.Parameters.AddWithValue("@Links", LinkDataRecords.Values.SelectMany(x => x.Values));
                param.SqlDbType = SqlDbType.Structured;
                param.TypeName = "[Badger].[LinkInstructionBatch]";
            }
        }

        /// <summary>
        /// Returns target, which is changed in place to a Delete operation when source was a
        /// Delete. Both records must have a "SyncOperation" column, so this applies to property and
        /// link rows only. A null source throws ArgumentException.
        /// </summary>
        internal static SqlDataRecord MergeRecords(SqlDataRecord source, SqlDataRecord target)
        {
            if (source == null) throw new ArgumentException(nameof(source));

            // additive merge - we do not need to do any key checks as this is handled when they are added to the dictionary within the caller
            // so we only need to focus on the properties that we care about making unique, i.e. PropertyType for a property name and IdentityLinkType for (Source) hash key

            // if the sourceRecord we want to merge into the targetRecord is not a delete operation we can ignore it as there is no changes to be made.

            if ((byte)source["SyncOperation"] != (byte)SyncOperation.Delete) return target;

            // if it is a delete operation we set the targetRecord instruction operation to also be a delete operation and return to continue.

            var opType = target.GetOrdinal("SyncOperation");
            // The column is looked up by name, so this works for both the property layout and the
            // link layout even though the ordinals differ.
            target.SetByte(opType, (byte)SyncOperation.Delete);

            // The caller stores this returned record in place of the older one.
            return target;
        }

        #endregion

        #region Helpers Methods

        /// <summary>
        /// Hashes at most 64 bytes, so 65 bytes throw ArgumentOutOfRangeException and an empty list
        /// is accepted. The 64-bit CityHash digest becomes the long used as every HashKey in the
        /// batches.
        /// </summary>
        internal static long GenerateHash(IReadOnlyList<byte> value)
        {
            if (value == null) throw new ArgumentException(nameof(value));
            if (value.Count > 64) throw new ArgumentOutOfRangeException(nameof(value));

            var bytes = Hash.ComputeHash(value.ToArray()).Hash;
            // BitConverter reads the 8 digest bytes in the host's byte order, so the same key
            // gives the same long only on hosts with the same endianness.
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// A single hasher is created once when the type initialises and is shared by every
        /// GenerateHash call.
        /// </summary>
        private static ICityHash Hash { get; } = CityHashFactory.Instance.Create(new CityHashConfig { HashSizeInBits = 64 });

        /// <summary>
        /// Builds one row in the order of the [Badger].[PropertyInstructionBatch] table type. Value
        /// is NVarChar(max), because a length of -1 means max. MergeRecords reads the column named
        /// "SyncOperation".
        /// </summary>
        internal static SqlDataRecord BuildPropertyRecord(long hashKey, string name, string value, PropertyType type, CoreProperty property, SyncOperation operation)
        {
            var record = new SqlDataRecord(
                new SqlMetaData("HashKey", SqlDbType.BigInt),
                new SqlMetaData("Name", SqlDbType.NVarChar, 256),
                new SqlMetaData("Value", SqlDbType.NVarChar, -1),
                new SqlMetaData("Type", SqlDbType.TinyInt),
                new SqlMetaData("CoreProperty", SqlDbType.Int),
                new SqlMetaData("SyncOperation", SqlDbType.TinyInt)
            );

            record.SetInt64(0, hashKey);
            record.SetString(1, name);
            record.SetString(2, value);
            record.SetByte(3, (byte)type);
            record.SetInt32(4, (int)property);
            record.SetByte(5, (byte)operation);

            return record;
        }

        /// <summary>
        /// Builds one row in the order of the [Badger].[LinkInstructionBatch] table type. The
        /// "SyncOperation" column at ordinal 3 is what MergeRecords reads and rewrites.
        /// </summary>
        internal static SqlDataRecord BuildLinkRecord(long sourceHashKey, long targetHashKey, IdentityLinkType type, SyncOperation operation)
        {
            var record = new SqlDataRecord(
                new SqlMetaData("SourceHashKey", SqlDbType.BigInt),
                new SqlMetaData("TargetHashKey", SqlDbType.BigInt),
                new SqlMetaData("Type", SqlDbType.TinyInt),
                new SqlMetaData("SyncOperation", SqlDbType.TinyInt)
            );

            record.SetInt64(0, sourceHashKey);
            record.SetInt64(1, targetHashKey);
            record.SetByte(2, (byte)type);
            record.SetByte(3, (byte)operation);

            return record;
        }

        #endregion

    }
}
