/*
 * Normalises configured strings: URIs get a trailing slash and API versions get a leading "v",
 * while values already in that form come back unchanged.
 */
using System;
using System.Net.Http;

namespace SourceCode.Sync.Runtime.Cloud.Configuration
{
    internal static class Config
    {
        public static string EnsureTrailingSlash(string uriString)
        {
            if (uriString.EndsWith("/"))
                return uriString;

            return $"{uriString}/";
        }

        /// <summary>
        /// For example, "1.0" becomes "v1.0" and "v2" stays "v2".
        /// </summary>
        public static string EnsureVersionFormat(string apiVersion)
        {
            if (apiVersion.StartsWith("v"))
                return apiVersion;

            return $"v{apiVersion}";
        }
    }
}
