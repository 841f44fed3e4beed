/*
 * Starts a provider sync asynchronously, identified by provider name and instance, with
 * cancellation support; implementations are disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Runtime.Interfaces
{
    public interface ISyncClient : IDisposable
    {
        Task StartSyncAsync(string providerName, string providerInstanceName, bool skipDeleted, CancellationToken cancellationToken);
    }
}
