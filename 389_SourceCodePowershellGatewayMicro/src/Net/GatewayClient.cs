using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net
{
    /// <summary>
    /// Sends the requests of the gateway clients, relative to one base URI. Each request carries the
    /// subscription key, when one is given, and a new client request id; the certificate whose
    /// thumbprint is set goes with it as the client certificate. A failed answer is thrown as an
    /// HttpException holding its status code and the gateway's message. Every call blocks.
    /// </summary>
    internal sealed class GatewayClient
    {
        private const int DefaultTimeoutSeconds = 100;
        private readonly string _subscriptionKey;

        public GatewayClient(Uri baseUri) : this(baseUri, null)
        {
        }

        public GatewayClient(Uri baseUri, string subscriptionKey)
        {
            BaseUri = baseUri;
            _subscriptionKey = subscriptionKey;
        }

        public Uri BaseUri { get; }

        public string CertThumbprint { get; set; }

        public string ExecuteGetQuery(Uri uri)
        {
            return Execute(HttpMethod.Get, uri, null, DefaultTimeoutSeconds);
        }

        public string ExecutePostOrPatchOrPutQuery(Uri uri, HttpContent content, HttpVerb verb)
        {
            return Execute(new HttpMethod(verb.ToString()), uri, content, DefaultTimeoutSeconds);
        }

        /// <summary>
        /// Deletes the resource; the content, if any, goes as the request body, and the request may
        /// take up to timeoutSeconds.
        /// </summary>
        public string ExecuteDeleteQuery(Uri uri, HttpContent content, int timeoutSeconds)
        {
            return Execute(HttpMethod.Delete, uri, content, timeoutSeconds);
        }

        private string Execute(HttpMethod method, Uri uri, HttpContent content, int timeoutSeconds)
        {
            using (var handler = new HttpClientHandler())
            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeoutSeconds) })
            using (var request = new HttpRequestMessage(method, uri) { Content = content })
            {
                if (!string.IsNullOrEmpty(CertThumbprint))
                {
                    handler.ClientCertificates.AddRange(FindCertificates(CertThumbprint));
                }

                if (!string.IsNullOrEmpty(_subscriptionKey))
                {
                    request.Headers.Add(Constants.Http.SubscriptionKeyHeader, _subscriptionKey);
                }

                request.Headers.Add(Constants.Http.ClientRequestIdHeader, Guid.NewGuid().ToString());
                request.Headers.Accept.ParseAdd(Constants.Http.JsonMediaType);

                using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                {
                    var body = response.Content == null ? null : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpException((int)response.StatusCode, GetErrorMessage(body) ?? response.ReasonPhrase);
                    }

                    return body;
                }
            }
        }

        /// <summary>
        /// The message of the gateway's ErrorResponse, or the body as it came when it is not one.
        /// </summary>
        private static string GetErrorMessage(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<ErrorResponse>(body)?.Message ?? body;
            }
            catch (JsonException)
            {
                return body;
            }
        }

        private static X509Certificate2Collection FindCertificates(string thumbprint)
        {
            var found = new X509Certificate2Collection();
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.My, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    found.AddRange(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
                }
                finally
                {
                    store.Close();
                }
            }

            return found;
        }
    }
}
