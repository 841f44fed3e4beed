using System;
using System.Web;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using System.Data.SqlClient;
using SysWeb = System.Web;
using System.Collections;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Xml;
using System.Net;
using System.Security;
using System.Security.AccessControl;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net.Mail;

using System.Net.NetworkInformation;

using SourceCode.Install.Windows.Globals;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Windows;
using SourceCode.Logging;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using System.Security.Principal;



namespace SourceCode.Install.Common
{
    /// <summary>
    /// Common function for manipulating IIS6 sites
    /// </summary>
	public class IIS6WebFunctions
	{
        /// <summary>
        /// Mirrors the values written to and read from the system.web/authentication mode attribute
        /// of web.config by SetAuthMode and GetAuth. Because Anonymous has the same value 0 as
        /// None, a switch on this enum cannot tell them apart, and SetAuthMode writes both as
        /// "None".
        /// </summary>
        public enum AuthMode
        {
            None = 0,
            Windows = 1,
            Forms = 2,
            Passport = 3,
            // No ASP.NET authentication: the site is open to anonymous users.
            Anonymous = None
        }

		[Description("Returns a list of websites on a seperate computer (requires the user to have the correct security rights)")]
		public static ArrayList GetWebsites(string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetWebsites(w3svc);

		}

        /// <summary>
        /// Walks the direct children of the given W3SVC entry and keeps only IIsWebServer ones,
        /// skipping pools, filters and any other schema class. It returns their ServerComment
        /// names, not their IDs, in the order the metabase enumerates them. If the walk cannot run,
        /// the result is an exception, not an empty list.
        /// </summary>
        [Description("Returns a list of websites on a seperate computer (requires the user to have the correct security rights)")]
		public static ArrayList GetWebsites(DirectoryEntry VirtualPath)
		{

			ArrayList aList = new ArrayList();

			try
			{
				foreach (DirectoryEntry entry in VirtualPath.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer")
					{
						// A site with no ServerComment has a null Value, so ToString throws here
						// and ends the whole scan through the catch below.
						string siteNo = entry.Properties["ServerComment"].Value.ToString();
						aList.Add(siteNo);
					}
				}
			}
			catch (Exception ex)
			{
				// The rethrow keeps only the message. The original exception type and inner
				// exception are not passed on, so callers can only catch a plain Exception.
				throw new Exception(ex.Message);
			}
			return aList;
		}

