using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// Adds the K2 event receivers of a workflow to the lists and content types of a site,
    /// through its K2SPEvents service.
    /// </summary>
    public class Events : SharePointService
    {
        public Events(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>
        /// The object type tells what the events are raised for (items or documents of the list);
        /// the service adds them to the list's item receivers either way.
        /// </summary>
        public void AddEventsToList(string workflowFullName, string listName, K2SPObjectType objectType, K2SPEventReceiverType[] eventTypes, bool useDefaultCredentials, CredentialCache credentials)
        {
            GetService(useDefaultCredentials, credentials).AddEventsToList(listName, workflowFullName, eventTypes);
        }

        public void AddEventsToContentType(string workflowFullName, string contentTypeName, K2SPObjectType objectType, K2SPEventReceiverType[] eventTypes, bool useDefaultCredentials, CredentialCache credentials)
        {
            GetService(useDefaultCredentials, credentials).AddEventsToContentType(contentTypeName, workflowFullName, eventTypes);
        }

        private K2SPEvents GetService(bool useDefaultCredentials, CredentialCache credentials)
        {
            return GetService<K2SPEvents>(useDefaultCredentials ? null : credentials);
        }
    }
}
