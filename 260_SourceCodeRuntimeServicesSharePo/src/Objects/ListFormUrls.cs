/*
 * Works out and rewrites the new, edit and display form URLs of a list. EnvFieldUrlPart takes the
 * first non-empty form URL and returns the site host plus every path segment before a "Form/"
 * segment. UpdateFormUrlsWithTargetFieldValue changes the URLs in place on any IListFormURLs
 * object. For each form it first swaps the last path segment for the form name, when one is set.
 * It then moves the path onto the scheme, host and port of the target value. Both helpers drop the
 * query and fragment of the URL they rework.
 */
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using System;
using System.Globalization;
using System.Text;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    public class ListFormUrls : IListFormURLs
    {
        #region Properties

        public string NewFormURL { get; set; }
        public string EditFormURL { get; set; }
        public string DisplayFormURL { get; set; }

        public string NewFormName { get; set; }
        public string EditFormName { get; set; }
        public string DisplayFormName { get; set; }

        public string SiteURL { get; set; }

        public Guid ListId { get; set; }

        public string ContentTypeId { get; set; }

        public string EnvFieldUrlPart
        {
            get
            {
                string uri = string.Empty;
                if (!string.IsNullOrEmpty(NewFormURL))
                {
                    uri = NewFormURL;
                }
                else if (!string.IsNullOrEmpty(EditFormURL))
                {
                    uri = EditFormURL;
                }
                else
                {
                    uri = DisplayFormURL;
                }

                if (!string.IsNullOrEmpty(uri))
                {
                    // Throws UriFormatException when the chosen URL is not absolute.
                    Uri url = new(uri);
                    int index = 0;
                    for (int i = 0; i < url.Segments.Length; i++)
                    {
                        if (url.Segments[i].Equals("Form/", StringComparison.OrdinalIgnoreCase))
                        {
                            index = i;
                            break;
                        }
                    }

                    // index stays 0 when no segment matches, and a match at segment 0 is treated
                    // the same way, giving an empty result.
                    if (index > 0)
                    {
                        string absolutePath = string.Empty;

                        for (int i = 0; i < index; i++)
                        {
                            absolutePath = string.Concat(
                                CultureInfo.InvariantCulture,
                                absolutePath,
                                url.Segments[i]);
                        }

                        Uri newUrl = new(new Uri(Helper.GetSiteHost(url.AbsoluteUri)), absolutePath);
                        return newUrl.AbsoluteUri;
                    }
                }

                return string.Empty;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Does nothing unless targetFieldValue parses as an absolute URI. For each form the name
        /// swap runs first and its result is then rebased, so the new name ends up under the target
        /// host. Setting a form name while its URL is null or relative makes ReplaceFormName throw.
        /// </summary>
        public static void UpdateFormUrlsWithTargetFieldValue(IListFormURLs listFormURLs, string targetFieldValue)
        {
            if (!Uri.TryCreate(targetFieldValue, UriKind.Absolute, out Uri baseUri))
            {
                return;
            }

            if (!string.IsNullOrEmpty(listFormURLs.NewFormName))
            {
                listFormURLs.NewFormURL = ReplaceFormName(listFormURLs.NewFormURL, listFormURLs.NewFormName);
            }

            if (!string.IsNullOrEmpty(listFormURLs.NewFormURL))
            {
                listFormURLs.NewFormURL = GetAbsoluteUri(baseUri, listFormURLs.NewFormURL);
            }

            if (!string.IsNullOrEmpty(listFormURLs.EditFormName))
            {
                listFormURLs.EditFormURL = ReplaceFormName(listFormURLs.EditFormURL, listFormURLs.EditFormName);
            }

            if (!string.IsNullOrEmpty(listFormURLs.EditFormURL))
            {
                listFormURLs.EditFormURL = GetAbsoluteUri(baseUri, listFormURLs.EditFormURL);
            }

            if (!string.IsNullOrEmpty(listFormURLs.DisplayFormName))
            {
                listFormURLs.DisplayFormURL = ReplaceFormName(listFormURLs.DisplayFormURL, listFormURLs.DisplayFormName);
            }

            if (!string.IsNullOrEmpty(listFormURLs.DisplayFormURL))
            {
                listFormURLs.DisplayFormURL = GetAbsoluteUri(baseUri, listFormURLs.DisplayFormURL);
            }
        }

        private static string ReplaceFormName(string url, string newFormName)
        {
            Uri finalUri = new(url);

            const string format = "{0}://{1}";
            var format2 = string.Concat(format, ":", "{2}");

            var receiverUrl = finalUri.IsDefaultPort
                ? string.Format(
                    CultureInfo.InvariantCulture,
                    format2,
                    finalUri.Scheme,
                    finalUri.Host,
                    finalUri.Port)
                : string.Format(
                    CultureInfo.InvariantCulture,
                    format,
                    finalUri.Scheme,
                    finalUri.Host);

            StringBuilder localPath = new();
            localPath.Append(receiverUrl);
            for (int i = 0; i <= finalUri.Segments.Length - 1; i++)
            {
                string segment = finalUri.Segments[i];
                if (i == finalUri.Segments.Length - 1)
                {
                    segment = SourceCode.Forms.Utilities.UrlHelper.VanityEncode(newFormName);
                }

                localPath.Append(segment);
            }

            return localPath.ToString();
        }

        private static string GetAbsoluteUri(Uri baseUri, string oldURL)
        {
            bool success = Uri.TryCreate(oldURL, UriKind.Absolute, out Uri uri);
            if (!success)
            {
                return oldURL;
            }

            var result = Uri.TryCreate(baseUri, uri.AbsolutePath, out Uri r);
            if (!result)
            {
                return oldURL;
            }

            return r.AbsoluteUri;
        }
        #endregion
    }
}
