/*
 * Service-level contract that repeats many ISyncRepository operations by name and adds operations
 * to start a sync, set a schedule and process a resource. Instance, run history and config calls
 * are addressed by provider and instance names, and schedules are given as a TimeSpan rather than
 * as minutes.
 */
using System;
using System.Collections.Generic;
using SourceCode.Sync.Enums;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncService
	{
		IEnumerable<IProviderType> ListProviderTypes();

		IEnumerable<IProvider> ListProviders();

		IProvider AddProvider(string providerTypeName, string providerName, bool enabled);

		IProvider UpdateProviderStatus(string providerName, bool enabled);

		IProvider GetProvider(string providerName);

		void DeleteProvider(string providerName);

		/// <summary>
		/// Takes enabled as a nullable bool, while ISyncRepository.AddProviderInstance requires a
		/// plain bool; here the instance name parameter is called name.
		/// </summary>
		IProviderInstance AddProviderInstance(string providerName, string name, bool? enabled);

		IProviderInstance GetProviderInstance(string providerName, string providerInstanceName);

		IProviderInstance UpdateProviderInstanceStatus(string providerName, string providerInstanceName, bool enabled);

		void DeleteProviderInstance(string providerName, string providerInstanceName);

		IEnumerable<IProviderInstance> ListProviderInstances();

		/// <summary>
		/// History for one instance, with the same name pair as
		/// ISyncRepository.GetRunHistoryEntries.
		/// </summary>
		IEnumerable<IRunHistoryEntry> GetProviderInstanceRunHistory(string providerName, string providerInstanceName);

		IProviderInstanceRuntimeConfigEntry SetProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey, string configValue);

		void DeleteProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey);

		IProviderType GetProviderType(string typeName);

		IEnumerable<IProviderObject> GetProviderTypeObjects(string typeName);

		IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByDateRange(string providerName, string providerInstanceName, DateTimeOffset syncStart, DateTimeOffset syncEnd);

		IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByStatus(string providerName, string providerInstanceName, RunStatus runStatus);

		IEnumerable<IProviderInstanceRuntimeConfigEntry> SetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName, IDictionary<string, string> configSet);

		IEnumerable<IProviderInstanceRuntimeConfigEntry> GetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName);

		void DeleteProviderInstanceRuntimeConfigSet(string providerName, string providerInstanceName);

		/// <summary>
		/// Returns nothing, unlike ISyncEngine.StartProviderSyncAsync, which is async and yields an
		/// ISyncResult.
		/// </summary>
		void StartSync(string providerName, string providerInstanceName, bool skipDeleted);

		void ResetProviderInstanceSyncState(string providerName, string providerInstanceName);

		/// <summary>
		/// Takes the instance id as a string, unlike the int ids used elsewhere, and returns a
		/// string; the resource method and type come from the Abstractions enums.
		/// </summary>
		string StartProcessOperation(string providerInstanceID, string resourceId, SourceCode.Sync.Abstractions.Enums.ResourceMethod resourceMethod, SourceCode.Sync.Abstractions.Enums.ResourceType resourceType, string resourceContent);

		/// <summary>
		/// The TimeSpan differs from the int syncIntervalMinutes of ISchedulerRepository and
		/// IProviderInstance; for example, 1 hour 30 minutes equals 90 such minutes.
		/// </summary>
		void SetProviderSchedule(string providerName, string providerInstanceName, TimeSpan period);

		TimeSpan GetProviderSchedule(string providerName, string providerInstanceName);

		/// <summary>
		/// Same parameters as ISyncRepository.AddResourceOperationLog.
		/// </summary>
		void AddResourceOperationLog(Guid correlationId, int providerInstanceId, ResourceLogType logType, string url, string data, string user, DateTimeOffset timestamp, string operationName, int durationTime);

		IEnumerable<ISyncEngineStatus> ListSyncEngineStatus();
	}
}
