using System;
using System.Threading;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// One requested run of a provider instance, queued by the local sync client. Its key names the
    /// instance, so a second request for an instance that is queued or running is refused; Cancel
    /// stops it through its own token, which also follows the caller's.
    /// </summary>
    internal sealed class SyncJob : IDisposable
    {
        private readonly CancellationTokenSource _cancellation;

        public SyncJob(string providerName, string providerInstanceName, bool skipDeleted, ISyncData syncData, CancellationToken cancellationToken)
        {
            ProviderName = providerName;
            ProviderInstanceName = providerInstanceName;
            SkipDeleted = skipDeleted;
            Syncdata = syncData;
            _cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            CancellationToken = _cancellation.Token;
            Key = providerName + "\\" + providerInstanceName;
        }

        public string Key { get; }

        public string ProviderName { get; }

        public string ProviderInstanceName { get; }

        public bool SkipDeleted { get; }

        public ISyncData Syncdata { get; }

        public CancellationToken CancellationToken { get; }

        public void Cancel()
        {
            _cancellation.Cancel();
        }

        public void Dispose()
        {
            _cancellation.Dispose();
        }
    }
}
