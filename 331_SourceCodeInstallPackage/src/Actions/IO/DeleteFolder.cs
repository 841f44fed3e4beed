/*
 * Deletes either the Location folder itself or, when a Filter is given, each of its immediate
 * subfolders that match that pattern. Any folder the helper cannot delete is queued for removal
 * through a RunOnce registry command. Uninstalling runs the same deletion.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SourceCode.Install.IO;

namespace SourceCode.Install.Package.Actions.IO
{
	using SourceCode.Install.Logging;
	using SourceCode.Install.Package.Targets;

	/// <summary>
	/// The DeleteFolder action: Delete one or more folders matching a filter.
	/// </summary>
	public class DeleteFolder : ActionBase, IUninstallAble
	{
		/// <summary>Executes the task</summary>
		/// <returns>bool.</returns>
		public override Boolean Execute(Target target)
		{
			Log.Write("Start FolderCleanup");
			var varTarget = target;
			if(varTarget == null)
			{
				Log.Write("Invalid target, cannot do cleanup");
				return false;
			}

			var location = varTarget.GetValue(TargetParameters["Location"], true);
			var filter = varTarget.GetValue(TargetParameters["Filter"], true);

			// With an empty Filter, Location itself is the folder removed. Otherwise only its
			// children that match the pattern are removed, and Location is kept.
			if(!String.IsNullOrEmpty(filter))
			{
				// delete all folders
				foreach(var folder in Directory.GetDirectories(location, filter))
				{
					if(!IOHelper.DeleteFolder(folder))
					{
						Log.Write($"Could not delete folder {folder}, flag folder to delete on next restart. ");
						CreateRunOnceKey(folder);
					}
				}
			}
			else if(!IOHelper.DeleteFolder(location))
			{
				Log.Write("Could not delete folder, flag folder to delete on next restart. ");
				CreateRunOnceKey(location);
			}

			Log.Write("Folder cleanup complete");
			return true;
		}

		/// <summary>
		/// Writes a machine-wide RunOnce value so Windows runs a quiet recursive rmdir of the
		/// folder once at the next start. The GUID in the value name keeps several queued folders
		/// from overwriting each other.
		/// </summary>
		private static void CreateRunOnceKey(String folder)
		{
			var key = $"RemoveK2Folder - {Guid.NewGuid()}";
			var command = $@"cmd /c rmdir /s /q ""{folder}""";
			const String runOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\";
			RegistryKey rk = Registry.LocalMachine.CreateSubKey(runOnceKey);
			rk.SetValue(key, command);
		}

		public Boolean Uninstall(Target target)
		{
			return Execute(target);
		}

		public override TargetParameterCollection TargetParameters
		{
			get;
			set;
		} = new TargetParameterCollection
			{
				new TargetParameter("Location", true),
				new TargetParameter("Filter", true) {Required = false}
			};
	}
}
