/*
 * Wraps System.Uri to keep the string it was built from and to rebuild a URI from its scheme,
 * authority and path only. FormatURI parses either that kept string or one passed in.
 * ValidateScheme sets HasValidScheme, which stays false until it is called.
 */
using System;

namespace SourceCode.Workflow.Common.Validation
{
    public class K2Uri : Uri
    {
        private string _uri = string.Empty;
        public string FormattedUri {
          get { return this._uri;}
        }

        private bool _hasValidScheme = false;
        public bool HasValidScheme
        {
            get { return this._hasValidScheme; }
            set { this._hasValidScheme = value; }
        }

        /// <summary>
        /// The base constructor parses the string first, so a string that Uri cannot parse throws
        /// before it is stored.
        /// </summary>
        public K2Uri(string uriString) : base(uriString)
        {
            this._uri = uriString;
        }

        ~K2Uri()
        {
        }

        #region FormatURI
        /// <summary>
        /// Format's the URI passed in to get the correct structure.
        /// </summary>
        /// <returns></returns>
        public string FormatURI(bool addTrailingSlash)
        {
            Uri oUri = new Uri(this._uri);
            string[] segments = oUri.Segments;

            string fieldPath = string.Empty;
            foreach (string sSeg in segments)
            {
                if (sSeg != "/")
                    fieldPath += sSeg;
            }

            if (addTrailingSlash)
            {
                if (fieldPath != string.Empty)
                {
                    if (!fieldPath.EndsWith("/"))
                        fieldPath += "/";
                }
            }

            string url = oUri.Scheme + "://" + oUri.Authority + "/" + fieldPath;

            return url;
        }

        /// <summary>
        /// Format's a passed in URI to get the correct structure.
        /// </summary>
        /// <returns></returns>
        public string FormatURI(string URI, bool addTrailingSlash)
        {
            Uri oUri = new Uri(URI);
            string[] segments = oUri.Segments;

            string fieldPath = string.Empty;
            foreach (string sSeg in segments)
            {
                if (sSeg != "/")
                    fieldPath += sSeg;
            }

            if (addTrailingSlash)
            {
                if (fieldPath != string.Empty)
                {
                    if (!fieldPath.EndsWith("/"))
                        fieldPath += "/";
                }
            }

            string url = oUri.Scheme + "://" + oUri.Authority + "/" + fieldPath;

            return url;
        }
        #endregion

        #region ValidateScheme
        /// <summary>
        /// Validate's the URI's scheme.
        /// </summary>
        /// 
        public void ValidateScheme()
        {
            // Only http and https pass; any other scheme leaves the flag false.
            if (this.Scheme == "http" || this.Scheme == "HTTP" || this.Scheme == "https" || this.Scheme == "HTTPS")
            {
                HasValidScheme = true;
            }
            else
            {
                HasValidScheme = false;
            }
        }

        #endregion
    }
}
