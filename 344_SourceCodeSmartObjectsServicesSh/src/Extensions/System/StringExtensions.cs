using System;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System
{
    /// <summary>
    /// String helpers for escaping SharePoint URLs and adding or removing leading and trailing
    /// slashes.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Decodes the url.
        /// </summary>
        /// <param name="urlToDecode">The URL to decode.</param>
        /// <returns>The decoded URL</returns>
        public static string UnEscapeUrl(this string urlToDecode)
        {
            // Null and empty input are returned unchanged rather than passed to
            // Uri.UnescapeDataString, which throws on null.
            if (!string.IsNullOrEmpty(urlToDecode))
            {
                return Uri.UnescapeDataString(urlToDecode);
            }

            return urlToDecode;
        }

        /// <summary>
        /// Encodes the url.
        /// </summary>
        /// <param name="urlToEncode">The URL to encode.</param>
        /// <returns>The encoded URL</returns>
        public static string EscapeUrl(this string urlToEncode)
        {
            // Escaping is skipped when the string is already a well-formed URI, so a URL that is
            // already encoded is not escaped a second time. For example, "a b" becomes "a%20b",
            // but "a%20b" is returned as is.
            if (!string.IsNullOrEmpty(urlToEncode) && !Uri.IsWellFormedUriString(urlToEncode, UriKind.RelativeOrAbsolute))
            {
                return Uri.EscapeUriString(urlToEncode);
            }

            return urlToEncode;
        }

        /// <summary>
        /// Gets the formatted URL, notably encoding the URL and ensuring that the trailing slash
        /// is added or removed based on parameter value.
        /// </summary>
        /// <param name="originalUrl">The original URL.</param>
        /// <param name="includeTrailingSlash">if set to <c>true</c> [include trailing slash].</param>
        /// <returns>
        /// The encoded URL
        /// </returns>
        public static string GetFormattedUrl(this string originalUrl, bool includeTrailingSlash)
        {
            var newUrl = originalUrl;

            if (originalUrl.EndsWith("/"))
            {
                if (!includeTrailingSlash)
                {
                    newUrl = originalUrl.Substring(0, originalUrl.Length - 1);
                }
            }
            else
            {
                if (includeTrailingSlash)
                {
                    newUrl = newUrl + "/";
                }
            }

            return newUrl;
        }

        /// <summary>
        /// Gets the formatted relative URL.
        /// </summary>
        /// <param name="relativeUrl">The relative URL.</param>
        /// <param name="includeFrontSlash">if set to <c>true</c> [include front slash].</param>
        /// <returns>The re-formatted relative url</returns>
        public static string GetFormattedRelativeUrl(this string relativeUrl, bool includeFrontSlash)
        {
            var newUrl = relativeUrl;

            // At most one leading slash is removed or added. For example, "a" with
            // includeFrontSlash true becomes "/a", and "//a" with false becomes "/a".
            if (newUrl.StartsWith("/"))
            {
                if (!includeFrontSlash)
                {
                    newUrl = relativeUrl.Substring(1, relativeUrl.Length - 1);
                }
            }
            else
            {
                if (includeFrontSlash)
                {
                    newUrl = "/" + newUrl;
                }
            }

            return newUrl;
        }

        /// <summary>
        /// Gets the formatted relative URL.
        /// </summary>
        /// <param name="relativeUrl">The relative URL.</param>
        /// <param name="includeFrontSlash">if set to <c>true</c> [include front slash].</param>
        /// <param name="includeTrailingSlash">if set to <c>true</c> [include trailing slash].</param>
        /// <returns>The re-formatted relative url</returns>
        public static string GetFormattedRelativeUrl(this string relativeUrl, bool includeFrontSlash, bool includeTrailingSlash)
        {
            var newUrl = relativeUrl;

            // adjust front slash setting
            if (newUrl.StartsWith("/"))
            {
                if (!includeFrontSlash)
                {
                    newUrl = relativeUrl.Substring(1, relativeUrl.Length - 1);
                }
            }
            else
            {
                if (includeFrontSlash)
                {
                    newUrl = "/" + newUrl;
                }
            }

            // adjust trailing slash setting
            if (newUrl.EndsWith("/"))
            {
                if (!includeTrailingSlash)
                {
                    newUrl = newUrl.Substring(0, newUrl.Length - 1);
                }
            }
            else
            {
                if (includeTrailingSlash)
                {
                    newUrl = newUrl + "/";
                }
            }

            return newUrl;
        }
    }
}
