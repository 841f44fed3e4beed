using System;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System
{
    /// <summary>
    /// Helpers that combine a site collection URI with a relative site path.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Merges the relative URL with the given site collection URI.
        /// </summary>
        /// <param name="siteCollectionUri">The site collection URI.</param>
        /// <param name="relativeSiteUrl">The relative site URL.</param>
        /// <returns>A combination of the site collection URI and the relative URL</returns>
        public static Uri MergeUri(this Uri siteCollectionUri, string relativeSiteUrl)
        {
            var webRelativeUri = new Uri(string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "/{0}", relativeSiteUrl.Trim('/')), UriKind.Relative);

            var newUri = new Uri(siteCollectionUri, webRelativeUri);
            return newUri;
        }

        public static Uri MergeUri(this Uri siteCollectionUri, Uri relativeSiteUri)
        {
            // Only relative URIs are accepted, because an absolute one would replace the base URI
            // entirely.
            if (relativeSiteUri.IsAbsoluteUri)
            {
                throw new ArgumentException();
            }

            var newUri = new Uri(siteCollectionUri, relativeSiteUri);
            return newUri;
        }
    }
}
