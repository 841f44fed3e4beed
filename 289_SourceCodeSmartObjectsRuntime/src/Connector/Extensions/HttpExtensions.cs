namespace SourceCode.SmartObjects.Runtime.Connector.Extensions
{
    using Newtonsoft.Json;
    using Polly;
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Constants;

    static class HttpExtensions
    {
        internal static async Task<HttpResponseMessage> ExecuteWithPolicyAsync(
            this HttpClient client,
            HttpRequestMessage request,
            IAsyncPolicy policy,
            CancellationToken cancellationToken)
        {
            if (policy != null)
            {
                return await policy.ExecuteAsync(() =>
                {
                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
            }

            return await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        internal static async Task<T> HandleAsync<T>
        (
            this HttpResponseMessage response,
            Func<string, T> okOrCreated)
        {
            var json = string.Empty;

            if (response.Content != null)
                json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(json))
            {
                // If the request failed with response content, throw with status code and content
                throw new Exception($"Failed with StatusCode: {response.StatusCode} - {json}");
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                    return okOrCreated(json);
                default:
                    throw new Exception($"Failed with StatusCode: {response.StatusCode} - {response.ReasonPhrase}");
            }
        }
    }
}
