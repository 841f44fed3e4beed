using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Web.Administration;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Security;
using SourceCode.Install.Windows;
using Site = Microsoft.Web.Administration.Site;


namespace SourceCode.Install.Web
{
	/// <summary>
	/// This class provides helper methods for managing the IIS Configuration.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// Extracts the port from the supplied URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The port.</returns>
		[AvailableAsVariable]
		public static int GetPortFromUrl(string url)
		{
		    Log.Write("Getting port from url: {0}", url);
		    // -1 is returned when the URL cannot be parsed, so callers can tell a failure apart
		    // from any real port.
		    var port = -1;
			try
			{
				var uri = new Uri(url);
			    port = uri.Port;
			}
			catch (Exception ex)
			{
                Log.Write("Could not get port from the URL. Exception: {0}", ex.Message);
			}

		    Log.Write("Done getting port from url.");
		    return port;
		}

        /// <summary>
        /// Returns port of reserved url or -1 if it's the same as current.
        /// </summary>
        /// <param name="site">The site URL</param>
        /// <param name="reservedSite">The URL reserved with the Kerberos SPN.</param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static int GetReservedPort(string site, string reservedSite)
        {
            if (site == reservedSite)
            {
                return -1;
            }

            return GetPortFromUrl(reservedSite);
        }

