/*
 * Builds a relative URI from path segments, skipping null or empty ones and returning null when
 * none remain.
 */
using System;
using System.IO;
using System.Net;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Helpers
{
    internal static class UriCreator
    {
        internal static Uri CreateSanitizedPathUri(params string[] pathSegments)
        {
            if (pathSegments == null || pathSegments.Length == 0)
            {
                return null;
            }

            string path = null;
            foreach (string segment in pathSegments)
            {
                if (string.IsNullOrEmpty(segment) == false)
                {
                    // The first kept segment is used as given and later ones are URL-encoded. For
                    // example, ("sobjects", "My Obj") gives "sobjects/My+Obj" once the
                    // Path.Combine separators are turned into slashes.
                    path = path != null ? System.IO.Path.Combine(path, WebUtility.UrlEncode(segment)) : segment;
                }
            }

            return string.IsNullOrEmpty(path) ? null : new Uri(path.Replace(@"\", "/"), UriKind.Relative);
        }
    }
}
