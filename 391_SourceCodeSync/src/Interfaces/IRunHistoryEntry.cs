/*
 * Read-only record of one sync run for an instance: status, start time, optional end time,
 * optional identity, link and property counts, and extra text.
 */
using System;
using SourceCode.Sync.Enums;

namespace SourceCode.Sync.Interfaces
{
	public interface IRunHistoryEntry
	{
		long Id { get; }

		int ProviderInstanceId { get; }

		RunStatus RunStatus { get; }

		DateTimeOffset SyncStart { get; }

		DateTimeOffset? SyncEnd { get; }

		int? IdentityCount { get; }

		int? LinkCount { get; }

		int? PropertyCount { get; }

		string AdditionalInfo { get; }
	}
}
