/*
 * Looks up a header's value by name, ignoring case, and returns null when the list is null or no
 * header matches.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class HttpHeadersExtensions
    {
        public static string GetHeaderByKey(
            this IEnumerable<HttpHeader> httpHeaders,
            string httpHeaderKey)
        {
            if (httpHeaders == null)
            {
                return null;
            }

            // Only the first match counts, so duplicate headers yield the earliest one's value.
            var header =
                httpHeaders.FirstOrDefault(
                    i => i.Name.Equals(httpHeaderKey, StringComparison.InvariantCultureIgnoreCase));

            if (header != null)
            {
                return header.Value;
            }

            return null;
        }
    }
}
