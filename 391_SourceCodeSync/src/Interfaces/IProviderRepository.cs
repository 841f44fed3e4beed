/*
 * Async storage contract that takes SyncRepositoryPage batches, handles sync state pages through a
 * separate call, and removes by provider and instance name.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Interfaces
{
	public interface IProviderRepository
	{
		Task ProcessAsync(SyncRepositoryPage page, CancellationToken cancellationToken);

		Task RemoveAsync(string providerName, string providerInstanceName, CancellationToken cancellationToken);

		Task ProcessSyncStateAsync(SyncRepositoryPage page, CancellationToken cancellationToken);
	}
}
