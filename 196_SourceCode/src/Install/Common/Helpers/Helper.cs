using System;

namespace SourceCode.Install.Common.Helpers
{
    /// <summary>
    /// Checks on values read from the product's databases.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// True for an absolute http or https address.
        /// </summary>
        public static bool IsValidUrl(string value)
        {
            Uri uri;
            return Uri.TryCreate(value, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
