namespace SourceCode.Sync.Providers.SP;

using System;
using System.Threading;
using SourceCode.Sync.Providers.SP.Config;
using SourceCode.Sync.Interfaces;

/// <summary>
/// Represents the SPO connection context. Contains the URL used to connect to the SharePoint site, and the authentication token used to authenticate with the site.
/// </summary>
public sealed class ProviderContext : IProviderContext
{
    /// <summary>
    /// Overload for callers without a progress reporter; passes null for it.
    /// </summary>
    public ProviderContext(IServiceConfig serviceConfig, IAccessTokenService accessTokenService, OnStatusChanged onStatusChanged, string lastChangeTokenString, CancellationToken cancellationToken)
                            : this(serviceConfig, accessTokenService, onStatusChanged, null, lastChangeTokenString, cancellationToken)
    {
    }

    public ProviderContext(IServiceConfig serviceConfig, IAccessTokenService accessTokenService, OnStatusChanged onStatusChanged, ISyncProviderProgress? syncProviderProgress, string lastChangeTokenString, CancellationToken cancellationToken)
    {
        // Config and token service are required; the callback, progress and change token may be
        // null.
        ServiceConfig       = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
        AccessTokenService  = accessTokenService ?? throw new ArgumentNullException(nameof(accessTokenService));
        // Settable so the token can move forward as the change log is read.
        LastChangeTokenString = lastChangeTokenString;
        CancellationToken   = cancellationToken;
        OnStatusChanged     = onStatusChanged;
        SyncProviderProgress = syncProviderProgress;
    }                  

    #region "properties"    
    public IServiceConfig ServiceConfig { get; }
    public IAccessTokenService AccessTokenService { get; }
    public string?  LastChangeTokenString { get; set; }
    public OnStatusChanged OnStatusChanged { get; }

    public ISyncProviderProgress? SyncProviderProgress { get; }

    public CancellationToken CancellationToken { get; }
    #endregion
}
