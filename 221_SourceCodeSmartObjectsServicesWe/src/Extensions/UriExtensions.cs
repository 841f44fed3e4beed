using System;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Extensions
{
    internal static class UriExtensions
    {
        internal static bool IsHttps(this Uri uri)
        {
            return uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Joins with exactly one slash: a path "/api/" plus "/x" gives "/api/x".
        /// </summary>
        internal static Uri Combine(this Uri uri, string url)
        {
            var result = new UriBuilder(uri);

            // A separating slash is always added, and none is allowed to start the path
            result.Path = result.Path.TrimEnd('/') + '/';
            // Relative part without its leading slash, so no double slash ends up in the joined
            // path.
            url = url.TrimStart('/');
            result.Path += url;

            return result.Uri;
        }
    }
}
