/*
 * Reads and writes sync engine data for one environment in SQL Server. Most methods run one Entity
 * Framework unit of work through Execute, which opens a new context per call and logs start,
 * failure and stop. The private finders load providers and instances with their type, and with
 * settings where needed, and throw ArgumentException for a name that is not found. Instance
 * locking turns the DbUpdateConcurrencyException from SaveChanges into a refusal. Instruction
 * pages bypass the context: they are flattened into three DataTables and sent as table-valued
 * parameters, with the page's provider, instance and state, in one stored procedure call on a
 * fresh SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Storage.Sql.Config;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;
using GenericObjectType = SourceCode.Sync.Storage.Sql.SyncEngineRepoLogger.GenericObjectType;
using GenericOperationType = SourceCode.Sync.Storage.Sql.SyncEngineRepoLogger.GenericOperationType;
using ProviderType = SourceCode.Sync.Storage.Sql.Models.ProviderType;

namespace SourceCode.Sync.Storage.Sql.Repositories
{
    /// <summary>
    /// The sync store in the SyncEngine schema of SQL Server: providers, their instances, settings,
    /// schedules and run history through the context, and the instruction pages that providers
    /// write through the bulk instruction update procedure, in one transaction a page.
    /// </summary>
    public class SyncRepository : ISyncRepository
    {
        /// <summary>
        /// Passed to every log call so that entries can be told apart by environment.
        /// </summary>
        internal readonly Guid EnvironmentId;
        /// <summary>
        /// Used for both the context in Execute and the raw SqlConnections of the instruction
        /// methods.
        /// </summary>
        internal readonly string ConnectionString;
        /// <summary>
        /// Shared default logger; the constructor registers this instance with it.
        /// </summary>
        internal readonly ISyncEngineRepoLogger Logger = SyncEngineRepoLogger.Default;

        public SyncRepository(Guid environmentId, string sqlConnectionString)
        {
            EnvironmentId = environmentId;
            ConnectionString = sqlConnectionString;
            Logger.CreateSyncInstance(environmentId, sqlConnectionString);
        }

        #region Providers and instances

        public IProvider AddProvider(string providerTypeName, string providerName, bool enabled)
        {
            return Execute(GenericObjectType.Provider, GenericOperationType.Add, context =>
            {
                // Single throws InvalidOperationException when the type name is unknown or matches
                // more than one row, before anything is added.
                var type = context.ProviderTypes.Single(t => t.Type == providerTypeName);
                var provider = new Provider { Name = providerName, Enabled = enabled, Type = type };
                context.Providers.Add(provider);
                context.SaveChanges();
                return provider;
            }, providerTypeName, providerName, enabled);
        }

        public IProvider UpdateProviderStatus(string providerName, bool enabled)
        {
            return Execute(GenericObjectType.Provider, GenericOperationType.Update, context =>
            {
                // An unknown name throws ArgumentException from FindProvider, so nothing is saved.
                var provider = FindProvider(context, providerName);
                provider.Enabled = enabled;
                context.SaveChanges();
                return provider;
            }, providerName, enabled);
        }

        public IProvider GetProvider(string providerName)
        {
            // SingleOrDefault gives null for an unknown name, but throws if two providers share
            // the name; Type is included so it can be read after the context is gone.
            return Execute(GenericObjectType.Provider, GenericOperationType.GetByName, context => (IProvider)context.Providers.Include(p => p.Type).SingleOrDefault(p => p.Name == providerName), providerName);
        }

        public IEnumerable<IProvider> ListProviders()
        {
            return Execute(GenericObjectType.Provider, GenericOperationType.List, context => context.Providers.Include(p => p.Type).ToList<IProvider>());
        }

        public void DeleteProvider(string providerName)
        {
            Execute(GenericObjectType.Provider, GenericOperationType.DeleteByName, context =>
            {
                // An unknown name throws from FindProvider; the SaveChanges count only gives
                // Execute a result type.
                context.Providers.Remove(FindProvider(context, providerName));
                return context.SaveChanges();
            }, providerName);
        }

        /// <summary>
        /// A new instance syncs at the store's default interval.
        /// </summary>
        public IProviderInstance AddProviderInstance(string providerName, string providerInstanceName, bool enabled)
        {
            return Execute(GenericObjectType.ProviderInstance, GenericOperationType.Add, context =>
            {
                // FindProvider throws for an unknown provider before the instance is built; the
                // default interval is read from the store's config on the same context.
                var instance = new ProviderInstance
                {
                    Provider = FindProvider(context, providerName),
                    Name = providerInstanceName,
                    Enabled = enabled,
                    SyncIntervalMinutes = new ProviderConfig(context).SyncProviderInstanceDefaultIntervalMinutes,
                };
                context.ProviderInstances.Add(instance);
                context.SaveChanges();
                return instance;
            }, providerName, providerInstanceName, enabled);
        }

        public IProviderInstance UpdateProviderInstanceActiveServerId(int id, int? activeServerId)
        {
            // Single throws InvalidOperationException for an unknown id, while the name-based
            // updates throw ArgumentException through FindInstance; passing null releases the
            // instance.
            return UpdateInstance(GenericOperationType.Update, context => context.ProviderInstances.Single(i => i.Id == id), i => i.ActiveServerId = activeServerId, id, activeServerId);
        }

        public IProviderInstance UpdateProviderInstanceStatus(string providerName, string providerInstanceName, bool enabled)
        {
            return UpdateInstance(GenericOperationType.Update, context => FindInstance(context, providerName, providerInstanceName), i => i.Enabled = enabled, providerName, providerInstanceName, enabled);
        }

        public IProviderInstance UpdateProviderInstanceSchedule(string providerName, string providerInstanceName, int syncIntervalMinutes)
        {
            // The interval is not range-checked: zero or a negative value keeps the instance out
            // of ListProviderInstancesReadyForSync, which requires a positive interval.
            return UpdateInstance(GenericOperationType.Update, context => FindInstance(context, providerName, providerInstanceName), i => i.SyncIntervalMinutes = syncIntervalMinutes, providerName, providerInstanceName, syncIntervalMinutes);
        }

        public IProviderInstance UpdateProviderInstanceLastSync(int id, DateTimeOffset lastSyncDateOffset)
        {
            return UpdateInstance(GenericOperationType.Update, context => context.ProviderInstances.Single(i => i.Id == id), i => i.LastSyncDateOffset = lastSyncDateOffset, id, lastSyncDateOffset);
        }

        public void ResetProviderInstanceSyncState(string providerName, string providerInstanceName)
        {
            // Clears the stored sync state of the named instance.
            UpdateInstance(GenericOperationType.Update, context => FindInstance(context, providerName, providerInstanceName), i => i.SyncState = null, providerName, providerInstanceName);
        }

        public IProviderInstance GetProviderInstance(string providerName, string providerInstanceName)
        {
            // Null when no instance matches the provider and instance names.
            return Execute(GenericObjectType.ProviderInstance, GenericOperationType.GetByNameAndProviderName, context => (IProviderInstance)Instances(context).SingleOrDefault(i => i.Provider.Name == providerName && i.Name == providerInstanceName), providerName, providerInstanceName);
        }

        public IEnumerable<IProviderInstance> ListProviderInstances()
        {
            return Execute(GenericObjectType.ProviderInstance, GenericOperationType.List, context => Instances(context).ToList<IProviderInstance>());
        }

        /// <summary>
        /// Enabled instances of enabled providers whose interval is set and has passed since their
        /// last sync, or that never synced.
        /// </summary>
        public IEnumerable<IProviderInstance> ListProviderInstancesReadyForSync()
        {
            return Execute(GenericObjectType.ProviderInstance, GenericOperationType.List, context =>
            {
                // Taken once, so every instance is compared with the same moment; DateTimeOffset
                // comparisons go by instant, whatever the offset.
                var now = DateTimeOffset.Now;
                // The first Where runs in SQL; the due check runs in memory after ToList, because
                // it adds each row's own interval to its last sync time. For example, a last sync
                // at 10:00 with a 30 minute interval is due from 10:30 on.
                return Instances(context).Where(i => i.Enabled && i.Provider.Enabled && i.SyncIntervalMinutes > 0).ToList()
                    .Where(i => i.LastSyncDateOffset == null || i.LastSyncDateOffset.Value.AddMinutes(i.SyncIntervalMinutes) <= now)
                    .ToList<IProviderInstance>();
            });
        }

        public void DeleteProviderInstance(string providerName, string providerInstanceName)
        {
            Execute(GenericObjectType.ProviderInstance, GenericOperationType.DeleteByName, context =>
            {
                context.ProviderInstances.Remove(FindInstance(context, providerName, providerInstanceName));
                return context.SaveChanges();
            }, providerName, providerInstanceName);
        }

        public void ClearProviderInstanceActiveServerId(int serverId)
        {
            Execute(GenericObjectType.ProviderInstance, GenericOperationType.Update, context =>
            {
                // Every instance held by the given server is released, and all of them are written
                // in one SaveChanges.
                foreach (var instance in context.ProviderInstances.Where(i => i.ActiveServerId == serverId))
                {
                    instance.ActiveServerId = null;
                }

                return context.SaveChanges();
            }, serverId);
        }

        public bool TryLockProviderInstance(string providerName, string providerInstanceName, int serverId, out IProviderInstance providerInstance)
        {
            // With no offline servers, only a free instance or one already held by this server can
            // be taken.
            return TryLockProviderInstance(providerName, providerInstanceName, serverId, Enumerable.Empty<int>(), out providerInstance);
        }

        /// <summary>
        /// The active server id is a concurrency token, so of two servers claiming an instance at
        /// once only the first update goes through; the other is refused.
        /// </summary>
        public bool TryLockProviderInstance(string providerName, string providerInstanceName, int serverId, IEnumerable<int> offlineServerIds, out IProviderInstance providerInstance)
        {
            // Copied to a list once so that Contains runs in memory; null means no offline
            // servers.
            var offline = offlineServerIds?.ToList() ?? new List<int>();
            var result = Execute(GenericObjectType.ProviderInstance, GenericOperationType.Update, context =>
            {
                var instance = Instances(context).SingleOrDefault(i => i.Provider.Name == providerName && i.Name == providerInstanceName);
                // Refused when the instance is missing, or when another server holds it and is not
                // in the offline list. For example, held by 7 with caller 3: taken over when
                // offline is {7}, refused when offline is empty.
                if (instance == null || (instance.ActiveServerId.HasValue && instance.ActiveServerId != serverId && !offline.Contains(instance.ActiveServerId.Value)))
                {
                    return Tuple.Create(false, instance);
                }

                // Set even when the caller already holds the instance, so that case is saved again
                // and succeeds.
                instance.ActiveServerId = serverId;
                try
                {
                    context.SaveChanges();
                    return Tuple.Create(true, instance);
                }
                catch (DbUpdateConcurrencyException)
                {
                    // A concurrent change makes SaveChanges throw; it becomes a refusal rather
                    // than a failure, so Execute neither logs nor rethrows it.
                    return Tuple.Create(false, instance);
                }
            }, providerName, providerInstanceName, serverId);

            // On refusal the out value is the loaded instance, or null when none matched; after a
            // concurrency refusal its ActiveServerId still shows this caller's unsaved claim.
            providerInstance = result.Item2;
            return result.Item1;
        }

        public IProviderType GetProviderType(string typeName)
        {
            return Execute(GenericObjectType.ProviderType, GenericOperationType.GetByName, context => (IProviderType)context.ProviderTypes.SingleOrDefault(t => t.Type == typeName), typeName);
        }

        public IEnumerable<IProviderType> ListProviderTypes()
        {
            return Execute(GenericObjectType.ProviderType, GenericOperationType.List, context => context.ProviderTypes.ToList<IProviderType>());
        }

        public IEnumerable<IProviderObject> GetProviderTypeObjects(string typeName)
        {
            // Type and properties are included so the objects are complete once the context is
            // disposed.
            return Execute(GenericObjectType.ProviderObject, GenericOperationType.ListForProviderTypeId, context =>
                context.ProviderObjects.Include(o => o.ProviderType).Include(o => o.Properties).Where(o => o.ProviderType.Type == typeName).ToList<IProviderObject>(), typeName);
        }

        public ISyncProviderConfig GetProviderConfig()
        {
            // The ProviderConfig is built on a context that Execute disposes as soon as this
            // returns.
            return Execute(GenericObjectType.ProviderType, GenericOperationType.Get, context => (ISyncProviderConfig)new ProviderConfig(context));
        }

        public IEnumerable<ISyncEngineStatus> ListSyncEngineStatus()
        {
            return Execute(GenericObjectType.EnableSyncStatus, GenericOperationType.List, context => context.StatusIndicators.ToList<ISyncEngineStatus>());
        }

        #endregion

        #region Runtime configuration

        public IProviderInstanceRuntimeConfigEntry SetProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey, string configValue)
        {
            // Goes through the bulk setter with a one-entry dictionary; Single returns that one
            // entry.
            return SetProviderInstanceRuntimeConfigEntries(providerName, providerInstanceName, new Dictionary<string, string> { [configKey] = configValue }).Single();
        }

        public IEnumerable<IProviderInstanceRuntimeConfigEntry> SetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName, IDictionary<string, string> configSet)
        {
            return Execute(GenericObjectType.ProviderInstanceRuntimeConfig, GenericOperationType.Save, context =>
            {
                // FindInstance includes RuntimeConfigs, so existing keys are found in memory; an
                // unknown instance throws ArgumentException.
                var instance = FindInstance(context, providerName, providerInstanceName);
                var entries = new List<IProviderInstanceRuntimeConfigEntry>();
                foreach (var setting in configSet)
                {
                    // Keys are matched by ordinary string equality, so letter case counts.
                    var entry = instance.RuntimeConfigs.FirstOrDefault(c => c.ConfigKey == setting.Key);
                    if (entry == null)
                    {
                        entry = new ProviderInstanceRuntimeConfig { ConfigKey = setting.Key };
                        instance.RuntimeConfigs.Add(entry);
                    }

                    // Values are stored as given, null or blank included, unlike the label
                    // repository, which drops blank values.
                    entry.ConfigValue = setting.Value;
                    entries.Add(entry);
                }

                // All keys of the set are saved together.
                context.SaveChanges();
                return entries;
            }, providerName, providerInstanceName);
        }

        public IEnumerable<IProviderInstanceRuntimeConfigEntry> GetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName)
        {
            // Filters through navigation properties in SQL with no instance lookup, so an unknown
            // provider or instance yields an empty list rather than an exception.
            return Execute(GenericObjectType.ProviderInstanceRuntimeConfig, GenericOperationType.ListForProviderInstanceId, context =>
                context.ProviderInstanceRuntimeConfigs.Where(c => c.ProviderInstance.Provider.Name == providerName && c.ProviderInstance.Name == providerInstanceName).ToList<IProviderInstanceRuntimeConfigEntry>(), providerName, providerInstanceName);
        }

        public void DeleteProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey)
        {
            DeleteRuntimeConfig(providerName, providerInstanceName, c => c.ConfigKey == configKey);
        }

        public void DeleteProviderInstanceRuntimeConfigSet(string providerName, string providerInstanceName)
        {
            // A match that is always true removes every setting of the instance.
            DeleteRuntimeConfig(providerName, providerInstanceName, c => true);
        }

        #endregion

        #region Run history and logs

        public IRunHistoryEntry AddRunHistoryEntry(int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount)
        {
            return AddRunHistoryEntry(providerInstanceId, runStatus, syncStart, syncEnd, identityCount, linkCount, propertyCount, null);
        }

        public IRunHistoryEntry AddRunHistoryEntry(int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount, string additionalInfo)
        {
            return Execute(GenericObjectType.RunHistory, GenericOperationType.Add, context =>
            {
                // The instance id is set directly, without loading or checking the instance.
                var entry = new RunHistory { ProviderInstanceId = providerInstanceId };
                SetRunHistory(entry, runStatus, syncStart, syncEnd, identityCount, linkCount, propertyCount, additionalInfo);
                context.RunHistoryEntries.Add(entry);
                context.SaveChanges();
                return entry;
            }, providerInstanceId, runStatus);
        }

        public IRunHistoryEntry UpdateRunHistoryEntry(long id, int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount)
        {
            return UpdateRunHistoryEntry(id, providerInstanceId, runStatus, syncStart, syncEnd, identityCount, linkCount, propertyCount, null);
        }

        public IRunHistoryEntry UpdateRunHistoryEntry(long id, int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount, string additionalInfo)
        {
            return Execute(GenericObjectType.RunHistory, GenericOperationType.Update, context =>
            {
                // Single throws for an unknown id; the entry is reassigned to whatever instance id
                // is passed.
                var entry = context.RunHistoryEntries.Single(r => r.Id == id);
                entry.ProviderInstanceId = providerInstanceId;
                SetRunHistory(entry, runStatus, syncStart, syncEnd, identityCount, linkCount, propertyCount, additionalInfo);
                context.SaveChanges();
                return entry;
            }, id, runStatus);
        }

        public void DeleteRunHistoryEntry(long id)
        {
            Execute(GenericObjectType.RunHistory, GenericOperationType.DeleteById, context =>
            {
                context.RunHistoryEntries.Remove(context.RunHistoryEntries.Single(r => r.Id == id));
                return context.SaveChanges();
            }, id);
        }

        public IRunHistoryEntry GetRunHistoryEntry(long id)
        {
            // Null when no entry has the id.
            return Execute(GenericObjectType.RunHistory, GenericOperationType.GetById, context => (IRunHistoryEntry)context.RunHistoryEntries.SingleOrDefault(r => r.Id == id), id);
        }

        public IEnumerable<IRunHistoryEntry> GetRunHistoryEntries(string providerName, string providerInstanceName)
        {
            return ListRunHistory(GenericOperationType.List, providerName, providerInstanceName, r => true);
        }

        public IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByDateRange(string providerName, string providerInstanceName, DateTimeOffset syncStart, DateTimeOffset syncEnd)
        {
            // Both ends are inclusive and apply to SyncStart only, so a run that started at
            // syncEnd is included even if it ended later.
            return ListRunHistory(GenericOperationType.ListByDateRange, providerName, providerInstanceName, r => r.SyncStart >= syncStart && r.SyncStart <= syncEnd);
        }

        public IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByStatus(string providerName, string providerInstanceName, RunStatus runStatus)
        {
            return ListRunHistory(GenericOperationType.ListByStatus, providerName, providerInstanceName, r => r.RunStatus == runStatus);
        }

        public void AddResourceOperationLog(Guid correlationId, int providerInstanceId, ResourceLogType logType, string url, string data, string user, DateTimeOffset timestamp, string operationName, int durationTime)
        {
            Execute(GenericObjectType.ResourceOperationLog, GenericOperationType.Add, context =>
            {
                context.ResourceOperationLogs.Add(new ResourceOperationLog
                {
                    CorrelationId = correlationId,
                    ProviderInstanceId = providerInstanceId,
                    LogType = logType,
                    Url = url,
                    Data = data,
                    User = user,
                    Timestamp = timestamp,
                    OperationName = operationName,
                    DurationTime = durationTime,
                });
                return context.SaveChanges();
            }, correlationId, providerInstanceId, operationName);
        }

        #endregion

        #region Instruction pages

        /// <summary>
        /// The page's identities, properties and links, with its state, in one call of the bulk
        /// instruction update procedure.
        /// </summary>
        public async Task ProcessAsync(SyncRepositoryPage page, CancellationToken cancellationToken)
        {
            try
            {
                // Logs the page's instruction count and names before anything is sent; a failure
                // is logged and rethrown, and stop is logged either way.
                Logger.ProcessAsyncStart(EnvironmentId, page.InstructionCount, page.ProviderName, page.ProviderInstanceName);
                // page.Instructions is enumerated once, while the tables are built.
                await BulkInstructionUpdateAsync(page, page.Instructions, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.ProcessAsyncFailed(EnvironmentId, ex);
                throw;
            }
            finally
            {
                Logger.ProcessAsyncStop(EnvironmentId);
            }
        }

        /// <summary>
        /// The state alone, through the same procedure with empty tables.
        /// </summary>
        public async Task ProcessSyncStateAsync(SyncRepositoryPage page, CancellationToken cancellationToken)
        {
            try
            {
                Logger.ProcessSyncStateAsyncStart(EnvironmentId, page.ProviderName, page.ProviderInstanceName, page.State);
                // Empty tables mean the procedure receives only the provider, instance and state.
                await BulkInstructionUpdateAsync(page, Array.Empty<ISyncInstruction>(), cancellationToken);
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

        public async Task RemoveAsync(string providerName, string providerInstanceName, CancellationToken cancellationToken)
        {
            // Uses its own connection instead of the context; the removal runs entirely in the
            // stored procedure.
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand("[Badger].[RemoveIdentities]", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@ProviderName", providerName);
                // A null instance name is sent as the empty string, the same convention as the
                // bulk update.
                command.Parameters.AddWithValue("@ProviderInstanceName", providerInstanceName ?? string.Empty);
                await connection.OpenAsync(cancellationToken);
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        internal async Task BulkInstructionUpdateAsync(SyncRepositoryPage page, IEnumerable<ISyncInstruction> instructions, CancellationToken cancellationToken)
        {
            // Column order and types must match the table types named on the parameters below,
            // because DataTable rows are sent by column position.
            var identities = new DataTable();
            identities.Columns.Add("Key", typeof(string));
            identities.Columns.Add("HashKey", typeof(long));
            identities.Columns.Add("Status", typeof(byte));
            identities.Columns.Add("Type", typeof(byte));
            identities.Columns.Add("Name", typeof(string));
            identities.Columns.Add("DisplayName", typeof(string));
            identities.Columns.Add("Description", typeof(string));
            identities.Columns.Add("Email", typeof(string));
            identities.Columns.Add("Manager", typeof(string));
            identities.Columns.Add("ManagerHashKey", typeof(long));
            var properties = new DataTable();
            properties.Columns.Add("HashKey", typeof(long));
            properties.Columns.Add("Name", typeof(string));
            properties.Columns.Add("Value", typeof(string));
            properties.Columns.Add("PropertyType", typeof(byte));
            properties.Columns.Add("CoreProperty", typeof(byte));
            properties.Columns.Add("SyncOperation", typeof(byte));
            var links = new DataTable();
            links.Columns.Add("SourceHashKey", typeof(long));
            links.Columns.Add("TargetHashKey", typeof(long));
            links.Columns.Add("Type", typeof(byte));
            links.Columns.Add("SyncOperation", typeof(byte));

            // Instructions of any other kind match no case and are dropped.
            foreach (ISyncInstruction instruction in instructions)
            {
                switch (instruction)
                {
                    case IIdentityInstruction identity:
                        // The name falls back from IdentifierNamePart to Name to empty; Manager
                        // may be null, and ManagerHashKey is DBNull unless the manager key has a
                        // value.
                        identities.Rows.Add(identity.Key.StringValue, identity.Key.Hash, (byte)identity.IdentityStatus, (byte)identity.IdentityType,
                            identity.IdentifierNamePart ?? identity.Name ?? string.Empty, identity.DisplayName ?? string.Empty, identity.Description ?? string.Empty, identity.Email ?? string.Empty,
                            identity.ManagerKey?.StringValue, identity.ManagerKey?.HasValue == true ? (object)identity.ManagerKey.Hash : DBNull.Value);
                        break;
                    case IPropertyInstruction property:
                        foreach (IIdentityProperty value in property.Properties)
                        {
                            // One row per property, with a null value sent as null; unchecked
                            // keeps the CoreProperty cast from throwing in a checked context and
                            // keeps only the low 8 bits, so 256 becomes 0.
                            properties.Rows.Add(property.Key.Hash, value.Name, value.Value?.ToString(), (byte)value.PropertyType, unchecked((byte)value.CoreProperty), (byte)property.Operation);
                        }

                        break;
                    // A ReplaceSet link always keeps its enabled type, whatever its Enabled flag;
                    // otherwise a disabled link of type 2 is sent as 5.
                    case ILinkInstruction link:
                        // Types 1 and 2 (member, manager) are stored as enabled links; a link that is
                        // switched off goes in as its disabled type, 3 higher.
                        byte type = (byte)(link.Enabled || link.SyncOperation == SyncOperation.ReplaceSet ? (byte)link.LinkType : (byte)link.LinkType + 3);
                        // One row per target, all with the same source hash, type and operation; a
                        // link with no targets adds no rows.
                        foreach (SyncKey target in link.LinkedKeys)
                        {
                            links.Rows.Add(link.Key.Hash, target.Hash, type, (byte)link.SyncOperation);
                        }

                        break;
                }
            }

            // The connection is opened only after the tables are built, so it is held just for the
            // procedure call.
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand("[Badger].[BulkInstructionUpdate]", connection) { CommandType = CommandType.StoredProcedure })
            {
                // Each DataTable goes in as a structured parameter of the named table type.
                command.Parameters.Add(new SqlParameter("@Identities", SqlDbType.Structured) { TypeName = "[Badger].[IdentityInstructionBatch]", Value = identities });
                command.Parameters.Add(new SqlParameter("@Properties", SqlDbType.Structured) { TypeName = "[Badger].[PropertyInstructionBatch]", Value = properties });
                command.Parameters.Add(new SqlParameter("@Links", SqlDbType.Structured) { TypeName = "[Badger].[LinkInstructionBatch]", Value = links });
                command.Parameters.AddWithValue("@ProviderName", page.ProviderName);
                command.Parameters.AddWithValue("@ProviderType", (byte)page.ProviderType);
                command.Parameters.AddWithValue("@ProviderInstanceName", page.ProviderInstanceName ?? string.Empty);
                // A null state is sent as DBNull so that the parameter is still present.
                command.Parameters.AddWithValue("@SyncState", (object)page.State ?? DBNull.Value);
                await connection.OpenAsync(cancellationToken);
                // No result is read; an error raised by the procedure surfaces as an exception
                // from this await.
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Each call gets a new context that is disposed before the result returns; exceptions are
        /// logged and rethrown unchanged, and stop is always logged.
        /// </summary>
        internal T Execute<T>(GenericObjectType objectType, GenericOperationType operationType, Func<SyncEngineContext, T> action, params object[] args)
        {
            try
            {
                Logger.GenericStart(EnvironmentId, objectType, operationType, args);
                using (var context = new SyncEngineContext(ConnectionString))
                {
                    return action(context);
                }
            }
            catch (Exception ex)
            {
                Logger.GenericFailed(EnvironmentId, objectType, operationType, ex);
                throw;
            }
            finally
            {
                Logger.GenericStop(EnvironmentId, objectType, operationType);
            }
        }

        /// <summary>
        /// Base query for instances with their provider and its type, shared by the readers and
        /// finders so that results stay readable after disposal.
        /// </summary>
        private static IQueryable<ProviderInstance> Instances(SyncEngineContext context)
        {
            return context.ProviderInstances.Include(i => i.Provider).ThenInclude(p => p.Type);
        }

        private static Provider FindProvider(SyncEngineContext context, string providerName)
        {
            // The ArgumentException carries the missing name as its message.
            return context.Providers.Include(p => p.Type).SingleOrDefault(p => p.Name == providerName)
                ?? throw new ArgumentException(providerName, nameof(providerName));
        }

        private static ProviderInstance FindInstance(SyncEngineContext context, string providerName, string providerInstanceName)
        {
            // Adds RuntimeConfigs to the base includes for the callers that edit settings.
            return Instances(context).Include(i => i.RuntimeConfigs).SingleOrDefault(i => i.Provider.Name == providerName && i.Name == providerInstanceName)
                ?? throw new ArgumentException(providerInstanceName, nameof(providerInstanceName));
        }

        /// <summary>
        /// Shared path for single-field instance updates: find, apply, save, and return the tracked
        /// instance.
        /// </summary>
        private IProviderInstance UpdateInstance(GenericOperationType operationType, Func<SyncEngineContext, ProviderInstance> find, Action<ProviderInstance> update, params object[] args)
        {
            return Execute(GenericObjectType.ProviderInstance, operationType, context =>
            {
                var instance = find(context);
                update(instance);
                context.SaveChanges();
                return instance;
            }, args);
        }

        private void DeleteRuntimeConfig(string providerName, string providerInstanceName, Func<ProviderInstanceRuntimeConfig, bool> match)
        {
            Execute(GenericObjectType.ProviderInstanceRuntimeConfig, GenericOperationType.DeleteForProviderInstanceId, context =>
            {
                var instance = FindInstance(context, providerName, providerInstanceName);
                // The match runs in memory over the loaded settings, and ToList copies the matches
                // before RemoveRange changes the collection.
                context.ProviderInstanceRuntimeConfigs.RemoveRange(instance.RuntimeConfigs.Where(match).ToList());
                return context.SaveChanges();
            }, providerName, providerInstanceName);
        }

        /// <summary>
        /// Takes an expression so the filter is translated to SQL along with the name filter; the
        /// newest runs come first.
        /// </summary>
        private IEnumerable<IRunHistoryEntry> ListRunHistory(GenericOperationType operationType, string providerName, string providerInstanceName, System.Linq.Expressions.Expression<Func<RunHistory, bool>> match)
        {
            return Execute(GenericObjectType.RunHistory, operationType, context =>
                context.RunHistoryEntries.Where(r => r.ProviderInstance.Provider.Name == providerName && r.ProviderInstance.Name == providerInstanceName).Where(match)
                    .OrderByDescending(r => r.SyncStart).ToList<IRunHistoryEntry>(), providerName, providerInstanceName);
        }

        /// <summary>
        /// Overwrites every field, so an update with null additionalInfo clears the stored text.
        /// </summary>
        private static void SetRunHistory(RunHistory entry, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount, string additionalInfo)
        {
            entry.RunStatus = runStatus;
            entry.SyncStart = syncStart;
            entry.SyncEnd = syncEnd;
            entry.IdentityCount = identityCount;
            entry.LinkCount = linkCount;
            entry.PropertyCount = propertyCount;
            entry.AdditionalInfo = additionalInfo;
        }

        #endregion
    }
}
