/*
 * Read-only view of a named provider instance: its sync state, sync interval in minutes, last sync
 * time and optional active server.
 */
using System;

namespace SourceCode.Sync.Interfaces
{
	public interface IProviderInstance
	{
		int Id { get; }

		int ProviderId { get; }

		IProvider Provider { get; }

		string SyncState { get; }

		string Name { get; }

		bool Enabled { get; }

		int? ActiveServerId { get; }

		int SyncIntervalMinutes { get; }

		DateTimeOffset? LastSyncDateOffset { get; }
	}
}
