/*
 * Publishes a generated ASP.NET client website into a folder under a physical root read from the
 * local machine registry, and exposes that folder through a virtual directory. Execute first calls
 * LoadVariables, which reads the project name and site URL from an XML settings string and fixes
 * the website source at CSWebsiteClient under the current directory. It then calls
 * HasPublishedWebsite, which clears and recreates the target folder, creates the virtual directory
 * and builds web deployment project files through MSBuild until one build succeeds. A successful
 * build's publish output is copied into the target folder. Failure messages collect in _errorList,
 * which Execute joins into the exception it logs before returning false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using SourceCode.DeploymentTasks.Deployment.FormsGenerationClientEvent;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using SourceCode.Workflow.Common;

namespace SourceCode.DeploymentTasks.FormsGeneration
{
	using Resources = SourceCode.DeploymentTasks.Deployment.FormsGenerationClientEvent.Resources;

	public class ClientEventDeploymentTask : DeploymentTask
	{
		/// <summary>
		/// HasPublishedWebsite replaces this list on each run. It gathers build failures and the
		/// empty-template error, and Execute appends its entries to the thrown message.
		/// </summary>
		private List<string> _errorList = new List<string>();

		/// <summary>
		/// Selects which template deployment project file under precompile is read, and labels
		/// failure messages in RunWebDeployment.
		/// </summary>
		public enum DeploymentASPNETPageGenerationVersion
		{
			Legacy,
			VS2005,
			VS2008
		}

        
        /// <summary>
        /// Filled by LoadVariables and read by the publishing steps, so LoadVariables must run
        /// before HasPublishedWebsite.
        /// </summary>
        string sInternetUrl = "";
		string sProjectName = "";
        string sWebSitePath = "";
        string ServiceWebsite = "";

		public ClientEventDeploymentTask() { }
		
		/// <summary>
		/// Any exception, including the one built from _errorList when publishing fails, is logged
		/// both as a high-importance message and as an error, and the method returns false.
		/// </summary>
		public override bool Execute()
		{

			LogNormal(Resources.Resource.msgLogMessage1);
			
			try
			{
				LogNormal(Resources.Resource.msgLogMessage3);
				
				LoadVariables();

				LogNormal(Resources.Resource.msgLogMessage4.Replace("{0}", sWebSitePath));

				if (!HasPublishedWebsite())
				{
					string s = string.Empty;

                    // Entries are joined without a separator; those from RunWebDeployment begin
                    // with a newline.
                    if (_errorList.Count > 0)
                    {
                        foreach (string error in _errorList)
                        {
                            s += error;
                        }
                    }

					s = Resources.Resource.errorPublish + s;
					throw (new Exception(s));
				}

				LogNormal(Resources.Resource.msgLogMessage2);
				return true;
			}
			catch (Exception ex)
			{
				LogHigh(Resources.Resource.errorTaskError + ex.ToString());
				Log.LogError(Resources.Resource.errorTaskError + ex.ToString());
				return false;
			}

		}

		
		/// <summary>
		/// MajorRevision is the high 16 bits of Revision, not Minor. For runtime 4.0.30319.42000,
		/// MajorRevision is 0 and Build is 30319, so the folder name is v4.0.30319.
		/// </summary>
		public static String GetCurrentFrameworkPath()
		{
			// get the path to the Microsoft.NET\Framework folder beside the system directory
			string MicrosoftDotNetFolder = Path.Combine(Path.GetDirectoryName(Environment.SystemDirectory), "Microsoft.Net\\Framework");

			// this gets the version string, ie. v4.0.21006
			string CurrentVersionString = "v" + Environment.Version.Major +
				"." + Environment.Version.MajorRevision +
				"." + Environment.Version.Build;

			// combine it all together ex. "H:\Windows\Microsoft.NET\Framework\v4.0.21006
			return Path.Combine(MicrosoftDotNetFolder, CurrentVersionString);
		}



		#region private Functions
		#region GetServerName()
		private string GetServerNameFromWebsite(string FullSite)
		{
			try
			{
				string res = "";

				if (FullSite.Contains("//"))
				{
					res = Regex.Split(FullSite, "//")[1];
				}
				if (FullSite.Contains(":"))
				{
					res = Regex.Split(res, ":")[0];
				}
				if (FullSite.Contains("/"))
				{
					res = Regex.Split(res, "/")[0];
				}
				return res;
			}
			catch
			{
				return "";
			}
		}
		#endregion

		#region GetServerPort()
		private string GetServerPortFromWebsite(string FullSite)
		{
			try
			{
				string res = "";

				if (FullSite.Contains("//"))
				{
					res = Regex.Split(FullSite, "//")[1];
				}
				if (FullSite.Contains(":"))
				{
					res = Regex.Split(res, ":")[1];
				}
				if (FullSite.Contains("/"))
				{
					res = Regex.Split(res, "/")[0];
				}
				return res;
			}
			catch
			{
				return "";
			}
		}
		#endregion

		#region HasPublishedWebsite
		/// <summary>
		/// Returns whether a deployment build succeeded. Folder and virtual directory problems only
		/// log warnings, but a missing server registry key or any unexpected exception is rethrown,
		/// wrapped with the not-on-server message.
		/// </summary>
		private bool HasPublishedWebsite()
		{
			try
			{

				LogNormal(Resources.Resource.msgLogMessage5);
				_errorList = new List<string>();
				string precompilefolder = Path.Combine(sWebSitePath, "precompile");
				// When any addon ids are found in the precompile folder, the template files are
				// not read, and only the {guid}.wdproj files are built.
				List<KeyValuePair<Guid, int>> _addon_ids = Shared.GetWebDeploymentProductAddons(precompilefolder);

				// The key's presence marks this machine as the server. Its value is the physical
				// root, to which the virtual path and the project name are appended.
				RegistryKey k = Registry.LocalMachine.OpenSubKey(SharePoint.WorkflowIntegration.Resource.BelbeRaRegKey);
				if (k == null)
				{
					//this is actually not the server and therefore throw an exception
					throw new Exception(Resources.Resource.errorNotOnServer);
				}

				string physicalSitePath = k.GetValue(SharePoint.WorkflowIntegration.Resource.BelbeRaRegKeyName).ToString();
				string physicalDir = physicalSitePath + SharePoint.WorkflowIntegration.Resource.BelbeRaWebDeploymentVirtualPath + @"\" + sProjectName;


				//Read the input files for web deployments
				string TemplateWebProjectFileContent2008 = string.Empty;
				string TemplateWebProjectFileContent2005 = string.Empty;
				string TemplateWebProjectFileContent = string.Empty;

				if (_addon_ids.Count == 0)
				{
					//get the content of each. If it doesn't exist, then the content will be empty.
					TemplateWebProjectFileContent2008 = GetTemplateWebProjectFile(DeploymentASPNETPageGenerationVersion.VS2008);
					TemplateWebProjectFileContent2005 = GetTemplateWebProjectFile(DeploymentASPNETPageGenerationVersion.VS2005);
					TemplateWebProjectFileContent = GetTemplateWebProjectFile(DeploymentASPNETPageGenerationVersion.Legacy);

					// With no addon ids and every template empty there is nothing to build, so the
					// method returns false with an error that Execute reports.
					if (TemplateWebProjectFileContent2008 == string.Empty && TemplateWebProjectFileContent2005 == string.Empty && TemplateWebProjectFileContent == string.Empty)
					{
						_errorList.Add(Resources.Resource.errorDeploymentProjectContentEmpty);
						return false;
					}

				}
				LogNormal(Resources.Resource.msgLogMessage6);
				string sServerName = GetServerNameFromWebsite(sInternetUrl);
				string sServerPort = GetServerPortFromWebsite(sInternetUrl);

				bool success;

				try
				{
					// The old project folder is deleted so no stale published files remain; a
					// failure here is only a warning.
					if (Directory.Exists(physicalDir))
					{
						Directory.Delete(physicalDir, true);
					}
				}
				catch (Exception ex)
				{
					LogNormal("Warning :" + ex.ToString());
				}

				// physicalDir is reassigned at each level (root, virtual path folder, project
				// folder) and ends as the project folder when all three creations run.
				physicalDir = physicalSitePath;
				try
				{
					LogNormal(Resources.Resource.msgLogMessage7);
					Workflow.Common.IO.Directories.CreateDirectory(physicalDir, true);
					physicalDir = physicalSitePath + SharePoint.WorkflowIntegration.Resource.BelbeRaWebDeploymentVirtualPath;
					Workflow.Common.IO.Directories.CreateDirectory(physicalDir, true);
					physicalDir = physicalSitePath + SharePoint.WorkflowIntegration.Resource.BelbeRaWebDeploymentVirtualPath + @"\" + sProjectName;
					Workflow.Common.IO.Directories.CreateDirectory(physicalDir, true);
				}
				catch (Exception ex)
				{
					LogNormal("Warning :" + ex.ToString());
				}

				try
				{
					LogNormal(Resources.Resource.msgLogMessage8);
					// The virtual directory name is a resource template with the project name
					// substituted.
					string virtualDir = Resources.Resource.varVirtualPath.Replace("{0}", sProjectName);
					LogNormal(Resources.Resource.msgLogMessage9);
					// A failure to resolve the site id, such as a parse error in GetSiteId, lands
					// in the catch below and is logged as a warning.
					int iSiteId = GetSiteId(sInternetUrl);
					if (!CreateVirtualDirectory(iSiteId, physicalDir, virtualDir))
					{
						LogNormal("Warning :" + Resources.Resource.errorVirtualDirectoryNotCreated);
					}
				}
				catch (Exception ex)
				{
					LogNormal("Warning :" + ex.ToString());
				}

				// The target folder's existence is the one hard requirement before building.
				if (!Directory.Exists(physicalDir))
				{
					throw new Exception(Resources.Resource.errorTargetLocationNotExist.Replace("{0}", physicalDir));
				}
				LogNormal(Resources.Resource.msgLogMessage10);
				success = false;

				//Actually run the Visual Studio Web Deployment
				if (_addon_ids.Count > 0)
				{
					// Each id's Guid names a {guid}.wdproj file. Missing or empty files are
					// skipped, the first successful build ends the loop, and every build here is
					// labelled VS2008.
					foreach (KeyValuePair<Guid, int> pair in _addon_ids)
					{
						string filename = "{" + pair.Key.ToString() + "}.wdproj";
						string deploymentPath = Path.Combine(precompilefolder, filename);
						if (File.Exists(deploymentPath))
						{
							var file = File.OpenText(deploymentPath);
							string content = file.ReadToEnd();
							file.Close();
							file.Dispose();
							if (!string.IsNullOrEmpty(content))
							{
								LogNormal(Resources.Resource.msgLogMessage11.Replace("{0}", filename));
								success = RunWebDeployment(physicalDir, content, DeploymentASPNETPageGenerationVersion.VS2008);
								if (success) break;
							}
						}
					}
				}
				else
				{
					// Templates are tried newest first. Each later one runs only if the previous
					// builds did not succeed and its own content is not empty.
					if (TemplateWebProjectFileContent2008 != string.Empty)
					{
						LogNormal(Resources.Resource.msgLogMessage11.Replace("{0}", "VS 2008 Deployments"));
						success = RunWebDeployment(physicalDir, TemplateWebProjectFileContent2008, DeploymentASPNETPageGenerationVersion.VS2008);
					}
					if (!success && TemplateWebProjectFileContent2005 != string.Empty)
					{
						LogNormal(Resources.Resource.msgLogMessage11.Replace("{0}", "VS 2005 Deployments"));
						success = RunWebDeployment(physicalDir, TemplateWebProjectFileContent2005, DeploymentASPNETPageGenerationVersion.VS2005);
					}
					if (!success && TemplateWebProjectFileContent != string.Empty)
					{
						LogNormal(Resources.Resource.msgLogMessage11.Replace("{0}", "Legacy Deployments"));
						success = RunWebDeployment(physicalDir, TemplateWebProjectFileContent, DeploymentASPNETPageGenerationVersion.Legacy);
					}
				}
				
				return success;
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Resource.errorNotOnServer + " - " + ex.ToString());
			}
		}
		#endregion

		#region Forms Generation Web Deployment Functions

		/// <summary>
		/// Runs the build through a separate BuildManager with the BeginBuild, request and EndBuild
		/// sequence, and reports whether the overall result is Success. A null target array becomes
		/// empty, which builds the project's default targets. Loggers are taken from the global
		/// project collection.
		/// </summary>
		private bool BuildProjectInOwnBuildManager(string[] target, Microsoft.Build.Evaluation.Project project)
		{
			//provide our own build manager because there might already be one created by an external process (thanks MSBUILD!)

			var manager = new Microsoft.Build.Execution.BuildManager();

			// make it target copyfiles
			var targets = target == null ? new string[0] : target;

			// configure the build
			var buildParameters = new Microsoft.Build.Execution.BuildParameters(project.ProjectCollection ?? Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection)
			{
				Loggers = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.Loggers
			};

			manager.BeginBuild(buildParameters);
			var requestData = new Microsoft.Build.Execution.BuildRequestData(project.CreateProjectInstance(), targets, project.ProjectCollection.HostServices, Microsoft.Build.Execution.BuildRequestDataFlags.ReplaceExistingProjectInstance);
			var result = manager.PendBuildRequest(requestData).Execute();
			bool success = result.OverallResult == Microsoft.Build.Execution.BuildResultCode.Success;
			manager.EndBuild();
			return success;
		}

		/// <summary>
		/// Compares the name of the default BuildManager's non-public buildManagerState value with
		/// Idle. If the field is missing or reading it fails, the method reports not idle, so
		/// RunWebDeployment uses its own manager.
		/// </summary>
		private bool IsBuildManagerIdle()
		{
			try
			{
				return typeof(Microsoft.Build.Execution.BuildManager).GetField("buildManagerState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Microsoft.Build.Execution.BuildManager.DefaultBuildManager).ToString().Equals("Idle", StringComparison.CurrentCultureIgnoreCase);
			}
			catch
			{
				return false;
			}
		}


		private int GetSiteId(string internalUrl)
		{
			string siteid = string.Empty;
            FormsGenWebFunctions fgwf = new FormsGenWebFunctions();
			
            siteid = fgwf.GetSiteIDfromURL(internalUrl);
			if (string.IsNullOrEmpty(siteid) || int.Parse(siteid) <= 0)
			{
				var uri = new Uri(internalUrl);
				internalUrl = string.Format("{0}://{1}:{2}", uri.Scheme, Environment.MachineName, uri.Port);
                siteid = fgwf.GetSiteIDfromURL(internalUrl);
			}
            return int.Parse(siteid);
		}


		private bool CreateVirtualDirectory(int siteId, string physicalLocation, string virDirName)
		{
            FormsGenWebFunctions fgwf = new FormsGenWebFunctions();
            return fgwf.CreateVirtualDirectory(siteId, physicalLocation, virDirName);
		}


		/// <summary>
		/// Writes the project text to precompile\new_website_deploy.wdproj with $(SafeOutputPath)
		/// replaced by ..\publish, so build output lands in the publish folder beside precompile.
		/// It then loads and builds that file. On success the target folder is emptied and filled
		/// from publish. On failure the logger's error text is added to _errorList.
		/// </summary>
		private bool RunWebDeployment(string PhysicalSiteLocation, string projectFile, DeploymentASPNETPageGenerationVersion version)
		{
            projectFile = projectFile.Replace("$(SafeOutputPath)", "..\\publish");
    	    SourceCode.Workflow.Common.IO.Files.WriteStringToFile(projectFile, sWebSitePath + @"\precompile\new_website_deploy.wdproj");

            // The default tools version comes from the runtime version; for 4.0.30319.42000 it is
            // 4.0, because MajorRevision is 0.
            var msbuild = new Microsoft.Build.Evaluation.ProjectCollection(Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.ToolsetLocations) { DefaultToolsVersion = Environment.Version.Major + "." + Environment.Version.MajorRevision };

            var logger = new CustomEngineLogger();
            msbuild.RegisterLogger(logger);
            var project = msbuild.LoadProject(sWebSitePath + @"\precompile\new_website_deploy.wdproj");

            bool buildresult = false;
            if (IsBuildManagerIdle()) //Build() has never been called before - my own build manager will have to wait - kind of deadlock
            {
                buildresult = project.Build();
            }
            else //Build() has already been called once before - I have to create a new build manager 
            {
                buildresult = BuildProjectInOwnBuildManager(null, project);
            }
            msbuild.UnloadProject(project);

            
            if (buildresult)
			{
				// Leftover content after clearing only logs a warning, and the copy still goes
				// ahead.
				Shared.RemoveDirectoryContent(PhysicalSiteLocation, true);

                if ((Directory.GetFiles(PhysicalSiteLocation).Length != 0) || (Directory.GetDirectories(PhysicalSiteLocation).Length != 0))
                {
                    LogNormal("Warning : Target directory is not empty");
                }

				Shared.CopyDirectory(Path.Combine(sWebSitePath,"publish"), PhysicalSiteLocation);

                //We can exclude some files to copy if they raise problems or not needed
                try
                {
                    // varExcludeFiles is a comma-separated list of names relative to the target
                    // root. Names are used exactly as split, and each failed delete is ignored on
                    // its own.
                    String[] filesToExclude = Resources.Resource.varExcludeFiles.Split(',');

                    for (int i = 0; i <= filesToExclude.Length - 1; i++)
                    {
                        try
                        {
                            File.Delete(PhysicalSiteLocation + @"\" + filesToExclude[i]);
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    LogNormal("Warning :" + ex.ToString());
                }
            }
                else
                {
                    var error = Environment.NewLine + "Web publish failed for " + version.ToString() + " : " + logger.RaisedError;
                    _errorList.Add(error);
                    LogNormal(error);
                }

            return buildresult;
		}

		#endregion
		/// <summary>
		/// Maps each version to a fixed file name under precompile and returns its text, or empty
		/// when the file is absent. An unmatched version leaves strComp empty, so the path names
		/// the folder itself, File.Exists is false and the result is empty.
		/// </summary>
		public string GetTemplateWebProjectFile(DeploymentASPNETPageGenerationVersion version)
		{
			//reads the deployment template
			string ret = string.Empty;
			string strComp = string.Empty;

			switch (version)
			{
				case DeploymentASPNETPageGenerationVersion.Legacy:
					strComp = "website_deploy.wdproj";
					break;
				case DeploymentASPNETPageGenerationVersion.VS2005:
					strComp = "WebDeployment_2005.wdproj";
					break;
				case DeploymentASPNETPageGenerationVersion.VS2008:
					strComp = "WebDeployment_2008.wdproj";
					break;
				default:
					break;
			}

			if (File.Exists(sWebSitePath + @"\precompile\" + strComp))
			{
				var file = File.OpenText(sWebSitePath + @"\precompile\" + strComp);

				ret = file.ReadToEnd();
				file.Close();
				file.Dispose();
				return ret;
			}


			return string.Empty;
		}

		/// <summary>
		/// Scans the children of the BuildTask element under the settings root. It compares each
		/// node's first attribute with the name after lowering both, and returns the node's second
		/// attribute. A missing element or attribute, or any other failure, returns empty.
		/// </summary>
		private string GetXMLVariableValue(string VariableName, XmlDocument xDoc)
		{
			try
			{

				foreach (XmlNode node in xDoc.SelectSingleNode("K2FormsGenerationClientEvent/BuildTask").ChildNodes)
				{
					if (node.Attributes[0].Value.ToString().ToLower().Equals(VariableName.ToLower()))
						return node.Attributes[1].Value.ToString();
				}

				return "";
			}
			catch
			{
				return "";
			}
		}


		/// <summary>
		/// Does the same lookup over the children of the root's second child node, but without a
		/// catch, so a missing node or attribute throws.
		/// </summary>
		private string GetTaskXMLVariableValue(string VariableName, XmlDocument xDoc)
		{
			foreach (XmlNode node in xDoc.SelectSingleNode("K2WorkflowIntegration").ChildNodes[1].ChildNodes)
			{
				if (node.Attributes[0].Value.ToString().ToLower().Equals(VariableName.ToLower()))
					return node.Attributes[1].Value.ToString();
			}

			return "";
		}

		/// <summary>
		/// Always returns true; a malformed settings string makes LoadXml throw into Execute's
		/// catch. sWebSitePath resolves CSWebsiteClient against the process's current directory, so
		/// the result depends on where MSBuild runs.
		/// </summary>
		private bool LoadVariables()
		{
			#region K2FormsGenerationSettings
			XmlDocument xFGCEdoc = new XmlDocument();


			Workflow.Common.Authentication.ADCredentials adCred = new Workflow.Common.Authentication.ADCredentials();

			xFGCEdoc.LoadXml(GetStringResource("FormsGenerationClientEventSettings"));

			XmlElement xFGCERootNode = xFGCEdoc.DocumentElement;

			sProjectName = GetXMLVariableValue("ProjectName", xFGCEdoc);
			sInternetUrl = GetXMLVariableValue("InternetUrl", xFGCEdoc);
			sWebSitePath = System.IO.Path.GetFullPath("CSWebsiteClient");
			ServiceWebsite = GetXMLVariableValue("ServiceWebsite", xFGCEdoc);
			return true;
			#endregion


		}


		#region private logging functions
		/// <summary>
		/// These helpers differ only in the MSBuild message importance they log at.
		/// </summary>
		private void LogNormal(string Message)
		{
			Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, Message);
		}

		private void LogHigh(string Message)
		{
			Log.LogMessage(Microsoft.Build.Framework.MessageImportance.High, Message);
		}

		private void LogLow(string Message)
		{
			Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, Message);
		}
		#endregion

		/// <summary>
		/// ASCII encoding turns every character outside that range into a question mark.
		/// </summary>
		private MemoryStream StringToStream(string StringToConvert)
		{
			int len = int.Parse(StringToConvert.Length.ToString());
			Byte[] buffer = new Byte[StringToConvert.Length];

			System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();

			return new MemoryStream(enc.GetBytes(StringToConvert));
		}
		#endregion
	}
}
