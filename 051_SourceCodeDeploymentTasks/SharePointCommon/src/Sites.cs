using System;
using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// A SharePoint site collection, through its K2SPSites service.
    /// </summary>
    public class Sites : SharePointService
    {
        public Sites(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>
        /// True when the site answers with its context for the credentials given; false when it
        /// cannot be reached or refuses them. With no prompt to ask for others here, the
        /// askCredentials flag leaves that to the caller.
        /// </summary>
        public bool IsValid(CredentialCache credentials, bool askCredentials)
        {
            try
            {
                return GetService<K2SPSites>(credentials).GetSiteContext() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The check of IsValid, telling besides whether the site refused the credentials given.
        /// </summary>
        public bool IsValid(CredentialCache credentials, bool askCredentials, out bool isAccessDenied)
        {
            isAccessDenied = false;
            try
            {
                return GetService<K2SPSites>(credentials).GetSiteContext() != null;
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                isAccessDenied = response != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The check of IsValid, for callers that would have the user asked for other credentials
        /// when these are refused; the library shows no prompt, so the answer is the same.
        /// </summary>
        public bool IsValid_PromptCreds(CredentialCache credentials, bool promptCredentials)
        {
            return IsValid(credentials, promptCredentials);
        }

        /// <summary>The version of SharePoint the site runs on (12 for 2007, 14 for 2010, 15 for 2013).</summary>
        public Version GetSPVersion(CredentialCache credentials)
        {
            return new Version(GetService<K2SPSites>(credentials).GetSharePointVersion());
        }
    }
}
