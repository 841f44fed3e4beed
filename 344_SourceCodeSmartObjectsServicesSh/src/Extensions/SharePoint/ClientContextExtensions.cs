using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint
{
    /// <summary>
    /// SharePoint ClientContext helpers.
    /// </summary>
    public static class ClientContextExtensions
    {
        /// <summary>
        /// ClientContext.Url may end up with a trailing managed path or relative path, so we need to snip this off if present
        /// </summary>
        /// <param name="clientContext">The client context.</param>
        /// <returns>Current Client Context Site Collection Url.</returns>
        public static string GetContextSiteUrl(this ClientContext clientContext)
        {
            // Sometimes the path is there, so we must remove it.  Make sure whitespace is removed.
            // Trim URL and path http://server/sites/site1/web/ and /sites/site1/web
            // Strip off the trailing slash, path.Length should always be >= 1 since we have a domain name
            string result = clientContext.Url.GetFormattedUrl(includeTrailingSlash: false).ToLower().EscapeUrl();
            // Both strings are lowercased and escaped the same way, so the suffix check below
            // compares like with like. A root web path "/" becomes "" and is left alone.
            string path = clientContext.Web.ServerRelativeUrl.GetFormattedRelativeUrl(includeFrontSlash: true, includeTrailingSlash: false).ToLower().EscapeUrl();

            if (result.EndsWith(path) && !string.IsNullOrEmpty(path))
            {
                result = result.Substring(0, result.Length - path.Length);
            }

            return result;
        }
    }
}
