using System.Net;
using System.Web.Services.Protocols;
using SourceCode.Workflow.Common.SharePoint;

namespace SourceCode.Workflow.Common.Authentication
{
    /// <summary>
    /// Sets up the SharePoint web service clients; ClientEventService keeps one beside the client
    /// event service it wraps.
    /// </summary>
    public class WebServices
    {
        /// <summary>
        /// Points a web service client at a service of a site: its address, the SSL certificate the
        /// server's connection string names, and the credentials (or the caller's own ones).
        /// </summary>
        public void SetProperties(HttpWebClientProtocol service, string serviceUrl, ICredentials credentials, bool useDefaultCredentials, string connectionString)
        {
            service.Url = serviceUrl;
            new ProxyCertification(connectionString).GetCertificateForSsl(service);
            if (useDefaultCredentials)
                service.UseDefaultCredentials = true;
            else
                service.Credentials = credentials;
        }

        public void SetProperties(HttpWebClientProtocol service, string siteUrl, string servicePath, ICredentials credentials, bool useDefaultCredentials, string connectionString)
        {
            SetProperties(service, siteUrl.TrimEnd('/') + "/" + servicePath.TrimStart('/'), credentials, useDefaultCredentials, connectionString);
        }
    }
}
