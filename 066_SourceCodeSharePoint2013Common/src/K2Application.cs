/*
 * Finds SharePoint web applications that have an app catalog, checks which app version each
 * catalog holds, and then writes and runs PowerShell deployment scripts. Discovery goes through
 * Powershell.RunCommand, and its result is cached in a static list until ClearCache is called.
 * Script generation fills resource templates by string replacement and stores each output path in
 * a static field. GenerateS2SScript and GenerateInstallAppScript must therefore run before
 * CreateCombinedScript, SetupS2S or InstallApp, which read those fields. AppNames and AppVersion
 * must be set before discovery, because the catalog check compares against them.
 */
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Reflection;
using SourceCode.SharePoint2013.Common.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.IO;


namespace SourceCode.SharePoint2013.Common
{
	public class K2Application
	{

		/// <summary>
		/// Paths of the generated scripts. Each is empty until its Generate method runs and is
		/// overwritten by every later call, so the run and combine methods act on the most recently
		/// written scripts.
		/// </summary>
		static string _setupS2SScriptFilename = string.Empty;
		static string _installAppScriptFilename = string.Empty;
		static string _installUserSearchAppScriptFilename = string.Empty;

		/// <summary>
		/// Null means the list is not loaded yet; the property below fills it on first read.
		/// </summary>
		private static List<CompatibleWebApplication> _cachedApplications;
		public static List<string> AppNames { get; set; }
		public static Version AppVersion { get; set; }
		/// <summary>
		/// Loads the list once and returns the same instance on later reads, so after an install it
		/// goes stale until ClearCache resets the field.
		/// </summary>
		public static List<CompatibleWebApplication> CompatibleWebApplications
		{
			get
			{
				if (_cachedApplications == null)
				{
					_cachedApplications = GetCompatibleWebApplications();
				}
				return _cachedApplications;
			}
		}

		/// <summary>
		/// Clears the current cached compatible web application list. Call this method after installations,
		/// otherwise stale data will be used instead of getting the latest information from SharePoint.
		/// </summary>
		public static void ClearCache()
		{
			Log.Write("Cleared app cache, will reload apps on next query.");
			_cachedApplications = null;
		}

		/// <summary>
		/// Asks SharePoint for every web application and reads the app catalog site id from a
		/// feature property. Only applications where that id is non-empty are kept. Each web
		/// application is handled in its own try block, so one that throws is logged and skipped
		/// while the rest are still processed.
		/// </summary>
		private static List<CompatibleWebApplication> GetCompatibleWebApplications()
		{
			Log.WriteIndent("Start get compatible SP 2013 web applications");

			List<CompatibleWebApplication> cwa = new List<CompatibleWebApplication>();
			Collection<PSObject> webApps = Powershell.RunCommand("Get-SPWebApplication");

			foreach (PSObject webApp in webApps)
			{
				try
				{
					string webApplicationName = webApp.Properties["Name"].Value.ToString();
					string webApplicationUrl = webApp.Properties["Url"].Value.ToString();
					Log.Write("Found WebApp: {0} - {1}", webApplicationName, webApplicationUrl);

					Microsoft.SharePoint.SPFeatureCollection features = webApp.Properties["Features"].Value as Microsoft.SharePoint.SPFeatureCollection;
					// The catalog site id is read from the "__AppCatSiteId" property of the
					// feature with this fixed id; a null prop leads to the no-catalog branch.
					Microsoft.SharePoint.SPFeatureProperty prop = features[new Guid("F8BEA737-255E-4758-AB82-E34BB46F5828")].Properties["__AppCatSiteId"];

					string appCatalogSite = String.Empty;
					if (prop != null)
					{
						appCatalogSite = prop.Value;
						Log.Write("Web app catalog found: {0}", appCatalogSite);
					}
					else
					{
						Log.Write("Web app does not have an app catalog available.");
					}

					// Only work with a webapp if there is an app catalog
					if (String.IsNullOrEmpty(appCatalogSite) == false)
					{
						Boolean hasAppCatalogAccess = true;
						InstallState appInstalled = InstallState.NotInstalled;

						Log.Write("Check if K2 App is installed in catalog");
						// The catalog site id is passed as Get-SPSite's Identity, and the first
						// returned object is taken as the SPSite. The entry records that site's
						// Url, not the id.
						Collection<PSObject> psObj = Powershell.RunCommand("Get-SPSite", new CommandParameter("Identity", appCatalogSite));
						Microsoft.SharePoint.SPSite site = psObj.ToList()[0].BaseObject as Microsoft.SharePoint.SPSite;
						try
						{
							appInstalled = K2AppsInstalled(appCatalogSite, site);
							Log.Write("Apps installed: {0}", appInstalled);
						}
						catch (UnauthorizedAccessException ex)
						{
							Log.Write("Could not check is K2 App is installed in the catalog. Install user login is unauthorized. Exception: {0}", ex.ToString());
							hasAppCatalogAccess = false;
						}
						cwa.Add(new CompatibleWebApplication(webApplicationUrl, webApplicationName, site.Url, appInstalled, hasAppCatalogAccess));
					}
				}
				catch (Exception ex)
				{
					Log.Write("Could not check application: {0}", ex.ToString());
				}
			}

			Log.WriteUnindent("End get compatible SP 2013 web applications");
			return cwa;
		}

