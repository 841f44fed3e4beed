/*
 * Configures web service proxies for one site. SetWebserviceProperties points a proxy at a path
 * under SiteUrl, applies an SSL certificate through ProxyCertification, sets the stored
 * credentials and removes the timeout. Construct it with the URL and credentials, or set both
 * properties, before calling that method.
 */
using System;
using SourceCode.Workflow.Common.SharePoint;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// A class that will encapsulate the SharePoint Web Service methods.
    /// </summary>
    internal class WebserviceFactory : IDisposable
    {
        private bool _disposed;

        #region constructor

        public WebserviceFactory()
        {
        }

        public WebserviceFactory(string siteUrl, System.Net.CredentialCache credentialCache)
        {
            this.SiteUrl = siteUrl;
            this.CredentialCache = credentialCache;
        }

        #endregion


        #region public methods


        public void SetWebserviceProperties(System.Web.Services.Protocols.HttpWebClientProtocol service, string serviceUrl)
        {
            // The relative service path is joined onto SiteUrl by CombineWebPaths.
            service.Url = InfoPath.FormTemplate.Utilities.CombineWebPaths(this.SiteUrl, serviceUrl);
            // Builds a new ProxyCertification from the SmartObject server connection string on
            // each call and applies its certificate to the proxy.
            new ProxyCertification(DesignHelper.GetSmartObjectServerConnectionString()).GetCertificateForSsl(service);
            service.Credentials = this.CredentialCache;
            // For HttpWebClientProtocol, -1 (Timeout.Infinite) means a call never times out.
            service.Timeout = -1;
        }

        public string SiteUrl { get; set; }

        public System.Net.CredentialCache CredentialCache { get; set; }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
            }
        }

        #endregion
    }
}
