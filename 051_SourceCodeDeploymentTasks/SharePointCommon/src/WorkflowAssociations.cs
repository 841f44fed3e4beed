using System;
using System.IO;
using System.Net;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Common.WorkflowIntegration;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// Associates K2 workflows with the lists and content types of a site and uploads their
    /// ASP.NET forms, through its K2SPWorkflowAssociations service.
    /// </summary>
    public class WorkflowAssociations : SharePointService
    {
        public WorkflowAssociations(string siteURL)
            : base(siteURL)
        {
        }

        /// <returns>The id of the new association.</returns>
        public Guid AssociateWorkflowWithList(Guid featureID, string listName, string taskListName, string historyListName, string associationName,
            string workflowFullName, string formsTechnology, WorkflowStartOptions startOptions, CredentialCache credentials)
        {
            return GetService<K2SPWorkflowAssociations>(credentials).AssociateK2WorkflowWithList(featureID, listName, workflowFullName, associationName,
                taskListName, historyListName, ToService(startOptions), formsTechnology);
        }

        /// <returns>The id of the new association.</returns>
        public Guid AssociateWorkflowWithContentType(Guid featureID, string contentTypeName, string taskListName, string historyListName, string associationName,
            string workflowFullName, string formsTechnology, bool updateSiteAndListContentTypes, WorkflowStartOptions startOptions, CredentialCache credentials)
        {
            return GetService<K2SPWorkflowAssociations>(credentials).AssociateK2WorkflowWithContentType(featureID, contentTypeName, workflowFullName, associationName,
                taskListName, historyListName, ToService(startOptions), formsTechnology, updateSiteAndListContentTypes);
        }

        /// <summary>
        /// Sends a form page (or user control) with the assembly behind it to the site's layouts
        /// pages, each under its own file name.
        /// </summary>
        public bool UploadASPXPageFiles(string pageFile, string assemblyFile, CredentialCache credentials)
        {
            return GetService<K2SPWorkflowAssociations>(credentials).AddOrUpdateAspxFile(Path.GetFileName(pageFile), File.ReadAllBytes(pageFile),
                Path.GetFileName(assemblyFile), File.ReadAllBytes(assemblyFile));
        }

        private static K2SPWorkflowStartOptions ToService(WorkflowStartOptions startOptions)
        {
            if (startOptions == null)
                return new K2SPWorkflowStartOptions();
            return new K2SPWorkflowStartOptions
            {
                AllowStartManually = startOptions.AllowStartManually,
                RequireManageListPermission = startOptions.RequireManageListPermission,
                AllowStartOnCreate = startOptions.AllowStartItemCreated,
                AllowStartOnChange = startOptions.AllowStartItemChanged,
                AllowStartOnMajorCheckIn = startOptions.AllowStartOnMajorCheckIn
            };
        }
    }
}
