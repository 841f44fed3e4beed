using System;

namespace SourceCode.Web.Api.Common.Sync
{
    /// <summary>
    /// Base refresh POCO.
    /// </summary>
    [Serializable]
    public class RefreshBase
    {
        /// <summary>
        /// Hash of the smartobject backup file.
        /// </summary>
        public int? SmoChecksum { get; set; }
        /// <summary>
        /// Hash of the CORS settings.
        /// </summary>
        public int? CorsChecksum { get; set; }
        /// <summary>
        /// Timestamp for comparison.
        /// </summary>
        public DateTime? Timestamp { get; set; }
        /// <summary>
        /// Serialized <see cref="Rest.SmartObjectInfo"/> collection.
        /// </summary>
        public string SmartObjects { get; set; }
    }
}
