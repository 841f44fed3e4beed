using Microsoft.Web.Administration;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Security;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;

namespace SourceCode.Install.Web
{
	public static class Website
	{
		/// <summary>
		///  Associates an App Pool to a site
		/// </summary>
		/// <param name="siteName">Site name</param>
		/// <param name="appPoolName">App pool name</param>
		/// <returns></returns>
		public static Boolean AssociateAppPoolToSite(String siteName, String appPoolName)
		{
			Log.Write($"Associate AppPool ({appPoolName}) with Site ({siteName})");
			try
			{
				using (ServerManager manager = new ServerManager())
				{
					Site web = manager.Sites[siteName];
					if (web != null)
					{
						// This sets only the pool used by applications created later through the
						// site defaults. Applications that already exist keep their own pool.
						web.ApplicationDefaults.ApplicationPoolName = appPoolName;
						manager.CommitChanges();
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.Write("Exception found when attempting to associate app pool to site: {0}", ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Gets the list of the applications for the specified website
		/// </summary>
		/// <param name="siteName">Name of the site.</param>
		/// <returns></returns>
		public static List<string> GetApplications(string siteName)
		{
			try
			{
				Log.Write("Start.");
				var list = new List<string>();
				using (var manager = new ServerManager())
				{
					// When the site is missing, the ?. gives a null collection and the foreach
					// throws, so an unknown site name lands in the catch and returns null rather
					// than an empty list.
					foreach (var app in manager.Sites.FirstOrDefault(site => site.Name == siteName)?.Applications)
						list.Add(app.Path);
				}

				Log.Write("Done.");
				return list;
			}
			catch (Exception ex)
			{
				Log.Write($"No applications exist for {siteName}. Exception: {ex.Message}");
				return null;
			}
		}

		/// <summary>
		/// Creates a site for the specified path and port.
		/// </summary>
		/// <param name="siteName">Individually identifiable string for the site (maps to Display Name in IIS)</param>
		/// <param name="physicalPath">Physical path to the developed web application</param>
		/// <param name="port">Unique port number for a http site</param>
		/// <param name="certThumbprint">Certificate thumbprint</param>
		/// <returns>True if success</returns>
		public static Boolean Create(String siteName, String physicalPath, Int32 port, String certThumbprint)
		{
			Log.WriteIndent("Start Create site: {0}", siteName);
			Log.Write("siteName: {0}", siteName);
			Log.Write("Path: {0}", physicalPath);
			Log.Write("Port: {0}", port);
			Boolean success = true;
			try
			{
				if (String.IsNullOrEmpty(siteName))
				{
					// Only the site name is checked here. A null or invalid physicalPath fails in
					// Directory.CreateDirectory, which runs before any configuration change.
					throw new ArgumentNullException($"{nameof(siteName)}", "CreateWebSite: " + nameof(siteName) + " is null or empty.");
				}

				// Create directory if it does not exist
				Directory.CreateDirectory(physicalPath);

				using (ServerManager manager = new ServerManager())
				{
					var cert = Certificates.FindCertificate(certThumbprint);
					// The binding string is "*:{port}:", meaning every IP address, the given port
					// and no host name. Passing a certificate hash with the "MY" store makes this
					// an https binding. If no certificate matches the thumbprint, the call on cert
					// throws and Create returns false.
					manager.Sites.Add(siteName, $@"*:{port}:", physicalPath, cert.GetCertHash(), "MY");
					manager.CommitChanges();
				}
			}
			catch (Exception ex)
			{
				Log.Write("Exception found when attempting to creating site: {0}", ex.Message);
				success = false;
			}
			Log.WriteUnindent($"End Create site: {siteName}. Success: {success}");
			return success;
		}

		/// <summary>
		/// Gets the site identifier.
		/// </summary>
		/// <param name="siteName">Name of the site.</param>
		/// <returns></returns>
		public static Int32 GetSiteID(String siteName)
		{
			Log.Write("Getting site ID from the site name : {0}", siteName);

			using (ServerManager serverManager = new ServerManager())
			{
				Site s = serverManager.Sites[siteName];
				if (s != null)
				{
					Log.Write("Site ID : {0}", s.Id);
					// -1 signals a missing site, since real site IDs are positive.
					return Convert.ToInt32(s.Id);
				}
			}
			Log.Write("No site ID found");
			return -1;
		}

		/// <summary>
		/// Gets the websites.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetWebsites()
		{
			try
			{
				Log.Write("Start");
				var list = new List<string>();
				using (ServerManager manager = new ServerManager())
				{
					foreach (Site site in manager.Sites)
					{
						list.Add(site.Name);
						Log.Write($"Adding: {site.Name}");
					}
				}
				Log.Write("Done.");
				return list;
			}
			catch (Exception ex)
			{
				Log.Write($"Could not get list of sites: {ex.Message}");
				return null;
			}
		}

		/// <summary>
		/// Removes a website from IIS
		/// </summary>
		/// <param name="siteName">The site name.</param>
		/// <returns></returns>
		public static Boolean Remove(String siteName)
		{
			Log.Write($"Start remove site: {siteName}");
			Boolean success = false;

			try
			{
				using (ServerManager manager = new ServerManager())
				{
					Site web = manager.Sites[siteName];
					if (web != null)
					{
						// Remove returns false both when the site does not exist and when removal
						// fails, so callers cannot distinguish the two cases.
						manager.Sites.Remove(web);
						manager.CommitChanges();
						success = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write($"Exception thrown while trying to remove the site: {ex.Message}");
			}
			Log.Write($"Done removing site. Success: {success}");
			return success;
		}

		/// <summary>
		/// Sets the app default attribute.
		/// </summary>
		/// <param name="siteName">Name of the site.</param>
		/// <param name="attribute">The attribute.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static Boolean SetAppDefaultAttribute(string siteName, string attribute, string value)
		{
			Log.Write("Start.");
			Log.Write("Site name: {0}", siteName);
			Log.Write("Attribute: {0}", attribute);
			Log.Write("Value: {0}", value);
			Boolean success = false;
			try
			{
				using (ServerManager manager = new ServerManager())
				{
					Site site = manager.Sites[siteName];
					if (site != null)
					{
						// An attribute name not known to applicationDefaults throws here, which
						// the catch turns into a false result.
						site.ApplicationDefaults[attribute] = value;
						success = true;
					}

					// CommitChanges runs only when the site was found, so a missing site writes
					// nothing to configuration.
					if (success)
						manager.CommitChanges();
				}
			}
			catch (Exception ex)
			{
				Log.Write("Could not set the attribute value for the site. Exception: {0}", ex.Message);
			}
			Log.Write("Done setting site attribute. Success: {0}", success);
			return success;
		}

		/// <summary>
		/// Gets the application default attribute.
		/// </summary>
		/// <param name="sitename">Name of the sit.</param>
		/// <param name="attribute">The attribute.</param>
		/// <returns></returns>
		public static String GetApplicationDefualtAttribute(String sitename, String attribute)
		{
			Log.Write("Start.");
			Log.Write("Site name: {0}", sitename);
			Log.Write("Attribute: {0}", attribute);
			string response = String.Empty;

			try
			{
				using (ServerManager manager = new ServerManager())
				{
					var site = manager.Sites[sitename];
					if (site != null)
						response = (string)site.ApplicationDefaults[attribute];
				}
			}
			catch (Exception ex)
			{
				Log.Write("Could not get the attribute value for the site. Exception: {0}", ex.Message);
			}
			Log.Write($"Done. Return: {response}");
			return response;
		}

		/// <summary>
		/// Determines if a website exists in IIS
		/// </summary>
		/// <param name="siteName">Individually identifiable string for the web site</param>
		/// <returns>True if website exists</returns>
		[AvailableAsVariable("SiteExists")]
		public static Boolean Exists(String siteName)
		{
			Log.Write("Check if site exists: {0}", siteName);
			Boolean exists = false;
			using (ServerManager manager = new ServerManager())
			{
				// This comparison is exact and case-sensitive, unlike the lookup in GetSiteUrls.
				exists = manager.Sites.Any(site => site.Name == siteName);
			}
			Log.Write($"Site exists: {exists}");
			return exists;
		}

		public static List<String> GetSiteUrls(String siteName)
		{
			var list = new List<String>();

			using (var manager = new ServerManager())
			{
				foreach (var site in manager.Sites)
				{
					// Every site whose name matches ignoring case contributes its bindings. An
					// unknown name gives an empty list, not null.
					if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
						list.AddRange(site.Bindings.Select(Helper.GetUrlFromBinding));
				}
			}
			return list;
		}

		/// <summary>
		/// Determines if the IIS website has a SSL certificate and SecureBinding
		/// </summary>
		/// <param name="siteName">Individually identifiable string for the web site</param>
		/// <returns>True if the IIS website is SSL</returns>
		public static Boolean IsSsl(String siteName) => IsSsl(GetSiteID(siteName));

		/// <summary>
		///  Determines if the IIS website has a SSL certificate and SecureBinding
		/// </summary>
		/// <param name="iSiteID">Individually identifiable string for the web site</param>
		/// <returns>True if the IIS website is SSL</returns>
		public static Boolean IsSsl(Int32 iSiteID)
		{
			Boolean isSsl = false;
			// This goes through the older ADSI metabase path instead of ServerManager, so it
			// depends on that interface being available on the machine. When the name is unknown,
			// the string overload passes -1, which yields the path ".../W3SVC/-1".
			var entry = new DirectoryEntry($@"IIS://localhost/W3SVC/{iSiteID}");

			Log.Write($"Check if site with id '{iSiteID}' is SSL.");
			// Both conditions must hold: a certificate hash set and at least one secure binding.
			// Either one alone reports false.
			if (entry.Properties[@"SSLCertHash"].Count > 0)
			{
				Log.Write("Site has associated SSL Certificate.");
				if (entry.Properties[@"SecureBindings"].Count > 0)
				{
					Log.Write("Site has at least one SSL (https) binding.");
					isSsl = true;
				}
			}

			Log.Write("Site is SSL: {0}", isSsl);
			return isSsl;
		}

		/// <summary>
		/// Gets the user associated with an app pool
		/// </summary>
		/// <param name="appPool"></param>
		/// <returns></returns>
		[AvailableAsVariable]
		public static String GetUserForAppPool(string appPool)
		{
			try
			{
				// A missing pool throws on the null access and the caller gets an empty string. A
				// pool with no custom identity gives whatever UserName holds, which may also be
				// empty.
				using (var mgr = new ServerManager())
					return mgr.ApplicationPools[appPool].ProcessModel.UserName;
			}
			catch
			{
				// Return empty string if no app pool or user
			}
			return String.Empty;
		}

		/// <summary>
		/// Gets the application pool for a specific application
		/// </summary>
		/// <param name="application"></param>
		/// <returns></returns>
		[AvailableAsVariable]
		public static String GetAppPoolForApplication(string application)
		{
			// An empty excluding value means no site is skipped. If the application is not found,
			// siteName is empty, the lookup throws inside the next call, and the result is an
			// empty string.
			var siteName = FindSiteContainingApplication(application, string.Empty);
			return GetAppPoolForApplicationOnSite(application, siteName, string.Empty);
		}

		/// <summary>
		/// Gets the application pool for a specific application on a specific site
		/// </summary>
		/// <param name="application"></param>
		/// <returns></returns>
		[AvailableAsVariable]
		public static String GetAppPoolForApplicationOnSite(string application, string siteName, string excluding)
		{
			application = Helper.FixVirtualPath(application);
			try
			{
				using (var mgr = new ServerManager())
				{
					// A missing site or application throws here and returns an empty string. If
					// the pool equals excluding, the result is also an empty string, so the two
					// outcomes cannot be told apart.
					var poolName = mgr.Sites[siteName].Applications[application].ApplicationPoolName;
					if (poolName != excluding)
						return poolName;
				}
			}
			catch
			{
				// Return empty string if no app pool or user
			}
			return String.Empty;
		}

		/// <summary>
		/// Tries to identify the site name for the specified application
		/// </summary>
		/// <param name="applicationPath">Path to the application</param>
		[AvailableAsVariable("FindSiteForApplication")]
		public static String FindSiteContainingApplication(String applicationPath, string excluding)
		{
			Log.Write("Start.");
			applicationPath = Helper.FixVirtualPath(applicationPath);
			Log.Write($"Searching for web application: {applicationPath}");
			var site = String.Empty;
			using (var manager = new ServerManager())
			{
				foreach (Site s in manager.Sites)
				{
					// Site names are compared case-insensitively, while the application path
					// comparison below is exact and case-sensitive.
					if (s.Name.Equals(excluding, StringComparison.InvariantCultureIgnoreCase))
						continue;

					bool found = s.Applications.Any(a => a.Path == applicationPath);
					if (found)
					{
						site = s.Name;
						// The first matching site in collection order wins, so if several sites
						// host the same path, later ones are never reported.
						break;
					}
				}
			}
			Log.Write($"Application found in: {site}");
			return site;
		}

		/// <summary>
		/// Gets the physical path for a site
		/// </summary>
		/// <param name="siteName">Site Name</param>
		[AvailableAsVariable]
		public static String GetPhysicalPath(String siteName)
		{
			Log.Write($"Get physical path for site: {siteName}");
			var sitePath = String.Empty;
			try
			{
				using (var manager = new ServerManager())
				{
					// A missing site returns early. A site with no root application or root
					// virtual directory throws on the next line and is logged, leaving the path
					// empty.
					if (manager.Sites[siteName] == null)
					{
						Log.Write("The specified site does not exist");
						return String.Empty;
					}
					sitePath = manager.Sites[siteName].Applications["/"].VirtualDirectories["/"].PhysicalPath;
				}
			}
			catch (Exception ex)
			{
				Log.Write($"Could not get the site physical path. Exception: {ex.Message}");
			}
			Log.Write($"Returning physical path: {sitePath}");
			return sitePath;
		}

		/// <summary>
		/// Gets the specified site.
		/// </summary>
		/// <param name="sitename">The sitename.</param>
		/// <returns></returns>
		public static Site GetSite(String sitename)
		{
			Log.Write("Start");
			Site site = null;
			try
			{
				using (var manager = new ServerManager())
				{
					// The Site is read from a manager that is disposed when this block ends.
					// Callers get an object whose owning ServerManager is gone, so changes made
					// through it cannot be committed.
					site = manager.Sites[sitename];
				}
			}
			catch (Exception ex)
			{
				Log.Write($"Could not get site. {ex.Message}");
			}
			Log.Write($"Done. Returned: {site?.Name ?? String.Empty}");
			return site;
		}
	}
}
