/*
 * Obtains an SSL client certificate for an outgoing SharePoint call. It takes the target address
 * from a web service proxy or an HttpWebRequest. For HTTPS, it passes the proxy, the user's
 * UserPrincipalName and CommonName, and the certificate list to
 * Certification.GetCertificateForSsl.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using SourceCode.Workflow.Common;

namespace SourceCode.Security.Providers.SharePoint.Shared
{

    internal class Utils
    {
        
        internal static void GetCertificateForSsl(object proxy, List<Byte[]> certificates, Dictionary<string, object> providerUserProperties)
        {
           
            Uri serviceUri = null;

            if (proxy is HttpWebClientProtocol)
            {
                serviceUri = new Uri(((HttpWebClientProtocol)proxy).Url);
            }
            else if (proxy is HttpWebRequest)
            {
                serviceUri = ((HttpWebRequest)proxy).RequestUri;
            }

            
            // Nothing happens for a non-HTTPS scheme or an empty property dictionary. ToUpper
            // makes the scheme check case-insensitive.
            if (serviceUri.Scheme.ToUpper() == "HTTPS" && providerUserProperties.Count > 0)
            {
                string userPrincipalName = string.Empty;
                string commonName = string.Empty;

                // Either key may be absent, in which case an empty string is passed on.
                if (providerUserProperties.ContainsKey("UserPrincipalName"))
                {
                    userPrincipalName = Convert.ToString(providerUserProperties["UserPrincipalName"]);
                }

                if (providerUserProperties.ContainsKey("CommonName"))
                {
                    commonName = Convert.ToString(providerUserProperties["CommonName"]);
                }

                SourceCode.Workflow.Common.SharePoint.Certification certificate = new SourceCode.Workflow.Common.SharePoint.Certification();
                certificate.GetCertificateForSsl(proxy, userPrincipalName, commonName, certificates);
            }

        }
    }

}