        /// <summary>
        /// Same scan as the DirectoryEntry overload, but for the local machine. A DirectoryEntry
        /// binds lazily when Children is first enumerated, so a missing or unreachable W3SVC also
        /// surfaces through the rewrapping catch.
        /// </summary>
        [Description("Returns a list of websites on the current machine")]
        public static ArrayList GetWebsites()
        {

            ArrayList aList = new ArrayList();

            try
            {
				DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
                foreach (DirectoryEntry entry in w3svc.Children)
                {
                    if (entry.SchemaClassName == "IIsWebServer")
                    {
                        string siteNo = entry.Properties["ServerComment"].Value.ToString();
                        aList.Add(siteNo);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return aList;
        }

        /// <summary>
        /// The Name of an IIsWebServer child is its numeric site ID as a string, for example "1".
        /// The list holds those strings in enumeration order, and failures are rethrown with the
        /// message only.
        /// </summary>
        [Description("Returns a list of site ID's")]
		public static ArrayList GetWebsiteIDlist()
		{
            // Building the entry outside the try is harmless, because the constructor only records
            // the path and the bind happens during the enumeration inside the try.
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
			ArrayList aList = new ArrayList();

			try
			{
				foreach (DirectoryEntry entry in w3svc.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer")
					{
						string id = entry.Name.ToString();
						aList.Add(id);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
			return aList;
		}

        [Description("Returns a list of site ID's")]
		public static ArrayList GetWebsiteIDlist(string sVirtualPath)
		{
			// sVirtualPath must point at a W3SVC node, because the overload it calls looks for
			// IIsWebServer children directly beneath it.
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetWebsiteIDlist(w3svc);

		}

        [Description("Returns a list of site ID's")]
		public static ArrayList GetWebsiteIDlist(DirectoryEntry entry)
		{

			// Same filter as GetWebsites, but it collects e.Name (the site ID) instead of
			// ServerComment.
			ArrayList aList = new ArrayList();

			try
			{
				foreach (DirectoryEntry e in entry.Children)
				{
					if (e.SchemaClassName == "IIsWebServer")
					{
						string id = e.Name.ToString();
						aList.Add(id);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
			return aList;
		}

		/// <summary>
		/// Local machine, http form only. The three-argument overload shows how the URL is built.
		/// </summary>
		[Description("Returns a site URL from a site ID")]
		public static string GetSiteURLfromID(string sID)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");

			return GetSiteURLfromID(sID, w3svc);

		}

		/// <summary>
		/// The caller chooses whether an https URL is wanted. The URL is https only when the site
		/// also has a secure binding.
		/// </summary>
		public static string GetSiteURLfromID(string sID, bool tryGetSSLUrl)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");

			return GetSiteURLfromID(sID, w3svc, tryGetSSLUrl);

		}

        [Description("Returns a site URL from a site ID")]
		public static string GetSiteURLfromID(string sID, string sVirtualPath)
		{
			// Only the ID lookup uses sVirtualPath. The host header and port helpers called
			// further down still read the local W3SVC.
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSiteURLfromID(sID, w3svc);

		}

        [Description("Returns a site URL from a site ID")]
		public static string GetSiteURLfromID(string sID, DirectoryEntry entry)
		{
			return GetSiteURLfromID(sID, entry, false);
		}

        /// <summary>
        /// Finds the IIsWebServer child whose Name equals sID and builds one base URL from its
        /// first server binding. The URL is scheme plus host plus port, where the host is the
        /// binding's host header or, if it has none, the local machine name. It returns "" when no
        /// site has that ID. A non-site child never matches, because of the schema check.
        /// </summary>
        [Description("Returns a site URL from a site ID")]
		public static string GetSiteURLfromID(string sID, DirectoryEntry entry, bool tryGetSSLUrl)
		{
			string sURL = string.Empty;
			foreach (DirectoryEntry e in entry.Children)
			{
				if (e.SchemaClassName == "IIsWebServer")
				{
					if (sID == e.Name.ToString())
					{
						sURL = "";
						// All three lookups go by the site's ServerComment and re-scan the local
						// W3SVC by that name, rather than using entry. GetSitePort(string) returns
						// ":port" and GetSecurePort returns the first secure binding without its
						// last character, so both can be appended directly to a host.
						string hostheader = GetSiteHostHeader(e.Properties["ServerComment"].Value.ToString());
						string portNo = GetSitePort(e.Properties["ServerComment"].Value.ToString());
                        string securePort = GetSecurePort(e.Properties["ServerComment"].Value.ToString());

						if (hostheader == "")
						{
                            if (securePort != "" & tryGetSSLUrl)
                            {
                                sURL = "https://" + System.Environment.MachineName + securePort;
                            }
                            else
                            {
                                sURL = "http://" + System.Environment.MachineName + portNo;
                            }
						}
						else
						{
                            if (securePort != "" & tryGetSSLUrl)
                            {
                                sURL = "https://" + hostheader + securePort;
                            }
                            else
                            {
                                sURL = "http://" + hostheader + portNo;
                            }
							
						}
						return sURL;
					}
				}
			}
			// Reached when no IIsWebServer child has a Name equal to sID. Callers get an empty
			// string, not null.
			return "";

		}

        /// <summary>
        /// A site counts as host-header based when its first server binding has text after the last
        /// colon. The check reads the local W3SVC.
        /// </summary>
        [Description("Returns true if the site has host headers")]
		public static bool IsSiteHostHeader(string sID)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");

			return IsSiteHostHeader(sID, w3svc);




		}

        [Description("Returns true if the site has host headers")]
		public static bool IsSiteHostHeader(string sID, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return IsSiteHostHeader(sID, w3svc);

		}

        /// <summary>
        /// Finds the site by ID in entry, then asks GetSiteHostHeader about its ServerComment,
        /// which re-scans the local W3SVC. It returns false both when the site has no host header
        /// and when the ID is not found, so false alone does not prove the site exists.
        /// </summary>
        [Description("Returns true if the site has host headers")]
		public static bool IsSiteHostHeader(string sID, DirectoryEntry entry)
		{
			foreach (DirectoryEntry e in entry.Children)
			{
				if (e.SchemaClassName == "IIsWebServer")
				{
					if (sID == e.Name.ToString())
					{
						if (GetSiteHostHeader(e.Properties["ServerComment"].Value.ToString()) == "")
						{
							return false;
						}
						else
						{
							return true;
						}
					}

				}
			}
			return false;
		}

		public static bool IsSiteHostHeader(string sID, DirectoryEntry entry, string URL)
		{
			foreach (DirectoryEntry e in entry.Children)
			{
				if (e.SchemaClassName == "IIsWebServer")
				{
					if (sID == e.Name.ToString())
					{
						for (int i = 0; i < e.Properties["ServerBindings"].Count; i++)
						{
							// RemoveEmptyEntries drops the empty IP or host slot. For example
							// ":80:portal" splits to ["80","portal"], ":80:" to ["80"], and an
							// IP:80:portal binding to three parts.
							string[] bindings = e.Properties["ServerBindings"][i].ToString().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
							if (bindings.Length > 2)
							{
								if (("http://" + bindings[bindings.Length-1]).Equals(URL, StringComparison.OrdinalIgnoreCase))
								{
									return true;
								}

							}
							else if (bindings.Length > 1)
							{
								if (("http://" + bindings[bindings.Length-2]+ ":" + bindings[bindings.Length - 1]).Equals(URL, StringComparison.OrdinalIgnoreCase))
								{
									return false;
								}
							}
							else
							{
								if ((GetSiteURLfromID(sID)).Equals(URL, StringComparison.OrdinalIgnoreCase))
								{
									return false;
								}
							}
						}
						return false;
					}
					
				}
			}
			return false;
		}

        [Description("Returns a list of site host headers")]
		public static List<string> ListSiteURLs(string sID, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return ListSiteURLs(sID, w3svc);

		}

        [Description("Returns a list of site host headers")]
		public static List<string> ListSiteURLs(string sID)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");

			return ListSiteURLs(sID, w3svc);
		}

        /// <summary>
        /// Builds every URL the site answers on: first one entry per ServerBindings value, then one
        /// per SecureBindings value, in metabase order. Duplicates are kept. The result is empty
        /// when no site has that ID. The shape of each binding after splitting decides the URL
        /// form, as traced below.
        /// </summary>
        [Description("Returns a list of site host headers")]
		public static List<string> ListSiteURLs(string sID, DirectoryEntry entry)
		{
			List<string> sURL = new List<string>();
			foreach (DirectoryEntry e in entry.Children)
			{
				if (e.SchemaClassName == "IIsWebServer" && sID == e.Name.ToString())
				{
					for (int i = 0; i < e.Properties["ServerBindings"].Count; i++)
					{
						// Examples: ":80:" gives ["80"] (length 1), ":80:portal" gives
						// ["80","portal"] (length 2), and an IP:80:portal binding gives three
						// parts, so the branches below separate them.
						string[] bindings = e.Properties["ServerBindings"][i].ToString().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
						if (bindings.Length > 2)
						{
							sURL.Add("http://" + bindings[bindings.Length - 1]);
						}
						else if (bindings.Length > 1 && bindings[0].Split(new char[] { '.' }).Length == 4)
						{
							sURL.Add("http://" + bindings[bindings.Length - 2] + ":" + bindings[bindings.Length - 1]);
						}
                        else if (bindings.Length > 1)
                        {
                            sURL.Add("http://" + bindings[bindings.Length - 1]);
                        }
						else
						{
							sURL.Add(GetSiteURLfromID(sID));
						}
					}

					// Secure bindings follow the same shapes, but a port-only one like ":443:"
					// turns into https on the local machine name.
					for (int i = 0; i < e.Properties["SecureBindings"].Count; i++)
					{
						string[] bindings = e.Properties["SecureBindings"][i].ToString().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
						if (bindings.Length > 2)
						{
							sURL.Add("https://" + bindings[bindings.Length-1]);
						}
						else if (bindings.Length > 1 && bindings[0].Split(new char[] { '.' }).Length == 4)
						{
							sURL.Add("https://" + bindings[bindings.Length - 2] + ":" + bindings[bindings.Length - 1]);
						}
						else
						{
							sURL.Add("https://" + Environment.MachineName + ":" + bindings[bindings.Length - 1]);
						}
					}
				}
			}
			return sURL;

		}

        [Description("Returns a site ID from a URL")]
		public static string GetSiteIDfromURL(string sUrl)
		{
			// The two-argument overload does the matching. Only the starting W3SVC node differs
			// between these forms.
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");

			return GetSiteIDfromURL(sUrl, w3svc);


		}

        [Description("Returns a site ID from a URL")]
		public static string GetSiteIDfromURL(string sUrl, WebFunctions.IPAddress IP)
		{
			// IP.GetIP() supplies the host part of the ADSI path, so the sites of another server
			// can be scanned.
			DirectoryEntry w3svc = new DirectoryEntry("IIS://" + IP.GetIP() + "/W3SVC");

			return GetSiteIDfromURL(sUrl, w3svc);


		}
        /// <summary>
        /// Returns the ID of the first site, in enumeration order, that one of its listed URLs
        /// (from ListSiteURLs) matches as a prefix of sUrl, or returns "" if there is none. The URL
        /// lists and ports come from the local W3SVC, whichever entry was passed in. An https sUrl
        /// gets a second try against each listed URL after getProperSSLUrl has mapped it to the
        /// certificate's host name.
        /// </summary>
        [Description("Returns a site ID from a URL")]
		public static string GetSiteIDfromURL(string sUrl, DirectoryEntry entry)
		{
			foreach (DirectoryEntry e in entry.Children)
			{
				if (e.SchemaClassName == "IIsWebServer")
				{
					string dsID = e.Name.ToString();
					foreach(string dsUrl in ListSiteURLs(dsID))
					{
						string port = GetSitePort(Convert.ToInt32(e.Name));
						if (sUrl.StartsWith(dsUrl, StringComparison.OrdinalIgnoreCase) || (sUrl + port).StartsWith(dsUrl, StringComparison.OrdinalIgnoreCase))
						{
							return dsID;
						}
                        else if (sUrl.ToLower().Contains("https://"))
                        {
                            //could be a host header site, but the SA site, which will respond on the SSL host name, + the correct http url, so convert the SSL hostname
                            //to the hostheader value - if this site has an issue with the certificate, then diregard it, and return the http version of the url
                            string sslUrl = getProperSSLUrl(dsUrl);
                            // The same two prefix tests as above, applied to the
                            // certificate-adjusted URL, so an https address typed with the
                            // certificate's name maps back to this site.
                            if (sUrl.StartsWith(sslUrl, StringComparison.OrdinalIgnoreCase) || (sUrl + port).StartsWith(sslUrl, StringComparison.OrdinalIgnoreCase))
                            {
                                return dsID;
                            }
                        }
					}
				}
			}
			// No site matched, so the caller gets "" rather than null.
			return "";

		}

        /// <summary>
        /// Makes a live request to initialUrl. If the server presents a certificate whose CN
        /// differs from the URL's host, it returns the URL rewritten to that CN. In every other
        /// case it returns the input unchanged, including any failure, since the catch swallows all
        /// exceptions. An http URL produces no certificate and comes back as given.
        /// </summary>
        private static string getProperSSLUrl(string initialUrl)
        {
            try
            {
                HttpWebRequest hwRequest = System.Net.WebRequest.Create(initialUrl) as HttpWebRequest;
                // The callback accepts a certificate when the only policy error is a name
                // mismatch. A certificate whose name differs from the requested host is exactly
                // the case this method has to read, and rejecting it would make GetResponse throw.
                hwRequest.ServerCertificateValidationCallback = delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return (errors & ~System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) == System.Net.Security.SslPolicyErrors.None;
                };
                // Default credentials let sites that need Windows authentication answer. An HTTP
                // error status is raised by GetResponse as a WebException, which the catch turns
                // into "return the input".
                hwRequest.UseDefaultCredentials = true;
                //stream unused just here
                using (hwRequest.GetResponse())
                {
                }

                //double check that the certificate contains a value for the subject that is the host we're requesting
                if (hwRequest.ServicePoint.Certificate != null)
                {
                    // The subject is split on commas, and the first part that starts with "CN="
                    // after trimming is used. Later CN parts are ignored because of the break.
                    foreach (string cert in hwRequest.ServicePoint.Certificate.Subject.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (cert.Trim().StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                        {
                            // Keeps everything after the first '=', for example "portal.intra"
                            // from " CN=portal.intra".
                            string certName = cert.Substring(cert.IndexOf("=") + 1);

                            UriBuilder useUri = new UriBuilder(initialUrl);
                            // The host already matches the certificate, so initialUrl is left as
                            // it is.
                            if (useUri.Host.Equals(certName, StringComparison.OrdinalIgnoreCase))
                                break;

                            useUri.Host = certName.ToLower();
                            initialUrl = useUri.ToString();

                            break;
                        }
                    }
                }

            }
            catch
            {
                
            }
            return initialUrl;
                
        }

        [Description("Returns an ID from a URL (returns the first site that has the URL)")]
		public static string GetSiteIDfromURL(string sUrl, string sName)
		{
			// Scans the local W3SVC and returns the Name of the first site that passes both the
			// name filter and the URL test below. It returns "" when none does.
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
			foreach (DirectoryEntry e in w3svc.Children)
			{
				if (e.SchemaClassName == "IIsWebServer")
				{
					// sRURL collects an http URL and sURL an https URL. Each site fills exactly
					// one of them: https when it has a secure binding, otherwise http. The other
					// stays "".
					string sRURL = "";
					string sURL = "";
					string hostheader = GetSiteHostHeader(e.Properties["ServerComment"].Value.ToString());
					string portNo = GetSitePort(e.Properties["ServerComment"].Value.ToString());
					string securePort = GetSecurePort(e.Properties["ServerComment"].Value.ToString());

					if (hostheader == "")
					{
						if (securePort == "")
						{
							sRURL = "http://" + System.Environment.MachineName + portNo;
						}
						else
						{
							sURL = "https://" + System.Environment.MachineName + securePort;
						}

					}
					else
					{
						if (securePort == "")
						{
							sRURL = "http://" + hostheader + portNo;
						}
						else
						{
							sURL = "https://" + hostheader + securePort;
						}
					}

					// Site name filter: a case-sensitive substring test, so sName "Portal" also
					// accepts a site named "Portal Test".
					if (e.Properties["ServerComment"].Value.ToString().Contains(sName))
					{
						// The three tests ignore case: the site's http URL contains sUrl, sUrl
						// contains the http URL, or sUrl contains the https URL. The != "" checks
						// matter because every string contains "", so without them a site with no
						// URL of that kind would match any sUrl.
						if (sRURL.ToLower().Contains(sUrl.ToLower()) || (sUrl.ToLower().Contains(sRURL.ToLower()) && sRURL != "") || (sUrl.ToLower().Contains(sURL.ToLower()) && sURL != ""))
						{
							return e.Name.ToString();
						}
					}
				}

			}
			return "";
		}

        /// <summary>
        /// The result holds each site's ADSI path (the W3SVC path followed by the site ID), not a
        /// folder on disk.
        /// </summary>
        [Description("Returns a list of website folder paths")]
		public static ArrayList GetWebsitePathList()
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
			return GetWebsitePathList(w3svc);


		}

        [Description("Returns a list of website folder paths")]
		public static ArrayList GetWebsitePathList(string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetWebsitePathList(w3svc);

		}

        /// <summary>
        /// Same scan and error wrapping as GetWebsites, collecting e.Path for each IIsWebServer
        /// child.
        /// </summary>
        [Description("Returns a list of website folder paths")]
		public static ArrayList GetWebsitePathList(DirectoryEntry entry)
		{

			ArrayList aList = new ArrayList();

			try
			{
				foreach (DirectoryEntry e in entry.Children)
				{
					if (e.SchemaClassName == "IIsWebServer")
					{
						string sComment = e.Path.ToString();
						aList.Add(sComment);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
			return aList;
		}

        /// <summary>
        /// True when the local AppPools node has a child whose name equals sAppPool, ignoring case.
        /// </summary>
        [Description("Checks if an Application Pools Exists")]
        public static bool AppPoolsExists(string sAppPool)
        {
            DirectoryEntry appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
            return AppPoolsExists(sAppPool, appPools);
        }

        [Description("Checks if an Application Pools Exists")]
        public static bool AppPoolsExists(string sAppPool, string sVirtualPath)
        {
            DirectoryEntry appPools = new DirectoryEntry(sVirtualPath);
            return AppPoolsExists(sAppPool, appPools);
        }

        /// <summary>
        /// Every failure, including a null node or a metabase that cannot be reached, turns into
        /// false. A false result therefore does not tell "absent" apart from "could not check".
        /// </summary>
        [Description("Checks if an Application Pools Exists")]
        public static bool AppPoolsExists(string sAppPool, DirectoryEntry appPools)
        {
            try
            {
                if (appPools == null)
                {
                    // This exception is caught straight away by the catch below and becomes a
                    // false return.
                    throw new Exception("There were no App Pools located");
                }
                foreach (DirectoryEntry e in appPools.Children)
                {
                    if (sAppPool.Equals(e.Name.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        [Description("Returns a list of Application Pools")]
		public static ArrayList GetAppPools()
		{
			// Lists the names of every child of AppPools, without a schema filter.
			DirectoryEntry appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
			return GetAppPools(appPools);


		}

        [Description("Returns a list of Application Pools")]
		public static ArrayList GetAppPools(string sVirtualPath)
		{
			DirectoryEntry appPools = new DirectoryEntry(sVirtualPath);

			return GetAppPools(appPools);

		}

        /// <summary>
        /// Returns null on any failure rather than an empty list, so callers must check for null
        /// before using Count.
        /// </summary>
        [Description("Returns a list of Application Pools")]
		public static ArrayList GetAppPools(DirectoryEntry appPools)
		{
            

			ArrayList aList = new ArrayList();

			try
			{
				if (appPools == null)
				{
					throw new Exception("There were no App Pools located");
				}
				foreach (DirectoryEntry entry in appPools.Children)
				{
					aList.Add(entry.Name.ToString());
				}
			}
			catch
			{
				// The null return is the only sign of failure, because the exception itself is
				// discarded.
				return null;
			}
			return aList;
		}

        /// <summary>
        /// Runs stsadm.exe with the enumalternatedomains operation and parses its XML output. For
        /// each element under the document root except the one named "Central Administration", it
        /// adds a string[2] pair of { incoming URL, name }. If the executable is not at the fixed
        /// path, the list comes back empty instead of throwing.
        /// </summary>
        [Description("Returns a list SharePoint site URL's from stsadm.exe (Not reliable)")]
		public static ArrayList GetSPSSites()
		{
			// Common Program Files is resolved for the running process and combined with the fixed
			// relative path to stsadm.exe.
			string sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\web server extensions\12\bin\stsadm.exe");
			ArrayList aUrl = new ArrayList();
            if (File.Exists(sPath))
            {
                Process stsadm = new Process();
                stsadm.StartInfo.Arguments = " -o enumalternatedomains";
                stsadm.StartInfo.FileName = sPath;
                stsadm.StartInfo.RedirectStandardOutput = true;
                stsadm.StartInfo.CreateNoWindow = true;
                stsadm.StartInfo.UseShellExecute = false;
                stsadm.Start();

                // ReadToEnd blocks until stsadm closes its standard output, so the XML is complete
                // before it is parsed. The process object is not waited on or disposed here.
                string output = stsadm.StandardOutput.ReadToEnd();
                // Load XML string into document
                XmlDocument document = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities
                // named in the output.
                document.XmlResolver = null;
                document.LoadXml(output);
                foreach (XmlNode node in document.DocumentElement)
                {
                    // Each child element must carry a Name attribute. If one does not,
                    // GetNamedItem returns null and the .Value access throws.
                    if (node.Attributes.GetNamedItem("Name").Value.ToString() != "Central Administration")
                    {
                        string[] s = new string[2];

                        // Only the first AlternateDomain and its first IncomingUrl are read. If
                        // either is missing, SelectSingleNode returns null and the next access
                        // throws.
                        XmlNode incomingUrl = node.SelectSingleNode("AlternateDomain").SelectSingleNode("IncomingUrl");
                        s[0] = incomingUrl.InnerText.ToString();
                        s[1] = node.Attributes.GetNamedItem("Name").Value.ToString();
                        // Pair layout: index 0 is the incoming URL and index 1 is the web
                        // application name. GetSPSAdminSite uses the same order.
                        aUrl.Add(s);
                    }
                }
            }
			return aUrl;
		}

        [Description("Returns a SharePoint admin site from stsadm.exe (Not reliable)")]
		public static string[] GetSPSAdminSite()
		{
            // Uses the same path as GetSPSSites but does not check that the file exists first, so
            // a missing stsadm.exe makes Start throw.
            string sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\web server extensions\12\bin\stsadm.exe");
            
            Process stsadm = new Process();
			stsadm.StartInfo.Arguments = " -o enumalternatedomains";
            stsadm.StartInfo.FileName = sPath;
			stsadm.StartInfo.RedirectStandardOutput = true;
			stsadm.StartInfo.CreateNoWindow = true;
			stsadm.StartInfo.UseShellExecute = false;
			stsadm.Start();

			string output = stsadm.StandardOutput.ReadToEnd();
			// Load XML string into document
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(output);
			foreach (XmlNode node in document.DocumentElement)
			{
				// The first element named exactly "Central Administration" (case-sensitive) wins.
				// Its pair is returned as { incoming URL, name }.
				if (node.Attributes.GetNamedItem("Name").Value.ToString() == "Central Administration")
				{
					XmlNode incomingUrl = node.SelectSingleNode("AlternateDomain").SelectSingleNode("IncomingUrl");
					string[] s = { incomingUrl.InnerText.ToString(), node.Attributes.GetNamedItem("Name").Value.ToString() };
					return s;
				}
			}
			// null means the output had no Central Administration entry.
			return null;
		}

        [Description("Returns true if a site name exists")]
		public static bool SiteNameExists(string sSiteName)
		{
			// The lower-case "w3svc" in the path works here because ADSI paths are matched without
			// regard to case.
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return SiteNameExists(sSiteName, w3svc);

		}

        [Description("Returns true if a site name exists")]
		public static bool SiteNameExists(string sSiteName, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return SiteNameExists(sSiteName, w3svc);

		}

        /// <summary>
        /// Compares ServerComment with sSiteName after lower-casing both. Any exception gives
        /// false, including one from a site earlier in the list that has no ServerComment.
        /// </summary>
        [Description("Returns true if a site name exists")]
		public static bool SiteNameExists(string sSiteName, DirectoryEntry W3SVC)
		{
			try
			{
				foreach (DirectoryEntry e in W3SVC.Children)
				{
					if (e.SchemaClassName == "IIsWebServer" && sSiteName.ToLower() == e.Properties["ServerComment"].Value.ToString().ToLower())
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

        [Description("Returns true if a site ID exists")]
		public static bool SiteIDExists(int sSiteId)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return SiteIDExists(sSiteId, w3svc);

		}

        [Description("Returns true if a site ID exists")]
		public static bool SiteIDExists(int sSiteId, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return SiteIDExists(sSiteId, w3svc);

		}

        /// <summary>
        /// Matches the ID's decimal string with the child's Name, for example 3 with "3". Any
        /// failure reads as "does not exist".
        /// </summary>
        [Description("Returns true if a site ID exists")]
		public static bool SiteIDExists(int sSiteId, DirectoryEntry W3SVC)
		{
			try
			{
				foreach (DirectoryEntry e in W3SVC.Children)
				{
					if (e.SchemaClassName == "IIsWebServer" && sSiteId.ToString() == e.Name.ToString())
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

        /// <summary>
        /// Compares a port string such as ":8080:" with the first server binding of each local
        /// site.
        /// </summary>
        [Description("Returns true if a site port is alrady in use")]
		public static bool SitePortExists(string sPortNo)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return SitePortExists(sPortNo, w3svc);

		}

        [Description("Returns true if a site port is alrady in use")]
		public static bool SitePortExists(string sPortNo, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return SitePortExists(sPortNo, w3svc);

		}

        /// <summary>
        /// Only ServerBindings[0] of each site is checked. A site with no bindings makes the [0]
        /// index throw, and the catch then returns false for the whole scan.
        /// </summary>
        [Description("Returns true if a site port is alrady in use")]
		public static bool SitePortExists(string sPortNo, DirectoryEntry W3SVC)
		{
			string bindings = null;

			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer")
					{
						bindings = entry.Properties["ServerBindings"][0].ToString();
						//remove trailing :
						bindings = bindings.Substring(0, bindings.Length - 1);
						// Colons are removed from both sides before comparing. Example: binding
						// ":8080:" is trimmed to ":8080", which gives "8080", and sPortNo ":8080:"
						// also gives "8080", so they match. A host-header binding such as
						// ":80:portal" is trimmed to ":80:porta" and gives "80porta", so it
						// matches no plain port.
						if (bindings.Replace(":", "") == sPortNo.Replace(":", ""))

						{
							return true;
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

        [Description("Returns a site ID from a site name")]
		public static string GetSiteID(string sSiteName)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSiteID(sSiteName, w3svc);
			
		}

        [Description("Returns a site ID from a site name")]
		public static string GetSiteID(string sSiteName, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSiteID(sSiteName, w3svc);

		}

        /// <summary>
        /// Returns the Name of the site whose ServerComment matches sSiteName, ignoring case, or
        /// null when there is none. Callers such as GetAuthenticationProvider pass the result to
        /// int.Parse, which throws on null.
        /// </summary>
        [Description("Returns a site ID from a site name")]
		public static string GetSiteID(string sSiteName, DirectoryEntry W3SVC)
		{
			string sSiteId = null;

			try
			{
				foreach (DirectoryEntry e in W3SVC.Children)
				{
					// There is no break, so if several sites share the name, the last one
					// enumerated wins.
					if (e.SchemaClassName == "IIsWebServer" && sSiteName.ToLower() == e.Properties["ServerComment"].Value.ToString().ToLower())
					{
						sSiteId = e.Name;
					}
				}

			}
			catch (Exception)
			{
				// The error is only written to the console. An ID already found before the failure
				// is still returned.
				Console.WriteLine("Error retrieving SiteID");
			}
			return sSiteId;
		}

        [Description("Returns a site URL list")]
		public static ArrayList GetSiteURLList()
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSiteURLList(w3svc);

		}

        [Description("Returns a site URL list")]
		public static ArrayList GetSiteURLList(string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSiteURLList(w3svc);

		}

        /// <summary>
        /// Builds one URL per local site through GetSiteURLfromID(Name), which always reads the
        /// local W3SVC. On an error the URLs gathered so far are returned after a console message.
        /// </summary>
        [Description("Returns a site URL list")]
		public static ArrayList GetSiteURLList(DirectoryEntry W3SVC)
		{
			ArrayList aList = new ArrayList();
			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer")
					{
						// Sites without a matching ID or host data add "" to the list, so the
						// count still equals the number of sites scanned.
						aList.Add(GetSiteURLfromID(entry.Name));
					}
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Error retrieving SiteID list");
			}
			return aList;
		}

        [Description("Returns a site ID list")]
		public static ArrayList GetSiteIDList()
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSiteIDList(w3svc);

		}

        [Description("Returns a site ID list")]
		public static ArrayList GetSiteIDList(string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSiteIDList(w3svc);

		}

        /// <summary>
        /// Collects the site IDs like GetWebsiteIDlist, but swallows errors and returns whatever
        /// was gathered before the failure.
        /// </summary>
        [Description("Returns a site ID list")]
		public static ArrayList GetSiteIDList(DirectoryEntry W3SVC)
		{
			ArrayList aList = new ArrayList();

			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer")
					{
						aList.Add(entry.Name);
					}
				}

			}
			catch (Exception)
			{
				// got to nothing
			}
			return aList;
		}

        [Description("Returns a site name from the port")]
		public static string GetSiteName(string sPortNo)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
			return GetSiteName(sPortNo, w3svc);
		}

        [Description("Returns a site name from the port")]
		public static string GetSiteName(string sPortNo, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);
			return GetSiteName(sPortNo, w3svc);
		}
        
        /// <summary>
        /// Returns the ServerComment of the site whose first binding equals sPortNo when colons are
        /// ignored, or null when none matches. A failure partway through keeps the name found so
        /// far.
        /// </summary>
        [Description("Returns a site name from the port")]
		public static string GetSiteName(string sPortNo, DirectoryEntry W3SVC)
		{
			string bindings = null;
			string sComment = null;
			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer")
					{
						bindings = entry.Properties["ServerBindings"][0].ToString();
						//remove trailing :
						bindings = bindings.Substring(0, bindings.Length - 1);
						// Only the first binding is compared with sPortNo, colons ignored, and the
						// last such site wins.
						if (bindings.Replace(":", "") == sPortNo.Replace(":", ""))
						{
							sComment = entry.Properties["ServerComment"].Value.ToString();
						}
					}
				}

			}
			catch (Exception)
			{
				// got to nothing
			}
			return sComment;
		}

        [Description("Returns a site name from the ID")]
		public static string GetSiteName(int sSiteId)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSiteName(sSiteId, w3svc);

		}

        [Description("Returns a site name from the ID")]
		public static string GetSiteName(int sSiteId, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSiteName(sSiteId, w3svc);

		}

        /// <summary>
        /// Returns the ServerComment of the first site whose Name equals the ID's string, or null
        /// when there is none or the read fails.
        /// </summary>
        [Description("Returns a site name from the ID")]
		public static string GetSiteName(int sSiteId, DirectoryEntry W3SVC)
		{
			string sSiteName = null;

			try
			{
				foreach (DirectoryEntry e in W3SVC.Children)
				{
					if (e.SchemaClassName == "IIsWebServer" && sSiteId.ToString() == e.Name.ToString())
					{
						sSiteName = e.Properties["ServerComment"].Value.ToString();
						break;
					}
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Error retrieving SiteID");
			}
			return sSiteName;
		}

        [Description("Returns the site port from the ID")]
		public static List<string> GetSitePorts(int iSiteID)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSitePorts(iSiteID, w3svc);

		}

        [Description("Returns the site port from the ID")]
		public static List<string> GetSitePorts(int iSiteID, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSitePorts(iSiteID, w3svc);

		}

        /// <summary>
        /// Lists ":port:" strings from all of the site's ServerBindings, then all of its
        /// SecureBindings, in that order and with duplicates kept. Bindings with fewer than three
        /// colon-separated parts are skipped. An unknown ID or a failure gives an empty or partial
        /// list.
        /// </summary>
        [Description("Returns the site port from the ID")]
		public static List<string> GetSitePorts(int iSiteID, DirectoryEntry W3SVC)
		{
			List<string> aList = new List<string>();

			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer" && iSiteID.ToString() == entry.Name.ToString())
					{
						foreach (object site in entry.Properties["ServerBindings"])
						{
                            // Takes the text from the first colon through the second. For ":80:"
                            // that is ":80:", and for ":443:" it is ":443:".
                            string[] parts = site.ToString().Split(':');
                            if (parts.Length > 2)
                            {
							    aList.Add(":" + parts[1] + ":");
                            }
						}
						// Secure bindings such as ":443:" add ":443:", so http and https ports
						// appear in one flat list with nothing to tell them apart.
						foreach (object secure in entry.Properties["SecureBindings"])
						{
                            string[] parts = secure.ToString().Split(':');
                            if (parts.Length > 2)
                            {
							    aList.Add(":" + parts[1] + ":");
                            }
						}
					}

				}
			}
			catch (Exception)
			{
				// got to nothing
			}
			return aList;
		}

        [Description("Returns the site port from the ID")]
		public static string GetSitePort(int iSiteID)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSitePort(iSiteID, w3svc);

		}

        [Description("Returns the site port from the ID")]
		public static string GetSitePort(int iSiteID, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSitePort(iSiteID, w3svc);

		}

        /// <summary>
        /// Returns the ":port:" form (":80:"), while GetSitePort(string) returns ":80". Callers
        /// that concatenate must match the form. The result is null when the ID is not found or the
        /// site has no bindings, because the inner catch swallows the failed [0] index.
        /// </summary>
        [Description("Returns the site port from the ID")]
		public static string GetSitePort(int iSiteID, DirectoryEntry W3SVC)
		{
			string sSitePort = null;


			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer" && iSiteID.ToString() == entry.Name.ToString())
					{
                        try
                        {
                            // When the binding splits into fewer than three parts, this raw string
                            // is returned unchanged.
                            sSitePort = entry.Properties["ServerBindings"][0].ToString();
                            // A binding of the form "IP:port:host" has three colon parts. The text
                            // from the first colon through the second keeps the port with its
                            // colons. For example, ":80:" stays ":80:" and ":443:" stays ":443:".
                            string[] parts = sSitePort.Split(':');
                            if (parts.Length > 2)
                            {
                                sSitePort = ":" + parts[1] + ":";
                            }
                        }
                        catch
                        { }
					}
				}
			}
			catch (Exception)
			{
				// got to nothing
			}
			// The result may be null, ":port:", or a raw binding string.
			return sSitePort;
		}

        [Description("Returns the port from the name")]
		public static string GetSitePort(string sSiteName)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");


			return GetSitePort(sSiteName, w3svc);

		}

        [Description("Returns the port from the name")]
		public static string GetSitePort(string sSiteName, string sVirtualpath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualpath);

			return GetSitePort(sSiteName, w3svc);

		}

        /// <summary>
        /// Finds sites whose ServerComment equals sSiteName exactly (case-sensitive). There is no
        /// break, so the last match wins. It returns "" when there is no match.
        /// </summary>
        [Description("Returns the port from the name")]
		public static string GetSitePort(string sSiteName, DirectoryEntry W3SVC)
		{
			string bindings = string.Empty;

			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer" && sSiteName == entry.Properties["ServerComment"].Value.ToString())
					{
						// Only the first server binding is used. Later bindings of the same site
						// are ignored.
						bindings = entry.Properties["ServerBindings"][0].ToString();

						// Cuts at the last colon, then takes the text after the colon before it.
						// Example: ":8080:" becomes ":8080", which splits to ["", "8080"], giving
						// ":8080". An IP:80:portal binding becomes "IP:80", giving ":80". A
						// binding with no colon makes Substring throw, and the raw binding is
						// returned.
						string[] split = bindings.Substring(0, bindings.LastIndexOf(':')).ToString().Split(':');
						bindings = ":" + split[split.Length-1];
					}
				}
			}
			catch (Exception)
			{
				// got to nothing
				Console.WriteLine("Error retrieving SiteID");
			}
			return bindings;
		}

