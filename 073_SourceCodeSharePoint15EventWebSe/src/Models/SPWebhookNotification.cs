namespace SourceCode.SharePoint15.Event.WebService.Models
{
    /// <summary>
    /// One notification of a SharePoint webhook call; its resource is the id of the changed list.
    /// </summary>
    public class SPWebhookNotification
    {
        public string SubscriptionId { get; set; }

        public string Resource { get; set; }

        public string SiteUrl { get; set; }

        public string WebId { get; set; }
    }
}
