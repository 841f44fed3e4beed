/*
 * Creates HttpClients that present a client certificate, and builds the retry-and-timeout policy
 * that ConnectorService shares between its clients.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Helpers
{
    using Polly;
    using System;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;

    class HttpHelpers
    {
        internal static HttpClient GetClient(X509Certificate2 clientCertificate, Uri endpoint = null)
        {
            // Redirects are disabled, and the supplied certificate is attached to every request.
            var handler = new WebRequestHandler()
            {
                AllowAutoRedirect = false,
                ClientCertificateOptions = ClientCertificateOption.Manual
            };

            handler.ClientCertificates.Add(clientCertificate);

            Uri baseAddress = null;
            if (endpoint != null)
                baseAddress = new Uri(endpoint.GetLeftPart(UriPartial.Authority));

            var httpClient = new HttpClient(handler)
            {
                BaseAddress = baseAddress,
                Timeout = TimeSpan.FromSeconds(30)
            };

            return httpClient;
        }

        internal static IAsyncPolicy BuildPolicy(int retryNumber, int retrySleep, int timeoutSeconds)
        {
            var retryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(retryNumber, retryAttempt =>
                {
                    return TimeSpan.FromSeconds(retrySleep);
                });

            var timeoutPolicy = Policy
                .TimeoutAsync(timeoutSeconds);

            // The timeout is the outer policy, so it bounds all retries and waits together. Only
            // exceptions from SendAsync are retried; error status codes come back normally and are
            // thrown later by HandleAsync, outside the policy.
            return Policy.WrapAsync(timeoutPolicy, retryPolicy);
        }
    }
}