		public static InstallState K2AppsInstalled(string siteId, Microsoft.SharePoint.SPSite site)
		{
			Log.Write("Starting checking if K2 Apps are installed for site {0}.", site.Url);
			Microsoft.SharePoint.SPWeb rootWeb = site.OpenWeb();

			Log.Write("The following files are in the site's AppCatalog:");
			// Every file name is logged once before matching, so the log shows the catalog
			// contents even when nothing matches.
			rootWeb.Folders["AppCatalog"].Files.Cast<Microsoft.SharePoint.SPFile>().ToList().ForEach(file => Log.Write(file.Name));

			foreach (string appName in AppNames)
			{
				Log.Write("Checking if {0} is installed.", appName);
				foreach (Microsoft.SharePoint.SPFile file in rootWeb.Folders["AppCatalog"].Files.Cast<Microsoft.SharePoint.SPFile>())
				{
					if (file.Name.EqualsIgnoreCase(appName + ".app"))
					{
						// new Version throws on a property value it cannot parse, and that
						// exception propagates to the caller.
						Version version = new Version(file.Properties["AppVersion"].ToString());
						Log.Write(string.Format("App Version: {0}", version));
						Log.Write(string.Format("Current Version: {0}", AppVersion));

						if (version == AppVersion)
						{
							return InstallState.SameInstalled;
						}
						else if (version < AppVersion)
						{
							return InstallState.OlderInstalled;
						}
						else if (version > AppVersion)
						{
							return InstallState.NewerInstalled;
						}
					}
				}
			}

			return InstallState.NotInstalled;
		}

		/// <summary>
		/// Writes and deletes a probe file to test whether the current directory is writable, and
		/// uses that directory if so. Any failure switches to a "K2 SP2013 Setup" folder under the
		/// temp path. CreateDirectory creates the folder when needed and does nothing when it
		/// already exists.
		/// </summary>
		public static string GetExecutionDir()
		{
			string executionDir;
			try
			{
				string pathTestPath = Path.Combine(Environment.CurrentDirectory, "Path.txt");
				File.WriteAllText(pathTestPath, DateTime.Now.ToString());
				File.Delete(pathTestPath);
				executionDir = Environment.CurrentDirectory;
			}
			catch (Exception)
			{
				executionDir = Path.Combine(Path.GetTempPath(), "K2 SP2013 Setup");
			}

			System.IO.Directory.CreateDirectory(executionDir);

			Log.Write("Execution Dir: {0}", executionDir);
			return executionDir;
		}

