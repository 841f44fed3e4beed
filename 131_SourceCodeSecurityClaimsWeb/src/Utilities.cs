using System;

namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// URL checks of the sign-in pages.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// Whether the URL is absolute and names the same host as the given address, ignoring
        /// case; a relative or malformed URL does not match.
        /// </summary>
        internal static bool CompareUrlHosts(Uri url, string otherUrl)
        {
            Uri other;
            return url != null
                && Uri.TryCreate(otherUrl, UriKind.Absolute, out other)
                && String.Equals(url.Host, other.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}
