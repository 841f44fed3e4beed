/*
 * Carries the list title, server URL and site-relative URL fixed by the constructor, plus settable
 * workflow name and event type strings.
 */
namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    public class SharePointNamespaceContext
    {
        public string WorkflowName { get; set; }
        public string EventType { get; set; }
        public string ListTitle { get; set; }
        public string ServerUrl { get; set; }
        public string SiteRelativeUrl { get; set; }

        /// <summary>
        /// WorkflowName and EventType stay null until set.
        /// </summary>
        public SharePointNamespaceContext(string listTitle, string serverUrl, string siteRelativeUrl)
        {
            ListTitle = listTitle;
            ServerUrl = serverUrl;
            SiteRelativeUrl = siteRelativeUrl;
        }
    }
}
