/*
 * Runs SharePoint REST reads for site users and groups over HttpClient and parses the JSON into
 * dictionaries keyed by integer id. CreateNew validates the configuration, optionally signs in
 * with SharePoint Online credentials to obtain cookies, and sets a five-minute timeout and a fixed
 * User-Agent. GetSiteUsers and GetSiteGroups build the URL with QueryBuilder and call
 * ExecuteReliableWebRequest. That method obtains an app-only token, sets it as the default
 * Authorization header, and retries throttled or timed-out responses after a delay taken from
 * Retry-After.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using SourceCode.Sync.Providers.SP.Config;
using SourceCode.Sync.Providers.SP.Entities;
using SourceCode.Sync.Providers.SP.Json;

namespace SourceCode.Sync.Providers.SP.Net
{
    internal sealed class SpHttpClient : HttpClient, ISpHttpClient
    {
        /// <summary>
        /// Calls to GetAsync and ProviderContext go through this reference; it is this object
        /// unless the wrapping constructor supplied another.
        /// </summary>
        private readonly ISpHttpClient _instance;

        /// <inheritdoc />
        public IProviderContext ProviderContext { get; }

        /// <inheritdoc />
        public Guid EnvironmentId { get; }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="providerContext">The provider context.</param>
        /// <param name="environmentId">The environment id.</param>
        // ReSharper disable once SuggestBaseTypeForParameter
        internal static ISpHttpClient CreateNew(IProviderContext providerContext, Guid environmentId)
        {
            if (providerContext == null)
            {
                throw new ArgumentNullException(nameof(providerContext));
            }

            if (providerContext.ServiceConfig == null)
            {
                throw new ArgumentNullException(nameof(providerContext.ServiceConfig));
            }

            // At least one way to authenticate must be present: an OAuth resource id for the
            // app-only token, or credentials for cookies.
            if (providerContext.ServiceConfig.OAuthResourceId == Guid.Empty && providerContext.ServiceConfig.Credentials == null)
            {
                throw new ArgumentException("Either an OAuth Resource ID or Credentials needs to be supplied");
            }

            HttpClientHandler clientHandler = new HttpClientHandler();
            if (providerContext.ServiceConfig.Credentials != null)
            {
                // The cast requires the configured credentials to be SharePointOnlineCredentials;
                // any other ICredentials type throws InvalidCastException.
                var credentials = (SharePointOnlineCredentials)providerContext.ServiceConfig.Credentials;
                Uri authUri = new Uri(providerContext.ServiceConfig.SiteUrl);
                // The sign-in happens once, here, and blocks; its cookies go on the handler, so
                // every request from this client carries them.
                var authenticationResult = credentials.AuthenticateAsync(authUri, true).GetAwaiter().GetResult();
                clientHandler.CookieContainer = authenticationResult.CookieContainer;
            }

            var httpClient = new SpHttpClient(providerContext, clientHandler, environmentId)
            {
                Timeout = new TimeSpan(0, 0, 5, 0),
                DefaultRequestHeaders =
                {
                    { "User-Agent", "ISV|FABRIKAMSYNC|SP15REST/1.0" }
                }
            };

            return httpClient;
        }

        /// <inheritdoc />
        public async Task<string> ExecuteReliableWebRequest(Uri queryUri)
        {
            // Starts at -1 so the first retryable failure becomes 0. With RetryCount 3, failures
            // raise it to 0, 1 and 2, and the fourth failure throws, giving four attempts in all.
            // With RetryCount 0, the first failure throws.
            int currentRetryCount = -1;

            string quotaReportResult;
            string appOnlyAccessToken = AcquireAppOnlyTokenAsync();

            // The header is set once on DefaultRequestHeaders before the loop, so every retry
            // reuses the same token.
            AddAuthorizationHeader(appOnlyAccessToken);

            while (true)
            {
                HttpResponseMessage httpResponseMessage = null;

                try
                {
                    httpResponseMessage = await _instance.GetAsync(queryUri, HttpCompletionOption.ResponseContentRead)
                        .ConfigureAwait(false);

                    // This method raises an exception if the HTTP response contains an unsuccessful status code.
                    httpResponseMessage.EnsureSuccessStatusCode();

                    quotaReportResult = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    break;
                }
                catch (HttpRequestException)
                {
                    int maxRetryCount = _instance.ProviderContext.ServiceConfig.RetryCount;
                    List<HttpStatusCode> httpStatusCodes = new List<HttpStatusCode>
                    {
                        HttpStatusCode.GatewayTimeout,
                        HttpStatusCode.RequestTimeout,
                        (HttpStatusCode)429
                    };

                    // A null response means GetAsync itself threw, for example on a connection
                    // failure, and that is rethrown at once; only 504, 408 and 429 responses are
                    // retried. A client timeout raises TaskCanceledException, which this catch
                    // does not handle.
                    if (httpResponseMessage != null && httpStatusCodes.Contains(httpResponseMessage.StatusCode))
                    {
                        currentRetryCount++;

                        if (currentRetryCount >= maxRetryCount)
                        {
                            throw;
                        }

                        // Waits the delay GetJitterRetryDelay derives from Retry-After, or 100 ms
                        // without one, then loops to send the request again.
                        await Task.Delay(GetJitterRetryDelay(httpResponseMessage)).ConfigureAwait(false);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return quotaReportResult;
        }

        private SpHttpClient(IProviderContext providerContext, HttpMessageHandler handler, Guid environmentId) : base(handler)
        {
            if (providerContext == null)
            {
                throw new ArgumentNullException(nameof(providerContext));
            }

            if (providerContext.ServiceConfig == null)
            {
                throw new ArgumentNullException(nameof(providerContext.ServiceConfig));
            }

            if (providerContext.ServiceConfig.OAuthResourceId == Guid.Empty && providerContext.ServiceConfig.Credentials == null)
            {
                throw new ArgumentException("Either an OAuth Resource ID or Credentials needs to be supplied");
            }

            ProviderContext = providerContext;
            EnvironmentId = environmentId;
            // The request id is generated once per client, so every request this client sends
            // carries the same value.
            DefaultRequestHeaders.Add("client-request-id", Guid.NewGuid().ToString("D"));
            DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _instance = this;
        }

        /// <summary>
        /// Builds a client with no handler settings or default headers of its own. ProviderContext
        /// and GetAsync calls made through _instance reach the given object, while EnvironmentId
        /// stays Guid.Empty.
        /// </summary>
        internal SpHttpClient(ISpHttpClient instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Gets all site users.
        /// </summary>
        public async Task<IDictionary<int, SpUser>> GetSiteUsers()
        {
            var queryUrl = QueryBuilder.GetUsersRestQuery(_instance.ProviderContext.ServiceConfig.SiteUrl);

            try
            {
                // Logging is optional, and a null Logger skips it. The stop entry is written in
                // finally, after success or failure.
                SpoIdentityProvider.Logger?.GetSiteUsersStart(EnvironmentId, queryUrl);
                JsonParser jParser = new JsonParser(await ExecuteReliableWebRequest(new Uri(queryUrl)).ConfigureAwait(false));
                return jParser.ParseUserResult();
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error, is logged with the environment id and
                // rethrown unchanged.
                SpoIdentityProvider.Logger?.ExecuteQueryFailed(EnvironmentId, ex);
                throw;
            }
            finally
            {
                SpoIdentityProvider.Logger?.GetSiteUsersStop(EnvironmentId);
            }
        }

        /// <summary>
        /// Gets all site groups.
        /// </summary>
        public async Task<IDictionary<int, SpGroup>> GetSiteGroups()
        {
            var queryUrl = QueryBuilder.GetGroupsRestQuery(_instance.ProviderContext.ServiceConfig.SiteUrl);

            try
            {
                SpoIdentityProvider.Logger?.GetSiteGroupsStart(EnvironmentId, queryUrl);
                JsonParser jParser = new JsonParser(await ExecuteReliableWebRequest(new Uri(queryUrl)).ConfigureAwait(false));
                return jParser.ParseGroupResult();
            }
            catch (Exception ex)
            {
                SpoIdentityProvider.Logger?.ExecuteQueryFailed(EnvironmentId, ex);
                throw;
            }
            finally
            {
                SpoIdentityProvider.Logger?.GetSiteGroupsStop(EnvironmentId);
            }
        }

        /// <summary>
        /// Runs synchronously and passes the resource id and audience to the access token service
        /// as metadata.
        /// </summary>
        private string AcquireAppOnlyTokenAsync()
        {
            IServiceConfig serviceConfig = _instance.ProviderContext.ServiceConfig;
            Dictionary<string, object> metadata = new Dictionary<string, object>
            {
                { "oauthresourceid", serviceConfig.OAuthResourceId },
                { "oauthresourceaudience", serviceConfig.OAuthResourceAudience }
            };

            return _instance.ProviderContext.AccessTokenService.GetAppOnlyAccessToken(metadata);
        }

        private void AddAuthorizationHeader(string accessToken)
        {
            // A null or empty token leaves the headers as they are, so a credentials-only setup
            // relies on the cookies from CreateNew.
            if (!string.IsNullOrEmpty(accessToken))
            {
                // Removing the old value first keeps a single Authorization value when this runs
                // again on the same client.
                if (DefaultRequestHeaders.Contains("Authorization"))
                {
                    DefaultRequestHeaders.Remove("Authorization");
                }

                DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
            }
        }

        Task<Stream> ISpHttpClient.GetStreamAsync(Uri queryUri) => GetStreamAsync(queryUri);

        Task<HttpResponseMessage> ISpHttpClient.GetAsync(Uri queryUri, HttpCompletionOption completionOption) => GetAsync(queryUri, completionOption);

        internal static int GetJitterRetryDelay(HttpResponseMessage httpResponseMessage, int defaultDelayMilliseconds = 100)
        {
            // Only a Retry-After given in whole seconds is used. An HTTP date, a negative value or
            // a value above int.MaxValue / 1000 (2147483) falls back to the default, so the
            // multiplication cannot overflow. For example, Retry-After 5 gives 5000 ms.
            if (httpResponseMessage.Headers.TryGetValues("Retry-After", out var headers)
                && int.TryParse(headers.FirstOrDefault(), out int retryAfterSeconds)
                && retryAfterSeconds >= 0 && retryAfterSeconds <= int.MaxValue / 1000)
            {
                return retryAfterSeconds * 1000;
            }

            return defaultDelayMilliseconds;
        }
    }
}