        /// <summary>
        /// Gets the URL from the specified web site.
        /// </summary>
        /// <param name="siteName">Name of the web site.</param>
        /// <param name="tryGetSslUrl">if set to <c>true</c> [try get SSL URL].</param>
        /// <returns>Returns the url of the site.</returns>
        public static string GetUrl(string siteName, bool tryGetSslUrl)
        {
            var url = string.Empty;

            Log.Write(string.Format("Get site URL for: {0}", siteName));

            try
            {
                using (var serverManager = new ServerManager())
                {
                    var site = serverManager.Sites[siteName];
                    if (site == null)
                    {
                        Log.Write("No site found for specified ID.");
                        return string.Empty;
                    }

                    // When several https bindings exist, the last one wins because the loop does
                    // not break.
                    if (tryGetSslUrl)
                    {
                        Log.Write("Try getting a SSL Url.");

                        foreach (var binding in site.Bindings)
                        {
                            if (binding.Protocol.Equals("https", StringComparison.OrdinalIgnoreCase))
                            {
                                url = GetUrlFromBinding(binding);
                            }
                        }
                    }

                    // This falls back to the first binding whatever its protocol, including when
                    // no https binding was found; with no bindings the result stays empty.
                    if (string.IsNullOrEmpty(url) && site.Bindings.Count > 0)
                    {
                        url = GetUrlFromBinding(site.Bindings[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Could not get URL. Exception: {0}", ex.Message));
            }

            Log.Write(string.Format("URL Found: {0}", url));

            return url;
        }

        /// <summary>
        /// Gets a URL from a binding to match the Internet Information Services (IIS) 7.0 structure.
        /// </summary>
        /// <param name="b">b</param>
        /// <returns></returns>
        public static string GetUrlFromBinding(Binding b)
        {
            Log.Write("Start getting URL from binding.");
            Log.Write("Binding info: {0}", b.BindingInformation);
            Log.Write("Protocol: {0}", b.Protocol);

            // Binding information has the form "ip:port:hostheader", e.g. "*:8080:portal" gives
            // the parts "*", "8080" and "portal".
            string[] url = b.BindingInformation.Split(':');
            string host;
            var scheme = b.Protocol;

            // The host header is preferred; a "*" or blank IP means all addresses, so the machine
            // name is used instead.
            if (url.Length > 2 && !url[2].Equals(string.Empty)) host = url[2];
            else if (url.Length > 1 && (url[0].Equals("*") || string.IsNullOrEmpty(url[0])))
                host = Environment.MachineName;
            else if (Regex.IsMatch(url[0],
                @"\b(?:\d{1,3}\.){3}\d{1,3}\b")) // IP address without host header; we don't check for IPv6
            {
                Log.Write("IP binding detected, use machine name");
                host = Environment.MachineName; // Assume host
            }
            else
            {
                Log.Write("Fall back scenario detected, using given values");
                host = url[0];
            }

            string urlFromBinding;

            // Without a port part the URL is forced to port 80 whatever the scheme.
            if (url.Length > 2) urlFromBinding = scheme + "://" + host + ":" + url[1];
            else urlFromBinding = scheme + "://" + host + ":80";

            Log.Write("Got URL from Binding: {0}", urlFromBinding);

            return urlFromBinding;
        }

        /// <summary>
        /// Gets the Resource Files string from a .Net 3.5 web.config file at the specified path.
        /// Returns an string of {url}|{url} where every url is an Extensionless resource like *.svc.
        /// </summary>
        /// <param name="webConfigFileName"></param>
        /// <returns></returns>
        [AvailableAsVariable("GetResourceFilesString")]
        public static string GetResourceFilesStringFromWebConfig(string webConfigFileName)
        {
            if (!File.Exists(webConfigFileName))
            {
                return string.Empty;

            }

            var xDoc = XDocument.Load(webConfigFileName);
            return GetResourceFilesString(xDoc, webConfigFileName);
        }

        /// <summary>
        /// Gets the resource files string.
        /// </summary>
        /// <param name="xDoc">The x document.</param>
        /// <param name="configPath">The config path.</param>
        /// <returns></returns>
        public static string GetResourceFilesString(XDocument xDoc, string configPath)
        {
            // Location elements without a path attribute are skipped; when the document has no
            // root, location is null and the loop below throws.
            var location =
               xDoc.Root?.Elements("location")
               .Where(l => l.Attribute("path") != null)
               .Select(l => l.Attribute("path").Value)
               .Select(l => new { path = Path.Combine(Path.GetDirectoryName(configPath), l)
                                , IsExtensionless = Regex.IsMatch(l, @"[^\.]+\.[^\.]+\b$")});
            var sb = new StringBuilder();
            foreach (var l in location)
            {
                sb.Append($"{l.path}|");
            }

            // Paths are joined with "|" and the trailing separator is removed, e.g.
            // "C:\web\a.svc|C:\web\b.svc"; no locations give an empty string.
            return sb.ToString().TrimEnd('|');
        }

        /// <summary>
        /// Extracts the host name from the supplied URL. e.g. "http://test.google.com:9090" would return "test.google.com"
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        [AvailableAsVariable]
        public static string GetHostNameFromUrl(string url)
        {
            Log.Write("Start.");

            var hostName = string.Empty;

            try
            {
                // Relative or malformed URLs throw here and are logged, leaving an empty host.
                hostName = !string.IsNullOrEmpty(url) ? new Uri(url).Host : string.Empty;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Could not get host name from url: {0}", ex.Message));
            }

            Log.Write(string.Format("Returned: {0}", hostName));

            return hostName;
        }

        /// <summary>
        /// Ensures a Well formed URL for the site given a certificate thumbprint.
        /// This ensures that the thumbprint's Subject name matches the Host of the URL, and if not will correct the URL's
        /// Host to fully qualified canonical name, this generally only happens with Self-signed certificates provisioned with makecert
        /// that may not be fully qualified domain names.
        /// </summary>
        /// <param name="certificateThumbPrint">Thumbprint of the certificate</param>
        /// <param name="url">Site Url</param>
        /// <returns></returns>
	   public static string GetFullUrl(string certificateThumbPrint, Uri url)
        {
            if (url == null)
                return string.Empty;

            Log.Write("Start getting full URL with thumbprint.");
            Log.Write($"Thumbprint: {certificateThumbPrint}");
            Log.Write($"URL: {url}");

            var returnUrl = url.ToString().TrimEnd('/');

            // The certificate is looked up in the default store first, then in the current user's
            // store.
            var cert = Certificates.FindCertificate(certificateThumbPrint) ?? Certificates.FindCertificate(certificateThumbPrint, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);

            var subjectName = Certificates.GetCertificateSubject(cert);
            if (!string.IsNullOrEmpty(subjectName) && !url.Host.Equals(subjectName, StringComparison.OrdinalIgnoreCase))
            {
                // The domain suffix is appended to the short host, e.g. "srv" becomes
                // "srv.corp.local". Replace changes every occurrence of the host text in the URL,
                // not only the host part.
                var tempUrl = returnUrl.Replace(url.Host,
                    $"{url.Host}.{UserAccounts.FriendlyDomainToLdapDomain(Environment.UserDomainName)}");
                // Incorrect URL && We're sure the corrected URL versions matches certificate
                if (!Certificates.ValidateCertificateSubjectMatchesUrl(returnUrl, cert) && Certificates.ValidateCertificateSubjectMatchesUrl(tempUrl, cert))
                {
                    Log.Write("FQDN domain name fix applied to URL");
                    returnUrl = tempUrl;
                }

            }

            Log.Write($"Full URL returned: {returnUrl}");

            return returnUrl;
        }

        /// <summary>
        /// Returns the next available port, excluding reserved ports.
        /// </summary>
        /// <param name="port">The given port.</param>
        /// <returns></returns>
        public static int GetNextAvailableSitePort(int port)
        {
            // The search moves upward one port at a time; it ends only when a free port is found.
            while (SitePortExists(port))
            {
                // From 443 the search jumps to 4444 instead of trying 444 onward.
                if (port == 443)
                {
                    port = 4444;
                }
                else
                {
                    port++;
                }
            }

            return port;
        }

        /// <summary>
        /// Checks if a site already exists for the given port.
        /// </summary>
        /// <param name="iPort">The port.</param>
        /// <returns></returns>
        public static bool SitePortExists(int iPort) 
        {
            using (var serverManager = new ServerManager())
            {
                foreach (var site in serverManager.Sites)
                {
                    foreach (var binding in site.Bindings)
                    {
                        string[] bindingInformation = binding.BindingInformation.Split(':');
                        if (bindingInformation.Length > 1)
                        {
                            // A blank port in the binding is treated as port 80.
                            if (bindingInformation[1].Equals(string.Empty) && (iPort.Equals(80)))
                            {
                                return true;
                            }

                            // A wildcard port matches no specific port, so it is skipped.
                            if (bindingInformation[1] == "*")
                            {
                                continue;
                            }

                            // Any other non-numeric port text makes Convert.ToInt32 throw, and
                            // nothing here catches it.
                            if (Convert.ToInt32(bindingInformation[1]).Equals(iPort))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// If tryUrl1 is a valid URL then this function concatenate absoluteUrl with tryUrl1 as a URL, otherwise
        /// tryUrl2 will concatenate with absoluteUrl as a URL.
        /// </summary>
        /// <param name="tryUrl1">a Url to concatenate</param>
        /// <param name="tryUrl2">an alternative Url to concatenate in case tryUrl1 is not valid</param>
        /// <param name="absoluteUrl">a Url relative to tryUrl1 or tryUrl2</param>
        /// <returns></returns>
        [AvailableAsVariable("GetClaimsIssuerUrl")]
        public static string ConcatUrls(string tryUrl1, string tryUrl2, string absoluteUrl)
        {
            try
            {
                var urlr = new Uri(tryUrl1);
                return urlr.OriginalString + absoluteUrl;
            }
            catch { }
            // if there is a valid url
            try
            {
                var urlr = new Uri(tryUrl2);
                return urlr.OriginalString + absoluteUrl;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Simply removes the port (80|443) from a given Url.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static string RemoveDefaultPortFromUrl(string url)
        {
            var myRegex = new Regex("(:80$)|(:443$)");
            return myRegex.Replace(url, "");
        }

        /// <summary>
        /// Fixes the virtual path to always have a leading '/'
        /// </summary>
        /// <param name="webAppVirtualPath">The application pool identifier.</param>
        /// <returns></returns>
        public static string FixVirtualPath(string webAppVirtualPath)
        {
            try
            {
                // A null path throws here and is returned as null by the catch.
                webAppVirtualPath = !webAppVirtualPath.StartsWith("/") ? "/" + webAppVirtualPath : webAppVirtualPath;
                // Backslashes become forward slashes, e.g. "app\sub" gives "/app/sub".
                return webAppVirtualPath.Replace("\\", "/");
            }
            catch (Exception)
            {
                return webAppVirtualPath;
            }
        }

        /// <summary>
        /// Determine if the given port is being used (throw an exception if it is.)
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns></returns>
        public static bool IsSiteUsingPort(int port)
        {
            Log.Write($"Check if port is being used by sites: {port}");
            
            try
            {
                using (var serverManager = new ServerManager())
                {
                    foreach (var site in serverManager.Sites)
                    {
                        Log.WriteDebug(site.Name);

                        foreach (var binding in site.Bindings)
                        {
                            Log.WriteDebug(binding.BindingInformation);

                            if (binding.BindingInformation.Contains(":"))
                            {
                                var bindingInformation = binding.BindingInformation.Split(':');

                                //// "ip:port:hostheader"
                                var portStr = bindingInformation.Length == 3 ? bindingInformation[1] : bindingInformation[0];

                                if (portStr.Equals(string.Empty) && port == 80)
                                {
                                    Log.Write($"Port is used by {site.Name}");
                                    return true;
                                }

                                // Non-numeric text such as "*" makes int.Parse throw; the catch
                                // then reports the port as unused.
                                if (port != int.Parse(portStr))
                                {
                                    continue;
                                }

                                Log.Write($"Port is used by {site.Name}");
                                return true;
                            }

                            // Binding info "port" only
                            if (port == 80)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Unable to deterimine ports: {ex}");
                return false;
            }


            Log.Write("No site is using port.");
            return false;
        }
    }
}
