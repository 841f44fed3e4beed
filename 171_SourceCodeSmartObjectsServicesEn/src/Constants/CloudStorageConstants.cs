namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Constants
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Holds all the string constants used throughout this service.
    /// </summary>
    internal static class CloudStorageConstants
    {
        /// <summary>
        /// The CALRELIO <c>System Name</c>.
        /// <para>Must be lowercase.</para>
        /// </summary>
        public const string K2SystemName = "com_k2_cloud_storage_";

        /// <summary>
        /// The CALRELIO <see cref="K2SystemName"/> length.
        /// </summary>
        public static readonly int K2SystemNameLength = K2SystemName.Length;

        /// <summary>
        /// The iso dates query string parameter.
        /// </summary>
        public const string IsoDatesQueryStringParameter = "isoDates";

        /// <summary>
        /// The fetch tags query string parameter.
        /// </summary>
        public const string FetchTagsQueryStringParameter = "fetchTags";

        /// <summary>
        /// The next page querystring parameter.
        /// </summary>
        public const string NextPageQuerystringParameter = "nextPage";

        /// <summary>
        /// The ce page.
        /// </summary>
        public const string CePage = "page";

        /// <summary>
        /// The ce page size.
        /// </summary>
        public const string CePageSize = "pageSize";

        /// <summary>
        /// The ce provider next page.
        /// </summary>
        public const string CeProviderNextPage = "providerNextPage";

        /// <summary>
        /// The authorization header.
        /// </summary>
        public const string AuthorizationHeader = "Authorization";

        /// <summary>
        /// The scnull.
        /// </summary>
        public const string Scnull = "scnull";

        /// <summary>
        /// The element id box.
        /// </summary>
        public const string ElementIdBox = "box";

        /// <summary>
        /// The element id onedrive.
        /// </summary>
        public const string ElementIdOneDrive = "onedrivev2";

        /// <summary>
        /// The name of the broker
        /// </summary>
        public const string BrokerName = "CloudStorageBroker";
    }

    internal static class Defaults
    {
        /// <summary>
        /// Root address used to build the elements API base address.
        /// </summary>
        public static readonly Uri CeAuthority = new Uri("https://staging.cloud-elements.com");
        public static readonly Uri CeElementsBaseUrl = new Uri(CeAuthority, FormattableString.Invariant($"elements/api-v2"));
        /// <summary>
        /// Negative value meaning slow call logging is off.
        /// </summary>
        public const int LogMethodAfterDuration = -1;
    }
}
