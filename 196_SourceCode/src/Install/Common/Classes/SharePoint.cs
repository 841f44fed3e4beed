using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace SourceCode.Install.Common.Classes
{
	/// <summary>
	/// Perform SharePoint setup actions
	/// </summary>
	public static class SharePoint
	{
		/// <summary>
		/// Use the provided local-unique meta data document URL to resolve a high-trust issuer identifier for the remote SP farm.
		/// </summary>
		private static string _thisInstanceAppIssuerName = string.Empty;

		/// <summary>
		/// Get/Set the base URL of the SharePoint farm meta data service [REST]
		/// </summary>
		public static string MetaDataDocUrl { get; set; }

		/// <summary>
		/// Determines if SharePoint 2013 components are installed on the local machine
		/// </summary>
		/// <returns>true|false</returns>
		public static bool SharePoint2013Installed
		{
			// Evaluated on every access, and writes two trace lines each time.
			get
			{
				SC_Trace.Write("Check if SP 2013 or 2016 is installed");

				bool sp2013 = InstallChecker.SharePoint2013Installed || InstallChecker.SharePoint2016Installed;

				SC_Trace.Write("Sharepoint 2013 or 2016 installed: {0}", sp2013);

				return sp2013;
			}
		}

		public static bool CurrentServerHasCentralAdminWebApp()
		{
			// Any output other than "true", including the empty string returned on failure, counts
			// as false.
			return ExecuteLegacyUtility("CurrentServerHasCentralAdminWebApp").Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		public static void CustomDeactivateFeatures(bool isSP2007)
		{
			ExecuteLegacyUtility("CustomDeactivateFeatures", isSP2007.ToString());
		}

		/// <summary>
		/// Returns the tool's trimmed standard output, or an empty string on any exception. The
		/// exit code is only logged, never checked.
		/// </summary>
		public static string ExecuteLegacyUtility(string command, params string[] args)
		{
			try
			{
				SC_Trace.Write("Command: {0}", command);
				Process process = new Process
							{
								StartInfo =
										{
											FileName = "LegacySharePoint.exe",
											Arguments = command,
											RedirectStandardOutput = true,
											UseShellExecute = false,
											CreateNoWindow = true,
											WindowStyle = ProcessWindowStyle.Hidden
										}
							};

				// Each argument is quoted so that values with spaces arrive as one argument.
				foreach (string arg in args)
					process.StartInfo.Arguments += " " + QuoteArgument(arg);

				SC_Trace.Write("Arguments: {0}", process.StartInfo.Arguments);

				SC_Trace.Write(string.Format("Start Utilty"));
				process.Start();
				process.WaitForExit();
				SC_Trace.Write(string.Format("Stop Utilty, exit code: {0}", process.ExitCode));

				String output = process.StandardOutput.ReadToEnd().Trim();
				SC_Trace.Write(string.Format("Utiltiy output: {0}", output));
				return output;
			}
			catch (Exception ex)
			{
				SC_Trace.WriteWarning("Error while executing legacy sharepoint utility: {0}", ex.ToString());
				return string.Empty;
			}
		}

		/// <summary>
		/// Wraps a value in quotes so it is passed to a process as a single argument.
		/// </summary>
		internal static string QuoteArgument(string arg)
		{
			if (arg == null)
				return "\"\"";

			// Backslashes before a quote are doubled and the quote is escaped, so a\"b becomes
			// a\\\"b.
			string escaped = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
			// Trailing backslashes are doubled so they cannot escape the closing quote. For
			// example, C:\dir\ becomes "C:\dir\\".
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}

		public static string GetAdminSite()
		{
			return ExecuteLegacyUtility("GetAdminSite");
		}

		public static string GetCurrentServerCentralAdminUrl()
		{
			return ExecuteLegacyUtility("GetCurrentServerCentralAdminUrl");
		}

		public static string GetSharePointFarmGuid()
		{
			return ExecuteLegacyUtility("GetSharePointFarmGuid");
		}

		public static string[] GetSites()
		{
			return ExecuteLegacyUtility("GetSharePointFarmGuid").Split('\n');
		}

		public static string GetSpAppoolUserId(string url)
		{
			return ExecuteLegacyUtility("GetSpAppoolUserId", url);
		}

		public static bool IsSolutionInStore(string solutionName)
		{
			SC_Trace.Write("Check solution store");

			if (SharePoint2013Installed)
			{
				string results = SharePoint2013QueryWrapper.SendSharepointCommand("SOLUTIONISINSTORE", solutionName);
				SC_Trace.Write("Query result: {0}", results);
				// bool.Parse throws on an empty result or on any text other than true or false.
				return bool.Parse(results);
			}

			return ExecuteLegacyUtility("IsSolutionInStore", solutionName).Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		public static bool UserHasCaPermissions()
		{
			return ExecuteLegacyUtility("UserHasCaPermissions").Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Updates the supplied config file with the supplied action type for the solution node.
		/// The solution node defines what 'action' the sharepoint installer will perform when installing the solution.
		/// An action of 'New' will only add the solution to the store, I.E. it won't redeploy the solution to any existing sites.
		/// </summary>
		/// <returns>True if the file was updated, false otherwise.</returns>
		public static bool SetActions(string action, string configFile)
		{
			SC_Trace.WriteIndent("Start SP action update");
			SC_Trace.Write(string.Format("Set Action to '{0}' for file '{1}'.", action, configFile));

			var fileExists = File.Exists(configFile);

			if (fileExists)
			{
				try
				{
					// load config xmldoc.
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.Load(configFile);

					XmlNode node = xmlDoc.SelectSingleNode("//Config/Type");

					if (node != null)
					{
						// A value of New is left unchanged. Any other value is replaced with the
						// requested action.
						if (!node.InnerText.Equals("New", StringComparison.OrdinalIgnoreCase))
						{
							SC_Trace.Write("Node found, old value: {0}, new value: {1}", node.InnerText, action);
							node.InnerText = action;
						}
					}
					else
					{
						SC_Trace.Write("Type node not found");
						// A missing Type node makes the method return false, but the document is
						// still saved below.
						fileExists = false;
					}

					// The original attributes, including read-only, are restored after saving. Any
					// exception in this block makes the result false.
					FileAttributes oldAttributes = File.GetAttributes(configFile);

					// need to unset the readonly attribute
					File.SetAttributes(configFile, FileAttributes.Normal);

					// save updated config.
					xmlDoc.Save(configFile);

					// back to original
					File.SetAttributes(configFile, oldAttributes);
				}
				catch (Exception)
				{
					fileExists = false;
				}
			}
			else
			{
				SC_Trace.Write(string.Format("File does not exist '{0}'", configFile));
			}

			SC_Trace.WriteUnindent("Finish solution Node action update. Result: " + fileExists);
			return fileExists;
		}

		public static string GetHighTrustAppIssuerName()
		{
			// The name is cached only on success, so an empty result after a failure is retried on
			// the next call.
			if (_thisInstanceAppIssuerName.Equals(string.Empty))
			{
				SC_Trace.Write("Start getting high trust app issuer name from the meta data document using URL: {0}", MetaDataDocUrl + "/test");
				// Get the metadata HTdoc from our own, and extract our localized issuer name from it.

				try
				{
					var metaDoc = string.Empty;

					using (HttpWebResponse response = WebServiceHelper.DoHttpWebRequest(MetaDataDocUrl + "/test", true, true, true, false))
					{
						using (var stream = response.GetResponseStream())
						{
							using (var reader = new StreamReader(stream))
							{
								// The response must be JSON with a "name" property. If it is
								// absent, the resulting exception is caught below.
								metaDoc = JObject.Parse(reader.ReadToEnd())["name"].ToString();
							}
						}
					}

					_thisInstanceAppIssuerName = $"{"K2"}-{metaDoc}";
				}
				catch (Exception ex)
				{
					SC_Trace.Write("Could not request the high trust app issuer name. Exception: {0}", ex.Message);
				}
			}

			SC_Trace.Write("Done getting high trust app issuer name: {0}", _thisInstanceAppIssuerName);
			return _thisInstanceAppIssuerName;
		}
	}
}
