/*
 * Rebuilds a URL string from its scheme, authority and path segments. It drops empty path
 * segments, such as the one from a doubled slash, and discards any query or fragment. It can
 * optionally ensure a trailing slash. The instance keeps the string it was built from. One
 * FormatURI overload formats that string, and the other formats any string passed in.
 */
using System;

namespace SourceCode.SharePoint.Utilities
{
    public class K2Uri : Uri
    {
        private string _uri = string.Empty;

        /// <summary>
        /// Returns the constructor's original string unchanged, not the FormatURI result.
        /// </summary>
        public string FormattedUri
        {
            get { return this._uri; }
        }

        public K2Uri(string uriString)
            : base(uriString)
        {
            this._uri = uriString;
        }

        ~K2Uri()
        {
        }
        public string FormatURI(bool addTrailingSlash)
        {
            Uri url = new Uri(_uri);
            string[] segments = url.Segments;
            string urlstring = string.Empty;
            foreach (string segment in segments)
            {
                if (segment != "/")
                {
                    urlstring += segment;
                }
            }
            if (addTrailingSlash && urlstring != string.Empty && urlstring.EndsWith("/") == false)
            {
                urlstring = urlstring + "/";
            }
            return url.Scheme + "://" + url.Authority + "/" + urlstring;
        }
        /// <summary>
        /// Same algorithm as the other overload, applied to the given string. It ignores the
        /// instance's own value.
        /// </summary>
        public string FormatURI(string URI, bool addTrailingSlash)
        {
            Uri url = new Uri(URI);
            string[] segments = url.Segments;
            string urlstring = string.Empty;
            foreach (string segment in segments)
            {
                if (segment != "/")
                {
                    urlstring += segment;
                }
            }
            if (addTrailingSlash && urlstring != string.Empty && urlstring.EndsWith("/") == false)
            {
                urlstring = urlstring + "/";
            }
            return url.Scheme + "://" + url.Authority + "/" + urlstring;
        }
    }
}