        [Description("Returns the host header fron the site name")]
		public static string GetSiteHostHeader(string sSiteName)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSiteHostHeader(sSiteName, w3svc);
			
		}

        [Description("Returns the host header fron the site name")]
		public static string GetSiteHostHeader(string sSiteName, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSiteHostHeader(sSiteName, w3svc);

		}

        /// <summary>
        /// Takes the text after the last colon of the site's first server binding. The site is
        /// matched by exact, case-sensitive ServerComment, and "" is returned when no site matches.
        /// </summary>
        [Description("Returns the host header fron the site name")]
		public static string GetSiteHostHeader(string sSiteName, DirectoryEntry W3SVC)
		{
			string bindings = "";

			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer" && sSiteName == entry.Properties["ServerComment"].Value.ToString())
					{
						bindings = entry.Properties["ServerBindings"][0].ToString();

						// Example: ":80:portal" gives "portal", while ":80:" gives "", which
						// IsSiteHostHeader reads as "no host header".
						bindings = bindings.Substring(bindings.LastIndexOf(':') + 1);

					}
				}
			}
			catch (Exception)
			{
				// got to nothing
			}
			return bindings;
		}

        /// <summary>
        /// Reads any metabase property named by prop from the site's Root, or from Root/sVdir when
        /// sVdir is given. The site ID comes from GetSiteID, and int.Parse throws when the name is
        /// unknown, since GetSiteID then returns null.
        /// </summary>
        public static string GetAuthenticationProvider(string SiteName, string sVdir, string prop)
        {
            int siteID = int.Parse(GetSiteID(SiteName));
            if (string.IsNullOrEmpty(sVdir))
                return GetAuthenticationProvider(siteID, new DirectoryEntry("IIS://localhost/W3SVC/" + siteID.ToString() + "/Root"), prop);
            else
                return GetAuthenticationProvider(siteID, new DirectoryEntry("IIS://localhost/W3SVC/" + siteID.ToString() + "/Root/" + sVdir), prop);
        }

        /// <summary>
        /// An empty or null sVdir selects the site's Root application. Otherwise sVdir is appended
        /// below Root.
        /// </summary>
        public static string GetAuthenticationProvider(int ID, string sVdir, string prop)
        {
            if (string.IsNullOrEmpty(sVdir))
                return GetAuthenticationProvider(GetSiteName(ID), new DirectoryEntry("IIS://localhost/W3SVC/" + ID.ToString() + "/Root"), prop);
            else
                return GetAuthenticationProvider(GetSiteName(ID), new DirectoryEntry("IIS://localhost/W3SVC/" + ID.ToString() + "/Root/" + sVdir), prop);
        }

        public static string GetAuthenticationProvider(int ID, DirectoryEntry W3SVC, string prop)
        {
            return GetAuthenticationProvider(GetSiteName(ID), W3SVC, prop);
        }

        /// <summary>
        /// Returns the property value as a string. It returns "" when the property is unset (null
        /// Value) or the entry cannot be read, so "" does not show whether the property exists.
        /// </summary>
        public static string GetAuthenticationProvider(string sSiteName, DirectoryEntry W3SVC, string prop)
        {
            try
            {
                return W3SVC.Properties[prop].Value.ToString();
            }
            catch (Exception)
            {
                //no property
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes value into the property named by prop on Root or Root/sVdir of the site with that
        /// ID.
        /// </summary>
        public static void SetAuthenticationProvider(int ID, string sVdir, string prop, object value)
        {
            if (string.IsNullOrEmpty(sVdir))
                SetAuthenticationProvider(GetSiteName(ID), new DirectoryEntry("IIS://localhost/W3SVC/" + ID.ToString() + "/Root"), prop, value);
            else
                SetAuthenticationProvider(GetSiteName(ID), new DirectoryEntry("IIS://localhost/W3SVC/" + ID.ToString() + "/Root/" + sVdir), prop, value);
        }

        public static void SetAuthenticationProvider(int ID, DirectoryEntry W3SVC, string prop, object value)
        {
            SetAuthenticationProvider(GetSiteName(ID), W3SVC, prop, value);
        }

        /// <summary>
        /// Sets the value and commits it. Every failure is swallowed, so the caller gets no signal
        /// when the write or the commit did not happen.
        /// </summary>
        public static void SetAuthenticationProvider(string sSiteName, DirectoryEntry W3SVC, string prop, object value)
        {
            try
            {
                W3SVC.Properties[prop].Value = value;
                W3SVC.CommitChanges();
            }
            catch (Exception)
            {
                //cannot set value
            }
        }

        [Description("Returns the secure port from the site name")]
		public static string GetSecurePort(string sSiteName)
		{
			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");

			return GetSecurePort(sSiteName, w3svc);

		}

        [Description("Returns the secure port from the site name")]
		public static string GetSecurePort(string sSiteName, string sVirtualPath)
		{
			DirectoryEntry w3svc = new DirectoryEntry(sVirtualPath);

			return GetSecurePort(sSiteName, w3svc);

		}

        /// <summary>
        /// Returns the first secure binding with its last character removed, for example ":443:"
        /// becomes ":443". The site is matched by exact ServerComment, and the first match stops
        /// the scan.
        /// </summary>
        [Description("Returns the secure port from the site name")]
		public static string GetSecurePort(string sSiteName, DirectoryEntry W3SVC)
		{
			string bindings = "";

			try
			{
				foreach (DirectoryEntry entry in W3SVC.Children)
				{
					if (entry.SchemaClassName == "IIsWebServer" && sSiteName == entry.Properties["ServerComment"].Value.ToString())
					{
						// A site with no secure bindings makes the [0] index throw. The catch then
						// returns "", which GetSiteURLfromID reads as "no https".
						bindings = entry.Properties["SecureBindings"][0].ToString();
						//remove trailing :
						bindings = bindings.Substring(0, bindings.Length - 1);
						break;
					}
				}
			}
			catch (Exception)
			{
				// got to nothing
			}
			return bindings;
		}

        [Description("remove the site from the server")]
		public static void DeleteWebsite(int iSiteID)
		{
			// Deletes from the local W3SVC.
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/w3svc");

			DeleteWebsite(iSiteID, root);

		}

        [Description("remove the site from the server")]
		public static void DeleteWebsite(int iSiteID, string sVirtualPath)
		{
			DirectoryEntry root = new DirectoryEntry(sVirtualPath);

			DeleteWebsite(iSiteID, root);

		}

        [Description("remove the site from the server")]
		public static void DeleteWebsite(int iSiteID, DirectoryEntry root)
		{
			// Asks the W3SVC container to delete the IIsWebServer child whose name is the site ID.
			// Nothing is caught here, so a missing site or a failed delete reaches the caller as
			// an exception from Invoke.
			root.Invoke("Delete", new object[] { "IIsWebServer", iSiteID.ToString() });
		}

        [Description("Returns the ID of a newly created site")]
		public static int CreateWebsite(string sServerComment, string sServerBindings, string sSecureBindings, string sPathToRoot)
		{
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/w3svc");

			return CreateWebsite(root, sServerComment, sServerBindings, sSecureBindings, sPathToRoot);

		}

        [Description("Returns the ID of a newly created site")]
		public static int CreateWebsite(string sVirtualPath, string sServerComment, string sServerBindings, string sSecureBindings, string sPathToRoot)
		{
			DirectoryEntry root = new DirectoryEntry(sVirtualPath);

			return CreateWebsite(root, sServerComment, sServerBindings, sSecureBindings, sPathToRoot);

		}

        /// <summary>
        /// Picks the next free site ID, creates the IIsWebServer and its Root virtual directory,
        /// then commits them. It returns the new ID. Nothing checks the bindings against other
        /// sites first.
        /// </summary>
        [Description("Returns the ID of a newly created site")]
		public static int CreateWebsite(DirectoryEntry root, string sServerComment, string sServerBindings, string sSecureBindings, string sPathToRoot)
		{
			int iSiteID = 1;//siteID  starts at 1

			//work out the next free number for a siteID
			foreach (DirectoryEntry entry in root.Children)
			{
				// keep goign through the loop, until we get to at least the next id

				if (entry.SchemaClassName == "IIsWebServer")
				{
					// The new ID is one more than the highest existing ID. For example, sites 1, 3
					// and 7 give 8, and an empty container keeps 1. A site whose Name is not
					// numeric makes Convert.ToInt32 throw before anything is created.
					int id = Convert.ToInt32(entry.Name);
					if (id >= iSiteID)
					{
						iSiteID = id + 1;
					}
				}
			}


            // DefaultDoc is read from the W3SVC container, so the new site starts with the
            // server-level default document list, copied as a string.
            object defaultDoc = root.Invoke("Get", new object[] { "DefaultDoc" });

			//create the site, prob could just use root.
			DirectoryEntry webSite = (DirectoryEntry)root.Invoke("Create", "IIsWebServer", iSiteID);

			// Put only stages values on the new object. Nothing reaches the metabase until SetInfo
			// runs, and the Root directory is added only after that.
			webSite.Invoke("Put", new object[] { "ServerComment", sServerComment });
			webSite.Invoke("Put", new object[] { "KeyType", "IIsWebServer" });
			webSite.Invoke("Put", new object[] { "ServerBindings", sServerBindings });
			webSite.Invoke("Put", new object[] {"ServerState",2});// start site
			webSite.Invoke("Put", new object[] { "FrontPageWeb", 1 });
            webSite.Invoke("Put", new object[] { "DefaultDoc", defaultDoc.ToString() });
			webSite.Invoke("Put", new object[] { "SecureBindings", sSecureBindings });
			webSite.Invoke("Put", new object[] { "ServerAutoStart", 1 });
			webSite.Invoke("Put", new object[] { "ServerSize", 1 });

			//comit the website changes 
			webSite.Invoke("SetInfo", new object[0]);

			//create the root application
			DirectoryEntry vDir = webSite.Children.Add("Root", "IISWebVirtualDir");

			// Setting index [0] gives each property of the new Root a single value. AppRoot ties
			// the application to the site's Root in the LM/W3SVC/<id>/Root form, for example
			// LM/W3SVC/8/Root for site 8, and AppFriendlyName reuses the site name.
			vDir.Properties["AppIsolated"][0] = 2;
			vDir.Properties["Path"][0] = sPathToRoot;
			vDir.Properties["AccessFlags"][0] = 515;
			vDir.Properties["FrontPageWeb"][0] = 1;
			vDir.Properties["AppRoot"][0] = "LM/W3SVC/" + iSiteID.ToString() + "/Root";
			vDir.Properties["AppFriendlyName"][0] = sServerComment;
			// The Root entry is committed first, then the site entry again, so both exist once the
			// method returns.
			vDir.CommitChanges();
			webSite.CommitChanges();

			return iSiteID;
		}

        [Description("Returns the ID of a newly created site")]
		public static int CreateWebsite(int iSiteID, string sServerComment, string sServerBindings, string sSecureBindings, string sPathToRoot)
		{
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/w3svc");

			return CreateWebsite(iSiteID, root, sServerComment, sServerBindings, sSecureBindings, sPathToRoot);

		}

        [Description("Returns the ID of a newly created site")]
		public static int CreateWebsite(int iSiteID, string sVirtualPath, string sServerComment, string sServerBindings, string sSecureBindings, string sPathToRoot)
		{
			DirectoryEntry root = new DirectoryEntry(sVirtualPath);
			
			return CreateWebsite(iSiteID, root, sServerComment, sServerBindings, sSecureBindings, sPathToRoot);

		}

        /// <summary>
        /// Same creation steps as the automatic-ID overload, but with the ID the caller gives.
        /// Nothing checks whether that ID is free. The ID passed in is returned.
        /// </summary>
        [Description("Returns the ID of a newly created site")]
        public static int CreateWebsite(int iSiteID, DirectoryEntry root, string sServerComment, string sServerBindings, string sSecureBindings, string sPathToRoot)
		{

			DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
            
            // DefaultDoc is always read from the local W3SVC, even when root points elsewhere.
            object defaultDoc = w3svc.Invoke("Get", new object[] { "DefaultDoc" });
            
            //create the site, prob could just use root.
			DirectoryEntry webSite = (DirectoryEntry)root.Invoke("Create", "IIsWebServer", iSiteID);

			webSite.Invoke("Put", new object[] { "ServerComment", sServerComment });
			webSite.Invoke("Put", new object[] { "KeyType", "IIsWebServer" });
			webSite.Invoke("Put", new object[] { "ServerBindings", sServerBindings });
			webSite.Invoke("Put", new object[] { "ServerState", 2 });
			webSite.Invoke("Put", new object[] { "FrontPageWeb", 1 });
			webSite.Invoke("Put", new object[] { "DefaultDoc", defaultDoc.ToString() });
			webSite.Invoke("Put", new object[] { "SecureBindings", sSecureBindings });
			webSite.Invoke("Put", new object[] { "ServerAutoStart", 1 });
			webSite.Invoke("Put", new object[] { "ServerSize", 1 });

			//comit the website changes 
			webSite.Invoke("SetInfo", new object[0]);

			//create the root application
			DirectoryEntry vDir = webSite.Children.Add("Root", "IISWebVirtualDir");

			vDir.Properties["AppIsolated"][0] = 2;
			vDir.Properties["Path"][0] = sPathToRoot;
			vDir.Properties["AccessFlags"][0] = 515;
			vDir.Properties["FrontPageWeb"][0] = 1;
			vDir.Properties["AppRoot"][0] = "LM/W3SVC/" + iSiteID.ToString() + "/Root";
			vDir.Properties["AppFriendlyName"][0] = sServerComment;
			vDir.CommitChanges();
			webSite.CommitChanges();

			return iSiteID;
		}

        [Description("Sets the ASP.net version of the site")]
		public static string SetSiteASPVersion(int iSiteID, string sVersion)
		{
			// An empty virtual directory name makes SetvDirASPVersion target the site's Root. Its
			// aspnet_regiis output is passed back.
			return SetvDirASPVersion(iSiteID, "", sVersion);
		}

		public static Dictionary<string,string> GetHeaders(string sID, string vVdir)
		{
			DirectoryEntry root = null;
			// An empty vVdir selects Root, and anything else is appended below it. The path uses
			// the machine name rather than "localhost".
			if (vVdir == "")
			{
				root = new DirectoryEntry("IIS://" + System.Environment.MachineName + "/W3SVC/" + sID.ToString() + "/Root");
			}
			else
			{
				root = new DirectoryEntry("IIS://" + System.Environment.MachineName + "/W3SVC/" + sID.ToString() + "/Root/" + vVdir);
			}

			return GetHeaders(sID, root);
		}

		public static Dictionary<string, string> GetHeaders(string sID)
		{
			DirectoryEntry root = null;

            // Reads the custom headers of the site's Root application on this machine.
            root = new DirectoryEntry("IIS://" + System.Environment.MachineName + "/W3SVC/" + sID.ToString() + "/Root");


			return GetHeaders(sID, root);
		}

		/// <summary>
		/// Parses each HttpCustomHeaders entry of the form "Name: value" into a dictionary of
		/// trimmed names and values. Failures are rethrown with the original as the inner
		/// exception.
		/// </summary>
		public static Dictionary<string, string> GetHeaders(string sID, DirectoryEntry dir)
		{
			Dictionary<string, string> sList = new Dictionary<string, string>();

			try
			{
				foreach (object element in dir.Properties["HttpCustomHeaders"])
				{
					// Only entries with exactly one colon are kept. A value that itself holds a
					// colon, such as "X-Time: 10:00", splits into three parts and is left out.
					if (element.ToString().Split(':').Length == 2)
					{
						string header = element.ToString().Split(':')[0].Trim();
						string value = element.ToString().Split(':')[1].Trim();
						// If a header name appears twice, the first entry wins. The keys are
						// case-sensitive, so "X-A" and "x-a" would both be kept.
						if (!sList.ContainsKey(header))
						{
							sList.Add(header, value);
						}
					}
				}
			}
			catch (Exception ex)
			{

				throw new Exception("Unable to get HttpCustomHeaders list", ex);
			}
			return sList;

		}

		public static bool HeaderExists(int sID, string headerName, string vdir)
		{
			// Compares names ignoring case. vdir "" checks the site's Root. An unreadable header
			// list makes GetHeaders throw rather than return false.
			foreach (KeyValuePair<string, string> pair in GetHeaders(sID.ToString(), vdir))
			{
				if (pair.Key.Trim().Equals(headerName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Appends "header:value" and commits without checking for an existing entry, so callers
		/// that need one copy should test HeaderExists first. A value containing a colon will later
		/// be skipped by GetHeaders.
		/// </summary>
		public static void AddHeader(string header, string value, DirectoryEntry dir)
		{
			dir.Properties["HttpCustomHeaders"].Add(header + ":" + value);
			dir.CommitChanges();
		}

		/// <summary>
		/// Walks sfolder one '/'-separated segment at a time below dir, reusing an existing
		/// IIsWebDirectory child with that name (ignoring case) or creating one. It then sets
		/// HttpExpires on the deepest folder. For example, "scripts/lib" ends at Root/scripts/lib.
		/// </summary>
		public static void SetHttpExpires(string value, DirectoryEntry dir, string sfolder)
		{
			DirectoryEntry d = null;
			foreach (string folder in sfolder.Split('/'))
			{
				d = null;
				foreach (DirectoryEntry child in dir.Children)
				{
					// Only IIsWebDirectory children count. A virtual directory with the same name
					// is not reused.
					if (child.Name.Equals(folder, StringComparison.OrdinalIgnoreCase) && child.SchemaClassName.Equals("IIsWebDirectory", StringComparison.OrdinalIgnoreCase))
					{
						d = child;
						break;
					}
				}
				// A segment with no match is created and committed on its parent before
				// descending, so each level exists before its own child is added.
				if (d == null)
				{
					d = dir.Children.Add(folder, "IIsWebDirectory");
					dir.CommitChanges();
				}
				dir = d;
			}
			// The stored HttpExpires is the fixed string shown here.
			d.Properties["HttpExpires"].Value = "D, 604800";
			d.CommitChanges();
		}

        public static string GetAppPoolUser(string sAppPool, out string userSid)
        {
            return GetAppPoolUser(new DirectoryEntry("IIS://localhost/W3SVC/AppPools"), sAppPool, out userSid);
        }

        public static string GetAppPoolUser(string sIP, string sAppPool, out string userSid)
        {
            return GetAppPoolUser(new DirectoryEntry("IIS://" + sIP + "/W3SVC/AppPools"), sAppPool, out userSid);
        }

        /// <summary>
        /// Finds the pool by name (ignoring case) and maps its AppPoolIdentityType to an account
        /// name, setting userSid to that account's SID string. A pool that is not found sets
        /// userSid to null and returns "".
        /// </summary>
        public static string GetAppPoolUser(DirectoryEntry appPoolRoot, string sAppPool, out string userSid)
        {
            foreach (DirectoryEntry appPool in appPoolRoot.Children)
            {
                if (appPool.Name.Equals(sAppPool, StringComparison.OrdinalIgnoreCase))
                {
                    // The identity type is compared as a string. A missing AppPoolIdentityType
                    // makes the [0] index throw to the caller.
                    string pool = appPool.Properties["AppPoolIdentityType"][0].ToString();
                    System.Security.Principal.SecurityIdentifier sid;

                    switch (pool)
                    {
                        case "3": //MD_POOL_CONFIGURABLE
                            string appUser = appPool.Properties["WAMUserName"][0].ToString();
                            // A configurable identity returns the stored WAMUserName. Its SID
                            // comes from Permissions.GetSid.
                            userSid = Permissions.GetSid(appUser);
                            return appUser;
                        case "2": //MD_POOL_NETWORKSERVICE
                            sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NetworkServiceSid, null);
                            break;
                        case "1": //MD_POOL_LOCALSERVICE
                            sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalServiceSid, null);
                            break;
                        case "0": //MD_POOL_LOCALSYSTEM
                        // Type "0" and any value not listed map to LocalSystem, so an unexpected
                        // type never leaves sid unset.
                        default:
                            sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null);
                            break;
                    }

                    userSid = sid.ToString();
                    // The well-known SID is translated to its NTAccount name, for example NT
                    // AUTHORITY\NETWORK SERVICE for type "2".
                    return sid.Translate(typeof(System.Security.Principal.NTAccount)).Value;

                }
            }
            userSid = null;
            return string.Empty;
        }

        public static string GetAppPoolUser(string sAppPool)
        {
            return GetAppPoolUser(new DirectoryEntry("IIS://localhost/W3SVC/AppPools"), sAppPool); 
        }

        /// <summary>
        /// Returns WAMUserName whatever the identity type is, so for a pool running as a built-in
        /// account it may return a stored name that is not in use. An unknown pool gives "".
        /// </summary>
        public static string GetAppPoolUser(DirectoryEntry appPoolRoot, string sAppPool)
        {
            foreach (DirectoryEntry appPool in appPoolRoot.Children)
            {
                if (appPool.Name.Equals(sAppPool, StringComparison.OrdinalIgnoreCase))
                {
                    string appUser = appPool.Properties["WAMUserName"][0].ToString();
                    return appUser;
                }
            }
            return string.Empty;
        }

        public static WebFunctions.MD_POOL GetAppPoolAuth(string sAppPool)
        {
             return GetAppPoolAuth(new DirectoryEntry("IIS://localhost/W3SVC/AppPools"), sAppPool);
        }

        /// <summary>
        /// Maps AppPoolIdentityType "0" to "3" to the MD_POOL values. A matched pool with any other
        /// type keeps scanning.
        /// </summary>
        public static WebFunctions.MD_POOL GetAppPoolAuth(DirectoryEntry appPoolRoot, string sAppPool)
        {
            foreach (DirectoryEntry appPool in appPoolRoot.Children)
            {
                if (appPool.Name.Equals(sAppPool, StringComparison.OrdinalIgnoreCase))
                {
                    string userType = appPool.Properties["AppPoolIdentityType"][0].ToString();
                    switch (userType)
                    {
                        case "3":
                            return WebFunctions.MD_POOL.MD_POOL_CONFIGURABLE;
                        case "2":
                            return WebFunctions.MD_POOL.MD_POOL_NETWORKSERVICE;
                        case "1":
                            return WebFunctions.MD_POOL.MD_POOL_LOCALSERVICE;
                        case "0":
                            return WebFunctions.MD_POOL.MD_POOL_LOCALSYSTEM;
                    }
                }
            }
            // A missing pool also yields MD_POOL_CONFIGURABLE, so this result alone does not prove
            // the pool exists.
            return WebFunctions.MD_POOL.MD_POOL_CONFIGURABLE;
        }

        [Description("Creates a new application pool with default credentials")]
		public static void CreateAppPool(string sAppPool)
		{
			DirectoryEntry appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");

			CreateAppPool(sAppPool, appPools);
		}

        [Description("Creates a new application pool with default credentials")]
		public static void CreateAppPool(string sAppPool, string sVirtualPath)
		{
			DirectoryEntry appPools = new DirectoryEntry(sVirtualPath + "/AppPools");
		
			CreateAppPool(sAppPool, appPools);
		
		}

        /// <summary>
        /// Adds an IIsApplicationPool named sAppPool under appPoolRoot. It does nothing if the name
        /// is already listed, ignoring case, so repeated calls are harmless.
        /// </summary>
        [Description("Creates a new application pool with default credentials")]
		public static void CreateAppPool(string sAppPool, DirectoryEntry appPoolRoot)
		{
			ArrayList aList = new ArrayList();

			// check app pool list first

			aList = GetAppPools();
			// If GetAppPools fails it returns null, and this method then returns without creating
			// anything or reporting it.
			if (aList != null)
			{

				for (int i = 0; i < aList.Count; i++)
				{
					if (sAppPool.Equals(aList[i].ToString(),StringComparison.OrdinalIgnoreCase))
					{
						//already added so leave it
						return;
					}
				}
				// app pool not added so add it
				DirectoryEntry newPool = appPoolRoot.Children.Add(sAppPool, "IISApplicationPool");
				newPool.Properties["AppPoolIdentityType"][0] = "0";//LocalSystem
				newPool.CommitChanges();
			}
		}

        [Description("Create an app pool with specific credentials")]
		public static void CreateAppPool(string sAppPool, string sDomainUser, string sPassword)
		{
			DirectoryEntry appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
			CreateAppPool(appPools, sAppPool, sDomainUser, sPassword);

		}

        [Description("Create an app pool with specific credentials")]
		public static void CreateAppPool(string sVirtualPath, string sAppPool, string sDomainUser, string sPassword)
		{
			// Pass the W3SVC path, because "/AppPools" is appended before delegating.
			DirectoryEntry appPools = new DirectoryEntry(sVirtualPath + "/AppPools");
			CreateAppPool(appPools, sAppPool, sDomainUser, sPassword);

		}

        /// <summary>
        /// Create-or-update: an existing pool gets its identity reset to the given account through
        /// SetAppPoolUser, and a new pool is created with that account.
        /// </summary>
        [Description("Create an app pool with specific credentials")]
		public static void CreateAppPool(DirectoryEntry appPoolRoot, string sAppPool, string sDomainUser, string sPassword)
		{
			ArrayList aList = new ArrayList();

			// check current app pool list first

			aList = GetAppPools(appPoolRoot);

			// GetAppPools returns null when the pool list cannot be read, so Count throws here in
			// that case.
			for (int i = 0; i < aList.Count; i++)
			{
				if (sAppPool.Equals(aList[i].ToString(), StringComparison.OrdinalIgnoreCase))
				{
					//already added so change user/pass
					SetAppPoolUser(appPoolRoot, sAppPool, sDomainUser, sPassword);
					// The update has been done, so the method stops before the Children.Add below.
					return;
				}
			}
			// app pool not added so add it
			DirectoryEntry newPool = appPoolRoot.Children.Add(sAppPool, "IISApplicationPool");
			newPool.Properties["AppPoolIdentityType"][0] = "3"; // MD_POOL_CONFIGURABLE (set user and pass)
			// The user name and password are stored on the pool together with identity type "3",
			// and the single commit writes all three.
			newPool.Properties["WAMUserName"][0] = sDomainUser;
			newPool.Properties["WAMUserPass"][0] = sPassword;
			newPool.CommitChanges();
		}

        [Description("Create an app pool with NTAuth")]
		public static void CreateAppPoolNTAuth(string sAppPool)
		{
			DirectoryEntry appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");

			CreateAppPoolNTAuth(sAppPool, appPools);
		}

        [Description("Create an app pool with NTAuth")]
		public static void CreateAppPoolNTAuth(string sAppPool, string sVirtualPath)
		{
			DirectoryEntry appPools = new DirectoryEntry(sVirtualPath + "/AppPools");
		
			CreateAppPoolNTAuth(sAppPool, appPools);
		
		}

        /// <summary>
        /// Adds an IIsApplicationPool with identity type "2" unless the name is already listed,
        /// ignoring case. A null pool list skips creation silently, as in CreateAppPool.
        /// </summary>
        [Description("Create an app pool with NTAuth")]
		public static void CreateAppPoolNTAuth(string sAppPool, DirectoryEntry appPoolRoot)
		{
			ArrayList aList = new ArrayList();

			// check app pool list first

			aList = GetAppPools();
			if (aList != null)
			{

				for (int i = 0; i < aList.Count; i++)
				{
					if (sAppPool.Equals(aList[i].ToString(),StringComparison.OrdinalIgnoreCase))
					{
						//already added so leave it
						return;
					}
				}
				// app pool not added so add it
				DirectoryEntry newPool = appPoolRoot.Children.Add(sAppPool, "IISApplicationPool");
				newPool.Properties["AppPoolIdentityType"][0] = "2";//MD_POOL_NETWORKSERVICE
				newPool.CommitChanges();
			}
		}

        [Description("Sets the the app pool user")]
		public static void SetAppPoolUser(string sVirtualPath, string sAppPool, string sDomainUser, string sPassword)
		{
			// sVirtualPath is the W3SVC path, because "/AppPools" is appended.
			DirectoryEntry appPools = new DirectoryEntry(sVirtualPath + "/AppPools");
			SetAppPoolUser(appPools, sAppPool, sDomainUser, sPassword);

		}

        [Description("Sets the the app pool user")]
		public static void SetAppPoolUser(string sAppPool, string sDomainUser, string sPassword)
		{
			DirectoryEntry appPools = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
			SetAppPoolUser(appPools, sAppPool, sDomainUser, sPassword);

		}

        /// <summary>
        /// Sets identity type "3" and the account on the first pool whose name matches, ignoring
        /// case, and commits. An unknown pool name changes nothing and reports nothing.
        /// </summary>
        [Description("Sets the the app pool user")]
		public static void SetAppPoolUser(DirectoryEntry appPoolRoot, string sAppPool, string sDomainUser, string sPassword)
		{

			// check current app pool list first

			foreach (DirectoryEntry entry in appPoolRoot.Children)
			{
				if (entry.Name.Equals(sAppPool, StringComparison.OrdinalIgnoreCase))
				{
					entry.Properties["AppPoolIdentityType"][0] = "3"; // MD_POOL_CONFIGURABLE (set user and pass)
					entry.Properties["WAMUserName"][0] = sDomainUser;
					entry.Properties["WAMUserPass"][0] = sPassword;
					entry.CommitChanges();
					return;
				}
			}
		}

		/// <summary>
		/// Creates a virtual directory named soName under the site named sWebSite, pointing at
		/// sWebServicePath\Code. found turns false only when a call throws. The bool from
		/// CreateVirtualDirectory is not examined.
		/// </summary>
		[Description("unused")]
		public static Boolean SetupVRD(string soName, string sWebSite, string sWebServicePath)
		{
			bool found = true;

			try
			{
				// GetSiteID returns null for an unknown name, and Convert.ToInt32(null) gives 0.
				// Site 0 then fails the SiteIDExists check without throwing.
				CreateVirtualDirectory(Convert.ToInt32(GetSiteID(sWebSite)), sWebServicePath + @"\Code", soName);
				string sURL = @"http://localhost" + GetSitePort(sWebSite) + @"/" + soName + @"/service.asmx";
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				found = false;
			}


			return found;
		}

        [Description("Create a virtual directory on the specified site ID")]
        public static bool CreateVirtualDirectory(int iSiteID, string sWebFileDir, string sWebVirtualName)
        {
            return CreateVirtualDirectory("localhost", iSiteID, sWebFileDir, sWebVirtualName);
        }

        [Description("Create a virtual directory on the specified site ID")]
        public static bool CreateVirtualDirectory(WebFunctions.IPAddress IP, int iSiteID, string sWebFileDir, string sWebVirtualName)
        {
            return CreateVirtualDirectory(IP.GetIP(), iSiteID, sWebFileDir, sWebVirtualName);
        }


        /// <summary>
        /// Creates a virtual directory named sWebVirtualName, mapped to sWebFileDir, under the
        /// site's Root. It returns true when the directory already maps to that folder, false when
        /// the site ID is not found locally or creation throws, and true otherwise.
        /// </summary>
        [Description("Create a virtual directory on the specified site ID")]
        public static bool CreateVirtualDirectory(string sIP, int iSiteID, string sWebFileDir, string sWebVirtualName)
		{
            // IISVirtualRoot comes from System.EnterpriseServices.Internal and creates the virtual
            // root through its own ADSI calls.
            System.EnterpriseServices.Internal.IISVirtualRoot com_object = new System.EnterpriseServices.Internal.IISVirtualRoot();
			if (!SiteIDExists(iSiteID))
			{
				return false;
			}

			bool bComplete = true;
			//if the directory exists and the path is the same, then do nothing

            if (VirtualDirectoryExists(new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + sWebVirtualName)))
            {
                // The folder comparison is exact and case-sensitive, so "C:\web" and "c:\web\"
                // count as different and lead to SetPath. SetPath acts on the local machine.
                if (sWebFileDir.Equals(GetPath(iSiteID, sWebVirtualName)))
                {
                    //no need to keep going, just return 
                    return true;
                }
                //vdir with that name exists, but is pointing at the wrong place
                SetPath(iSiteID, sWebVirtualName, sWebFileDir);
            }

			string sResult = null;
			try
			{
				// vdir not exist so create it
				com_object.Create("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root", sWebFileDir, sWebVirtualName, out sResult);
				// bComplete starts as true, so a non-empty sResult from Create does not turn the
				// outcome into false.
				if (sResult == "")
				{
					bComplete = true;
				}
				if (bComplete)
				{
					DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
					// The server-level DefaultDoc of the local W3SVC is copied onto the new
					// directory as a string through Put.
					object defaultDoc = w3svc.Invoke("Get", new object[] { "DefaultDoc" });
                    
                    DirectoryEntry root = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + sWebVirtualName);

                    root.Invoke("Put", new object[] { "DefaultDoc", defaultDoc.ToString() });
				}
			}
			catch
			{
				bComplete = false;
			}
			return bComplete;
		}

        [Description("Deletes a virtual directory")]
        public static bool DeleteVirtualDirectory(int iSiteID, string sWebFileDir, string sWebVirtualName)
        {
            return DeleteVirtualDirectory("localhost", iSiteID, sWebFileDir, sWebVirtualName);
        }

        [Description("Deletes a virtual directory")]
        public static bool DeleteVirtualDirectory(string sIP, int iSiteID, string sWebFileDir, string sWebVirtualName)
        {
            // Removes the virtual directory through IISVirtualRoot. The site ID must exist on the
            // local machine, or the method returns false without trying.
            System.EnterpriseServices.Internal.IISVirtualRoot com_object = new System.EnterpriseServices.Internal.IISVirtualRoot();
            if (!SiteIDExists(iSiteID))
            {
                return false;
            }

            bool bComplete = true;

            string sResult = null;
            try
            {
                com_object.Delete("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root", sWebFileDir, sWebVirtualName, out sResult);
                // Success is an empty sResult, or one that contains the given framework method
                // name. A null sResult throws here and ends in the false branch.
                if (!sResult.Equals(string.Empty) && !sResult.Contains("System.IO.Path.NormalizePathFast"))
                {
                    bComplete = false;
                }
            }
            catch
            {
                //assume false for now
                bComplete = false;
            }
            return bComplete;
        }

        /// <summary>
        /// Lists the virtual directories directly under the site's Root on the local machine.
        /// </summary>
        [Description("Returns a list of virtual directories on a site")]
        public static ArrayList GetVirtualDirs(int iSiteID)
        {
            return GetVirtualDirs("localhost", iSiteID);
        }

        /// <summary>
        /// Only direct children whose schema class is IIsWebVirtualDir (ignoring case) count. Plain
        /// IIsWebDirectory folders and deeper levels are left out. Binding errors reach the caller.
        /// </summary>
        [Description("Returns a list of virtual directories on a site")]
        public static ArrayList GetVirtualDirs(string sIP, int iSiteID)
        {
            ArrayList vDirs = new ArrayList();
            DirectoryEntry appRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");

            foreach (DirectoryEntry elem in appRoot.Children)
            {
                if (elem.SchemaClassName.ToString().ToLower() == "iiswebvirtualdir")
                {
                    vDirs.Add(elem.Name.ToString());
                }
            }
            return vDirs;
        }

        [Description("Returns a list of virtual directories on within a virtual directory")]
        public static ArrayList GetVirtualDirs(int iSiteID, string svDir)
        {
            return GetVirtualDirs("localhost", iSiteID, svDir);
        }

        /// <summary>
        /// Each name gets svDir as a prefix, for example "app/sub", so the results can be passed
        /// back as the vDir argument of other methods here.
        /// </summary>
        [Description("Returns a list of virtual directories on within a virtual directory")]
        public static ArrayList GetVirtualDirs(string sIP, int iSiteID, string svDir)
        {
            ArrayList vDirs = new ArrayList();
            DirectoryEntry appRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + svDir);

            foreach (DirectoryEntry elem in appRoot.Children)
            {
                if (elem.SchemaClassName.ToString().ToLower() == "iiswebvirtualdir")
                {
                    vDirs.Add(svDir + "/" + elem.Name.ToString());
                }
            }
            return vDirs;
        }

        [Description("Returns true if a virtual directories exists")]
        public static bool VirtualDirectoryExists(int iSiteID, string vDir)
        {
            // The path always ends in "/Root/" plus vDir, so an empty vDir checks "Root/".
            return VirtualDirectoryExists(new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir));
        }

        [Description("Returns true if a virtual directories exists")]
        public static bool VirtualDirectoryExists(string sIP, int iSiteID, string vDir)
        {
            return VirtualDirectoryExists(new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir));
        }

        /// <summary>
        /// True when any metabase node exists at the path, not only a virtual directory. For
        /// example, an IIsWebDirectory there also returns true.
        /// </summary>
        [Description("Returns true if a virtual directory exists")]
        public static bool VirtualDirectoryExists(DirectoryEntry dir)
        {
            try
            {
                // RefreshCache forces the bind. A missing path or any other failure makes it
                // throw, and that is read as false.
                dir.RefreshCache();
                return true;
            }
            catch
            {
                return false;
            }
        }

        [Description("Sets the access flags of a site or virtual directory")]
        public static void SetAccess(WebFunctions.IPAddress IP, int iSiteID, string vVdir, WebFunctions.MD_ACCESS lAccess)
        {
            SetAccess(IP.GetIP(), iSiteID, vVdir, lAccess);
        }
        [Description("Sets the access flags of a site or virtual directory")]
        public static void SetAccess(int iSiteID, string vVdir, WebFunctions.MD_ACCESS lAccess)
        {
            SetAccess("localhost", iSiteID, vVdir, lAccess);
        }
        /// <summary>
        /// Replaces AccessFlags on Root (vVdir "") or on Root/vVdir rather than merging. The flags
        /// are cleared and committed first, then XOR with the re-read 0 gives lAccess itself. For
        /// example, 0 ^ 5 = 5. Between the two commits the node briefly has no access flags.
        /// </summary>
        [Description("Sets the access flags of a site or virtual directory")]
        public static void SetAccess(string sIP, int iSiteID, string vVdir, WebFunctions.MD_ACCESS lAccess)
        {
            DirectoryEntry vDir = null;

            if (vVdir == "")
            {
                vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vVdir);
            }

            // The commit of 0 runs before the XOR, so the XOR operand is always 0 and the result
            // is always lAccess.
            vDir.Properties["AccessFlags"].Value = 0;
            vDir.CommitChanges();
            vDir.Properties["AccessFlags"].Value = Convert.ToInt32(vDir.Properties["AccessFlags"].Value) ^ Convert.ToInt32(lAccess);
            vDir.CommitChanges();
        }
        [Description("Sets the directory access flags of a site or virtual directory")]
        public static void SetDirectoryAccess(int iSiteID, string vVdir, WebFunctions.MD_ACCESS lAccess, string sDirectory)
        {
            SetDirectoryAccess("localhost", iSiteID, vVdir, lAccess, sDirectory);

        }
        [Description("Sets the directory access flags of a site or virtual directory")]
        public static void SetDirectoryAccess(WebFunctions.IPAddress IP, int iSiteID, string vVdir, WebFunctions.MD_ACCESS lAccess, string sDirectory)
        {
            SetDirectoryAccess(IP.GetIP(), iSiteID, vVdir, lAccess, sDirectory);

        }
        /// <summary>
        /// Adds an IIsWebDirectory child named sDirectory under Root or Root/vVdir and commits it.
        /// It then opens that folder at the local path and writes lAccess into its AccessFlags.
        /// Every failure is swallowed.
        /// </summary>
        [Description("Sets the directory access flags of a site or virtual directory")]
        public static void SetDirectoryAccess(string sIP, int iSiteID, string vVdir, WebFunctions.MD_ACCESS lAccess, string sDirectory)
        {
            DirectoryEntry vDir = null;

            if (vVdir == "")
            {
                vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vVdir);
            }
            try
            {
                vDir.Children.Add(sDirectory, "IIsWebDirectory").CommitChanges();
                DirectoryEntry d = null;
                if (vVdir == "")
                {
                    // The folder is reopened on localhost even when sIP names another server.
                    d = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + sDirectory);
                }
                else
                {
                    d = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vVdir + "/" + sDirectory);
                }
                d.Properties["AccessFlags"][0] = Convert.ToInt32(lAccess);
                d.CommitChanges();
            }
            catch
            {

            }
        }

        [Description("Sets the authentication flags of a site or virtual directory")]
        public static void SetAuth(int iSiteID, string vVdir, WebFunctions.MD_AUTH lAuth)
        {
            SetAuth("localhost", iSiteID, vVdir, lAuth);
        }
        [Description("Sets the authentication flags of a site or virtual directory")]
        public static void SetAuth(WebFunctions.IPAddress IP, int iSiteID, string vVdir, WebFunctions.MD_AUTH lAuth)
        {
            SetAuth(IP.GetIP(), iSiteID, vVdir, lAuth);
        }
        /// <summary>
        /// Clears AuthFlags and commits, then writes lAuth as an int and commits again, so the
        /// stored flags end up equal to lAuth.
        /// </summary>
        [Description("Sets the authentication flags of a site or virtual directory")]
        public static void SetAuth(string sIP, int iSiteID, string vVdir, WebFunctions.MD_AUTH lAuth)
        {
            DirectoryEntry vDir = null;

            if (vVdir == "")
            {
                vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vVdir);
            }
            vDir.Properties["AuthFlags"].Value = 0;
            vDir.CommitChanges();
            vDir.Properties["AuthFlags"].Value = Convert.ToInt32(lAuth);
            vDir.CommitChanges();
        }

        public static void SetAuthMode(int SiteID, string VirtualDirectory, IIS6WebFunctions.AuthMode Mode)
        {
            SetAuthMode("localhost", SiteID, VirtualDirectory, Mode);
        }

        public static void SetAuthMode(WebFunctions.IPAddress IP, int SiteID, string VirtualDirectory, IIS6WebFunctions.AuthMode Mode)
        {
            SetAuthMode(IP.GetIP(), SiteID, VirtualDirectory, Mode);
        }

        /// <summary>
        /// Writes the authentication mode into the web.config inside the physical folder of Root or
        /// Root/VirtualDirectory. The folder comes from WebFunctions.GetPathToRoot, which takes
        /// only the site and directory, not IP.
        /// </summary>
        public static void SetAuthMode(string IP, int SiteID, string VirtualDirectory, IIS6WebFunctions.AuthMode Mode)
        {
            ConfigFunctions conf = new ConfigFunctions(new Dictionary<string, string>());
            string path = System.IO.Path.Combine(new WebFunctions().GetPathToRoot(SiteID, VirtualDirectory), "web.config");
            // "Windows" is only a starting value. Every AuthMode member is handled below, and
            // Anonymous takes the None case.
            string value = "Windows";
            switch (Mode)
            {
                case IIS6WebFunctions.AuthMode.None:
                    value = "None";
                    break;
                case IIS6WebFunctions.AuthMode.Forms:
                    value = "Forms";
                    break;
                case IIS6WebFunctions.AuthMode.Windows:
                    value = "Windows";
                    break;
                case IIS6WebFunctions.AuthMode.Passport:
                    value = "Passport";
                    break;
                default:
                    break;
            }
            // The config call passes the node path, attribute and value. The remaining arguments
            // are passed through as given.
            conf.UpdateConfig(path, "system.web/authentication", "mode", value , string.Empty, string.Empty, new string[] { "512" }, true);
        }

        /// <summary>
        /// The argument is a site name, not an ID. IsVdirAnonomousAuth resolves it through
        /// GetSiteID before checking the site's Root.
        /// </summary>
        [Description("Sets the authentication flags of a site or virtual directory")]
        public static bool IsSiteAnonomousAuth(string sSiteID)
        {
              return IsVdirAnonomousAuth("localhost", sSiteID, "");
        }

        /// <summary>
        /// Returns true only when AuthFlags equals the anonymous flag alone. Anonymous combined
        /// with another method gives false, unlike GetAuthAnonymous, which tests just the bit. A
        /// failed read or cast also gives false.
        /// </summary>
        [Description("Sets the authentication flags of a site or virtual directory")]
        public static bool IsSiteAnonomousAuth(DirectoryEntry de)
        {
            try
            {
                return (WebFunctions.MD_AUTH)de.Properties["AuthFlags"].Value == WebFunctions.MD_AUTH.MD_AUTH_ANONYMOUS;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves the site name with GetSiteID, opens Root or Root/vVdir on sIP, and checks for
        /// anonymous-only authentication. Errors give false.
        /// </summary>
        [Description("Sets the authentication flags of a site or virtual directory")]
        public static bool IsVdirAnonomousAuth(string sIP, string sSiteID, string vVdir)
        {
            try
            {
                // An unknown name gives null, and Convert.ToInt32(null) gives 0. The path then
                // points at site 0, whose read fails, so the result is false.
                int id = Convert.ToInt32(GetSiteID(sSiteID));
                DirectoryEntry vDir = null;

                if (vVdir == "")
                {
                    vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + id.ToString() + "/Root");
                }
                else
                {
                    vDir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + id.ToString() + "/Root/" + vVdir);
                }
                return IsSiteAnonomousAuth(vDir);
            }
            catch
            {
                return false;
            }
        }

        [Description("Sets the SSL flags of a site")]
        public static void SetSSL(int iSiteID, string vDir, WebFunctions.MD_SSL lSSL)
        {
            SetSSL("localhost", iSiteID, vDir, lSSL);
        }
        [Description("Sets the SSL flags of a site")]
        public static void SetSSL(WebFunctions.IPAddress IP, int iSiteID, string vDir, WebFunctions.MD_SSL lSSL)
        {
            SetSSL(IP.GetIP(), iSiteID, vDir, lSSL);
        }
        /// <summary>
        /// Replaces AccessSSLFlags on Root (null or empty vDir) or on Root/vDir using the same
        /// clear-then-XOR pattern as SetAccess, so the stored value equals lSSL.
        /// </summary>
        [Description("Sets the SSL flags of a site")]
        public static void SetSSL(string sIP, int iSiteID, string vDir, WebFunctions.MD_SSL lSSL)
        {
            DirectoryEntry vDir2 = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            vDir2.Properties["AccessSSLFlags"].Value = 0;
            vDir2.CommitChanges();
            vDir2.Properties["AccessSSLFlags"].Value = Convert.ToInt32(vDir2.Properties["AccessSSLFlags"].Value) ^ Convert.ToInt32(lSSL);
            vDir2.CommitChanges();
        }

        [Description("Sets the directory browser flags of a site or virtual directory")]
        public static void SetDirectoryBrowseValue(int iSiteID, string vDir, WebFunctions.MD_DIRBROW lDBV)
        {
            SetDirectoryBrowseValue("localhost", iSiteID, vDir, lDBV);
        }
        [Description("Sets the directory browser flags of a site or virtual directory")]
        public static void SetDirectoryBrowseValue(WebFunctions.IPAddress IP, int iSiteID, string vDir, WebFunctions.MD_DIRBROW lDBV)
        {
            SetDirectoryBrowseValue(IP.GetIP(), iSiteID, vDir, lDBV);
        }
        /// <summary>
        /// Clears DirBrowseFlags and then stores lDBV. The 64-bit XOR with the cleared 0 leaves the
        /// value unchanged, and the result is cast back to MD_DIRBROW before it is written.
        /// </summary>
        [Description("Sets the directory browser flags of a site or virtual directory")]
        public static void SetDirectoryBrowseValue(string sIP, int iSiteID, string vDir, WebFunctions.MD_DIRBROW lDBV)
        {
            DirectoryEntry vDir2 = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            vDir2.Properties["DirBrowseFlags"].Value = 0;
            vDir2.CommitChanges();
            vDir2.Properties["DirBrowseFlags"].Value = (WebFunctions.MD_DIRBROW)(Convert.ToInt64(vDir2.Properties["DirBrowseFlags"].Value) ^ Convert.ToInt64(lDBV));
            vDir2.CommitChanges();
        }

        [Description("Sets the app friendly name of a site")]
        public static void SetAppFriendlyName(int iSiteID, string vDir, string sName)
        {
            SetAppFriendlyName("localhost", iSiteID, vDir, sName);
        }
        [Description("Sets the app friendly name of a site")]
        public static void SetAppFriendlyName(WebFunctions.IPAddress IP, int iSiteID, string vDir, string sName)
        {
            SetAppFriendlyName(IP.GetIP(), iSiteID, vDir, sName);
        }
        /// <summary>
        /// Sets AppFriendlyName on Root (null or empty vDir) or on Root/vDir and commits.
        /// </summary>
        [Description("Sets the app friendly name of a site")]
        public static void SetAppFriendlyName(string sIP, int iSiteID, string vDir, string sName)
        {
            DirectoryEntry vDir2 = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            vDir2.Properties["AppFriendlyName"].Value = sName;
            vDir2.CommitChanges();
        }

        [Description("Sets the path of the site")]
        public static void SetPath(int iSiteID, string vDir, string sPath)
        {
            SetPath("localhost", iSiteID, vDir, sPath);
        }
        [Description("Sets the path of the site")]
        public static void SetPath(WebFunctions.IPAddress IP, int iSiteID, string vDir, string sPath)
        {
            SetPath(IP.GetIP(), iSiteID, vDir, sPath);
        }
        /// <summary>
        /// Changes the physical Path of Root or Root/vDir and commits. Nothing checks that the
        /// folder exists.
        /// </summary>
        [Description("Sets the path of the site")]
        public static void SetPath(string sIP, int iSiteID, string vDir, string sPath)
        {
            DirectoryEntry vDir2 = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDir2 = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            vDir2.Properties["Path"].Value = sPath;
            vDir2.CommitChanges();
        }

        [Description("Sets the sites app pool ID")]
        public static void SetAppPoolId(int iSiteID, string vDir, string sAppPoolID)
        {
            SetAppPoolId("localhost", iSiteID, vDir, sAppPoolID);
        }

        [Description("Sets the sites app pool ID")]
        public static void SetAppPoolId(WebFunctions.IPAddress IP, int iSiteID, string vDir, string sAppPoolID)
        {
            SetAppPoolId(IP.GetIP(), iSiteID, vDir, sAppPoolID);
        }

        /// <summary>
        /// Binds Root/vDir when vDir is not "", otherwise Root, and writes the appPoolId value.
        /// </summary>
        [Description("Sets the sites app pool ID")]
        public static void SetAppPoolId(string sIP, int iSiteID, string vDir, string sAppPoolID)
        {
            DirectoryEntry vDirRoot = null;

            // Unlike most siblings, this tests != "" rather than IsNullOrEmpty, so a null vDir
            // takes the Root/vDir branch and produces a path ending in "/Root/".
            if (vDir != "")
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            vDirRoot.Properties["appPoolId"].Value = sAppPoolID;
            vDirRoot.CommitChanges();
        }


        /// <summary>
        /// Checks to see if an App Pool user is predefined: Local System, Local Service, Network Service or is a specified user
        /// </summary>
        /// <param name="sAppPool">String - App Pool name</param>
        /// <param name="appPoolRoot">DirectoryEntry - The Directory Entry of App Pool</param>
        /// <returns>Boolean - true = Predefined, false = Configurable</returns>

        public static bool IsAppPoolUserPredefined(string sAppPool, DirectoryEntry appPoolRoot)
        {
            // When the local pool list cannot be read, the method returns false without looking at
            // appPoolRoot.
            ArrayList aList = GetAppPools();
            if (aList != null)
            {
                foreach (DirectoryEntry entry in appPoolRoot.Children)
                {
                    if (entry.Name.Equals(sAppPool, StringComparison.OrdinalIgnoreCase))
                    {
                        Dictionary<string, object> props = new Dictionary<string, object>();

                        foreach (PropertyValueCollection coll in entry.Properties)
                        {
                            props.Add(coll.PropertyName, coll.Value);
                        }

                        // Identity type "3" is the configurable account, and any other value
                        // counts as a built-in account. A pool that is not found also gives false,
                        // so false covers both "configurable" and "not found".
                        if (entry.Properties["AppPoolIdentityType"][0].ToString().Equals("3"))
                        {
                            //"Configurable"
                            return false;
                        }
                        else
                        {
                            //"Predefined"
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets up the ASP.net version on a virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - Site ID</param>
        /// <param name="vDir">String - Virtual Directory</param>
        /// <param name="sVersion">String - 1 or 2</param>
        [Description("Sets the ASP.net version to version 1 or 2")]
        public static string SetvDirASPVersion(int iSiteID, string vDir, string sVersion)
        {
            // Registers the ASP.NET script maps on the site's Root or Root/vDir by running
            // aspnet_regiis.exe -s with the metabase path. For example, site 3 with vDir "app"
            // gives -s "W3SVC/3/Root/app". The first character of sVersion selects the branch, and
            // the method returns the tool's output and exit codes. A version starting with neither
            // "1" nor "2" returns "".
            string sVDPath = "";
            if (!string.IsNullOrEmpty(vDir))
            {
                sVDPath = "W3SVC/" + iSiteID.ToString() + "/Root/" + vDir;
            }
            else
            {
                sVDPath = "W3SVC/" + iSiteID.ToString() + "/Root";
            }

            // These name parts are what InstallChecker uses to find the installed framework's
            // product GUID. The first GUID found is used, and an empty result makes aArray[0]
            // throw.
            string[] sName = new string[] { "Microsoft .NET Framework", "2.0" };
            ArrayList aArray = new ArrayList();
            ArrayList aArray2 = new ArrayList();
            string sAspNet32Reg = string.Empty;
            string sAspNet64Reg = string.Empty;

            if (sVersion.Substring(0, 1) == "2")
            {
                string sFirstoutput = "";
                //check for 64 bit system
                if (IntPtr.Size == 8)
                {
                    // Runs only when IntPtr.Size is 8, meaning a 64-bit process. The 64-bit tool
                    // is then registered before the 32-bit one.
                    sAspNet64Reg = Path.Combine(Environment.GetEnvironmentVariable("WINDIR"), @"Microsoft.NET\Framework64\v2.0.50727\") + "aspnet_regiis.exe";
                    if (File.Exists(sAspNet64Reg))
                    {
                        // Even when the default path exists, the component paths of the installed
                        // product are searched. The first entry under a framework64 folder
                        // replaces the default.
                        aArray = InstallChecker.ListProductGUIDsfromNamePart(sName, true);
                        string GUID = (string)aArray[0];

                        aArray2 = InstallChecker.GetProductComponentPaths(GUID);

                        for (int i = 0; i < aArray2.Count; i++)
                        {
                            // A component path is either a folder ending in a backslash that holds
                            // aspnet_regiis.exe, or the full path of the executable. Both forms
                            // are handled.
                            if (aArray2[i].ToString().EndsWith("\\") && File.Exists(aArray2[i].ToString() + "aspnet_regiis.exe") && aArray2[i].ToString().ToLower().Contains("framework64"))
                            {
                                sAspNet64Reg = aArray2[i].ToString() + "aspnet_regiis.exe";
                                break;
                            }
                            else if (aArray2[i].ToString().ToLower().EndsWith("aspnet_regiis.exe") && aArray2[i].ToString().ToLower().Contains("framework64"))
                            {
                                sAspNet64Reg = aArray2[i].ToString();
                                break;
                            }
                        }

                        if (File.Exists(sAspNet64Reg))
                        {
                            sFirstoutput += "Attempting to register 64 bit ASP.NET version 2. ";
                            Process asp = new Process();
                            asp.StartInfo.FileName = sAspNet64Reg;
                            asp.StartInfo.WorkingDirectory = Path.GetDirectoryName(sAspNet64Reg);
                            // Any double quotes are removed from the metabase path before it is
                            // wrapped in quotes, so the argument stays a single quoted token.
                            asp.StartInfo.Arguments = "-s \"" + sVDPath.Replace("\"", string.Empty) + "\"";
                            asp.StartInfo.CreateNoWindow = true;
                            asp.StartInfo.UseShellExecute = false;
                            asp.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            asp.StartInfo.RedirectStandardOutput = true;
                            asp.Start();
                            // The wait is limited to 30 seconds, after which all of the redirected
                            // output is read and the exit code is appended.
                            asp.WaitForExit(30000);
                            sFirstoutput = asp.StandardOutput.ReadToEnd() + "Exit code: " + asp.ExitCode;
                        }
                        else
                        {
                            sFirstoutput += sAspNet64Reg + " not found. ";
                        }
                        sFirstoutput += Environment.NewLine;
                    }    
                }
                // The 32-bit tool is always tried in the version 2 branch, also after the 64-bit
                // one.
                sAspNet32Reg = Path.Combine(Environment.GetEnvironmentVariable("WINDIR"), @"Microsoft.NET\Framework\v2.0.50727\") + "aspnet_regiis.exe";
                if (File.Exists(sAspNet32Reg))
                {
                    aArray = InstallChecker.ListProductGUIDsfromNamePart(sName, true);
                    string GUID = (string)aArray[0];

                    aArray2 = InstallChecker.GetProductComponentPaths(GUID);

                    for (int i = 0; i < aArray2.Count; i++)
                    {
                        // The "framework\" test leaves out framework64 paths, because
                        // "framework64\..." does not contain "framework\".
                        if (aArray2[i].ToString().EndsWith("\\") && File.Exists(aArray2[i].ToString() + "aspnet_regiis.exe") && aArray2[i].ToString().ToLower().Contains(@"framework\"))
                        {
                            sAspNet32Reg = aArray2[i].ToString() + "aspnet_regiis.exe";
                            break;
                        }
                        else if (aArray2[i].ToString().ToLower().EndsWith("aspnet_regiis.exe") && aArray2[i].ToString().ToLower().Contains(@"framework\"))
                        {
                            sAspNet32Reg = aArray2[i].ToString();
                            break;
                        }
                    }
                }

                if (File.Exists(sAspNet32Reg))
                {
                    sFirstoutput += "Attempting to register 32 bit ASP.NET version 2. ";
                    Process asp = new Process();
                    asp.StartInfo.FileName = sAspNet32Reg;
                    asp.StartInfo.WorkingDirectory = Path.GetDirectoryName(sAspNet32Reg);
                    asp.StartInfo.Arguments = "-s \"" + sVDPath.Replace("\"", string.Empty) + "\"";
                    asp.StartInfo.CreateNoWindow = true;
                    asp.StartInfo.UseShellExecute = false;
                    asp.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    asp.StartInfo.RedirectStandardOutput = true;
                    asp.Start();
                    asp.WaitForExit(30000);
                    sFirstoutput += asp.StandardOutput.ReadToEnd() + "Exit code: " + asp.ExitCode;
                }
                else
                {
                    sFirstoutput += sAspNet32Reg + " not found. ";
                }
                sFirstoutput += Environment.NewLine;
                // The 64-bit and 32-bit results are joined, each ending with a new line.
                return sFirstoutput;
            }
            else if (sVersion.Substring(0, 1) == "1")
            {
                sName = new string[] { "Microsoft .NET Framework", "1.0" };
                // This fixed path is used when it exists. Only when it is missing are the
                // installed product's component paths searched, and the first folder holding
                // aspnet_regiis.exe is used.
                string sReg = @"C:\WINDOWS\Microsoft.NET\Framework\v1.1.4322\aspnet_regiis.exe";

                if (!File.Exists(sReg))
                {
                    aArray = InstallChecker.ListProductGUIDsfromNamePart(sName, true);
                    string GUID = (string)aArray[0];

                    aArray2 = InstallChecker.GetProductComponentPaths(GUID);

                    for (int i = 0; i < aArray2.Count; i++)
                    {
                        if (aArray2[i].ToString().EndsWith("\\") && File.Exists(aArray2[i].ToString() + "aspnet_regiis.exe"))
                        {
                            sReg = aArray2[i].ToString() + "aspnet_regiis.exe";
                            break;
                        }
                        else if (aArray2[i].ToString().ToLower().EndsWith("aspnet_regiis.exe"))
                        {
                            sReg = aArray2[i].ToString();
                            break;
                        }
                    }
                }
                string sSecondoutput = string.Empty;
                if (File.Exists(sReg))
                {
                    Process asp = new Process();
                    asp.StartInfo.FileName = sReg;

                    // The working directory is everything before the last backslash of the
                    // executable path.
                    asp.StartInfo.WorkingDirectory = sReg.Substring(0, sReg.LastIndexOf(@"\"));
                    asp.StartInfo.Arguments = "-s \"" + sVDPath.Replace("\"", string.Empty) + "\"";
                    asp.StartInfo.CreateNoWindow = true;
                    asp.StartInfo.UseShellExecute = false;
                    asp.StartInfo.RedirectStandardOutput = true;
                    asp.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    asp.Start();
                    asp.WaitForExit(30000);
                    sSecondoutput = asp.StandardOutput.ReadToEnd() + "Exit code: " + asp.ExitCode;
                }

                // This is empty when no aspnet_regiis.exe was found for version 1.
                return sSecondoutput;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the ASP.net version of a virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual Directory</param>
        /// <returns>String - The Version</returns>
        public static string GetASPnetVersion(int iSiteID, string vDir)
        {
            return GetASPnetVersion("localhost", iSiteID, vDir);
        }
        public static string GetASPnetVersion(WebFunctions.IPAddress IP, int iSiteID, string vDir)
        {
            return GetASPnetVersion(IP.GetIP(), iSiteID, vDir);
        }
        /// <summary>
        /// An empty or null vDir reads the site's Root. The entry built here is disposed by
        /// GetAspNetVersion.
        /// </summary>
        public static string GetASPnetVersion(string sIP, int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            return GetAspNetVersion(vDirRoot);
        }

        /// <summary>
        /// Gets the .net framework version of the application.
        /// </summary>
        /// <param name="app">The website/application to retrieve the version for.</param>
        /// <returns>The .net framework version of the application.</returns>
        public static string GetAspNetVersion(DirectoryEntry app)
        {
            // The using block disposes the entry passed in, so a caller must not use that
            // DirectoryEntry again after this call.
            using (app)
            {
                PropertyValueCollection scriptMaps = app.Properties["ScriptMaps"];

                try
                {
                    // Finds a script map that starts with ".aspx". Its second comma-separated
                    // field is the handler DLL path, whose folder name tells the version.
                    foreach (string scriptMap in scriptMaps)
                    {
                        if (scriptMap.StartsWith(".aspx"))
                        {
                            // Example:
                            // ".aspx,C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG"
                            // gives the DLL path, which contains v2.0.50727, so the result is
                            // "2.0".
                            string version = scriptMap.Split(',')[1];

                            if (string.IsNullOrEmpty(version))
                                return "0.0";

                            // An .aspx map pointing at another folder keeps the loop going, and
                            // with no further match the method ends with "0.0".
                            if (version.Contains("v1.1.4322"))
                                return "1.1";
                            if (version.Contains("v2.0.50727"))
                                return "2.0";
                        }
                    }
                }
                catch
                {
                    return "0.0";
                }

                return "0.0";
            }
        }

        /// <summary>
        /// Gets the file path of the virtual directory.
        /// </summary>
        /// <param name="iSiteID">The unique ID of the website.</param>
        /// <param name="vDir">The name of the virtual directory.</param>
        /// <returns>The file path to the root of the virtual directory.</returns>
        [Description("Returns the Path of the sites directory structure")]
        public static string GetPathToRoot(int iSiteID, string vDir)
        {
            // Reads the physical folder of the site's Root or of Root/vDir on the local machine.
            return GetPathToRoot("localhost", iSiteID, vDir);
        }

        /// <summary>
        /// Gets the file path of the virtual directory.
        /// </summary>
        /// <param name="iSiteID">The unique ID of the website.</param>
        /// <param name="vDir">The name of the virtual directory.</param>
        /// <returns>The file path to the root of the virtual directory.</returns>
        [Description("Returns the Path of the sites directory structure")]
        public static string GetPathToRoot(WebFunctions.IPAddress IP, int iSiteID, string vDir)
        {
            return GetPathToRoot(IP.GetIP(), iSiteID, vDir);
        }

        /// <summary>
        /// Gets the file path of the virtual directory.
        /// </summary>
        /// <param name="iSiteID">The unique ID of the website.</param>
        /// <param name="vDir">The name of the virtual directory.</param>
        /// <returns>The file path to the root of the virtual directory.</returns>
        [Description("Returns the Path of the sites directory structure")]
        public static string GetPathToRoot(string sIP, int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);

            }
            // A node with no Path set has a null Value, so ToString throws to the caller.
            return vDirRoot.Properties["Path"].Value.ToString();
        }

        /// <summary>
        /// Gets the app friendly name of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>String - The name</returns>
        [Description("Returns app friendly name of the site")]
        public static string GetAppFriendlyName(int iSiteID, string vDir)
        {
            return GetAppFriendlyName("localhost", iSiteID, vDir);
        }
        [Description("Returns app friendly name of the site")]
        public static string GetAppFriendlyName(WebFunctions.IPAddress IP, int iSiteID, string vDir)
        {
            return GetAppFriendlyName(IP.GetIP(), iSiteID, vDir);
        }
        [Description("Returns app friendly name of the site")]
        public static string GetAppFriendlyName(string sIP, int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            // Returns AppFriendlyName of Root or Root/vDir. An unset name makes ToString throw
            // rather than return "".
            return vDirRoot.Properties["AppFriendlyName"].Value.ToString();
        }

        /// <summary>
        /// Gets the path of a site or vDir
        /// </summary>
        /// <param name="iSiteID">Int - Site ID</param>
        /// <param name="vDir">String - the virtual directory</param>
        /// <returns>String - the path</returns>
        [Description("Returns Path of the site")]
        public static string GetPath(int iSiteID, string vDir)
        {
            return GetPath("localhost", iSiteID, vDir);
        }

        [Description("Returns Path of the site")]
        public static string GetPath(WebFunctions.IPAddress IP, int iSiteID, string vDir)
        {
            return GetPath(IP.GetIP(), iSiteID, vDir);
        }

        [Description("Returns Path of the site")]
        public static string GetPath(string sIP, int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            // Same result as GetPathToRoot. CreateVirtualDirectory uses it to compare folders.
            return vDirRoot.Properties["Path"].Value.ToString();
            
        }

        /// <summary>
        /// Gets the App Pool ID of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>String - The app pool name</returns>
        [Description("Returns app pool ID of the site or virtual directory")]
        public static string GetAppPoolId(int iSiteID, string vDir)
        {
            return GetAppPoolId("localhost", iSiteID, vDir);
        }

        [Description("Returns app pool ID of the site or virtual directory")]
        public static string GetAppPoolId(WebFunctions.IPAddress IP, int iSiteID, string vDir)
        {
            return GetAppPoolId(IP.GetIP(), iSiteID, vDir);
        }

        [Description("Returns app pool ID of the site or virtual directory")]
        public static string GetAppPoolId(string sIP, int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot = null;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            // Returns the appPoolId set on Root or Root/vDir. If it is unset, the null Value makes
            // ToString throw.
            return vDirRoot.Properties["appPoolId"].Value.ToString();
        }

        /// <summary>
        /// Gets the read access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the read access flag")]
        public static bool GetAccessRead(int iSiteID, string vDir)
        {
            // This getter and the similar ones below always append "/Root/" plus vDir, so an empty
            // vDir reads "Root/". The (bool) cast throws when the property has no value.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessRead"].Value;
        }
        /// <summary>
        /// Gets the write access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param> 
        /// <param name="vDir">String - The virtual directory</param> 
        /// <returns>bool - true or false</returns>
        [Description("Returns the write access flag")]
        public static bool GetAccessWrite(int iSiteID, string vDir)
        {
            // Reads AccessWrite in the same way. A missing value makes the unboxing cast throw.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessWrite"].Value;
        }

        /// <summary>
        /// Gets the script access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the script access flag")]
        public static bool GetAccessScript(int iSiteID, string vDir)
        {
            // Reads AccessScript from Root/vDir on the local machine.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessScript"].Value;
        }

        /// <summary>
        /// Gets the source access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the source access flag")]
        public static bool GetAccessSource(int iSiteID, string vDir)
        {
            // Reads AccessSource from Root/vDir. An unset property throws rather than returning
            // false.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessSource"].Value;
        }

        /// <summary>
        /// Gets the execute access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the execute access flag")]
        public static bool GetAccessExecute(int iSiteID, string vDir)
        {
            // Reads AccessExecute from the same local node.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessExecute"].Value;
        }

        /// <summary>
        /// Gets the no remote read access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the no remote read access flag")]
        public static bool GetAccessNoRemoteRead(int iSiteID, string vDir)
        {
            // Reads AccessNoRemoteRead from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessNoRemoteRead"].Value;
        }

        /// <summary>
        /// Gets the no remote write access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the no remote write access flag")]
        public static bool GetAccessNoRemoteWrite(int iSiteID, string vDir)
        {
            // Reads AccessNoRemoteWrite from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessNoRemoteWrite"].Value;
        }

        /// <summary>
        /// Gets the no remote execute access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the no remote execute access flag")]
        public static bool GetAccessNoRemoteExecute(int iSiteID, string vDir)
        {
            // Reads AccessNoRemoteExecute from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessNoRemoteExecute"].Value;
        }

        /// <summary>
        /// Gets the no remote script access flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the no remote script access flag")]
        public static bool GetAccessNoRemoteScript(int iSiteID, string vDir)
        {
            // Reads AccessNoRemoteScript from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["AccessNoRemoteScript"].Value;
        }

        /// <summary>
        /// Gets the anonomous authentication flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the anonomous authentication flag")]
        public static bool GetAuthAnonymous(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }

            // AuthFlags is read as text and parsed, then the anonymous bit is tested by masking.
            // Flags that combine anonymous with other methods still return true here.
            WebFunctions.MD_AUTH auth = (WebFunctions.MD_AUTH)Convert.ToInt32(vDirRoot.Properties["AuthFlags"].Value.ToString());
            return (WebFunctions.MD_AUTH.MD_AUTH_ANONYMOUS & auth) == WebFunctions.MD_AUTH.MD_AUTH_ANONYMOUS;

        }

        /// <summary>
        /// Gets the forms authentication flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>The authentication mode set in the web.config</returns>
        [Description("Returns the forms authentication flag")]
        public static IIS6WebFunctions.AuthMode GetAuth(int iSiteID, string vDir)
        {
            // Reads the authentication mode from web.config in the physical folder of Root or
            // Root/vDir.
            ConfigFunctions conf = new ConfigFunctions(new Dictionary<string, string>());
            string path = System.IO.Path.Combine(new WebFunctions().GetPathToRoot(iSiteID, vDir), "web.config");
            string value = conf.GetConfigEntry(path, "system.web/authentication", "mode", string.Empty, string.Empty, new string[] { "512" }, false);
            // The comparison is exact and case-sensitive. "forms", a missing attribute or any
            // other text maps to None.
            switch (value)
            {
                case "Forms":
                    return IIS6WebFunctions.AuthMode.Forms;
                case "Windows":
                    return IIS6WebFunctions.AuthMode.Windows;
                case "Passport":
                    return IIS6WebFunctions.AuthMode.Passport;
                case "None":
                default:
                    return IIS6WebFunctions.AuthMode.None;
            }
        }

        /// <summary>
        /// Gets the basic authentication flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the basic authentication flag")]
        public static bool GetAuthBasic(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }

            // Masks the basic bit out of the parsed AuthFlags. A null AuthFlags value throws to
            // the caller.
            WebFunctions.MD_AUTH auth = (WebFunctions.MD_AUTH)Convert.ToInt32(vDirRoot.Properties["AuthFlags"].Value.ToString());
            return (WebFunctions.MD_AUTH.MD_AUTH_BASIC & auth) == WebFunctions.MD_AUTH.MD_AUTH_BASIC;
        }

        /// <summary>
        /// Gets the MD5 authentication flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the MD5 authentication flag")]
        public static bool GetAuthMD5(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }

            // Casts the property value straight to MD_AUTH instead of parsing it, then masks the
            // MD5 bit.
            WebFunctions.MD_AUTH auth = (WebFunctions.MD_AUTH)vDirRoot.Properties["AuthFlags"].Value;
            return (WebFunctions.MD_AUTH.MD_AUTH_MD5 & auth) == WebFunctions.MD_AUTH.MD_AUTH_MD5;
        }

        /// <summary>
        /// Gets the NTLM authentication flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the NTLM authentication flag")]
        public static bool GetAuthNTLM(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            vDirRoot.Properties["AuthNTLM"].Value.ToString();
            WebFunctions.MD_AUTH auth = (WebFunctions.MD_AUTH)Convert.ToInt32(vDirRoot.Properties["AuthFlags"].Value.ToString());
            // Tests the MD_AUTH_NT bit of the parsed AuthFlags.
            return (WebFunctions.MD_AUTH.MD_AUTH_NT & auth) == WebFunctions.MD_AUTH.MD_AUTH_NT;
        }

        /// <summary>
        /// Gets the passport authentication flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        [Description("Returns the passport authentication flag")]
        public static bool GetAuthPassport(int iSiteID, string vDir)
        {
            // Unlike the other authentication getters, any failure here returns false rather than
            // throwing.
            try
            {
                DirectoryEntry vDirRoot;

                if (string.IsNullOrEmpty(vDir))
                {
                    vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
                }
                else
                {
                    vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
                }

                WebFunctions.MD_AUTH auth = (WebFunctions.MD_AUTH)Convert.ToInt32(vDirRoot.Properties["AuthFlags"].Value.ToString());
                return (WebFunctions.MD_AUTH.MD_AUTH_ANONYMOUS & auth) == WebFunctions.MD_AUTH.MD_AUTH_ANONYMOUS;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the SSL authentication flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetAccessSSL(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }

            // A null AccessSSL value means the property is not set, and it is reported as false
            // rather than letting the cast throw.
            if (vDirRoot.Properties["AccessSSL"].Value == null)
            {
                return false;
            }

            return (bool)vDirRoot.Properties["AccessSSL"].Value;
        }

        /// <summary>
        /// Same null-to-false rule for AccessSSL128 on Root or Root/vDir.
        /// </summary>
        public static bool GetAccessSSL128(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }

            if (vDirRoot.Properties["AccessSSL128"].Value == null)
            {
                return false;
            }

            return (bool)vDirRoot.Properties["AccessSSL128"].Value;

        }

        /// <summary>
        /// Reads AccessSSLNegotiateCert. An unset value is false.
        /// </summary>
        public static bool GetAccessSSLNegotiateCert(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }

            if (vDirRoot.Properties["AccessSSLNegotiateCert"].Value == null)
            {
                return false;
            }

            return (bool)vDirRoot.Properties["AccessSSLNegotiateCert"].Value;
        }

        /// <summary>
        /// Reads AccessSSLRequireCert. An unset value is false.
        /// </summary>
        public static bool GetAccessSSLRequireCert(int iSiteID, string vDir)
        {
            DirectoryEntry vDirRoot;

            if (string.IsNullOrEmpty(vDir))
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }

            if (vDirRoot.Properties["AccessSSLRequireCert"].Value == null)
            {
                return false;
            }

            return (bool)vDirRoot.Properties["AccessSSLRequireCert"].Value;
        }

        /// <summary>
        /// Also wraps the binding in a try, so a missing node gives false instead of an exception.
        /// </summary>
        public static bool GetAccessSSLMapCert(int iSiteID, string vDir)
        {
            try
            {
                DirectoryEntry vDirRoot;

                if (string.IsNullOrEmpty(vDir))
                {
                    vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root");
                }
                else
                {
                    vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
                }

                if (vDirRoot.Properties["AccessSSLMapCert"].Value == null)
                {
                    return false;
                }

                return (bool)vDirRoot.Properties["AccessSSLMapCert"].Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the directory browser flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetEnableDirBrowsing(int iSiteID, string vDir)
        {
            // Like the access getters, this always appends "/Root/" plus vDir and throws when the
            // property is unset.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["EnableDirBrowsing"].Value;
        }

        /// <summary>
        /// Gets the Show Date flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetDirBrowseShowDate(int iSiteID, string vDir)
        {
            // Reads DirBrowseShowDate from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["DirBrowseShowDate"].Value;
        }

        /// <summary>
        /// Gets the Show Time flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetDirBrowseShowTime(int iSiteID, string vDir)
        {
            // Reads DirBrowseShowTime from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["DirBrowseShowTime"].Value;
        }

        /// <summary>
        /// Gets the Show Size flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetDirBrowseShowSize(int iSiteID, string vDir)
        {
            // Reads DirBrowseShowSize from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["DirBrowseShowSize"].Value;
        }

        /// <summary>
        /// Gets the Show Extension flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetDirBrowseShowExtension(int iSiteID, string vDir)
        {
            // Reads DirBrowseShowExtension from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["DirBrowseShowExtension"].Value;
        }

        /// <summary>
        /// Gets the Show Long Date flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetDirBrowseShowLongDate(int iSiteID, string vDir)
        {
            // Reads DirBrowseShowLongDate from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["DirBrowseShowLongDate"].Value;
        }

        /// <summary>
        /// Gets the enable default document flag of a site or virtual directory
        /// </summary>
        /// <param name="iSiteID">Int - The Site ID</param>
        /// <param name="vDir">String - The virtual directory</param>
        /// <returns>bool - true or false</returns>
        public static bool GetDirEnableDefaultDoc(int iSiteID, string vDir)
        {
            // Reads EnableDefaultDoc from Root/vDir.
            DirectoryEntry vDirRoot = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            return (bool)vDirRoot.Properties["EnableDefaultDoc"].Value;
        }



        /// <summary>
        /// Calls the metabase Recycle method on the named local pool. Failures, such as an unknown
        /// pool name, reach the caller.
        /// </summary>
        public static void RecycleApplicationPool(string appPoolName)
        {
            DirectoryEntry appPool = new DirectoryEntry("IIS://localhost/W3SVC/AppPools/" + appPoolName);
            appPool.Invoke("Recycle", null);
        }

        /// <summary>
        /// The public local-machine entry point. It passes through the private overload, which
        /// supplies "localhost".
        /// </summary>
        public static void SetDefaultPage(int SiteID, string VirtualDirectory, string PageName)
        {
            setDefaultPage(SiteID, VirtualDirectory, PageName);
        }

        private static void setDefaultPage(int SiteID, string VirtualDirectory, string PageName)
        {
            setDefaultPage("localhost", SiteID, VirtualDirectory, PageName);
        }

        /// <summary>
        /// Same as the local form, but the host in the ADSI path comes from IP.GetIP().
        /// </summary>
        public static void SetDefaultPage(WebFunctions.IPAddress IP, int SiteID, string VirtualDirectory, string PageName)
        {
            setDefaultPage(IP.GetIP(), SiteID, VirtualDirectory, PageName);
        }

        /// <summary>
        /// Adds PageName to the DefaultDoc list of Root/VirtualDirectory unless it is already
        /// there, and disposes the entry afterwards. An empty VirtualDirectory gives a path ending
        /// in "/Root/".
        /// </summary>
        private static void setDefaultPage(string IP, int SiteID, string VirtualDirectory, string PageName)
        {
            using (DirectoryEntry vDir = new DirectoryEntry(string.Format("IIS://{0}/W3SVC/{1}/Root/{2}", IP, SiteID, VirtualDirectory)))
            {
                bool pageExists = false;
                // DefaultDoc is split on commas without trimming, so an entry stored with a
                // leading space, such as " index.aspx", does not match "index.aspx". A null
                // DefaultDoc makes ToString throw.
                foreach (string page in vDir.Properties["DefaultDoc"].Value.ToString().Split(','))
                {
                    if (page.Equals(PageName, StringComparison.OrdinalIgnoreCase))
                    {
                        pageExists = true;
                        break;
                    }
                }

                if (!pageExists)
                {
                    PropertyValueCollection defaultDoc = vDir.Properties["DefaultDoc"];
                    // The page is appended at the end, so it gets the lowest priority. For
                    // example, "Default.htm,index.aspx" becomes
                    // "Default.htm,index.aspx,home.aspx". An empty list gets a leading comma.
                    defaultDoc.Value = defaultDoc.Value + string.Format(",{0}", PageName);
                    vDir.CommitChanges();
                }
            }
        }

	}

}
