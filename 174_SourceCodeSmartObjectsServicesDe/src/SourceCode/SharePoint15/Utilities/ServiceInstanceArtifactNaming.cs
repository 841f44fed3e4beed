using System;
using System.Globalization;
using System.Text.RegularExpressions;

using SourceCode.SmartObjects.Management;

namespace SourceCode.SharePoint15.Utilities
{
    /// <summary>
    /// Static helpers that turn a site URL and list details into artifact names. The same inputs
    /// always give the same name, so callers can rebuild a name instead of storing it.
    /// </summary>
    public static class ServiceInstanceArtifactNaming
    {

        /// <summary>
        /// Generates the service instance system name for the service instance
        /// </summary>
        /// <param name="siteUrl">The site URL that is used to generate the name</param>
        public static string GenerateInstanceSystemName(string siteUrl)
        {
            // The system name is the display name with every non-word character turned into "_"
            // and any leading underscores removed. For example "spsite 8080 - sites - dev" becomes
            // "spsite_8080___sites___dev".
            return ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(siteUrl));
        }

        /// <summary>
        /// Generates the display name for the service instance
        /// </summary>
        /// <param name="siteUrl">The site URL that is used to generate the name</param>
        public static string GenerateInstanceDisplayName(string siteUrl)
        {
            return ServiceInstanceArtifactNaming.FormatUrlForNaming(siteUrl, true);
        }

        /// <summary>
        /// Retrieves the service object system name
        /// </summary>
        /// <param name="displayName">The service object display name.</param>
        public static string GenerateServiceObjectSystemName(String displayName)
        {
            return ServiceInstanceArtifactNaming.GetNameFromDisplay(displayName);
        }

