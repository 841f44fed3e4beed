/*
 * Grants a user file system rights on one or more paths. Destination may list several paths
 * separated by |. Each path is converted to backslashes and, if it is missing and
 * CreateMissingFolder is true, created as a folder. The parsed rights are then applied through
 * Permissions.SetFolderPermissions. Rights default to FullControl and propagation to true.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;

namespace SourceCode.Install.Package.Actions.Security
{
	public class SetPermissions : ActionBase
	{
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection()
		{
			new TargetParameter("Rights") { DefaultValue = FileSystemRights.FullControl },
			new TargetParameter("User") { DesiredvalueType = DesiredValueType.User },
			new TargetParameter("Propagate") { DefaultValue = true },
			new TargetParameter("Destination"),
			new TargetParameter("CreateMissingFolder") { DefaultValue = true, Required = false }
		};

		public override bool Execute(Targets.Target target)
		{
			Log.Write("Execute SetPermissions: {0}", Name);
			var success = true;

			var destinations = target.GetValue(TargetParameters["Destination"], true).Split('|');
			var createMissingDir = bool.Parse(target.GetValue(TargetParameters["CreateMissingFolder"], true));

			try
			{
				foreach (var destination in destinations)
				{
					// Forward slashes become backslashes, so C:/Data|D:/Logs yields C:\Data and
					// D:\Logs.
					var cleanPath = destination.Replace('/', '\\');

					//Get path to folder\file and rights, get user
					if ((Directory.Exists(cleanPath) == false && File.Exists(cleanPath) == false) && createMissingDir)
					{
						Log.Write("Directory does not exist, ensuring path.");
						Directory.CreateDirectory(cleanPath);
					}

					var propagate = bool.Parse(target.GetValue(TargetParameters["Propagate"], true));
					// The rights name is parsed ignoring case, and comma-separated names such as
					// Read, Write combine flags.
					var rights = (FileSystemRights)Enum.Parse(typeof(FileSystemRights), target.GetValue(TargetParameters["Rights"], true), true);
                    Permissions.SetFolderPermissions(target.GetValue(TargetParameters["User"], true), cleanPath, rights, propagate);
				}
			}
			catch (Exception ex)
			{
				// An exception stops the loop, so later destinations are left unchanged and the
				// action fails.
				Log.Write($"SetPermissions failed: {ex}");
				success = false;
			}

			// LogWarningsErrors decides the final value returned.
			success = LogWarningsErrors(success, target);
			return success;
		}
	}
}