		/// <summary>
		/// Writes the server-to-server trust script from the ServerToServerTrust resource and
		/// records its path for SetupS2S and CreateCombinedScript. Returns false when deleting or
		/// writing the file throws. An appCatalogUrl that is not an absolute URI throws from the
		/// Uri constructor, which sits outside the try.
		/// </summary>
		public static Boolean GenerateS2SScript(string appCatalogUrl, string metaDataEndPointURL, string appId, string appTitle, string userSearchAppID, string appIssuerName, string webServiceEnvFieldDefaultUrl, string installType)
		{
			Log.Write("Start generating S2S Script for appCatalogUrl: {0}", appCatalogUrl);
			Log.Write("metaDataEndPointURL: {0}", metaDataEndPointURL);
			Log.Write("appId: {0}", appId);
			Log.Write("appIssuerName: {0}", appIssuerName);
			Log.Write("webServiceEnvFieldDefaultUrl: {0}", webServiceEnvFieldDefaultUrl);
			Log.Write("Install type: {0}", installType);

			Uri catalogUrl = new Uri(appCatalogUrl);

			_setupS2SScriptFilename = Path.Combine(GetExecutionDir(), string.Format("SetupS2S-{0}-{1}.ps1", catalogUrl.Host, catalogUrl.Port));
			Log.Write("SetupS2S script: {0}", _setupS2SScriptFilename);

			try
			{
				IOHelper.DeleteFile(_setupS2SScriptFilename, false, false);
				// An empty webServiceEnvFieldDefaultUrl leaves the [PRIMARY_WORKSPACE] token in
				// the script text, just as an empty issuer name leaves the tokenized default. All
				// other placeholders take the arguments as given.
				File.WriteAllText(
				  _setupS2SScriptFilename,
				  Properties.Resources.ServerToServerTrust
			  .Replace("[APP_ID]", appId)
				  .Replace("[APP_TITLE]", appTitle)
				  .Replace("[APP_UserSearchID]", userSearchAppID)
				  // If no app issuer name was supplied, use the default one
				  .Replace("[APP_ISSUERNAME]", string.IsNullOrEmpty(appIssuerName) == false ? appIssuerName : "K2-[SHAREPOINT_HIGHTRUST_ISSUER_ID]")
				  .Replace("[WEBAPPURL]", appCatalogUrl)
				  .Replace("[METADATADOC_URL]", metaDataEndPointURL)
				  .Replace("[WEBSERVICE_URL]", string.IsNullOrEmpty(webServiceEnvFieldDefaultUrl) == false ? webServiceEnvFieldDefaultUrl : "[PRIMARY_WORKSPACE]")
				  .Replace("[INSTALLTYPE]", installType)
				  );
			}
			catch (Exception ex)
			{
				Log.WriteError("Could not generate the setup S2S script. Exception: {0}", ex.ToString());
				return false;
			}

			Log.Write("Finished generating S2S script.");
			return true;
		}

		/// <summary>
		/// Rebuilds a dotted version string. The first segment is kept, and any five-character
		/// segment keeps only its last four characters. A fourth segment that is "0" becomes "100",
		/// while any other four-character-or-shorter fourth segment is dropped; every other segment
		/// is kept. For example, "15.0.4569.1000" gives "15.0.4569" and "1.0.10005.0" gives
		/// "1.0.0005.100".
		/// </summary>
		public static string AppVersionFormatter(string inputVersion)
		{
			var version = inputVersion.Split('.');

			string appVersion = string.Empty;
			string newVersion = string.Empty;
			string zeroFill = "100";
			if (version.Any())
			{
				newVersion = version[0];
				for (var i = 1; i < version.Length; i++)
				{
					appVersion = version[i];
					// Reformat the SP Project Version to a 'cleaner' version for the app
					if (appVersion.Length.Equals(5))
						newVersion = newVersion + "." + appVersion.Substring(1, 4);
					else if (i.Equals(3))
					{
						if (version[i].Equals("0"))
							newVersion = newVersion + "." + zeroFill;
					}
					else
						newVersion = newVersion + @"." + appVersion;
				}
				return newVersion;
			}
			throw new Exception(Resources.error_UpdateApp, null);
		}

