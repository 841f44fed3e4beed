/*
 * Checks that a Uri is well formed for its own kind. Relative URIs pass on that alone, while
 * absolute ones must also use http or https.
 */
using System;

namespace SourceCode.Models.Scim.Extensions
{
    internal static class UriExtension
    {
        public static bool IsValidUri(this Uri uri)
        {
            if (uri == null)
                return false;

            // The kind is taken from the Uri itself, so the original string is checked against the
            // same kind it was parsed as.
            var uriKindStr = uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative;
            var isUrl = Uri.IsWellFormedUriString(uri.OriginalString, uriKindStr);
            if (isUrl)
            {
                if (uriKindStr == UriKind.Relative)
                    return true;
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    return true;
            }
            return false;
        }
    }
}
