/*
 * Holds one webhook subscription on a list, with its notification URL, expiry, client state and
 * change token.
 */
using SourceCode.Runtime.Services.SharePoint.Interfaces;

using System;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    [Serializable()]
    public class WebhookSubscription : ISPWebhookSubscription, IEquatable<ISPWebhookSubscription>
    {
        public Guid SubscriptionId { get; set; }
        public Guid ListId { get; set; }
        public string ListTitle { get; set; }
        public string SiteUrl { get; set; }
        public string NotificationUrl { get; set; }
        public DateTime ExpirationDateTime { get; set; }
        public string ClientState { get; set; }
        public string ChangeToken { get; set; }

        /// <summary>
        /// Returns false for null and otherwise uses object's reference equality, so it is true
        /// only for the same instance; no property is compared.
        /// </summary>
        public bool Equals(ISPWebhookSubscription obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj != null && base.Equals(obj);
        }
    }
}
