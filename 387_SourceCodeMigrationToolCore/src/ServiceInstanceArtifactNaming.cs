/*
 * Builds names from site and list URLs. A readable display name comes from the lowercased host,
 * any explicit port and the path, with each slash turned into " - ". A system name comes from
 * passing such text through GetNameFromDisplay, which turns every non-word character into an
 * underscore and drops leading underscores. Instance, service object, SmartObject and management
 * names all end in that step. List names are first reduced by CombineUrlWithRelativeUrl to the
 * path below the root web.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.MigrationTool.Core
{
    public static class ServiceInstanceArtifactNaming
    {
        public static string GenerateInstanceSystemName(string siteUrl)
        {
            return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl));
        }

        public static string GenerateInstanceDisplayName(string siteUrl)
        {
            return FormatUrlForNaming(siteUrl);
        }

        public static string GenerateServiceObjectSystemName(string displayName)
        {
            return GetNameFromDisplay(displayName);
        }

        /// <summary>
        /// A title containing "_" makes the entity type name the source of the path. Otherwise the
        /// list's server-relative URL is used. Both are made relative to the root web with slashes
        /// stripped.
        /// </summary>
        public static string GenerateServiceObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName)
        {
            //List title sometimes changed because of special characters.
            //It is more reliable to use entity name as this one never changes
            if (listTitle.Contains("_"))
            { return GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, listEntityTypeName, true)); }

            return GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, listServerRelativeUrl, true));
        }

        public static string GenerateSmartObjectSystemName(string siteUrl, string serviceObjectSystemName)
        {
            // The instance display name and the service object name are joined by a space before
            // sanitising, so the space becomes an underscore.
            return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " " + serviceObjectSystemName);
        }

        public static string GenerateManagmentSmartObjectSystemName(string siteUrl, Execute.ManagmentSmartObjectType type)
        {
            // The enum value's member name is appended after the literal " Management " text.
            return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " Management " + type.ToString());
        }

        /// <summary>
        /// Combines a url with a relative url.
        /// </summary>
        public static string CombineUrlWithRelativeUrl(string url, string relativeUrl, bool stripStartAndTrailingSlash = false, bool returnFullUrl = false)
        {
            if (url == null)
                throw new ArgumentNullException("url");
            if (relativeUrl == null)
                throw new ArgumentNullException("relativeUrl");



            Uri siteUri = null;
            Uri relativeUri = null;
            Uri resultUri = null;

            string returnValue = string.Empty;

            try
            {
                // The base gets exactly one trailing slash so that it reads as a folder when its
                // AbsolutePath is compared and removed below.
                url = System.Globalization.CultureInfo.InvariantCulture + url.TrimStart('/').TrimEnd('/') + "/";
                // The leading "/" makes the relative part root-relative, so it is resolved against
                // the host rather than appended to the site path; it is expected to be a
                // server-relative path.
                relativeUrl = System.Globalization.CultureInfo.InvariantCulture + "/" + relativeUrl.TrimStart('/').TrimEnd('/') + "/";

                // If any of the three parses fails, the method skips to the end and returns an
                // empty string.
                if (Uri.TryCreate(url, UriKind.Absolute, out siteUri) && Uri.TryCreate(relativeUrl, UriKind.Relative, out relativeUri) && Uri.TryCreate(siteUri, relativeUri, out resultUri))
                {
                    if (returnFullUrl)
                    {
                        returnValue = resultUri.ToString();
                    }
                    else
                    {
                        if (siteUri.AbsolutePath.Equals("/"))
                        {
                            returnValue = resultUri.AbsolutePath;
                            returnValue = stripStartAndTrailingSlash ? returnValue.TrimStart('/').TrimEnd('/') : returnValue;
                            returnValue = Uri.UnescapeDataString(returnValue);
                            return returnValue;
                        }
                        else
                        { returnValue = Regex.Replace(resultUri.AbsolutePath, Regex.Escape(siteUri.AbsolutePath), string.Empty, RegexOptions.IgnoreCase); }
                    }
                    returnValue = stripStartAndTrailingSlash ? returnValue.TrimStart('/').TrimEnd('/') : returnValue;
                    // Escapes such as %20 come back as literal characters, so callers see readable
                    // path text.
                    returnValue = Uri.UnescapeDataString(returnValue);
                    return returnValue;
                }

                returnValue = stripStartAndTrailingSlash ? returnValue.TrimStart('/').TrimEnd('/') : returnValue;
                return returnValue;
            }
            finally
            {
                siteUri = null;
                relativeUri = null;
                resultUri = null;
            }

        }

        internal static string FormatUrlForNaming(string siteUrl, bool appendLocalPath = true)
        {
            // Lowercasing first makes names from the same URL in different casing identical.
            Uri u = new Uri(siteUrl.ToLowerInvariant());
            string returnValue = u.Host;

            // AbsoluteUri omits a scheme's default port, so only an explicit port such as 8080
            // gets added.
            if (u.AbsoluteUri.Contains(":" + u.Port))
                returnValue += " " + u.Port;

            if (!u.LocalPath.Equals("/") && appendLocalPath)
            {
                string s = u.LocalPath;
                if (s.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                    s = s.Substring(0, s.Length - 1);

                return (returnValue + s).Replace("/", " - ");
            }

            return returnValue;
        }

        public static string GetNameFromDisplay(string displayName)
        {
            // If nonalphanumerics are removed and then the first character is _, then remove it until we no longer start with _
            // This will ensure the name will also be CLS compliant.

            List<string> nonAlphaNumericTags = new List<string>();

            // Each match is one non-word character; a duplicate entry only repeats a replacement
            // that has already been made. Example: "server 8080 - sites - hr" becomes
            // "server_8080___sites___hr".
            foreach (Match m in Regex.Matches(displayName, @"\W"))
            {
                nonAlphaNumericTags.Add(m.Value);
            }

            foreach (string s in nonAlphaNumericTags)
            {
                displayName = displayName.Replace(s, "_");
            }

            return GetCLSCompliantName(displayName);
        }


        static string GetCLSCompliantName(string value)
        {
            // Counts the run of underscores at the start and removes only that run. Inner
            // underscores stay, and a value made only of underscores becomes empty.
            if (value.Contains("_") && value.StartsWith("_"))
            {
                int numberOfUnderscores = 0;

                for (int i = 0; i < value.Length; i++)
                {
                    if (value.Substring(i, 1) == "_")
                        numberOfUnderscores++;
                    else
                        break;
                }

                // Remove all leading _ characters, if any
                value = value.Remove(0, numberOfUnderscores);
            }

            return value;
        }
    }
}
