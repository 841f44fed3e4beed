/*
 * Single async entry point that syncs one instance, given by provider and instance name, with a
 * skipDeleted flag and extra ISyncData.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncEngine
	{
		Task<ISyncResult> StartProviderSyncAsync(string providerName, string providerInstanceName, bool skipDeleted, ISyncData syncData, CancellationToken cancellationToken);
	}
}
