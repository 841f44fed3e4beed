using System;
using Microsoft.Win32;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Principal;

namespace SourceCode.Web
{
	internal class CommonWebFunctions
	{
		/// <summary>
		/// Check that a specific website is running, usefull to check for a running web service.
		/// </summary>
		/// <param name="webSiteUrl">URL to website to check</param>
		/// <returns>true = running, false = stopped</returns>
		internal static bool WebSiteIsRunning(string webSiteUrl)
		{
            // The credential cache covers Negotiate, Kerberos and NTLM for this URL, using the
            // current user's default network credentials.
            SourceCode.Web.Authentication.Credentials c = new SourceCode.Web.Authentication.Credentials();
			WebRequest objweb = WebRequest.Create(webSiteUrl);
            objweb.Credentials = (ICredentials)c.GetCredentials(webSiteUrl);
			// GetResponse throws a WebException for error statuses and unreachable hosts, so a
			// stopped site surfaces as an exception rather than a false return.
			using (WebResponse objres = objweb.GetResponse())
			if (((HttpWebResponse)objres).StatusCode == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Check to see if IIS 7 management tools COM objects are installed.
		/// </summary>
		/// <returns>true = installed, fales = not installed</returns>
		internal static bool IsIIS7ManagementToolsInstalled()
		{
			try 
			{
				// The IIS 6 compatibility WMI namespace is queried; if it is absent the connection
				// fails and the registry fallback below runs.
				ManagementScope objMS = new ManagementScope("\\\\" + Environment.MachineName + "\\root\\MicrosoftIISv2");
				try
				{
					ObjectQuery objOQ = new ObjectQuery(@"SELECT * FROM IIsWebInfo");
					ManagementObjectSearcher objMOS = new ManagementObjectSearcher(objMS,objOQ);
					foreach (ManagementObject objWmi in objMOS.Get())
					{
						// Only version 7 passes here; any other major version ends the loop and
						// the method returns false.
						if ((int)objWmi["MajorIIsVersionNumber"] != 7)
						{
							break;	
						}

						try 
						{
							//runtime check for Microsoft.Web.Administration.dll
							Assembly observer = Assembly.LoadWithPartialName("Microsoft.Web.Administration");
							// LoadWithPartialName returns null when the assembly is not found, and
							// calling Equals on null throws, which the catch turns into false.
							if (!observer.Equals(null)) 
							{
								return true;
							} 
						} 
						catch 
						{
							return false;
						}
					}
					return false;
				}
				catch //if we couldn't connect using WMI
				{
					try
					{
						// A missing key or value throws when it is dereferenced and lands in the
						// catch that returns false.
						string RegKey = @"Software\Microsoft\Inetstp";
						string RegKeyValue = @"MajorVersion";
						// Unlike the WMI path, this fallback accepts any major version of 7 or
						// higher.
						if (Convert.ToInt32(Registry.LocalMachine.OpenSubKey(RegKey).GetValue(RegKeyValue).ToString()) >= 7)
						{
							try 
							{
								//runtime check for Microsoft.Web.Administration.dll
								Assembly observer = Assembly.LoadWithPartialName("Microsoft.Web.Administration");
								if (!observer.Equals(null)) 
								{
									return true;
								} 
							} 
							catch 
							{
								return false;
							}
						}
					}
					catch
					{
						return false;
					}
				}
			}
			catch
			{
				return false;
			}
			// Reached when the registry reports a major version below 7.
			return false;
		}
		/// <summary>
		/// Add a MIME type to the local IIS web service.
		/// </summary>
		/// <param name="sExtension">Extension</param>
		/// <param name="sMimeType">MIME Type</param>
		internal static void setMimeType(string sExtension, string sMimeType)
		{
			DirectoryEntry de = new DirectoryEntry("IIS://localhost/w3svc");
			setMimeType(sExtension, sMimeType, de);
		}
		/// <summary>
		/// Add a MIME type to a IIS website.
		/// </summary>
		/// <param name="sExtension">Extension</param>
		/// <param name="sMimeType">MIME Type</param>
		/// <param name="sIP">IP of the website, as defined in IIS ("All unassigned"  will be "*").</param>
		internal static void setMimeType(string sExtension, string sMimeType, string sIP)
		{
			DirectoryEntry de = new DirectoryEntry("IIS://" + sIP + "/w3svc");
			setMimeType(sExtension, sMimeType, de);
		}
		/// <summary>
		/// Add a MIME type to a IIS website.
		/// </summary>
		/// <param name="sExtension">Extension</param>
		/// <param name="sMimeType">MIME Type</param>
		/// <param name="DE">DirectoryEntry, for the website.</param>
		internal static void setMimeType(string sExtension, string sMimeType, System.DirectoryServices.DirectoryEntry DE)
		{
			try
			{
				// MimeMap is a list of IIsMimeType COM objects, so an existing extension must be
				// removed before re-adding; otherwise the map would hold duplicates.
				PropertyValueCollection mimeMap = DE.Properties["MimeMap"];
				object objMt = null;

				foreach (IISOle.IISMimeType mt in mimeMap) 
				{
					// The comparison is ordinal and case-sensitive, so ".XML" and ".xml" are
					// treated as different entries.
					if (sExtension == mt.Extension)
					{
						objMt = mt;
						break;
					}
				}
				if (objMt != null) {mimeMap.Remove(objMt);}

				IISOle.IISMimeType newMimeType = new IISOle.MimeMapClass();

				newMimeType.Extension = sExtension;
				newMimeType.MimeType = sMimeType;
				mimeMap.Add( newMimeType );
				// Nothing is persisted to the metabase until CommitChanges runs.
				DE.CommitChanges();
			}
			catch(Exception ex)
			{
				// Every failure, including a bad path or a COM error, is wrapped so callers see
				// one exception type with the cause attached.
				throw new Exception("Unable to set MIME type", ex);
			}
		}
	}
}
