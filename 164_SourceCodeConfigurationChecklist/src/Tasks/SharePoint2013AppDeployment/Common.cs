using System.IO;
using System.Security.Principal;
using Microsoft.Web.Administration;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Web;
using System;

namespace SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment
{
	/// <summary>
	/// Common task procedures
	/// </summary>
	internal static class Common
	{

        /// <summary>
        /// Copies the Repair and K2SPTestApp folders from the current directory into tempPath,
        /// skipping any that already exist there, so later runs keep the first copy. Failures are
        /// only traced, so callers may get a temp folder without these subfolders.
        /// </summary>
        private static void MoveRequiredFoldersToTempLocation(string tempPath)
        {
            try
            {
                if (!new DirectoryInfo(Path.Combine(tempPath, "Repair")).Exists)
                {
                    var repairFolder = Path.Combine(Environment.CurrentDirectory, "Repair");

                   SourceCode.Install.IO.IOHelper.CopyFolder(repairFolder, Path.Combine(tempPath, "Repair"));
                }

                if (!new DirectoryInfo(Path.Combine(tempPath, "K2SPTestApp")).Exists)
                {
                    var testAppFolder = Path.Combine(Environment.CurrentDirectory, "K2SPTestApp");

                    SourceCode.Install.IO.IOHelper.CopyFolder(testAppFolder, Path.Combine(tempPath, "K2SPTestApp"));
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception trying to move Repair folder to Temp Dir: {0}", ex.Message);
            }
        }


		/// <summary>
		/// Gets the execution dir.
		/// </summary>
		/// <param name="scriptlocation">if set to <c>true</c> [scriptlocation].</param>
		/// <returns></returns>
		public static string GetExecutionDir(bool scriptlocation)
		{
			string executionDir;
			try
			{
				// Probe for write access: if the current directory rejects a write or delete, the
				// catch switches to a folder under the user's temp path.
				var owPath = Path.Combine(Environment.CurrentDirectory, "Path.txt");
				File.WriteAllText(owPath, DateTime.Now.ToString());
				File.Delete(owPath);
				if (scriptlocation)
				{
					executionDir = Path.Combine(Environment.CurrentDirectory, "Configuration Analysis Scripts");
				}
				else
				{
					executionDir = Environment.CurrentDirectory;
				}
			}
			catch (Exception)
			{
				// Only the non-script branch copies the Repair and test-app folders; asking for
				// the script location first leaves the temp folder without them.
				if (scriptlocation)
				{
					executionDir = Path.Combine(Path.Combine(Path.GetTempPath(), "CALRELIO SP2013 Setup"), @"Configuration Analysis Scripts");
				}
				else
				{
					executionDir = Path.Combine(Path.GetTempPath(), "CALRELIO SP2013 Setup");
                    MoveRequiredFoldersToTempLocation(executionDir);
                }
			}
			// Runs on both paths, so the returned folder exists even when the probe fell back to
			// temp; it is a no-op if already present.
			Directory.CreateDirectory(executionDir);
			SC_Trace.Write("Execution Dir: {0}", executionDir);
			return executionDir;
		}

		/// <summary>
		/// Replaces text in supplied scriptfile to specify user mode. Available modes are $true for administrator mode and $false for user mode.
		/// </summary>
		/// <param name="sciptfile">Path to the script file.</param>
		/// <param name="contents">Contents of the script file.</param>
		public static void OutputScriptForUserMode(string sciptfile, string contents)
		{
			// Every occurrence of run($true) is replaced, so a script run by a non-admin calls run
			// in user mode.
			const string AdminRun = "run($true)";
			const string UserRun = "run($false)";
			File.WriteAllText(sciptfile, contents.Replace(AdminRun, UserRun));
		}

		/// <summary>
		/// Gets the variable.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>Returns the variable value or null if not found.</returns>
		public static string GetVariable(string name)
		{
			// Missing names yield null rather than throwing, so callers must check for null.
			if (Instances.ConfigVariables.ContainsKey(name))
			{
				return Instances.ConfigVariables[name];
			}
			return null;
		}

		public static string GetAppName()
		{
			return Install.Common.Classes.SharePoint.GetHighTrustAppIssuerName();
		}

	}

}
