using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Services.Protocols;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// What every client of the library shares: the site its calls go to, the SmartObject server
    /// connection string the proxies' SSL certificates are found for, and the proxies it opened,
    /// disposed with it.
    /// </summary>
    public abstract class SharePointService : IDisposable
    {
        private readonly List<IDisposable> _proxies = new List<IDisposable>();

        protected SharePointService(string siteURL)
        {
            SiteURL = siteURL;
        }

        public string SiteURL { get; private set; }

        public string SmartObjectServerConnectionString { get; set; }

        /// <summary>
        /// A proxy of the named service (K2SPWebs and the like) of the site, with the given
        /// credentials, or the caller's own when none are given.
        /// </summary>
        protected T GetService<T>(CredentialCache credentials) where T : HttpWebClientProtocol, new()
        {
            T service = CreateService<T>(SiteURL, credentials, SmartObjectServerConnectionString);
            _proxies.Add(service);
            return service;
        }

        /// <summary>
        /// A proxy of the named service of the given site, with the given credentials, or the
        /// caller's own when none are given; the caller disposes it.
        /// </summary>
        internal static T CreateService<T>(string siteURL, CredentialCache credentials, string smartObjectServerConnectionString) where T : HttpWebClientProtocol, new()
        {
            T service = new T();
            new SourceCode.Workflow.Common.Authentication.WebServices().SetProperties(service, siteURL, "_vti_bin/" + typeof(T).Name + ".asmx",
                credentials, credentials == null, smartObjectServerConnectionString);
            return service;
        }

        public void Dispose()
        {
            foreach (IDisposable proxy in _proxies)
                proxy.Dispose();
            _proxies.Clear();
        }
    }
}
