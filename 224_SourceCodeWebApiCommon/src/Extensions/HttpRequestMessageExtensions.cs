using System;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http.ExceptionHandling;
using SourceCode.Security.Web;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Extensions
{
    /// <summary>
    /// Extensions for <see cref="HttpRequestMessage"/>.
    /// </summary>
    public static class HttpRequestMessageExtensions
    {
        /// <summary>
        /// Determines if a request is authenticated.
        /// </summary>
        /// <param name="request">The current <see cref="HttpRequestMessage"/>.</param>
        /// <returns>True if the request is authenticated, otherwise false.</returns>
        public static bool IsAuthenticated(this HttpRequestMessage request)
        {
            // Only a CALRELIO identity counts; any other authenticated principal returns false.
            if (!K2AuthenticationIdentity.TryCast(request?.GetRequestContext()?.Principal, out var k2Identity))
            {
                return false;
            }

            return k2Identity?.IsAuthenticated == true;
        }

        /// <summary>
        /// Determines whether the value for <see cref="Uri.LocalPath"/> of the current request's <see cref="HttpRequestMessage.RequestUri"/>
        /// ends in a case insensitive manner with <paramref name="endsWith"/>.
        /// </summary>
        /// <param name="request">The current <see cref="HttpRequestMessage"/> to get the <see cref="HttpRequestMessage.RequestUri"/> from.</param>
        /// <param name="endsWith">The string to compare against the value for <see cref="Uri.LocalPath"/>.</param>
        /// <returns>True if the value in <see cref="Uri.LocalPath"/> ends with <paramref name="endsWith"/>, otherwise false.</returns>
        public static bool DoesLocalPathEndWith(this HttpRequestMessage request, string endsWith) =>
            request?.RequestUri?.LocalPath?.TrimEnd('/')?.EndsWith(endsWith, StringComparison.OrdinalIgnoreCase) == true;

        /// <summary>
        /// Returns a safe string representation of <paramref name="request"/>. Similar to <see cref="HttpRequestMessage.ToString"/>.
        /// </summary>
        /// <param name="request">Instance to stringify.</param>
        /// <returns>The stringified request with blacklisted headers removed.</returns>
        public static string ToSafeString(this HttpRequestMessage request)
        {
            if (request == null)
            {
                return null;
            }

            // Builds a copy that holds only the method, URI, version and the headers not on the
            // log blacklist; the body is never copied.
            var newRequest = new HttpRequestMessage() { Method = request.Method, RequestUri = request.RequestUri, Version = request.Version };
            if (request.Headers != null)
            {
                foreach (var header in request.Headers)
                {
                    if (!ApiConstants.BlackListHeadersFromLogs.Any(a => a.Equals(header.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Adding without validation keeps header values as received even if they
                        // would fail typed parsing.
                        newRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }

            return newRequest.ToString();
        }
    }
}
