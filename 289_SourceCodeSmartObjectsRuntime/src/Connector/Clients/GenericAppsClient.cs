/*
 * Downloads the text body of an absolute URL with a GET request. The request goes through the
 * shared retry-and-timeout policy, and the HTTP extension helpers turn any non-success response
 * into an exception.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Clients
{
    using Polly;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using SourceCode.SmartObjects.Runtime.Connector.Extensions;

    class GenericAppsClient : IGenericAppsClient
    {
        private readonly HttpClient _httpClient;
        private readonly IAsyncPolicy _policy;

        internal GenericAppsClient(HttpClient httpClient, IAsyncPolicy policy)
        {
            _httpClient = httpClient;
            _policy = policy;
        }

        public async Task<string> GetContentAsync(string url, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                using (var response = await _httpClient.ExecuteWithPolicyAsync(request, _policy, cancellationToken).ConfigureAwait(false))
                {
                    // The identity projection returns the raw body string, so a 200 or 201
                    // response without content yields an empty string.
                    return await response.HandleAsync(res => res).ConfigureAwait(false);
                }
            }
        }
    }
}
