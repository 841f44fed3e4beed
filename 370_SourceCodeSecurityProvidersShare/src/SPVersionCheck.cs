using SourceCode.Security.Providers.SharePoint.Shared;
using SourceCode.SharePoint.WebServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;


namespace SourceCode.Security.Providers.SharePoint
{
    internal class SPVersionCheck
    {
        /// <summary>
        /// Gets the version of the SharePoint Front End Web server.
        /// </summary>
        /// <param name="spSiteUrl">URL of the SharePoint site collection or server.</param>
        internal Version Get(string spSiteUrl, List<byte[]> certificates, Dictionary<string, object> userproperties, string accessToken = "", bool usedefaultcredentials = true)
        {
            // Only scheme and authority are kept, so the version is read from the server root
            // whatever site path is given.
            Uri siteUri = new Uri(spSiteUrl);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/_VTI_PVT/SERVICE.CNF", siteUri.Scheme + "://" + siteUri.Authority));
            request.Method = "GET";

            //Check to see if we should use AccessToken or default credentials, where the token has priority.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                request.UseDefaultCredentials = usedefaultcredentials;
                if (usedefaultcredentials)
                    request.Credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                request.Headers.Add("Authorization", "Bearer " + accessToken);
            }

            Utils.GetCertificateForSsl(request, certificates, userproperties);

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string versionString = string.Empty;
                    using (Stream stream = response.GetResponseStream())
                    {
                        Encoding encode = Encoding.GetEncoding("utf-8");
                        using (StreamReader reader = new StreamReader(stream, encode))
                        {
                            int charCount = 256;
                            char[] read = new char[charCount];
                            int count = reader.Read(read, 0, charCount);
                            while (count > 0)
                            {
                                var str = new string(read, 0, count);
                                // Each chunk is assumed to hold its key on its second line; a
                                // chunk with fewer than two lines throws IndexOutOfRange, and that
                                // is caught below and returns null.
                                var lines = str.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new char[] { '|' });
                                // A key that straddles the edge of a 256-character chunk is not
                                // matched.
                                if (lines[0].StartsWith("vti_extenderversion"))
                                    versionString = lines[1];

                                count = reader.Read(read, 0, charCount);

                            }

                            if (string.IsNullOrWhiteSpace(versionString)) return null;

                            return Version.Parse(versionString);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null) throw ex;

                // On an auth failure the request falls back from token to default credentials,
                // then to no credentials. The usedefaultcredentials flag stops the fallback after
                // the third try.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                    case HttpStatusCode.ProxyAuthenticationRequired:
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            return Get(spSiteUrl, certificates, userproperties, "", true); //redo the request as Web Services default credentials
                        }
                        else if (usedefaultcredentials) //prevent infinite loop
                        {
                            return Get(spSiteUrl, certificates, userproperties, string.Empty, false); //redo the request as Web Services Custom credentials
                        }
                        else
                        {
                            throw ex;
                        }
                    default:
                        throw ex;
                }
            }
            catch (Exception ex)
            {
                // Every non-web error is logged and the method returns null, so callers must treat
                // null as "version unknown".
                GroupProvider.logger.LogErrorMessage("SharePoint Group Provider", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Checks whether or not we can use the K2SPSites WebServices for our group providers
        /// </summary>
        /// <param name="spSiteUrl">SharePoint site URL</param>
        /// <param name="certificates">List of certificates that should be used when connecting to a site that needs client certificates</param>
        /// <param name="providerUserProperties">CALRELIO provider properties</param>
        /// <returns>True if CALRELIO SP webservices can be reached and is available.</returns>
        internal bool UseK2SPWebservices(string spSiteUrl, List<byte[]> certificates, Dictionary<string, object> providerUserProperties)
        {
            K2SPSites webservices = new K2SPSites();
            try
            {
                webservices.Credentials = SPWebServicesClient.GetCredentials(spSiteUrl);
                webservices.Url = SPWebServicesClient.CombinePaths(spSiteUrl, "_vti_bin/K2SPSites.asmx");
                Utils.GetCertificateForSsl(webservices, certificates, providerUserProperties);
                // The call result is ignored; it only shows that the service answers.
                webservices.GetSPVersion(); //Test whether or not the webservice is available, otherwise webservice exception will be thrown
                return true;
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null) throw ex;

                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                    case HttpStatusCode.ProxyAuthenticationRequired:
                        throw new UnauthorizedAccessException();
                    default:
                        // A 404 means the web services are not installed, and is the only failure
                        // that gives false.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                            return false; //does not contain webservices
                        throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
  }
}
