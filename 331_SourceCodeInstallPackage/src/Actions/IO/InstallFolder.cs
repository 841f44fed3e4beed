/*
 * Copies the files of a packed folder out of FileDataRepository into the target's Destination
 * folder. Path variables in the destination are resolved first. Each streamed file is written
 * under its path relative to Source. Any failure is logged, and Execute returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.IO
{
	/// <summary>
	/// Installs a packed folder: the files under Source that match WhiteList ('|'-separated
	/// patterns) and no BlackList pattern go to the target's Destination, keeping their subfolders.
	/// </summary>
	public class InstallFolder : ActionBase, IInstallActionWithZipData
	{
		[ActionProperty(true, DesiredValueType = DesiredValueType.Folder)]
		public string Source { get; set; }

		[ActionProperty(false, DefaultValue = "*")]
		public string WhiteList { get; set; } = "*";

		[ActionProperty(false)]
		public string BlackList { get; set; }

		public IDataRepository FileDataRepository { get; set; }

		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("Destination", true) { DesiredvalueType = DesiredValueType.Folder }
		};

		/// <summary>
		/// The action declares no satellite files.
		/// </summary>
		public List<string> GetSatellites()
		{
			return new List<string>();
		}

		public override bool Execute(Target target)
		{
			Log.WriteIndent($"Start InstallFolder: {Source}");
			var count = 0;
			try
			{
				// The repository must be set before Execute runs. Otherwise the throw below ends
				// up in the catch block, and the action fails.
				if (FileDataRepository == null)
				{
					throw new InvalidOperationException($"The packed files of {Name} are not loaded.");
				}

				var destination = InstallFile.FixPathVariables(target.GetValue(TargetParameters["Destination"]));
				// Normalizes Source to backslashes with no outer separators, for example
				// "/Web/Bin/" becomes "Web\Bin".
				var source = Source.Replace('/', '\\').Trim('\\');
				foreach (var pair in FileDataRepository.GetStreams(source, true, WhiteList, BlackList))
				{
					// Cuts the source prefix by length. For example, "Web\Bin\sub\a.dll" minus
					// "Web\Bin" gives "\sub\a.dll", then "sub\a.dll".
					var relative = pair.Path.Substring(source.Length).TrimStart('\\');
					var file = Path.Combine(destination, relative.Replace('\\', Path.DirectorySeparatorChar));
					// Creates the file's subfolders under the destination when they don't exist
					// yet.
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					// FileMode.Create overwrites any existing file of that name.
					using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
					{
						pair.Stream.WriteTo(stream);
					}
					// Resets attributes such as read-only, so a later install can overwrite the
					// file.
					File.SetAttributes(file, FileAttributes.Normal);
					count++;
				}
			}
			catch (Exception ex)
			{
				// Files already written before the failure stay in place.
				Log.WriteError($"Could not install folder {Source}: {ex}");
				Log.WriteUnindent("End InstallFolder");
				return false;
			}
			Log.WriteUnindent($"End InstallFolder, files installed: {count}");
			return true;
		}
	}
}