		/// <summary>
		/// Writes the upload script from the AppCatalogInstall resource and picks the description,
		/// icon and category labels by app. Names containing "appit" in any letter case get the
		/// APPIT labels, and all other names get the BP labels. For an "appit" app, a second script
		/// for the user search app is written only when both userSearchAppName and
		/// userSearchAppTitle are non-empty. Returns false when writing throws.
		/// </summary>
		public static Boolean GenerateInstallAppScript(string appVersion, string appCatalogUrl, string appPath, string appName, string appTitle, string userSearchAppName = "", string userSearchAppTitle = "")
		{
			Log.Write("Start generating UploadApp script for appCatalogUrl: {0}", appCatalogUrl);
			Log.Write("appPath: {0}", appPath);
			Log.Write("appName: {0}", appName);
			Log.Write("appTitle: {0}", appTitle);
			Log.Write("appVersion: {0}", AppVersionFormatter(appVersion));


			Uri catalogUrl = new Uri(appCatalogUrl);

			_installAppScriptFilename = Path.Combine(GetExecutionDir(), string.Format("UploadApp-{0}-{1}.ps1", catalogUrl.Host, catalogUrl.Port));
			Log.Write("InstallApp script: {0}", _installAppScriptFilename);

			try
			{
				IOHelper.DeleteFile(_installAppScriptFilename, false, false);

				if (appName.ToLower().Contains("appit") == true)
				{
					// Upload the Error Handling App
					File.WriteAllText(
					_installAppScriptFilename,
					Properties.Resources.AppCatalogInstall
					.Replace("[APP_PATH]", appPath)
					.Replace("[CATALOGURL]", appCatalogUrl)
					.Replace("[APP_NAME]", appName)
					.Replace("[APP_VERSION]", AppVersionFormatter(appVersion))
					.Replace("[APP_TITLE]", appTitle)
					.Replace("[APP_APPSHORTDESC]", Resources.label_APPIT_AppShortDesc)
					.Replace("[APP_APPDESC]", Resources.label_APPIT_AppDesc)
					.Replace("[APP_ICONFILENAME]", Resources.label_APPIT_AppIconFilename)
					.Replace("[APP_APPCATEGORY]", Resources.label_APPIT_AppCategory)
					);

					if (string.IsNullOrEmpty(userSearchAppName) == false && string.IsNullOrEmpty(userSearchAppTitle) == false)
					{
						// Upload the User Search App
						_installUserSearchAppScriptFilename = Path.Combine(GetExecutionDir(), string.Format("UploadUserSearchApp-{0}-{1}.ps1", catalogUrl.Host, catalogUrl.Port));
						Log.Write("InstallUserSearchApp script: {0}", _installUserSearchAppScriptFilename);
						File.WriteAllText(
						 _installUserSearchAppScriptFilename,
							Properties.Resources.AppCatalogInstall
							.Replace("[APP_PATH]", appPath)
							.Replace("[CATALOGURL]", appCatalogUrl)
							.Replace("[APP_NAME]", userSearchAppName)
							.Replace("[APP_VERSION]", AppVersionFormatter(appVersion))
							.Replace("[APP_TITLE]", userSearchAppTitle)
							.Replace("[APP_APPSHORTDESC]", Resources.label_US_AppShortDesc)
							.Replace("[APP_APPDESC]", Resources.label_US_AppDesc)
							.Replace("[APP_ICONFILENAME]", Resources.label_US_AppIconFilename)
							.Replace("[APP_APPCATEGORY]", Resources.label_US_AppCategory)
							);
					}
				}
				else
				{
					// Upload the Business Portal App
					File.WriteAllText(
				  _installAppScriptFilename,
				  Properties.Resources.AppCatalogInstall
				  .Replace("[APP_PATH]", appPath)
				  .Replace("[CATALOGURL]", appCatalogUrl)
				  .Replace("[APP_NAME]", appName)
				  .Replace("[APP_VERSION]", AppVersionFormatter(appVersion))
				  .Replace("[APP_TITLE]", appTitle)
				  .Replace("[APP_APPSHORTDESC]", Resources.label_BP_AppShortDesc)
				  .Replace("[APP_APPDESC]", Resources.label_BP_AppDesc)
				  .Replace("[APP_ICONFILENAME]", Resources.label_BP_AppIconFilename)
				  .Replace("[APP_APPCATEGORY]", Resources.label_BP_AppCategory)
				  );
				}
			}
			catch (Exception ex)
			{
				Log.WriteError("Could not generate app install script. Exception: {0}", ex.ToString());
				return false;
			}

			Log.Write("Finished generating UploadApp script.");
			return true;
		}

		/// <summary>
		/// Collects all errors into one log entry. An ErrorRecord contributes its exception type
		/// and message, the invoking command name and any ScriptStackTrace property. Any other
		/// object has all of its properties written as name-value lines.
		/// </summary>
		private static void LogErrors(string psScript, Collection<PSObject> errors)
		{
			StringBuilder errorString = new StringBuilder();

			errorString.AppendLine(string.Format("The following errors occurred while running the PowerShell script: {0}", psScript));
			foreach (PSObject psErrObject in errors)
			{
				ErrorRecord errRecord = psErrObject.BaseObject as ErrorRecord;
				if (errRecord != null)
				{
					if (errRecord.Exception != null)
						errorString.AppendFormat("Exception Info: {0}, {1}. ", errRecord.Exception.GetType().Name, errRecord.Exception.Message);

					if (errRecord.InvocationInfo != null)
						errorString.AppendFormat("Invocation Info: The error was generated by the following PowerShell command: {0}. ", errRecord.InvocationInfo.InvocationName);

					PSPropertyInfo psScriptStackTrace = psErrObject.Properties["ScriptStackTrace"];
					if (psScriptStackTrace != null)
						errorString.AppendFormat("Stack trace: {0}. ", psScriptStackTrace.Value.ToString());
					errorString.AppendLine();
				}
				else
				{
					foreach (PSPropertyInfo info in psErrObject.Properties)
					{
						errorString.AppendFormat("{0} {1}", info.Name, info.Value.ToString());
						errorString.AppendLine();
					}
				}
			}
			Log.WriteError(errorString.ToString());
		}

