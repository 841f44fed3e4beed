using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.Hosting.Server.Services.Interfaces
{
    /// <summary>
    /// Interface for Event Processor Data Service
    /// </summary>
    public interface IEventProcessorDataService : IK2DataService
    {
        /// <summary>
        /// Create Webhook Subscription
        /// </summary>
        /// <param name="webhooksSubscriptionModel">Webhook Subscription Model</param>
        /// <returns>Subscribed List id and Subscription Id</returns>
        ListSubscription CreateListSubscription(Models.WebhooksSubscriptionModel webhooksSubscriptionModel);

        /// <summary>
        /// Gets the expired subscriptions which are about to expire in less than 2 days.
        /// </summary>
        /// <returns>List of ListSubscriptions</returns>
        List<ListSubscription> GetExpiredSubscriptions();

        /// <summary>
        /// Gets all subscriptions.
        /// </summary>
        /// <returns>List of ListSubscriptions</returns>
        List<ListSubscription> GetAllSubscriptions();

        /// <summary>
        /// Gets the subscription for a List Id.
        /// </summary>
        /// <param name="listId">List Id</param>
        /// <returns>List of ListSubscriptions</returns>
        List<ListSubscription> GetSubscriptions(Guid listId);

        /// <summary>
        /// Renew Subscription
        /// </summary>
        /// <param name="subscriptions"></param>
        /// <returns></returns>
        bool RenewSubscription(List<ListSubscription> subscriptions);

        /// <summary>
        /// Returns a table whose first row holds SiteURL, ListId, ChangeToken, SubscriptionId and
        /// ListDisplayName for the list, as EventProcessor reads them.
        /// </summary>
        DataTable ProcessListChanges(Guid listId);

        bool DeleteListSubscription(string SiteURL, Guid ListId, string ChangeToken, Guid ClientState, Guid SubscriptionId);

        void ExecuteProcessListChanges(Hosting.Server.Interfaces.IConfigurationManager configurationManager, string SiteURL, Guid ListId, string ChangeToken, string ListDisplayName);

        /// <summary>
        /// A null SubscriptionId is used to store the details before a subscription exists. The
        /// expiration date and change token may be omitted, as the renewal path does.
        /// </summary>
        void UpdateWebhookDetails(Guid listId, Guid? SubscriptionId, DateTime? expirationDateTime = null, string changeToken = null);

        /// <summary>
        /// EventProcessor deletes the subscription only when this returns an empty list; a null
        /// result throws in the caller.
        /// </summary>
        List<string> GetWorkflowByListId(Guid listId);

        /// <summary>
        /// May return null; the caller then keeps the token it passed in.
        /// </summary>
        string ResetChangeToken(string changeToken, string siteURL, Guid listId);

        /// <summary>
        /// Called after each successful change-processing run for the list.
        /// </summary>
        bool RemoveDiscardedCheckouts(string siteURL, Guid listId);
    }
}
