/*
 * Carries one call's broker settings as plain properties with no logic of their own. Strings stay
 * null and numbers stay zero until something sets them; Domain and Username are the exceptions.
 */
using System.Security;

namespace SourceCode.SmartObjects.Services.SharePoint
{
    /// <summary>
    /// The settings of one call to the broker: SharePointService.GetConfiguration fills them from
    /// the service instance configuration and its authentication, and the describe and execute
    /// builders read them.
    /// </summary>
    public class Configuration
    {
        public string SiteUrl { get; set; }
        public string AdminSiteUrl { get; set; }
        public string Version { get; set; }
        public bool DescribeSubsites { get; set; }
        public bool Dynamic { get; set; }
        public bool Office365 { get; set; }
        public int ServiceTimeOut { get; set; }
        public bool IncludeHiddenLists { get; set; }
        public bool IncludeHiddenLibraries { get; set; }
        public bool IncludeHiddenListFields { get; set; }
        public bool IncludeHiddenLibraryFields { get; set; }
        public int DocumentsThrottle { get; set; }
        public int ListItemsThrottle { get; set; }
        public bool UseInternalFieldNames { get; set; }
        public bool ParseLookupFieldValues { get; set; }
        public int LocaleId { get; set; }
        public bool IncludeViewItemLimit { get; set; }
        public bool ExcludeDeprecatedTerms { get; set; }
        public string HostServerConnString { get; set; }
        /// <summary>
        /// Domain and Username start empty rather than null, so they can be joined or checked for
        /// length before authentication fills them.
        /// </summary>
        public string Domain { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        /// <summary>
        /// The password is a SecureString rather than a string, so any code that reads it must
        /// convert it itself.
        /// </summary>
        public SecureString Password { get; set; }
        public string OAuthToken { get; set; }
        public string IncludedFields { get; set; }
        public string ExcludedFields { get; set; }
        public string IncludedLists { get; set; }
        public string ExcludedLists { get; set; }
    }
}