        /// <summary>
        /// This will be the base SO Name
        /// Name of the SO will be stripped mof, for special chars
        /// </summary>
        public static string GenerateServiceObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName, SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection = null)
        {
            // Only a title that contains "_" sends the name through the management server lookup.
            // Any other title gives a name built from the list URL alone, with no server call.
            if (listTitle.Contains("_"))
            //will only use list titles in GUID naming if the List Title has an _ in the name
            //Typically Library titles will have this as having a space will automatically add an _
            {
                return GetSmartObject(rootWebUrl, listServerRelativeUrl, listEntityTypeName, connection);
            }
            else
            {
                // The list URL is made relative to the root web and its slashes are stripped
                // before it is turned into a system name.
                return ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(ServiceInstanceArtifactNaming.CombineUrlWithRelativeUrl(rootWebUrl, listServerRelativeUrl, true, false));
            }
        }

        /// <summary>
        /// Because the GUID is now just using the list url we need to check if one exists.  If it does then return that GUID
        /// if one does not exist then using the logic of the pervious GUID within the listTitle check is performed
        /// this should now prevent duplicate SO names/GUID after a restore * TFS Bug 36098
        /// </summary>
        public static string GetSmartObject(string rootWebUrl, string listServerRelativeUrl, string listEntityTypeName, SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection)
        {
            // When a connection is passed in, the caller keeps ownership of it and it is left
            // open. Only a connection opened here is closed in the finally block.
            SmartObjectManagementServer managementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();

            if (connection == null)
            {
                managementServer.CreateConnection();
                // This needs a "HostServer" entry in the application config. Without it the
                // indexer returns null, and reading ConnectionString throws before the try block
                // starts.
                managementServer.Connection.Open(System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
            }
            else
            {
                managementServer.Connection = connection;
            }

            try
            {
                string objectGUID = null;

                //This will check if the listTitled GUID now exists.
                string newServiceObjectName = GenerateServiceObjectSystemName(ServiceInstanceArtifactNaming.CombineUrlWithRelativeUrl(rootWebUrl, listEntityTypeName, true, false));
                // The server is queried by SmartObject name, which is the instance display name
                // plus the service object name. A bare service object name would not match.
                string sobjectName = GenerateSmartObjectSystemName(rootWebUrl, newServiceObjectName);
                if (managementServer.GetSmartObjects(sobjectName).SmartObjects.Count > 0)
                    objectGUID = newServiceObjectName;

                //This will check if the SO used to be under the "title name if the list does not exist
                string oldSOName = GenerateNewServiceObjectSystemName(rootWebUrl, listServerRelativeUrl, listEntityTypeName);
                string oldsobjectName = GenerateSmartObjectSystemName(rootWebUrl, oldSOName);
                // When both candidates exist, this check runs second and overwrites the first
                // match, so the older name wins.
                if (managementServer.GetSmartObjects(oldsobjectName).SmartObjects.Count > 0)
                    objectGUID = oldSOName;

                // If neither name exists on the server, the older name is returned anyway. New
                // objects therefore follow the same pattern that earlier runs used.
                if (!string.IsNullOrEmpty(objectGUID))
                    return objectGUID;

                //this has to be set to old as the service instance does not exist.
                return oldSOName;
            }
            finally
            {
                if (connection == null)
                {
                    managementServer.Connection.Close();
                }
            }          
        }

        /// <summary>
        /// Changes the List ServerRelativeUrl Default naming path from {list title}/[some other words] >> {list entitytype (name)}/{[some other words] - when returning to the original method the GUID will be the original name
        /// </summary>
        private static string GenerateNewServiceObjectSystemName(string rootWebUrl, string listServerRelativeUrl, string listEntityTypeName)
        {
            // Every "/Lists" substring is removed, not only a leading segment.
            string relativeUrl = listServerRelativeUrl.Replace("/Lists", string.Empty);
            // The last path segment is replaced with the entity type name. A URL with no '/' left
            // makes LastIndexOf return -1, and Substring then throws.
            string relativeUrls = string.Format("{0}/{1}", relativeUrl.Substring(0, relativeUrl.LastIndexOf('/')), listEntityTypeName);
            return ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, relativeUrls, true, false));
        }

        public static string GenerateSmartObjectSystemName(string siteUrl, string serviceObjectSystemName)
        {
            return ServiceInstanceArtifactNaming.GetNameFromDisplay(
                ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(siteUrl)
                + " "
                + serviceObjectSystemName);
        }

        /// <summary>
        /// The enum name is placed inside the display text. For example Site gives "&lt;instance
        /// display&gt; Management Site" before the name is sanitised.
        /// </summary>
        public static string GenerateManagmentSmartObjectSystemName(string siteUrl, ManagmentSmartObjectType type)
        {
            return ServiceInstanceArtifactNaming.GetNameFromDisplay(string.Concat(new string[] {
                                                                            ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(siteUrl),
                                                                            " Management ",
                                                                            type.ToString(),
                                                                        }));
        }

        /// <summary>
        /// Retrieve a fully qualified fully encoded url with a starting or trailing slash from a relative path.
        /// </summary>
        /// <remarks>
        /// Relative urls are a powerful way to specify a remote location, because it can be resolved, for example on a web page. 
        /// Most programming environments and languages will resolve a relative url depending on the current location of the running code. 
        /// This however when it comes to logging, saving it in a database or saving it to the cloud... is not what we want because who knows in which context it's resolved. 
        /// This method provides a way to retrieve the fully qualified url, or the path relative to the base url. 
        /// </remarks>
        /// <example>
        /// CombineUrlWithRelativeUrl("http://spsite/", "/sites/devdays/list/")
        /// </example>
        /// <param name="url">The url must be in the following form: protocol:///path_or_query#fragment</param>
        public static string CombineUrlWithRelativeUrl(String url, String relativeUrl, Boolean stripStartAndTrailingSlash = false, Boolean returnFullUrl = false)
        {
            if (url == null) { throw new ArgumentNullException("url"); }
            if (relativeUrl == null) { throw new ArgumentNullException("relativeUrl"); }

            Uri baseUri = null;
            Uri relativePath = null;
            Uri absoluteUri = null;
            String absoluteUrl = String.Empty;

            try
            {
                // Both parts are normalised to a single trailing slash, and the relative part also
                // gets a leading slash, so Uri combining does not drop base path segments.
                url = String.Concat(CultureInfo.InvariantCulture, url.TrimStart('/').TrimEnd('/'), "/");
                relativeUrl = String.Concat(CultureInfo.InvariantCulture, "/", relativeUrl.TrimStart('/').TrimEnd('/'), "/");

                // If any part fails to parse, the method skips to the fallback and returns an
                // empty string instead of throwing.
                if (Uri.TryCreate(url, UriKind.Absolute, out baseUri)
                    && Uri.TryCreate(relativeUrl, UriKind.Relative, out relativePath)
                    && Uri.TryCreate(baseUri, relativePath, out absoluteUri))
                {
                    if (returnFullUrl)
                    {
                        absoluteUrl = absoluteUri.ToString();
                    }
                    else
                    {
                        //To take into account use case @"https://spsite" it only has a host and absolutepath is empty (so root site collection)
                        if (baseUri.AbsolutePath.Equals("/"))
                        {
                            absoluteUrl = absoluteUri.AbsolutePath;
                            absoluteUrl = stripStartAndTrailingSlash ? absoluteUrl.TrimStart('/').TrimEnd('/') : absoluteUrl;
                            absoluteUrl = Uri.UnescapeDataString(absoluteUrl);
                            return absoluteUrl;
                        }

                        // The base path is used as a regex pattern and every case-insensitive
                        // occurrence is removed, not only the prefix.
                        absoluteUrl = Regex.Replace(absoluteUri.AbsolutePath, baseUri.AbsolutePath, String.Empty, RegexOptions.IgnoreCase);
                    }                

                    absoluteUrl = stripStartAndTrailingSlash ? absoluteUrl.TrimStart('/').TrimEnd('/') : absoluteUrl;
                    // Unescaping happens last, so names carry the literal characters rather than
                    // %-escapes, such as "%20" becoming a space.
                    absoluteUrl = Uri.UnescapeDataString(absoluteUrl);

                    return absoluteUrl;
                }
                absoluteUrl = stripStartAndTrailingSlash ? absoluteUrl.TrimStart('/').TrimEnd('/') : absoluteUrl;
                return absoluteUrl;
            }
            finally
            {
                baseUri = null;
                relativePath = null;
                absoluteUri = null;
            }
        }

        /// <summary>
        /// This method will be used to convert the inputed SharePoint Site Root Web URL into a format that
        /// can be used in naming the Smart Objects, Service Objects and CALRELIO Web Services
        /// </summary>
        internal static string FormatUrlForNaming(string siteUrl, bool appendLocalPath = true)
        {
            // The URL is lowercased first so names do not depend on how the URL was cased. An
            // invalid or relative URL throws UriFormatException.
            Uri sharepointUrl = new Uri(siteUrl.ToLowerInvariant());
            //generate the display name
            string displayName = sharepointUrl.Host; // + local path
            //need to check for a port number that is written in the url
            if (sharepointUrl.AbsoluteUri.Contains(String.Concat(":", sharepointUrl.Port)))
                displayName = string.Concat(displayName, " ", sharepointUrl.Port);
            if (!sharepointUrl.LocalPath.Equals("/") && appendLocalPath)
            {
                string localPath = sharepointUrl.LocalPath;
                //need to check that the last character is not a "/", if so we need to remove it
                if (localPath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                    localPath = localPath.Substring(0, localPath.Length - 1);
                return (displayName + localPath).Replace("/", " - ");
            }
            return displayName;
        }

        /// <summary>
        /// Returns the object system name the generate management SO system name
        /// Thus it will return Test_SmartObjectName for Test.SmartObjectName
        /// </summary>
        public static string GetNameFromDisplay(string displayName)
        {
            //seeing as the names cannot contain any special chars, replace them with "_"
            foreach (Match match in Regex.Matches(displayName, "\\W"))
            {
                // Each \W match is one character, so Replace on its value swaps every copy of that
                // character. Matches that repeat a character replace nothing further.
                displayName = displayName.Replace(match.Value, "_"); //since match may only be of length one otherwise problems would have been experienced with the special chars before
            }
            //need to make sure that the name is CLS compliant, do not need to take into account package string table
            return GetCLSCompliantName(displayName);
        }

        /// <summary>
        /// This method will be used to ensure that the name is CLS compliant and nothing starts with '_'
        /// </summary>
        private static string GetCLSCompliantName(string value)
        {
            //need to check if the name starts with an _ or contains only _
            if (value.Contains("_"))
            {
                // Only leading underscores are removed. A value made only of underscores becomes
                // an empty string.
                if (value.StartsWith("_"))
                {
                    //need to find out how many unerscores there are to remove
                    int underscoreMarker = 0;
                    for (int count = 0; count < value.Length; count++)
                    {
                        if (!(value.Substring(count, 1) == "_"))
                            break;
                        underscoreMarker++;
                    }
                    value = value.Remove(0, underscoreMarker); //remove only those until the wanted char is 
                }
            }
            return value;
        }

    }

}
