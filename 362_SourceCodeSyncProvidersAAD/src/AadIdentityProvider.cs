/*
 * Entry point of the AAD sync provider: SyncAsync builds an AadSyncClient through CreateAadClient
 * and runs its differential query. CreateAadClient turns the string-keyed configuration into
 * client, service and request configs. It falls back to AadConstants defaults for the optional
 * Graph host, API version and resource id. It then creates the HTTP client and an
 * AadExecutionContext carrying the callbacks given to this provider. The two static helpers map
 * the controller's requested User and Group properties to AAD property names, which feed both the
 * request config and the instruction builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.AAD.Builder;
using SourceCode.Sync.Providers.AAD.Clay;
using SourceCode.Sync.Providers.AAD.Config;
using SourceCode.Sync.Providers.AAD.Elephant;
using SourceCode.Sync.Providers.AAD.Net;

namespace SourceCode.Sync.Providers.AAD
{
    /// <summary>
    /// The callbacks are fixed per provider instance and handed to every execution context this
    /// instance creates.
    /// </summary>
    public sealed class AadIdentityProvider : ISyncProvider<IdentityProviderSyncResult>
    {
        private readonly OnNextPageAsync _onUpdateStatusAsync;
        private readonly OnNextPageAsync _onCompleteAsync;
        private readonly OnNextPageAsync _onSetWatermarkAsync;
        private readonly OnNextPageAsync _onCancelSyncAsync;

        /// <summary>
        /// Leaves all four callbacks null; CreateInstance uses this constructor.
        /// </summary>
        public AadIdentityProvider()
            : this(default(OnNextPageAsync), default(OnNextPageAsync), default(OnNextPageAsync), default(OnNextPageAsync))
        {
        }

        public AadIdentityProvider(OnNextPageAsync onUpdateStatusAsync, OnNextPageAsync onCompleteAsync, OnNextPageAsync onSetWatermarkAsync, OnNextPageAsync onCancelSyncAsync)
        {
            _onUpdateStatusAsync = onUpdateStatusAsync;
            _onCompleteAsync = onCompleteAsync;
            _onSetWatermarkAsync = onSetWatermarkAsync;
            _onCancelSyncAsync = onCancelSyncAsync;
        }

        public static AadIdentityProvider CreateInstance() => new AadIdentityProvider();

        public async Task<IdentityProviderSyncResult> SyncAsync(ISyncContext syncContext, CancellationToken cancellationToken)
        {
            // create provider logger if present
            AadSyncProviderLogger syncProviderLogger = null;
            // Logging is optional: a missing or null ISyncProviderLogger leaves the client logger
            // null, and an existing one is wrapped in the AAD adapter.
            if (syncContext.Dependencies.TryGet<ISyncProviderLogger>(out var logger) && logger != null)
            {
                var innerLogger = logger;
                syncProviderLogger = new AadSyncProviderLogger(innerLogger);
            }

            // Validation failures in CreateAadClient are thrown inside this async method, so they
            // reach the caller as a faulted task.
            return await CreateAadClient(syncContext, cancellationToken, syncProviderLogger).ExecuteDifferentialQueryAsync();
        }

        internal AadSyncClient CreateAadClient(ISyncContext syncContext, CancellationToken cancellationToken, IAadClientLogger aadProviderLogger = default(IAadClientLogger))
        {
            if (syncContext == null)
            {
                throw new ArgumentNullException(nameof(syncContext));
            }

            if (syncContext.Configuration == null)
            {
                throw new ArgumentNullException(nameof(syncContext.Configuration));
            }

            // Only the key's presence is checked; the value is cast to string below, so a
            // non-string value throws InvalidCastException and a null value is passed on to
            // AadClientConfig.
            if (!syncContext.Configuration.ContainsKey("aad.tenantDomain"))
            {
                throw new ArgumentException("Missing Tenant Domain", nameof(syncContext.Configuration));
            }

            var configuration = syncContext.Configuration;

            string tenantDomain = (string)configuration["aad.tenantDomain"];

            object objOAuthResourceId;
            if (!configuration.TryGetValue("aad.oAuthResourceId", out objOAuthResourceId))
            {
                throw new ArgumentException("OAuth Resource ID not found.");
            }

            Guid oauthResourceId = Guid.Empty;
            // The resource id is required and must parse as a Guid; for example, a blank value or
            // not-a-guid both raise "OAuth Resource ID not valid.", and a non-string value fails
            // on the cast instead.
            if (string.IsNullOrWhiteSpace((string)objOAuthResourceId) || !Guid.TryParse((string)objOAuthResourceId, out oauthResourceId))
            {
                throw new ArgumentException("OAuth Resource ID not valid.");
            }

            object objAudience;
            // The audience is optional: when the key is missing, TryGetValue leaves objAudience
            // null, so oAuthResourceAudience is null.
            configuration.TryGetValue("aad.oAuthResourceAudience", out objAudience);
            string oAuthResourceAudience = (string)objAudience;

            var clientConfig = new AadClientConfig(tenantDomain, oauthResourceId, oAuthResourceAudience);

            // graph service host is optional
            string graphServiceHost = AadConstants.Graph.ServiceHost.Value;
            // A key that is present with a null value keeps the default, the same as a missing
            // key; objAudience is reused for each optional lookup, so each branch reads only its
            // own lookup.
            if (configuration.TryGetValue(AadConstants.Graph.ServiceHost.Key, out objAudience) && objAudience != null)
            {
                graphServiceHost = (string)objAudience;
            }

            // graph API version is optional
            string graphAPIVersion = AadConstants.Graph.ApiVersion.Value;
            if (configuration.TryGetValue(AadConstants.Graph.ApiVersion.Key, out objAudience) && objAudience != null)
            {
                graphAPIVersion = (string)objAudience;
            }

            // graph resource id is optional
            string graphResourceId = AadConstants.Graph.ResourceId.Value;
            if (configuration.TryGetValue(AadConstants.Graph.ResourceId.Key, out objAudience) && objAudience != null)
            {
                graphResourceId = (string)objAudience;
            }

            var serviceConfig = new AadServiceConfig(graphServiceHost, graphAPIVersion, graphResourceId);

            var baseUriBuilder = new UriBuilder("https", serviceConfig.AadServiceHost)
            {
                Path = clientConfig.Fqdn + "/",
            };
            var decisionMaker = new AadRetryDecision(10);

            // setup requested properties
            var requestedUserProperties = MapedAADUserProperties(syncContext.Controller.ProviderObjects);
            var requestedGroupProperties = MapedAADGroupProperties(syncContext.Controller.ProviderObjects);
            // Each object type maps to its AAD property map; the instruction builder receives the
            // full maps, while AadRequestConfig receives only their keys.
            var requestedProperties = new Dictionary<string, Dictionary<string, HashSet<string>>>()
            {
                { "User", requestedUserProperties },
                { "Group", requestedGroupProperties },
            };

            // A type absent from ProviderObjects contributes an empty key set, so no properties of
            // that type are requested.
            var aadClientConfig = new AadRequestConfig(requestedUserProperties.Keys, requestedGroupProperties.Keys);
            var atomizer = new StringAtomizer();

            // JSON response logging starts enabled here and can be turned off by
            // aad.logJsonResponse below; the timeout keeps the client's default unless
            // aad.httpClientTimeoutInMinutes is set.
            var client = new AadHttpClient(syncContext.EnvironmentId, baseUriBuilder.Uri, decisionMaker, InstructionSetBuilder.Create(requestedProperties), atomizer, defaultWatermark: false, logResponseJson: true);

            // set timeout if specified
            if (configuration.TryGetValue("aad.httpClientTimeoutInMinutes", out objAudience) && objAudience != null && objAudience is int)
            {
                // Applied only for a boxed int; for example, 5 gives five minutes, while a string
                // "5" or a long value is ignored.
                client.Timeout = TimeSpan.FromMinutes((int)objAudience);
            }

            // set log output if specified
            if (configuration.TryGetValue("aad.logJsonResponse", out objAudience) && objAudience != null)
            {
                // A bool is taken directly; any other value is parsed from its ToString text, so
                // "False" turns logging off, while text that is neither true nor false leaves it
                // on.
                if (objAudience is bool)
                {
                    client.LogResponseJson = (bool)objAudience;
                }
                else
                {
                    // try parse convert if possible
                    if (bool.TryParse(objAudience.ToString(), out var result))
                    {
                        client.LogResponseJson = result;
                    }
                }
            }

            // SyncState is passed as the delta link, so a blank state means the context gets no
            // SyncQueryUri.
            var executionContext = new AadExecutionContext(clientConfig, serviceConfig, aadClientConfig, syncContext.Controller.SyncState, _onUpdateStatusAsync, _onCompleteAsync, _onSetWatermarkAsync, _onCancelSyncAsync, client, cancellationToken);
            // aadProviderLogger may be null here when SyncAsync found no logger.
            return new AadSyncClient(executionContext, syncContext, aadProviderLogger);
        }

        /// <summary>
        /// Returns an empty map when no User entry was requested. Otherwise it passes
        /// deletionTimestamp, accountEnabled and refreshTokensValidFromDateTime to
        /// AddMappingProperty on top of the mapped properties, whether or not they were requested.
        /// </summary>
        internal static Dictionary<string, HashSet<string>> MapedAADUserProperties(IReadOnlyDictionary<string, IEnumerable<string>> providerObjects)
        {
            var requestedUserProperties = new Dictionary<string, HashSet<string>>();

            if (providerObjects != null && providerObjects.Any() && providerObjects.ContainsKey("User"))
            {
                requestedUserProperties = AadConstants.Property.User.MapK2PropertiesToAAD(providerObjects["User"]);
                AadConstants.AddMappingProperty("deletionTimestamp", requestedUserProperties);
                AadConstants.AddMappingProperty("accountEnabled", requestedUserProperties);
                AadConstants.AddMappingProperty("refreshTokensValidFromDateTime", requestedUserProperties);
            }

            return requestedUserProperties;
        }

        /// <summary>
        /// Works like the user mapping but adds no extra properties; a missing Group entry gives an
        /// empty map, so no group properties are requested.
        /// </summary>
        internal static Dictionary<string, HashSet<string>> MapedAADGroupProperties(IReadOnlyDictionary<string, IEnumerable<string>> providerObjects)
        {
            if (providerObjects != null && providerObjects.Any() && providerObjects.ContainsKey("Group"))
            {
                return AadConstants.Property.Group.MapK2PropertiesToAAD(providerObjects["Group"]);
            }

            return new Dictionary<string, HashSet<string>>();
        }
    }
}
