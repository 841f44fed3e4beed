namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Contract for services that keep change-notification subscriptions on site lists; lists are
    /// identified by Guid, and every operation except change processing reports success as a bool.
    /// </summary>
    public interface IEventProcessor : IHostableService, IHostableType
    {
        /// <summary>
        /// The method used to create a webhook subscription
        /// </summary>
        bool CreateListSubscription(System.Guid listId, string siteURL, string notificationUrl);

        /// <summary>
        /// Renews the webhook subscription
        /// </summary>
        bool RenewSubscription(bool refreshAll = false);

        /// <summary>
        /// Updates the existing webhook subscription on the list
        /// </summary>
        bool UpdateListSubscription(System.Guid listId);

        /// <summary>
        /// Deletes the webhook subscription on the list
        /// </summary>
        bool DeleteListSubscription(System.Guid listId);

        /// <summary>
        /// Processes changes in the list
        /// </summary>
        void ProcessListChanges(System.Guid listId);
    }
}
