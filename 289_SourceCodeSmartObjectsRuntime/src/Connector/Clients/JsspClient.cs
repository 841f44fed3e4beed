/*
 * Uploads connector script content as multipart form data to an environment-scoped scripts
 * endpoint and returns the script id the server answers with. Both URL builders take scheme and
 * host from the HttpClient's base address and replace its path, so the client needs a base
 * address. Requests pass through the shared policy and HandleAsync, so HTTP failures surface as
 * exceptions, not return values.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Clients
{
    using Polly;
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Extensions;

    class JsspClient : IJsspClient
    {
        private readonly HttpClient _httpClient;
        private readonly Guid _environmentId;
        private readonly IAsyncPolicy _policy;

        public JsspClient(HttpClient httpClient, Guid environmentId, IAsyncPolicy policy)
        {
            // Every script and service path embeds this id, so an empty one is rejected up front.
            if (environmentId == Guid.Empty)
                throw new ArgumentNullException(nameof(environmentId));

            if(httpClient == null)
                throw new ArgumentNullException(nameof(httpClient));

            _httpClient = httpClient;
            _environmentId = environmentId;
            // The policy may be null, and ExecuteWithPolicyAsync then sends each request once with
            // no retry or timeout.
            _policy = policy;
        }

        public Uri BaseAddress => _httpClient.BaseAddress;

        public UriBuilder GetServicesUriBuilderForScript(Guid scriptId)
        {
            return new UriBuilder(_httpClient.BaseAddress)
            {
                Path = $"api/v1/environments/{_environmentId}/services/{scriptId}"
            };
        }

        private UriBuilder GetScriptUriBuilder(string scriptName)
        {
            return new UriBuilder(_httpClient.BaseAddress)
            {
                Path = $"api/v1/environments/{_environmentId}/scripts/{scriptName}"
            };
        }

        private async Task<string> SendAndHandle(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using (var response = await _httpClient.ExecuteWithPolicyAsync(request, _policy, cancellationToken))
            {
                return await response.HandleAsync(r => r).ConfigureAwait(false);
            }
        }

        public async Task<Guid> SendScript(
            HttpMethod httpMethod,
            string fileName,
            string fileContent,
            CancellationToken cancellationToken)
        {
            var method = $"{nameof(SendScript)}()";
            method.MethodStart();

            var scriptUriBuilder = this.GetScriptUriBuilder(fileName);

            using (var request = new HttpRequestMessage(httpMethod, scriptUriBuilder.Uri))
            {
                // The form content is disposed when this block ends, after the response body has
                // already been read.
                using (var formContent = GetMultipartFormDataContent(fileContent, fileName))
                {
                    request.Content = formContent;

                    var message = await SendAndHandle(request, cancellationToken).ConfigureAwait(false);

                    method.MethodComplete();

                    // Guid.Parse throws FormatException unless the whole body is a GUID, so the
                    // server must reply with the id as plain text. Completion is logged before
                    // this parse.
                    return Guid.Parse(message);
                }
            }
        }

        /// <summary>
        /// Wraps the script as a single part named "file", with fileName as its file name. Empty
        /// content or an empty name throws before anything is sent.
        /// </summary>
        private static MultipartFormDataContent GetMultipartFormDataContent(string fileContent, string fileName)
        {
            if (string.IsNullOrEmpty(fileContent))
                throw new ArgumentNullException(nameof(fileContent));

            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            return new MultipartFormDataContent
            {
                { new StringContent(fileContent), "file", fileName }
            };
        }
    }
}
