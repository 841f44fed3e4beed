using System;
using SourceCode.SharePoint15.Event.WebService.Models;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Event.WebService.Helpers
{
    /// <summary>
    /// Contract for looking up list subscriptions and starting their workflows.
    /// </summary>
    public interface IEventHubHelper
    {
        #region Methods
        /// <summary>
        /// Retrieves sharepoint list subscription by list id
        /// </summary>
        /// <param name="listId">List Id</param>
        ListSubscription GetSharePointListSubscription(Guid listId);
   
        /// <summary>
        /// Starts the workflow for a list event, keyed by the same list id that
        /// GetSharePointListSubscription uses.
        /// </summary>
        void StartProcess(Guid listId, string siteUrl, string listDisplayName);

        #endregion
    }
}
