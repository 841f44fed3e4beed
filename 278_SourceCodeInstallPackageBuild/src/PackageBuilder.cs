/*
 * Builds an install package archive by loading package metadata and gathering the zip-carrying
 * actions that have at least one target not marked Exclude. It copies their sources, satellite
 * files or whitelisted folder contents from the branch root into a fresh staging folder, then zips
 * that folder to the output. Missing files are collected and logged together before the build
 * fails. The public static fields hold the outcome of the most recent build and are shared by all
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Ionic.Zip;

using SourceCode.Install.Logging;
using SourceCode.Install.IO;

using SourceCode.Install.Package;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Build
{
	public static class PackageBuilder
	{
		/// <summary>
		/// Cleared at the start of each build and set to the exception text when a build fails.
		/// </summary>
		public static string LastFailure;
		public static TimeSpan LastBuildTime;
		public static bool Build(string metaDataXml, string branchRoot, string tempDropDir, string outputFile)
		{
			return BuildPackage(metaDataXml, branchRoot, tempDropDir, outputFile);
		}

		/// <summary>
		/// Returns true on success; any failure is logged, stored in LastFailure and rethrown, so
		/// this never returns false.
		/// </summary>
		private static bool BuildPackage(string metaDataXml, string branchRoot, string tempDropDir, string outputFile)
		{
			try
			{

				LastFailure = string.Empty;
				LastBuildTime = new TimeSpan(0);
				var sw = new Stopwatch();
				sw.Start();

				String tempdrop = tempDropDir;
				// Staging goes into a new subfolder named after the first GUID segment, such as
				// temp\3f2a9c1b\, giving each build its own folder.
				tempDropDir = Path.Combine(tempdrop, Guid.NewGuid().ToString().Split('-').First()) + "\\";

				IOHelper.DeleteFolder(tempDropDir);
				List<string> missingFiles = new List<string>();
				InstallPackage pkg = PackageFactory.Load(metaDataXml);
				// An output ending in kifx or zip is treated as a file path and any existing file
				// there is deleted. Otherwise it is treated as a directory, and the package's
				// FriendlyName plus .kifx becomes the file name.
				if (outputFile.EndsWith("kifx", StringComparison.OrdinalIgnoreCase) ||
					outputFile.EndsWith("zip", StringComparison.OrdinalIgnoreCase))
				{
					IOHelper.DeleteFile(outputFile, false, true);
				}
				else
				{
					outputFile = Path.Combine(outputFile, pkg.FriendlyName + ".kifx");
				}
				List<IInstallActionWithZipData> actions = new List<IInstallActionWithZipData>();
				foreach (IInstallAction action in pkg.Actions)
				{
					GetApplicableActions(action, actions);
				}
				foreach (IInstallActionWithZipData action in actions)
				{
					string src = Path.Combine(branchRoot, action.Source);
					// Replacing the branchRoot text maps the source to the same relative path
					// under the staging folder.
					string dest = src.Replace(branchRoot, tempDropDir);
					Log.Write("Cache source: {0}", src);
					Log.Write("To target: {0}", dest);
					if (action is Package.Actions.IO.InstallFolder)
					{
						if (Directory.Exists(src))
						{
							Package.Actions.IO.InstallFolder folder_action = (Package.Actions.IO.InstallFolder)action;
							// WhiteList is pipe-separated, and the folder is copied once for each
							// pattern.
							string[] whitelist = folder_action.WhiteList.Split('|');
							foreach (string wl in whitelist)
							{
								IOHelper.CopyFolder(src, dest, wl, true);
							}
						}
					}
					else
					{
						if (File.Exists(src))
						{
							Directory.CreateDirectory(Path.GetDirectoryName(dest));
							IOHelper.CopyFile(src, dest, true);
							File.SetAttributes(dest, FileAttributes.Normal);
							foreach (string satellite in action.GetSatellites())
							{
								// Satellite names are resolved relative to the directory of the
								// action's own source.
								string ssrc = Path.Combine(branchRoot, Path.Combine(Path.GetDirectoryName(action.Source), satellite));
								string sdest = ssrc.Replace(branchRoot, tempDropDir);
								if (File.Exists(ssrc))
								{
									IOHelper.CopyFile(ssrc, sdest, true);
									File.SetAttributes(sdest, FileAttributes.Normal);
								}
								else
								{
									missingFiles.Add(ssrc);
								}
							}
						}
						else
						{
							missingFiles.Add(src);
						}
					}
				}
				// Every gap is reported before throwing, so one run lists all missing files.
				if (missingFiles.Any())
				{
					foreach (string missingFile in missingFiles)
					{
						Log.WriteError("\tMissing file: {0}", missingFile);
					}
					throw new Exception("Files not found!");
				}

				pkg.Save(metaDataXml);

				Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
				ZipFile zip = new ZipFile();
				zip.AddDirectory(tempDropDir);
				zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
				// A threshold of -1 turns off DotNetZip's parallel deflate.
				zip.ParallelDeflateThreshold = -1L;
				zip.Save(outputFile);
				Log.Write("File built to: {0}", outputFile);
				sw.Stop();
				LastBuildTime = sw.Elapsed;
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteError(ex.ToString());
				LastFailure = ex.ToString();
				throw;
			}
		}

		private static void GetApplicableActions(IInstallAction action, List<IInstallActionWithZipData> actions)
		{
			if (action is IInstallActionWithZipData)
			{
				// An action with no targets, or with only Exclude targets, is skipped.
				if (action.Targets.Any(t => t.Attribute != TargetAttribute.Exclude))
				{
					actions.Add((IInstallActionWithZipData)action);
				}
			}
			// Groups recurse into their sub-actions, and a group that also carries zip data is
			// added as well.
			if (action is IInstallActionGroup)
			{
				foreach (IInstallAction subaction in ((IInstallActionGroup)action).SubActions)
				{
					GetApplicableActions(subaction, actions);
				}
			}
		}
	}
}
