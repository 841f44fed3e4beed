/*
 * Holds the names and setting keys for the two identity providers, Azure AD and SharePoint Online.
 * Each provider has a display name, lowercase type names and dotted setting keys for its tenant
 * and, for SharePoint, its site and resource.
 */
namespace SourceCode.Sync.Runtime.Cloud
{
    internal static class Constants
    {
        #region AAD
        internal static class AAD
        {
            internal const string ProviderName = "AAD";

            internal const string ProviderInstanceName = "";

            internal static readonly string[] ProviderTypeNames = new string[] { "aad" };

            internal const string TentantId = "aad.tenantDomain";
        }
        #endregion

        #region SPO
        internal static class SPO
        {
            internal const string ProviderName = "SP";

            /// <summary>
            /// Two type names are listed for SharePoint Online, "sp" and "spo", where Azure AD has
            /// one.
            /// </summary>
            internal static readonly string[] ProviderTypeNames = new string[] { "sp", "spo" };

            internal const string SiteUrl = "spo.siteUrl";

            internal const string TentantId = "spo.tenantId";

            internal const string ResourceId = "spo.resourceId";
        }
        #endregion
    }
}