		public static void CreateCombinedScript(string appCatalogUrl, string combinedScriptFilename)
		{
			Log.Write("Start combining S2S and UploadApp scripts.");
			try
			{
				Uri catalogUrl = new Uri(appCatalogUrl);
				combinedScriptFilename = Path.GetDirectoryName(combinedScriptFilename) + @"\" +
										 Path.GetFileNameWithoutExtension(combinedScriptFilename) +
										 "-" + catalogUrl.Host + "-" + catalogUrl.Port + ".ps1";
				Log.Write("Combined script file name: {0}", combinedScriptFilename);

				var sb = new StringBuilder();

				sb.AppendLine("#=================================================================");
				sb.AppendLine("#\t\tApp Deployment script info.");
				sb.AppendLine("#");
				sb.AppendLine("#");
				sb.AppendLine("#\t\tVariables:");
				sb.AppendLine("#\t\t$issuerName - This value is fabricated by appending \"K2-\" with the value of [SHAREPOINT_HIGHTRUST_ISSUER_ID], e.g. K2-683bdf31-dca1-4a4c-b2f1-05da07f14555");
				sb.AppendLine("#\t\t$metaDataUrl - This value is fabricated using the supplied K2 URL (for instance [PRIMARY_WORKSPACE]) appended with \"autodiscover/api/metadatadocument\", e.g. https://workspace.example/autodiscover/api/metadatadocument");
				sb.AppendLine("#\t\t$webServiceEnvFieldDefaultUrl - This is the value of [PRIMARY_WORKSPACE] in the generated unattended install XML file, e.g. https://workspace.example.");
				sb.AppendLine("#");
				sb.AppendLine("#");
				sb.AppendLine("#");
				sb.AppendLine("#=================================================================");
				sb.AppendLine(File.ReadAllText(_setupS2SScriptFilename));
				sb.AppendLine();
				sb.Append(File.ReadAllText(_installAppScriptFilename));

				File.WriteAllText(combinedScriptFilename, sb.ToString());
			}
			catch (Exception e)
			{
				Log.Write("Could not combine the scripts. Exception: {0}", e.Message);
			}

			Log.Write("Done combining the scripts.");
		}

		/// <summary>
		/// Passes ExecuteS2S to RetryableExecution together with one PowerShell error message in
		/// RetryExceptionMessages, and returns whatever Execute returns.
		/// </summary>
		public static object SetupS2S()
		{
			var rh = new RetryableExecution();
			rh.RetryMethod = ExecuteS2S;
			rh.RetryExceptionMessages = new[] { @"Cannot validate argument on parameter 'AppPrincipal'. The argument is null" };
			return rh.Execute();
		}

		/// <summary>
		/// Runs the generated S2S script through Runscript. Errors are logged only when Runscript
		/// returns a non-null error collection, which happens only when the script wrote errors.
		/// </summary>
		static object ExecuteS2S(Dictionary<string, string> paramters)
		{
			Log.Write("Setup S2S");

			Collection<PSObject> psErrors = null;
			Powershell.Runscript(_setupS2SScriptFilename, out psErrors);
			if (psErrors != null)
				LogErrors(_setupS2SScriptFilename, psErrors);

			return null;
		}


		/// <summary>
		/// Runs the main upload script and then the user search script, if one was generated,
		/// logging each script's PowerShell errors. Returns false only when an exception is thrown;
		/// script errors are logged but the method still returns true.
		/// </summary>
		public static Boolean InstallApp()
		{
			try
			{
				Log.Write("Installing app");

				Collection<PSObject> psErrors = null;
				Powershell.Runscript(_installAppScriptFilename, out psErrors);
				if (psErrors != null && psErrors.Count > 0)
					LogErrors(_installAppScriptFilename, psErrors);
				// Clearing the list stops the first run's errors from being logged again under the
				// user search script's name when no second script runs.
				psErrors?.Clear();

				if (string.IsNullOrEmpty(_installUserSearchAppScriptFilename) == false)
				{
					Powershell.Runscript(_installUserSearchAppScriptFilename, out psErrors);
				}
				if (psErrors != null && psErrors.Count > 0)
					LogErrors(_installUserSearchAppScriptFilename, psErrors);
			}
			catch (Exception ex)
			{
				Log.WriteError("Could not install app. Exception: {0}", ex.ToString());
				return false;
			}
			return true;
		}

	}
}
