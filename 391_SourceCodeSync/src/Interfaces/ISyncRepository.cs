/*
 * Full store contract that extends the provider and scheduler repositories with operations for
 * providers, instances, runtime config, run history, provider types and engine status. Most calls
 * address an instance by provider name plus instance name. Setting the active server, stamping the
 * last sync, and updating or reading a single history entry go by numeric id instead. Locking ties
 * an instance to a server id, and ClearProviderInstanceActiveServerId works by server id rather
 * than by instance.
 */
using System;
using System.Collections.Generic;
using SourceCode.Sync.Enums;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncRepository : IProviderRepository, ISchedulerRepository
	{
		/// <summary>
		/// The type is given by name, the same key GetProviderType(string) takes.
		/// </summary>
		IProvider AddProvider(string providerTypeName, string providerName, bool enabled);

		IProvider UpdateProviderStatus(string providerName, bool enabled);

		IProvider GetProvider(string providerName);

		IEnumerable<IProvider> ListProviders();

		void DeleteProvider(string providerName);

		/// <summary>
		/// SyncConstants defines maxima of 50 characters for provider names and 128 for instance
		/// names.
		/// </summary>
		IProviderInstance AddProviderInstance(string providerName, string providerInstanceName, bool enabled);

		/// <summary>
		/// The server id is nullable, so an instance can be given an active server or left without
		/// one.
		/// </summary>
		IProviderInstance UpdateProviderInstanceActiveServerId(int id, int? activeServerId);

		IProviderInstance UpdateProviderInstanceStatus(string providerName, string providerInstanceName, bool enabled);

		IProviderInstance GetProviderInstance(string providerName, string providerInstanceName);

		IEnumerable<IProviderInstance> ListProviderInstances();

		void DeleteProviderInstance(string providerName, string providerInstanceName);

		/// <summary>
		/// Works across instances by server id, not through one instance's names.
		/// </summary>
		void ClearProviderInstanceActiveServerId(int serverId);

		/// <summary>
		/// Lock attempt that returns success as a bool with the instance as an out value; this
		/// overload also takes a list of offline server ids.
		/// </summary>
		bool TryLockProviderInstance(string providerName, string providerInstanceName, int serverId, IEnumerable<int> offlineServerIds, out IProviderInstance providerInstance);

		/// <summary>
		/// Same attempt without an offline server list.
		/// </summary>
		bool TryLockProviderInstance(string providerName, string providerInstanceName, int serverId, out IProviderInstance providerInstance);

		/// <summary>
		/// ResourceLogType marks the entry as request, response or error; durationTime is a plain
		/// int whose unit this signature does not fix.
		/// </summary>
		void AddResourceOperationLog(Guid correlationId, int providerInstanceId, ResourceLogType logType, string url, string data, string user, DateTimeOffset timestamp, string operationName, int durationTime);

		void ResetProviderInstanceSyncState(string providerName, string providerInstanceName);

		IEnumerable<IProviderObject> GetProviderTypeObjects(string typeName);

		/// <summary>
		/// Sets one key and returns that one entry; the plural Set below takes a whole dictionary
		/// and returns several entries.
		/// </summary>
		IProviderInstanceRuntimeConfigEntry SetProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey, string configValue);

		void DeleteProviderInstanceRuntimeConfigEntry(string providerName, string providerInstanceName, string configKey);

		IEnumerable<IProviderInstanceRuntimeConfigEntry> SetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName, IDictionary<string, string> configSet);

		IEnumerable<IProviderInstanceRuntimeConfigEntry> GetProviderInstanceRuntimeConfigEntries(string providerName, string providerInstanceName);

		/// <summary>
		/// Deletes the whole set for an instance, while DeleteProviderInstanceRuntimeConfigEntry
		/// removes one key.
		/// </summary>
		void DeleteProviderInstanceRuntimeConfigSet(string providerName, string providerInstanceName);

		/// <summary>
		/// Counts here are plain ints in the order identity, link, property, though
		/// IRunHistoryEntry exposes them as nullable; only syncEnd may be null.
		/// </summary>
		IRunHistoryEntry AddRunHistoryEntry(int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount);

		/// <summary>
		/// Same fields plus an additionalInfo string.
		/// </summary>
		IRunHistoryEntry AddRunHistoryEntry(int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount, string additionalInfo);

		/// <summary>
		/// An update takes the entry's long id plus every field again, not a partial change.
		/// </summary>
		IRunHistoryEntry UpdateRunHistoryEntry(long id, int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount);

		IRunHistoryEntry UpdateRunHistoryEntry(long id, int providerInstanceId, RunStatus runStatus, DateTimeOffset syncStart, DateTimeOffset? syncEnd, int identityCount, int linkCount, int propertyCount, string additionalInfo);

		void DeleteRunHistoryEntry(long id);

		IRunHistoryEntry GetRunHistoryEntry(long id);

		/// <summary>
		/// Three history queries by instance names: all entries, entries within a start and end
		/// range, and entries with one RunStatus.
		/// </summary>
		IEnumerable<IRunHistoryEntry> GetRunHistoryEntries(string providerName, string providerInstanceName);

		IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByDateRange(string providerName, string providerInstanceName, DateTimeOffset syncStart, DateTimeOffset syncEnd);

		IEnumerable<IRunHistoryEntry> GetRunHistoryEntriesByStatus(string providerName, string providerInstanceName, RunStatus runStatus);

		IProviderType GetProviderType(string typeName);

		IEnumerable<IProviderType> ListProviderTypes();

		/// <summary>
		/// Takes no provider or instance, so the returned config values do not vary by instance.
		/// </summary>
		ISyncProviderConfig GetProviderConfig();

		/// <summary>
		/// Returns ISyncEngineStatus rows, each carrying a host name.
		/// </summary>
		IEnumerable<ISyncEngineStatus> ListSyncEngineStatus();
	}
}
