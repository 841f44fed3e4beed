using System;
using System.Collections.Generic;
using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// The K2 workflow features of a site, through its K2SPFeatures service.
    /// </summary>
    public class Features : SharePointService
    {
        private readonly bool _useDefaultCredentials;

        /// <param name="useDefaultCredentials">True to call with the caller's own credentials
        /// instead of the ones each call gives.</param>
        public Features(string siteURL, bool useDefaultCredentials)
            : base(siteURL)
        {
            _useDefaultCredentials = useDefaultCredentials;
        }

        /// <summary>
        /// Adds the workflow feature of a workflow, with its start, task and modification forms
        /// (none when it is formless), to the farm and activates it on the site.
        /// </summary>
        /// <returns>The id of the feature.</returns>
        public Guid AddWorkflowFeature(string workflowFullName, bool formless, string description, K2SPStartForms startForms,
            List<K2SPTaskForm> taskForms, List<K2SPModificationForm> modificationForms, CredentialCache credentials)
        {
            return GetService<K2SPFeatures>(_useDefaultCredentials ? null : credentials).AddWorkflowFeature(formless, workflowFullName, description,
                startForms, taskForms.ToArray(), modificationForms.ToArray());
        }
    }
}
