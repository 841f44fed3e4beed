using System;
using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// The sites (webs) of a SharePoint site, through its K2SPWebs service.
    /// </summary>
    public class Webs : SharePointService
    {
        public Webs(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>
        /// Why the last Exists call found no site; empty when it found one.
        /// </summary>
        public string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// True when the site answers that it exists for the credentials given; when it cannot be
        /// reached or refuses them, false, with the reason in ErrorMessage.
        /// </summary>
        public bool Exists(CredentialCache credentials)
        {
            try
            {
                ErrorMessage = string.Empty;
                return GetService<K2SPWebs>(credentials).Exists();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }

        public K2SPWeb GetWeb(CredentialCache credentials)
        {
            return GetService<K2SPWebs>(credentials).GetWeb();
        }
    }
}
