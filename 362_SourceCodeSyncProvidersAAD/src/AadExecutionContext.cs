using System;
using System.Threading;
using SourceCode.Sync.Providers.AAD.Config;
using SourceCode.Sync.Providers.AAD.Net;

namespace SourceCode.Sync.Providers.AAD
{
    /// <summary>
    /// Instances come only through the two public constructors, which both fix
    /// ReturnOnlyChangedProperties to true and DeltaLinkOnlyOperation to false.
    /// </summary>
    internal sealed class AadExecutionContext
    {
        public AadClientConfig ClientConfig { get; }

        public AadServiceConfig ServiceConfig { get; }

        public AadRequestConfig RequestConfig { get; }

        public bool ReturnOnlyChangedProperties { get; }

        public bool DeltaLinkOnlyOperation { get; }

        /// <summary>
        /// Null unless a non-blank delta link was passed; it has a public setter, so its value may
        /// change after construction.
        /// </summary>
        public Uri SyncQueryUri { get; set; }

        public Uri BaseAddress { get; }

        public OnNextPageAsync OnUpdateStatusAsync { get; }

        public OnNextPageAsync OnCompleteAsync { get; }

        public OnNextPageAsync OnSetWatermarkAsync { get; }

        public OnNextPageAsync OnCancelAsync { get; }

        public IAadHttpClient AadHttpClient { get; set; }

        public CancellationToken CancellationToken { get; }

        /// <summary>
        /// Only clientConfig and serviceConfig are null-checked; the request config, callbacks and
        /// HTTP client are stored as given.
        /// </summary>
        private AadExecutionContext(AadClientConfig clientConfig, AadServiceConfig serviceConfig, AadRequestConfig requestConfig, string deltaLink, bool returnOnlyChangedProperties, bool deltaLinkOnlyCall, OnNextPageAsync onUpdateStatusAsync, OnNextPageAsync onCompleteAsync, OnNextPageAsync onSetWatermarkAsync, OnNextPageAsync onCancelAsync, IAadHttpClient aadHttpClient, CancellationToken cancellationToken)
        {
            if (clientConfig == null)
            {
                throw new ArgumentNullException(nameof(clientConfig));
            }

            // The FQDN is placed between slashes in the base path, so a leading or trailing slash
            // would produce an empty segment. These index checks need a non-empty Fqdn, since an
            // empty one fails on the index before either message is reached.
            if (clientConfig.Fqdn[0] == '/')
            {
                throw new ArgumentException("Value cannot start with '/'", nameof(AadClientConfig.Fqdn));
            }

            if (clientConfig.Fqdn[clientConfig.Fqdn.Length - 1] == '/')
            {
                throw new ArgumentException("Value cannot end with '/'", nameof(AadClientConfig.Fqdn));
            }

            RequestConfig = requestConfig;
            ClientConfig = clientConfig;
            // Checked here, before the UriBuilder below reads serviceConfig.AadServiceHost.
            ServiceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
            CancellationToken = cancellationToken;
            ReturnOnlyChangedProperties = returnOnlyChangedProperties;
            DeltaLinkOnlyOperation = deltaLinkOnlyCall;
            AadHttpClient = aadHttpClient;

            var baseUriBuilder = new UriBuilder("https", serviceConfig.AadServiceHost)
            {
                Path = clientConfig.Fqdn + "/",
            };

            BaseAddress = baseUriBuilder.Uri;

            if (!string.IsNullOrWhiteSpace(deltaLink))
            {
                // For example, a delta link abc yields the relative URI
                // directoryObjects?deltaLink=abc.
                SyncQueryUri = new Uri("directoryObjects?deltaLink=" + deltaLink, UriKind.Relative);
            }

            OnUpdateStatusAsync = onUpdateStatusAsync;
            OnCompleteAsync = onCompleteAsync;
            OnSetWatermarkAsync = onSetWatermarkAsync;
            OnCancelAsync = onCancelAsync;
        }

        public AadExecutionContext(AadClientConfig clientConfig, AadServiceConfig serviceConfig, AadRequestConfig requestConfig, string deltaLink, OnNextPageAsync onUpdateStatusAsync, OnNextPageAsync onCompleteAsync, OnNextPageAsync onSetWatermarkAsync, OnNextPageAsync onCancelSyncAsync, IAadHttpClient aadHttpClient, CancellationToken cancellationToken)
            : this(clientConfig, serviceConfig, requestConfig, deltaLink, returnOnlyChangedProperties: true, deltaLinkOnlyCall: false, onUpdateStatusAsync: onUpdateStatusAsync, onCompleteAsync: onCompleteAsync, onSetWatermarkAsync: onSetWatermarkAsync, onCancelAsync: onCancelSyncAsync, aadHttpClient: aadHttpClient, cancellationToken: cancellationToken)
        {
        }

        /// <summary>
        /// Passes null for all four callbacks, so every callback property of a context built this
        /// way is null.
        /// </summary>
        public AadExecutionContext(AadClientConfig clientConfig, AadServiceConfig serviceConfig, AadRequestConfig requestConfig, string deltaLink, IAadHttpClient aadHttpClient, CancellationToken cancellationToken)
            : this(clientConfig, serviceConfig, requestConfig, deltaLink, onUpdateStatusAsync: default(OnNextPageAsync), onCompleteAsync: default(OnNextPageAsync), onSetWatermarkAsync: default(OnNextPageAsync), onCancelSyncAsync: default(OnNextPageAsync), aadHttpClient: aadHttpClient, cancellationToken: cancellationToken)
        {
        }
    }
}
