namespace SourceCode.SharePoint15.Event.WebService.Models
{
    /// <summary>
    /// A SharePoint list's webhook subscription as the integration settings SmartObject holds it.
    /// </summary>
    public class ListSubscription
    {
        public string ListId { get; set; }

        public string SiteURL { get; set; }

        public string ListDisplayName { get; set; }

        public string ChangeToken { get; set; }

        public string SubscriptionId { get; set; }
    }
}
