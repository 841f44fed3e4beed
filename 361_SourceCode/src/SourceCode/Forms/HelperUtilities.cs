using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SourceCode.Forms
{
    public static class HelperUtilities
    {
        #region UrlsHaveTheSameHost

        /// <summary>
        ///     Determines if two URLs are from the same host.  Compares them in a case insensitive manner as the host name should
        ///     either be left in all lower case or be case insensitive.
        /// </summary>
        /// <param name="urlOne"> Url One </param>
        /// <param name="urlTwo"> Url Two </param>
        /// <returns> True if the URLs resolve to the same host else false </returns>
        public static bool UrlsHaveTheSameHost(Uri urlOne, string urlTwo)
        {
            // A relative urlTwo is resolved against urlOne, so it always counts as the same host.
            Uri uri2 = new Uri(urlOne, urlTwo);

            return string.Equals(urlOne.Host, uri2.Host, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region CheckValidAndSafeUrls

        /// <summary>
        /// Returns true only if every entry is an http or https URL, or a root-relative path,
        /// ending in .js or .css. An empty list returns true.
        /// </summary>
        public static bool CheckValidAndSafeUrls(List<string> files)
        {
            foreach (var url in files)
            {
                string decodedPath = HttpUtility.UrlDecode(url);

                // Only check this for files that pass the UI regex and constraint is mainly for .NET 4.0
                if (!Uri.IsWellFormedUriString(decodedPath, UriKind.RelativeOrAbsolute))
                {
                    return false;
                }

                Uri referenceUri = new Uri(decodedPath, UriKind.RelativeOrAbsolute);

                if (!referenceUri.IsAbsoluteUri)
                {
                    // Relative paths must be root-relative, so "scripts/a.js" fails but
                    // "/scripts/a.js" passes.
                    if (!referenceUri.OriginalString.StartsWith("/"))
                    {
                        return false;
                    }

                    // "/" values don't parse as URI's by default and the checks
                    // below are done on the URI
                    referenceUri = new Uri(new Uri("http://testingurl.com", UriKind.Absolute), decodedPath);
                }

                // Getting around some weird behaviour with .NET regarding host matching
                string path = referenceUri.AbsolutePath;

                // Scheme checks are case-sensitive, but Uri normalises the scheme to lower case.
                if (referenceUri.Scheme != "http" && referenceUri.Scheme != "https")
                {
                    return false;
                }

                // Uri has its own internal regex. Leaving this in just to be safe
                if (!path.ToUpperInvariant().EndsWith(".JS") && !path.ToUpperInvariant().EndsWith(".CSS"))
                {
                    return false;
                }
            }

            // If the files make it through all of the above constraints, we're good to go.
            return true;
        }
        #endregion
    }
}
