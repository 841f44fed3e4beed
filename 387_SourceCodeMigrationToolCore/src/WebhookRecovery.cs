namespace SourceCode.MigrationTool.Core
{
    /// <summary>
    /// Rollback details for one webhook subscription of a run, as the WebhookRecovery table holds
    /// them.
    /// </summary>
    public class WebhookRecovery
    {
        public string RunID { get; set; }
        public string DateTime { get; set; }
        public string SiteURL { get; set; }
        public string SubID { get; set; }
        public string ListID { get; set; }
        public string NotificationURL { get; set; }
        public string ExpirationDateTime { get; set; }
        public string ClientState { get; set; }
        public string Status { get; set; }
    }
}
