using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.SharePoint15.Utilities
{
    public static class ServiceInstanceArtifactNaming
    {
        /// <summary>
        /// Generates a system name for a service instance based on the root web url of 
        /// the site being configured.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public static string GenerateInstanceSystemName(string siteUrl)
        {
            return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl));
        }

        /// <summary>
        /// Generates a display name based on the root web url of the site being configured.
        /// The system name will inherit this display value.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public static string GenerateInstanceDisplayName(string siteUrl)
        {
            return FormatUrlForNaming(siteUrl);
        }

        /// <summary>
        /// Generates a system name for the service object.
        /// </summary> 
        /// <param name="displayName">
        /// the display name of the listitem that will eventually be converted to the service object's system name
        /// </param>
        /// <returns></returns>
        public static string GenerateServiceObjectSystemName(string displayName)
        {
            return GetNameFromDisplay(displayName);
        }

        /// <summary>
        /// Generates a systemname for the service object. This methods checks if the list is a document library or default list. In the case of document libraries, the intial naming convention is applied to prevent duplication
        /// with the older service object methods. 
        /// </summary>
        /// <param name="rootWebUrl"></param>
        /// <param name="listTitle"></param>
        /// <param name="listServerRelativeUrl"></param>
        /// <param name="listEntityTypeName"></param>
        /// <param name="connection">An optional open connection to the server</param>
        /// <returns></returns>
        public static string GenerateServiceObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName, BaseAPIConnection connection = null)
        {
            // An underscore anywhere in the list title is taken to mean a document library. Such
            // titles go through the server lookup; all other titles are named from the combined
            // URL alone.
            var isDocumentLibrary = listTitle.Contains('_');

            return isDocumentLibrary ? GetSmartObject(rootWebUrl, listServerRelativeUrl, listEntityTypeName, connection) : GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, listServerRelativeUrl, true));
        }

        public static string GetSmartObject(string rootWebUrl, string listServerRelativeUrl, string listEntityTypeName, BaseAPIConnection connection)
        {
            // Get the new-style document library service object system name
            var smartObjectManagementServer = new SmartObjectManagementServer();

            // A connection is opened from the "HostServer" connection string only when none is
            // passed in, and the finally block closes only that self-opened connection. A
            // connection supplied by the caller is left open.
            if (connection == null)
            {
                smartObjectManagementServer.CreateConnection();
                smartObjectManagementServer.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
            }
            else
            {
                smartObjectManagementServer.Connection = connection;
            }

            try
            {
                string systemName = null;

                //Backup and restore may cause service instance duplication. This method checks for existing service objects that have the same natural key as the one being generated.
                var previousServiceObjectName = GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, listEntityTypeName, true));
                var previousSmartObjectName = GenerateSmartObjectSystemName(rootWebUrl, previousServiceObjectName);

                // Check to see if the service object name we start with already exists
                if (smartObjectManagementServer.GetSmartObjects(previousSmartObjectName).SmartObjects.Count > 0)
                {
                    systemName = previousServiceObjectName;
                }

                var newServiceObjectSystemName = GenerateNewServiceObjectSystemName(rootWebUrl, listServerRelativeUrl, listEntityTypeName);
                var newSmartObjectName = GenerateSmartObjectSystemName(rootWebUrl, newServiceObjectSystemName);

                // Check to see if the service object name we start with already exists
                if (smartObjectManagementServer.GetSmartObjects(newSmartObjectName).SmartObjects.Count > 0)
                {
                    systemName = newServiceObjectSystemName;
                }

                if (!string.IsNullOrEmpty(systemName))
                    return systemName;

                return newServiceObjectSystemName;
            }
            finally
            {
                if (connection == null)
                    smartObjectManagementServer.Connection.Close();
            }
        }

        private static string GenerateNewServiceObjectSystemName(string rootWebUrl, string listServerRelativeUrl, string listEntityTypeName)
        {
            // Removing "/Lists" and then the last path segment leaves the list's parent folder,
            // and the entity type name is appended to it. Example: "/sites/a/Lists/Tasks" with
            // entity "TasksList" gives "/sites/a/TasksList". A path with no '/' makes LastIndexOf
            // return -1, and Substring then throws.
            var absoluteListUrl = listServerRelativeUrl.Replace(@"/Lists", string.Empty);

            // join rootWebUrl with Folder url + entityTypeName
            var url = $@"{absoluteListUrl.Substring(0, absoluteListUrl.LastIndexOf('/'))}/{listEntityTypeName}";

            return GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, url, true));
        }

        /// <summary>
        /// Generates a new smart object system name
        /// </summary>
        /// <param name="serviceObjectSystemName"></param>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public static string GenerateSmartObjectSystemName(string siteUrl, string serviceObjectSystemName)
        {
            return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " " + serviceObjectSystemName);
        }

        /// <summary>
        /// Generates a management SmartObject's system name
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GenerateManagmentSmartObjectSystemName(string siteUrl, ManagmentSmartObjectType type)
        {
            return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " Management " + type.ToString());
        }
        
        public static string CombineUrlWithRelativeUrl(string url, string relativeUrl, bool stripStartAndTrailingSlash = false, bool returnFullUrl = false)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            if (relativeUrl == null)
            {
                throw new ArgumentNullException("relativeUrl");
            }

            Uri baseUri = null;
            Uri relativeUri = null;
            Uri url2 = null;
            var result = string.Empty;

            try
            {
                url = $"{CultureInfo.InvariantCulture}{url.TrimStart('/').TrimEnd('/')}/";
                relativeUrl = $"{CultureInfo.InvariantCulture}/{relativeUrl.TrimStart('/').TrimEnd('/')}/";

                var createBaseUri = Uri.TryCreate(url, UriKind.Absolute, out baseUri);

                var createRelativeUri = createBaseUri && Uri.TryCreate(relativeUrl, UriKind.Relative, out relativeUri);

                var combineUri = createBaseUri && createRelativeUri && Uri.TryCreate(baseUri, relativeUri, out url2);

                if (createBaseUri && createRelativeUri && combineUri)
                {
                    if (returnFullUrl)
                    {
                        result = url2.ToString();
                    }
                    else
                    {
                        // For a root base path the whole combined path is returned. Otherwise the
                        // base path is removed case-insensitively wherever it occurs, which gives
                        // a path relative to the site.
                        if (baseUri.AbsolutePath.Equals("/"))
                        {
                            result = url2.AbsolutePath;
                            result = stripStartAndTrailingSlash ? result.TrimStart('/').TrimEnd('/') : result;
                            result = Uri.UnescapeDataString(result);

                            return result;
                        }

                        result = Regex.Replace(url2.AbsolutePath, Regex.Escape(baseUri.AbsolutePath), string.Empty, RegexOptions.IgnoreCase);
                    }

                    result = stripStartAndTrailingSlash ? result.TrimStart('/').TrimEnd('/') : result;
                    result = Uri.UnescapeDataString(result);

                    return result;
                }
                else
                {
                    // When any of the URIs cannot be built, an empty string is returned rather
                    // than an exception.
                    result = stripStartAndTrailingSlash ? result.TrimStart('/').TrimEnd('/') : result;

                    return result;
                }
            }
            finally
            {
                baseUri = null;
                relativeUri = null;
                url2 = null;
            }
        }

        /// <summary>
        /// Formats a URL for use in naming components.
        /// Represents <see cref="System.Uri.Host"/> as the main part of the name,
        /// followed by the <see cref="System.Uri.LocalPath"/> replacing slashes with dashes. 
        /// </summary>
        /// <param name="siteUrl">URL passed will be processed and formatted.</param>
        /// <param name="appendLocalPath">Optional parameter to append the local path to the formatted name. True by default.</param>
        /// <returns>Formatted name that can be used as a component of naming.</returns>
        internal static string FormatUrlForNaming(string siteUrl, bool appendLocalPath = true)
        {
            // The URL is lower-cased first, so names built from it do not depend on the case of
            // the URL. A relative or invalid URL makes the Uri constructor throw.
            var url = new Uri(siteUrl.ToLowerInvariant());
            var hostString = url.Host;

            if(url.AbsoluteUri.Contains(":" + url.Port))
                hostString +=  " " + url.Port;

            if (!url.LocalPath.Equals("/") & appendLocalPath)
            {
                var localPath = url.LocalPath;
                if (localPath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                    localPath = localPath.Substring(0, localPath.Length - 1);

                return (hostString + localPath).Replace("/", " - ");
            }

            return hostString;
        }

        public static string GetNameFromDisplay(string displayName)
        {
            // Every non-word character becomes an underscore. Example: "h 8080 - a" becomes
            // "h_8080___a".
            var matches = Regex.Matches(displayName, @"\W");
            foreach (Match match in matches)
            {
                displayName = displayName.Replace(match.Value, "_");
            }
            return GetCLSCompliantName(displayName);
        }

        private static string GetCLSCompliantName(string value)
        {
            // this is a workaround to ensure that the big 3 in CALRELIO Studio don't cause the Smart Objects we generate to break.
            if (value.Contains("_") && value.StartsWith("_"))
            {
                var count = 0; // hopefully this number will count the amount of underscores at the start of the Service Object's system name
                for (var i = 0; i < value.Length; i++)
                {
                    if (value.Substring(i, 1) == "_") count += 1;
                    else break;
                }
                // remove the number of counts from the beginning of the string
                value = value.Remove(0, count);
            }
            return value;
        }
    }
}
