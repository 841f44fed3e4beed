using System.IO;
using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// The content types of a site, through its K2SPContentTypes service.
    /// </summary>
    public class ContentTypes : SharePointService
    {
        public ContentTypes(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>
        /// Adds (or updates) the task content type whose edit form is the given ASP.NET task form
        /// of a workflow.
        /// </summary>
        /// <returns>The id of the content type.</returns>
        public string UpdateFeatureWithAspxTaskFormContentType(string workflowFullName, string siteURL, string pagePath, string assemblyPath, CredentialCache credentials)
        {
            return GetService<K2SPContentTypes>(credentials).AddOrUpdateWorkflowTaskContentType(workflowFullName, Path.GetFileName(pagePath), Path.GetFileName(assemblyPath));
        }

        /// <summary>Whether the site has a content type of the given name.</summary>
        public bool Exists(string contentTypeName, CredentialCache credentials)
        {
            return GetService<K2SPContentTypes>(credentials).ContentTypeExist(contentTypeName);
        }
    }
}
