using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// The K2 workflow entries of a site's hidden workflow integration list, through its
    /// K2SPWorkflowAssociations service.
    /// </summary>
    public class WorkflowIntegration : SharePointService
    {
        public WorkflowIntegration(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>
        /// Adds the entry of a workflow to the list, or updates it: the servers it runs on, the
        /// events and associations (each with a leading comma) it is started by, its folio and
        /// metadata. The site URL names the site of the entry, which is this client's site.
        /// </summary>
        public void AddK2WorkflowListItem(string siteURL, string workflowFullName, string k2ServerName, string k2ManagementServerName,
            string listTitle, string sharePointServiceSiteURL, string folio, string events, string association, string metaData,
            string formsTechnology, bool setUserPermissionsOnStart, CredentialCache credentials)
        {
            GetService<K2SPWorkflowAssociations>(credentials).AddOrUpdateK2WorkflowListItem(workflowFullName, k2ServerName, k2ManagementServerName,
                listTitle, sharePointServiceSiteURL, folio, events, association, metaData, formsTechnology, setUserPermissionsOnStart);
        }
    }
}
