using System;

namespace SourceCode.Hosting.Server.Services.Models
{
    /// <summary>
    /// Model class for Webhooks Subscription
    /// </summary>
    public class WebhooksSubscriptionModel
    {
        /// <summary>
        /// Gets or sets the Site Url
        /// </summary>
        public string SiteUrl { get; set; }

        /// <summary>
        /// Gets or sets the ListId
        /// </summary>
        public Guid ListId { get; set; }

        /// <summary>
        /// Gets or sets the Notification Url to be subscribed for a List
        /// </summary>
        public string NotificationUrl { get; set; }

        /// <summary>
        /// Gets or sets the Expiration Date Time for the List Subscription
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        
        /// <summary>
        /// Gets or sets the ClientState to be set when subscribing a List for Webhooks
        /// </summary>
        public string ClientState { get; set; }
    }
}
