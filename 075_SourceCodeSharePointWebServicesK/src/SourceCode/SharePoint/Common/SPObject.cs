using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;

namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// The SharePoint objects one web service call works on: the site and web it opened and the
    /// list, folder, item, content type, feature and workflow pieces the functions resolve in turn.
    /// Disposing it closes the web and the site.
    /// </summary>
    public class SPObject : IDisposable
    {
        public SPSite SPSite { get; set; }
        public SPWeb SPWeb { get; set; }
        public SPList SPList { get; set; }
        public SPFolder SPFolder { get; set; }
        public SPListItem SPListItem { get; set; }
        public SPContentType SPContentType { get; set; }
        public SPFeature SPSiteFeature { get; set; }
        public SPWorkflow SPWorkflow { get; set; }
        public SPWorkflowAssociation SPWorkflowAssociation { get; set; }
        public SPWorkflowTemplate SPWorkflowTemplate { get; set; }

        /// <summary>
        /// The list of the current web with the given title, or null when the web holds none.
        /// </summary>
        public SPList GetList(string listName)
        {
            return SPWeb.Lists.TryGetList(listName);
        }

        public void Dispose()
        {
            if (SPWeb != null)
            {
                SPWeb.Dispose();
                SPWeb = null;
            }
            if (SPSite != null)
            {
                SPSite.Dispose();
                SPSite = null;
            }
        }
    }
}
