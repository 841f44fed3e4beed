/*
 * Adds awaitable RestSharp calls that turn any unsuccessful response into an exception. One
 * returns nothing and the other returns the deserialized body. Both await without resuming on the
 * caller's synchronization context.
 */
using RestSharp;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Configuration.Client.Extensions
{
    public static class RestClientExtensions
    {
        public static async Task ExecuteAndEnsure(
            this IRestClient restClient,
            IRestRequest request,
            CancellationToken cancellationToken)
        {
            var raw = await restClient.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            if (!raw.IsSuccessful)
            {
                var message = !string.IsNullOrEmpty(raw.Content)
                    ? $": {raw.Content}"
                    : ".";

                // Example: a 404 with reason Not Found and an empty body gives "Error (404) Not
                // Found."; a non-empty body follows a colon instead of the period. Any exception
                // RestSharp recorded becomes the inner exception.
                throw new Exception($"Error ({(int)raw.StatusCode}) {raw.StatusDescription}{message}", raw.ErrorException);
            }
        }

        public static async Task<T> ExecuteAndEnsure<T>(
            this IRestClient restClient,
            IRestRequest request,
            CancellationToken cancellationToken)
        {
            var raw = await restClient.ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
            if (!raw.IsSuccessful)
            {
                var message = !string.IsNullOrEmpty(raw.Content)
                    ? $": {raw.Content}"
                    : ".";

                throw new Exception($"Error ({(int)raw.StatusCode}) {raw.StatusDescription}{message}", raw.ErrorException);
            }

            // Reached only after a successful response; Data is whatever RestSharp deserialized
            // into T.
            return raw.Data;
        }
    }
}
