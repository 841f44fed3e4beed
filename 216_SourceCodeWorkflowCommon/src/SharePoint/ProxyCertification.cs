using System;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;

namespace SourceCode.Workflow.Common.SharePoint
{
    /// <summary>
    /// Hands a web service proxy that calls SharePoint over SSL the client certificates of the
    /// account the caller runs under (its personal store); a plain HTTP proxy is left as it is. The
    /// host server connection string the callers give is not needed to find them.
    /// </summary>
    public class ProxyCertification
    {
        public ProxyCertification(string connectionString)
        {
        }

        public void GetCertificateForSsl(HttpWebClientProtocol proxy)
        {
            AddCertificates(new Uri(proxy.Url), proxy.ClientCertificates);
        }

        public void GetCertificateForSsl(System.Net.HttpWebRequest request)
        {
            AddCertificates(request.RequestUri, request.ClientCertificates);
        }

        private static void AddCertificates(Uri url, X509CertificateCollection certificates)
        {
            if (!url.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                return;

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (var certificate in store.Certificates)
                {
                    if (certificate.HasPrivateKey)
                        certificates.Add(certificate);
                }
            }
            finally
            {
                store.Close();
            }
        }
    }
}
