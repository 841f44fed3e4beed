using System;

namespace SourceCode.Web.Api.Common.Sync
{
    /// <summary>
    /// Container to hold the input parameters that can be passed in.
    /// </summary>
    [Serializable]
    public class RefreshInput : RefreshBase
    {
        /// <summary>
        /// Service for which to refresh records. Currently only <c>OAuthResource</c> and <c>CorsSettings</c>
        /// </summary>
        public string ServiceType { get; set; }
    }
}
