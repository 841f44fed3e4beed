using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;

namespace SourceCode.Workflow.Common.SharePoint
{
    /// <summary>
    /// Hands a web service proxy or request that calls SharePoint over SSL the one client
    /// certificate, of those given (raw certificate data), whose user principal name or common name
    /// is the account's; without a match it is left as it is.
    /// </summary>
    public class Certification
    {
        public void GetCertificateForSsl(object proxy, string userPrincipalName, string commonName, List<byte[]> certificates)
        {
            if (certificates == null)
                return;
            X509CertificateCollection target = proxy is HttpWebClientProtocol ? ((HttpWebClientProtocol)proxy).ClientCertificates
                : proxy is HttpWebRequest ? ((HttpWebRequest)proxy).ClientCertificates : null;
            if (target == null)
                throw new ArgumentException("The proxy is neither a web service proxy nor a web request.", "proxy");
            foreach (var data in certificates)
            {
                var certificate = new X509Certificate2(data);
                if (Matches(certificate.GetNameInfo(X509NameType.UpnName, false), userPrincipalName) || Matches(certificate.GetNameInfo(X509NameType.SimpleName, false), commonName))
                {
                    target.Add(certificate);
                    return;
                }
            }
        }

        private static bool Matches(string name, string expected)
        {
            return !string.IsNullOrEmpty(expected) && string.Equals(name, expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
