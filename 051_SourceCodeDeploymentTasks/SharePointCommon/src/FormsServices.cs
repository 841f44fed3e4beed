using System;
using System.IO;
using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// The InfoPath Forms Services of a site, through its K2SPFormsServices service.
    /// </summary>
    public class FormsServices : SharePointService
    {
        public FormsServices(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>
        /// Sends a form template file (.xsn) to the site, to be registered with Forms Services
        /// under its URN for the workflow feature given.
        /// </summary>
        public void RegisterTemplate(string templatePath, string formUrn, Guid featureID, CredentialCache credentials)
        {
            GetService<K2SPFormsServices>(credentials).RegisterFormTemplate(Path.GetFileName(templatePath), File.ReadAllBytes(templatePath), formUrn, featureID);
        }
    }
}
