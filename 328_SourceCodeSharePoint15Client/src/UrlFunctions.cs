/*
 * Static string helpers that normalize, escape and join SharePoint URLs. The slash formatters add
 * or remove one leading or trailing slash. RemoveSubSite chains them with EscapeUrl to strip the
 * current web's server-relative path from the context URL. CombineRelativeUrl joins parts by
 * giving each a leading slash, while Combine merges the text that neighbouring parts share. No
 * state is shared, and the slash formatters and Combine call string members directly, so a null
 * URL there throws a NullReferenceException.
 */
namespace SourceCode.SharePoint15.Client
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// UrlFunctions helper class
    /// </summary>
    public class UrlFunctions
    {
        public static string EscapeUrl(string urlToEncode)
        {
            // Null, empty and already well-formed strings are returned unchanged, so a URL that is
            // already escaped is not escaped a second time.
            if (!string.IsNullOrEmpty(urlToEncode) && !Uri.IsWellFormedUriString(urlToEncode, UriKind.RelativeOrAbsolute))
            {
                return Uri.EscapeUriString(urlToEncode);
            }

            return urlToEncode;
        }

        /// <summary>
        /// Null and empty input are returned as given, and anything else is passed through
        /// Uri.UnescapeDataString.
        /// </summary>
        public static string UnescapeUrl(string urlToDecode)
        {
            if (!string.IsNullOrEmpty(urlToDecode))
            {
                return Uri.UnescapeDataString(urlToDecode);
            }

            return urlToDecode;
        }

        public static string RemoveSubSite(Context context)
        {
            // Both sides are escaped and lowercased the same way so that EndsWith compares them
            // like for like.
            string webUrl = EscapeUrl(GetFormattedUrl(context.ClientContext.Url, false)).ToLower();

            // The web path gets a leading slash and no trailing slash, so a root web whose path is
            // "/" becomes "" and is skipped by the check below.
            string webUrl2 = EscapeUrl(GetFormattedRelativeUrl(context.ClientContext.Web.ServerRelativeUrl, true, false)).ToLower();

            if (webUrl.EndsWith(webUrl2) && !string.IsNullOrEmpty(webUrl2))
            {
                webUrl = webUrl.Replace(webUrl2, "");
            }

            return webUrl;
        }

        /// <summary>
        /// Adds or removes at most one trailing slash, so "a//" with includeTrailingSlash false
        /// becomes "a/".
        /// </summary>
        public static string GetFormattedUrl(string originalUrl, bool includeTrailingSlash)
        {
            string formattedUrl = originalUrl;
            if (originalUrl.EndsWith("/"))
            {
                if (!includeTrailingSlash)
                {
                    formattedUrl = originalUrl.Substring(0, originalUrl.Length - 1);
                }
            }
            else
            {
                if (includeTrailingSlash)
                {
                    formattedUrl += "/";
                }
            }

            return formattedUrl;
        }

        /// <summary>
        /// The relative URL with a leading slash.
        /// </summary>
        public static string GetFormattedRelativeUrl(string relativeUrl)
        {
            return GetFormattedRelativeUrl(relativeUrl, true);
        }

        /// <summary>
        /// Adds or removes one leading slash only and leaves the end of the string alone, so "b"
        /// with includeFrontSlash true becomes "/b".
        /// </summary>
        public static string GetFormattedRelativeUrl(string relativeUrl, bool includeFrontSlash)
        {
            string formattedRelativeUrl = relativeUrl;
            if (formattedRelativeUrl.StartsWith("/"))
            {
                if (!includeFrontSlash)
                {
                    formattedRelativeUrl = relativeUrl.Substring(1, relativeUrl.Length - 1);
                }
            }
            else
            {
                if (includeFrontSlash)
                {
                    formattedRelativeUrl = "/" + formattedRelativeUrl;
                }
            }

            return formattedRelativeUrl;
        }

        /// <summary>
        /// Returns formatted relative url based on the include parameters  
        /// </summary>
        public static string GetFormattedRelativeUrl(string relativeUrl, bool includeFrontSlash, bool includeTrailingSlash)
        {
            string formattedRelativeUrl = relativeUrl;
            if (formattedRelativeUrl.StartsWith("/"))
            {
                if (!includeFrontSlash)
                {
                    formattedRelativeUrl = relativeUrl.Substring(1, relativeUrl.Length - 1);
                }
            }
            else
            {
                if (includeFrontSlash)
                {
                    formattedRelativeUrl = "/" + formattedRelativeUrl;
                }
            }

            // The trailing slash is handled after the leading one, so "/" with (true, false)
            // becomes "", and "x" with (false, true) becomes "x/".
            if (formattedRelativeUrl.EndsWith("/"))
            {
                if (!includeTrailingSlash)
                {
                    formattedRelativeUrl = formattedRelativeUrl.Substring(0, formattedRelativeUrl.Length - 1);
                }
            }
            else
            {
                if (includeTrailingSlash)
                {
                    formattedRelativeUrl += "/";
                }
            }

            return formattedRelativeUrl;
        }

        /// <summary>
        /// Null or empty originalUrl is returned as it is before any other step runs.
        /// </summary>
        public static string GetListItemRelativeUrl(string parentListServerRelativeUrl, string originalUrl)
        {
            if (string.IsNullOrEmpty(originalUrl))
            {
                return originalUrl;
            }

            // The match ignores case, so parent "/Lists/Docs" and "/lists/docs/a.txt" give
            // "/a.txt".
            if (originalUrl.StartsWith(parentListServerRelativeUrl, StringComparison.InvariantCultureIgnoreCase))
            {
                return originalUrl.Substring(parentListServerRelativeUrl.Length);
            }
            else
            {
                // The result starts one character before the first case-insensitive match, and
                // then every exact-case occurrence of the parent URL is removed.
                return originalUrl.Substring(originalUrl.IndexOf(parentListServerRelativeUrl, StringComparison.InvariantCultureIgnoreCase) - 1).Replace(parentListServerRelativeUrl, string.Empty);
            }
        }

        /// <summary>
        /// Trailing slashes are kept, so ("a/", "b") gives "/a//b", and no parts gives "".
        /// </summary>
        public static string CombineRelativeUrl(params string[] parts)
        {
            string combinedUrl = string.Empty;

            foreach (string part in parts)
            {
                combinedUrl += GetFormattedRelativeUrl(part, true);
            }

            return combinedUrl;
        }

        /// <summary>
        /// Builds the same result as CombineRelativeUrl: each part gets a leading slash and the
        /// parts are joined in order.
        /// </summary>
        public static string CombineRelativeUrl2(params string[] parts)
        {
            string combinedUrl = string.Empty;

            foreach (string part in parts)
            {
                combinedUrl += GetFormattedRelativeUrl(part, true);
            }

            return combinedUrl;
        }

        /// <summary>
        /// Combines two or more urls
        /// </summary>
        /// <param name="parts">list of urls</param>
        /// <remarks>
        /// Combine("http://server/site/lists/", "/subsite/list") --> http://server/site/lists/subsite/list
        /// Combine("http://server/site/", "/subsite/list") --> http://server/site/subsite/list
        /// Combine("http://server/site", "/subsite/list") --> http://server/site/subsite/list
        /// Combine("http://server/site", "sub", "list") --> http://server/sitesublist
        /// Combine("http://server/site/list", "/sub/folder") --> http://server/site/list/sub/folder
        /// </remarks>
        public static string Combine(params string[] parts)
        {
            string combinedUrl = string.Empty;

            List<string> trimmedParts = new List<string>();

            foreach (string part in parts)
            {
                // Only trailing slashes are trimmed and the whole part is lowercased, so the
                // result is always lowercase and a part of just "/" becomes "".
                trimmedParts.Add(part.TrimEnd('/').ToLower());
            }

            // The first two parts are merged into one, which then takes the place of both, until a
            // single part is left.
            while (trimmedParts.Count > 1)
            {
                string combinedPart = string.Empty;
                string part1 = trimmedParts[0];
                string part2 = trimmedParts[1];

                string beforPart2 = string.Empty;
                string afterPart2 = string.Empty;

                // Every overlap length is tried from 1 upward and each match overwrites the one
                // before, so the longest overlap wins.
                for (int i = 1; i <= Math.Min(part1.Length, part2.Length); i++)
                {
                    int startIndex = part1.Length - i;
                    string substring1 = part1.Substring(startIndex, part1.Length - startIndex);

                    string substring2 = part2.Substring(0, i);

                    if (substring1.Equals(substring2, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        string sharedUrlPart = substring1;
                        // Only the overlapping text is removed from the end of part1 and the start
                        // of part2.
                        beforPart2 = part1.Substring(0, startIndex);
                        afterPart2 = part2.Substring(i);
                        combinedPart = beforPart2 + sharedUrlPart + afterPart2;
                    }
                }

                // With no overlap the parts are joined as they are, which is why ("site", "sub")
                // gives "sitesub" with no slash between them.
                if (string.IsNullOrEmpty(combinedPart))
                {
                    combinedPart = part1 + part2;
                }

                combinedUrl = combinedPart;

                trimmedParts.RemoveAt(0);
                // After RemoveAt(0) the second part is at index 0, so the merged text takes its
                // place.
                trimmedParts[0] = combinedUrl;
            }

            // A single part never enters the loop, so that part is returned as it is.
            return trimmedParts.Count > 0 ? trimmedParts[0] : combinedUrl;
        }
    }
}
