/*
 * Generic provider contract: runs one sync with a context and returns its typed result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Interfaces
{
	public interface ISyncProvider<T>
		where T : ISyncResult
	{
		Task<T> SyncAsync(ISyncContext context, CancellationToken token);
	}
}
