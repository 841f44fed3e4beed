/*
 * Holds one recovery entry for a remote receiver as plain string properties.
 */
namespace SourceCode.MigrationTool.Core
{
    public class RERRecovery
    {
        public string RunID { get; set; }
        /// <summary>
        /// This is a string, not System.DateTime, so no date parsing happens here.
        /// </summary>
        public string DateTime { get; set; }
        public string SiteURL { get; set; }
        public string ListID { get; set; }
        public string RemoteReceiverTypes { get; set; }
        public string RemoteReceiverURL { get; set; }
        public string ExtraData { get; set; }
        public string SettingID { get; set; }
        public string Status { get; set; }
    }
}
