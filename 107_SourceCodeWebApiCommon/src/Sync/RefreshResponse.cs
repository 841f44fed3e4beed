using System;

namespace SourceCode.Web.Api.Common.Sync
{
    /// <summary>
    /// POCO for holding the Refresh record.
    /// </summary>
    [Serializable]
    public class RefreshResponse : RefreshBase
    {
        /// <summary>
        /// True when the server reports that something changed; false also when the reply could not
        /// be read.
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// Data for settings sync.
        /// </summary>
        public string SettingValues { get; set; }
        /// <summary>
        /// Data for <see cref="Rest.SmartObjectInfo"/> sync.
        /// </summary>
        public string Deleted { get; set; }
    }
}
