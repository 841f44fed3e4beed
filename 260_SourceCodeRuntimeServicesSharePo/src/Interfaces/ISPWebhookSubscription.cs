/*
 * One webhook subscription on a SharePoint list: subscription and list Ids, list title, site URL,
 * notification URL, expiry time and client state.
 */
using System;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPWebhookSubscription
    {
        Guid SubscriptionId { get; set; }
        Guid ListId { get; set; }
        string ListTitle { get; set; }
        string SiteUrl { get; set; }
        string NotificationUrl { get; set; }
        DateTime ExpirationDateTime { get; set; }
        string ClientState { get; set; }
    }
}
