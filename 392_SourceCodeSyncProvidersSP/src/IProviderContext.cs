using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.SP.Config;
using System.Threading;

namespace SourceCode.Sync.Providers.SP
{
    /// <summary>
    /// Used to provide controlled access to the internals of the 
    /// SharePoint Online provider to the SPOProviderContext class.
    /// </summary>
    public interface IProviderContext
    {
        /// <summary>
        /// Gets the service configuration for the store service.
        /// </summary>
        /// <value>The service configuration.</value>
        IServiceConfig ServiceConfig { get; }

        /// <summary>
        /// Gets the service which is responsible for fetching an access token.
        /// </summary>
        /// <value>The access token service.</value>
        IAccessTokenService AccessTokenService { get; }

        /// <summary>
        /// Gets the last change token.
        /// </summary>
        /// <value>The last change token.</value>
        string LastChangeTokenString { get; }

        /// <summary>
        /// Gets the status changed delegate.
        /// </summary>
        /// <value>The status changed delegate.</value>
        OnStatusChanged OnStatusChanged { get; }

        /// <summary>
        /// Gets the sync provider progress.
        /// </summary>
        /// <value>The sync provider progress.</value>
        ISyncProviderProgress SyncProviderProgress { get; }

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        /// <value>The cancellation token.</value>
        CancellationToken CancellationToken { get; }
    }
}
