/*
 * Serves the sync service calls by passing most of them straight to the sync repository, and the
 * run and resource-operation calls to a SyncLocalClient. Init must run before any service method.
 * It creates the repositories from the configured connection string unless the internal
 * constructor supplied them, then builds the local client over both. Unload releases that client.
 * Schedules are stored as whole minutes and turned back into a TimeSpan when read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Sync.Abstractions.Enums;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Repositories;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// The sync service the host server hosts: the providers, their instances, settings, schedules
    /// and run history as the sync store holds them, and the runs, which the local sync client
    /// starts. The store is the SyncEngine schema of the host server database.
    /// </summary>
    [ServiceInterfaceType(typeof(ISyncService))]
    public class SyncService : IHostableService, ISyncService
    {
        /// <summary>
        /// Evaluated once, to the full name of this type.
        /// </summary>
        internal static readonly string LoggerMessageSource = typeof(SyncService).FullName;
        /// <summary>
        /// Name of the connectionStrings entry that Init reads. If the entry is missing, Init
        /// passes a null connection string on to both repositories.
        /// </summary>
        internal const string DBConnectionName = "HostServerDB";

        /// <summary>
        /// Set by the internal constructor or by Init. The repository-backed methods dereference
        /// it, so calling one before Init after the public constructor throws
        /// NullReferenceException.
        /// </summary>
        private ISyncRepository _syncRepository;
        /// <summary>
        /// May stay null when the internal constructor is given none. It is only handed on to the
        /// local client.
        /// </summary>
        private IScimRepository _scimRepository;
        /// <summary>
        /// Created by Init and set back to null by Unload, so run calls made after Unload throw
        /// NullReferenceException.
        /// </summary>
        private SyncLocalClient _syncClient;

        /// <summary>
        /// Leaves every field null until Init runs.
        /// </summary>
        public SyncService()
        {
        }

        /// <summary>
        /// Lets the stores be supplied up front so Init does not create them from configuration.
        /// </summary>
        internal SyncService(ISyncRepository syncRepository, IScimRepository scimRepository)
        {
            _syncRepository = syncRepository ?? throw new ArgumentNullException(nameof(syncRepository));
            _scimRepository = scimRepository;
        }

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // Checked before anything else, because both repository creation and the local client
            // use serviceMarshalling.
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException(nameof(serviceMarshalling));
            }

            // A repository supplied by the internal constructor survives Init. So does the
            // _scimRepository given with it, even if that one is null.
            if (_syncRepository == null)
            {
                string connectionString = ConfigurationManager.ConnectionStrings[DBConnectionName]?.ConnectionString;
                // The sync repository is scoped by the Guid of the environment in the
                // load-balanced server manager context.
                _syncRepository = new SyncRepository(serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid, connectionString);
                _scimRepository = new ScimRepository(connectionString);
            }

            // Built on every Init call, after the repositories exist, since the client takes both.
            _syncClient = new SyncLocalClient(serviceMarshalling, _syncRepository, _scimRepository);
        }

        public void Unload()
        {
            // Unload runs before Dispose. The null checks let this method run without a prior
            // Init, or twice in a row.
            _syncClient?.Unload();
            _syncClient?.Dispose();
            _syncClient = null;
        }

        [ExcludeFromCodeCoverage]
        public void SetSessionManager(ISessionManager SessionManager)
        {
            // Do nothing, this hostable service does not use any user session related features
        }

        [ExcludeFromCodeCoverage]
        public event ServiceEvent serviceEvent
        {
            add { /* Do nothing, this hostable service does not use events */ }
            remove { /* Do nothing, this hostable service does not use events */ }
        }

        /// <summary>
        /// From here on, most members are direct pass-throughs. Whatever the repository does on
        /// null names, missing records or duplicates is what callers see.
        /// </summary>
        public IEnumerable<IProviderType> ListProviderTypes() => _syncRepository.ListProviderTypes();

        public IEnumerable<IProvider> ListProviders() => _syncRepository.ListProviders();

        public IProvider AddProvider(string providerTypeName, string providerName, bool enabled) => _syncRepository.AddProvider(providerTypeName, providerName, enabled);

        public IProvider UpdateProviderStatus(string providerName, bool enabled) => _syncRepository.UpdateProviderStatus(providerName, enabled);

        public IProvider GetProvider(string providerName) => _syncRepository.GetProvider(providerName);

        public void DeleteProvider(string providerName) => _syncRepository.DeleteProvider(providerName);

        /// <summary>
        /// A new instance is enabled unless told otherwise.
        /// </summary>
        public IProviderInstance AddProviderInstance(string providerName, string name, bool? enabled) => _syncRepository.AddProviderInstance(providerName, name, enabled ?? true);

        public IProviderInstance GetProviderInstance(string providerName, string providerInstanceName) => _syncRepository.GetProviderInstance(providerName, providerInstanceName);

        public IProviderInstance UpdateProviderInstanceStatus(string providerName, string providerInstanceName, bool enabled) => _syncRepository.UpdateProviderInstanceStatus(providerName, providerInstanceName, enabled);

        public void DeleteProviderInstance(string providerName, string providerInstanceName) => _syncRepository.DeleteProviderInstance(providerName, providerInstanceName);

        public IEnumerable<IProviderInstance> ListProviderInstances() => _syncRepository.ListProviderInstances();

        /// <summary>
        /// Unlike the two filtered calls below, this passes no date range or status to the
        /// repository.
        /// </summary>
        public IEnumerable<IRunHistoryEntry> GetProviderInstanceRunHistory(string providerName, string providerInstanceName) => _syncRepository.GetRunHistoryEntries(providerName, providerInstanceName);

        public IProviderInstanceRuntimeConfigEntry SetProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey, string configValue) => _syncRepository.SetProviderInstanceRuntimeConfigEntry(providerName, providerInstanceName, configKey, configValue);

        public void DeleteProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey) => _syncRepository.DeleteProviderInstanceRuntimeConfigEntry(providerName, providerInstanceName, configKey);

        public IProviderType GetProviderType(string typeName) => _syncRepository.GetProviderType(typeName);

        public IEnumerable<IProviderObject> GetProviderTypeObjects(string typeName) => _syncRepository.GetProviderTypeObjects(typeName);

        public IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByDateRange(string providerName, string providerInstanceName, DateTimeOffset syncStart, DateTimeOffset syncEnd) => _syncRepository.GetRunHistoryEntriesByDateRange(providerName, providerInstanceName, syncStart, syncEnd);

        public IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByStatus(string providerName, string providerInstanceName, RunStatus runStatus) => _syncRepository.GetRunHistoryEntriesByStatus(providerName, providerInstanceName, runStatus);

        public IEnumerable<IProviderInstanceRuntimeConfigEntry> SetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName, IDictionary<string, string> configSet) => _syncRepository.SetProviderInstanceRuntimeConfigEntries(providerName, providerInstanceName, configSet);

        public IEnumerable<IProviderInstanceRuntimeConfigEntry> GetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName) => _syncRepository.GetProviderInstanceRuntimeConfigEntries(providerName, providerInstanceName);

        public void DeleteProviderInstanceRuntimeConfigSet(string providerName, string providerInstanceName) => _syncRepository.DeleteProviderInstanceRuntimeConfigSet(providerName, providerInstanceName);

        /// <summary>
        /// Queues the run and returns; it runs on the local sync client's queue.
        /// </summary>
        public void StartSync(string providerName, string providerInstanceName, bool skipDeleted)
        {
            // Blocks the calling thread until the client's task completes.
            // GetAwaiter().GetResult() rethrows the task's own exception rather than an
            // AggregateException, and CancellationToken.None means the wait cannot be cancelled.
            _syncClient.StartSyncAsync(providerName, providerInstanceName, skipDeleted, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void ResetProviderInstanceSyncState(string providerName, string providerInstanceName) => _syncRepository.ResetProviderInstanceSyncState(providerName, providerInstanceName);

        public string StartProcessOperation(string providerInstanceID, string resourceId, ResourceMethod resourceMethod, ResourceType resourceType, string resourceContent)
        {
            // Uses the same blocking wait as StartSync, but returns the string the client's task
            // produces. The instance ID arrives here as a string, unlike the int taken by
            // AddResourceOperationLog.
            return _syncClient.StartProcessOperationAsync(providerInstanceID, resourceId, resourceMethod, resourceType, resourceContent, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The store keeps whole minutes, so a part of a minute is dropped.
        /// </summary>
        public void SetProviderSchedule(string providerName, string providerInstanceName, TimeSpan period)
        {
            // TotalMinutes is a double, and the cast truncates toward zero. For example, 90
            // seconds gives 1.5 and is stored as 1, while 59 seconds is stored as 0.
            _syncRepository.UpdateProviderInstanceSchedule(providerName, providerInstanceName, (int)period.TotalMinutes);
        }

        public TimeSpan GetProviderSchedule(string providerName, string providerInstanceName)
        {
            // A missing instance raises InvalidOperationException, with the instance name
            // formatted into the resource message, rather than returning a zero period.
            var providerInstance = _syncRepository.GetProviderInstance(providerName, providerInstanceName)
                ?? throw new InvalidOperationException(string.Format(Properties.Resources.error_ProviderInstanceNotFound, providerInstanceName));
            // Reads back whole minutes, so a schedule set with 90 seconds comes back as 1 minute.
            return TimeSpan.FromMinutes(providerInstance.SyncIntervalMinutes);
        }

        /// <summary>
        /// Passes every value through unchanged. The timestamp is whatever the caller gives and is
        /// not set here.
        /// </summary>
        public void AddResourceOperationLog(Guid correlationId, int providerInstanceId, ResourceLogType logType, string url, string data, string user, DateTimeOffset timestamp, string operationName, int durationTime)
            => _syncRepository.AddResourceOperationLog(correlationId, providerInstanceId, logType, url, data, user, timestamp, operationName, durationTime);

        public IEnumerable<ISyncEngineStatus> ListSyncEngineStatus() => _syncRepository.ListSyncEngineStatus();
    }
}
