/*
 * Run-time surface handed to a provider. It names the provider and instance and exposes the
 * repository along with page and batch sizes. It accepts instructions through WriteAsync and
 * FlushAsync, and it holds a sync state string that SetState sets and FlushSyncStateAsync flushes
 * separately.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Enums;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncController
	{
		string ProviderName { get; }

		ProviderType ProviderType { get; }

		IReadOnlyDictionary<string, IEnumerable<string>> ProviderObjects { get; }

		IProviderRepository ProviderRepository { get; }

		string ProviderInstanceName { get; }

		int PageSize { get; }

		int BatchSize { get; }

		Task FlushAsync(CancellationToken cancellationToken);

		Task WriteAsync(ISyncInstruction instruction, CancellationToken token);

		Task FlushSyncStateAsync(CancellationToken token);

		void SetState(string state);

		void AddSyncData(ISyncData syncData);

		List<ISyncData> SyncData { get; }

		string SyncState { get; }
	}
}
