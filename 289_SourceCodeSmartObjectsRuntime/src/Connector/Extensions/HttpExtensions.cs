/*
 * Sends HTTP requests through an optional Polly policy and turns each response into either a
 * projected body or an exception. A request message cannot be sent twice, so each policy attempt
 * sends a fresh clone built from buffered content bytes.
 */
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
                // The content is read into bytes once, before the policy runs, so every retry can
                // rebuild identical content. On this path the original request is never sent
                // itself.
                var content = request.Content == null ? null : await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                return await policy.ExecuteAsync(() =>
                {
                    return client.SendAsync(CloneRequest(request, content), cancellationToken);
                }).ConfigureAwait(false);
            }

            // Without a policy, the original request is sent once.
            return await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        private static HttpRequestMessage CloneRequest(HttpRequestMessage request, byte[] content)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };

            // Headers are copied without validation so values accepted on the original are not
            // rejected on the clone.
            foreach (var header in request.Headers)
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);

            foreach (var property in request.Properties)
                clone.Properties.Add(property);

            if (content != null)
            {
                clone.Content = new ByteArrayContent(content);

                // Content headers such as Content-Type, including a multipart boundary, come from
                // the original content, because a bare ByteArrayContent carries none.
                foreach (var header in request.Content.Headers)
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return clone;
        }

        internal static async Task<T> HandleAsync<T>
        (
            this HttpResponseMessage response,
            Func<string, T> okOrCreated)
        {
            var json = string.Empty;

            if (response.Content != null)
                json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // A failure with a body reports that body. A failure without a body falls through to
            // the default branch and reports the reason phrase. Success codes other than 200 and
            // 201, such as 204, also throw there.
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
