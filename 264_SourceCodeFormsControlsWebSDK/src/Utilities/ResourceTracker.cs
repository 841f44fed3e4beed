/*
 * Keeps a record of deployed resource paths in Content/ResourceTracker.txt under the application
 * path. Files that drop out of that record are moved into a timestamped folder under
 * Content/Backup. Callers add the current paths with AddRange and then call Synchronize. On the
 * first run Synchronize also moves the legacy style sheets under Styles to backup; afterwards it
 * compares the stored list with the new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	internal class ResourceTracker: IResourceTracker
    {
		private const string CONTENT_PATH = "Content";
		private const string TRACKER_FILENAME = "ResourceTracker.txt";

		/// <summary>
		/// ClearLegacyFiles searches for these exact file names recursively under Styles and moves
		/// the matches rather than deleting them.
		/// </summary>
		private readonly string[] _legacy_4611_Files;

		private string _applicationPath;
		/// <summary>
		/// This list is filled only through AddRange and written to the tracker file as it stands,
		/// so duplicates and order are kept.
		/// </summary>
		private List<string> _resources;

		public ILogging Logger { get; set; }

		public ResourceTracker(string applicationPath)
		{
			//OLD resources tracking file list. leave this so they can be deployed later if need be.
			_legacy_4611_Files = new string[] 
			{ 
				"SourceCode.Forms.Controls.Web.ControlPack.AutoComplete.Resources.Style.AutoComplete.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.Choice.Resources.Style.Choice.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.Currency.Resources.Style.Currency.ControlPack.css",
				@"SourceCode.Forms.Controls.Web.ControlPack.GeoLocation.Styles.GeoLocation.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.HTMLEditor.Resources.Style.HTMLEditor.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.ListBox.Resources.Style.ListBox.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.LocationServices.Styles.LocationServices.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.MultiChoice.Resources.Style.MultiChoice.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.SharePointHyperLink.Resources.Style.SharePointHyperLink.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.Timer.Resources.Style.Timer.ControlPack.css",
				@"SourceCode.Forms.Controls.Web.ControlPack.Tree.Scripts.Styles.TreeView.css",
				"SourceCode.Forms.Controls.Web.ControlPack.Worklist.PickerCollection.Resources.Style.WorklistPickers.ControlPack.css",
				"SourceCode.Forms.Controls.Web.ControlPack.Worklist.Worklist.Resources.Style.Worklist.ControlPack.css" 
			};

			_applicationPath = applicationPath;
			_resources = new List<string>();

			var nameSpace = nameof(ResourceTracker);

			//Initialize the logger
			Logger = new Logging(nameSpace);
		}

		/// <summary>
		/// A missing Styles folder ends the method at once. The backup folder is created only when
		/// at least one legacy file is found. An error during moving is logged and swallowed, and
		/// files already moved stay in the backup.
		/// </summary>
		private void ClearLegacyFiles()
		{
			var stylePath = Path.Combine(_applicationPath, "Styles");

			if (!Directory.Exists(stylePath))
				return; //If the directory doesn't exist- there's no reason to run anything.

			List<string> foundFilePaths = new List<string>();
			//Iterate all of the legacy filenames, and find the files where ever they're located
			//from the root of the application directory
			foreach(var fileName in _legacy_4611_Files)
			{
				//Get file path if it exists
				var foundPaths = Directory.GetFiles(stylePath, fileName, System.IO.SearchOption.AllDirectories);

				//If it doesn't exist, we don't need to move the file.
				if (foundPaths.Length > 0)
					foundFilePaths.AddRange(foundPaths);
			}

			//If there are legacy files, move them with timestamp folder
			if (foundFilePaths.Count > 0)
			{
				try
				{
					var backupPath = GetTimeStampedFolderPath();

					foreach (var file in foundFilePaths)
					{					
						var result = MoveFile(backupPath, file);
					}
				}
				catch (Exception ex)
				{
					//Note, we're not allowing an exception here to terminate the process,
					//we're just going to attempt to delete the files.
					Logger.Log($"Error tryring to move legacy files to backup location, reason: {ex.Message}", EventLogEntryType.Error, "GENERAL");
				}
			}
		}

		/// <summary>
		/// Keeps the file's parent folder name under the backup folder, so Styles/Themes/A.css
		/// moves to &lt;backup&gt;/Themes/A.css. Returns false when the file no longer exists.
		/// File.Move throws when the target already exists, and the callers' catch blocks log that.
		/// </summary>
		private bool MoveFile(string backupPath, string file)
		{
			//Initial value
			bool outcome = false;
			var fileInfo = new FileInfo(file);

			if (fileInfo.Exists)
			{
				string subFolder;
				if (fileInfo.Directory != null)
				{
					subFolder = Path.Combine(backupPath, fileInfo.Directory.Name);
				}
				else
				{
					subFolder = backupPath;
				}


				if (!Directory.Exists(subFolder))
					Directory.CreateDirectory(subFolder);

				File.Move(file, Path.Combine(subFolder, fileInfo.Name));
				outcome = true;
			}

			return outcome;
		}

		public void AddRange(IEnumerable<String> enumerable)
        {
			_resources.AddRange(enumerable);
        }

		/// <summary>
		/// Synchronizes the files.
		/// </summary>
		public void Synchronize()
		{
			// When no tracker file exists yet, the legacy cleanup runs and the current list is
			// written, creating Content if needed.
			var trackerPath = GetTrackerFilePath();

			//Check if the tracker file doesn't exist
			if (!File.Exists(trackerPath))
			{
				ClearLegacyFiles();

				//Check if the path doesn't exist.
				if (!Directory.Exists(Path.GetDirectoryName(trackerPath)))
					Directory.CreateDirectory(Path.GetDirectoryName(trackerPath));	

				using (StreamWriter streamWriter = new StreamWriter(trackerPath))
				{
					foreach (var s in _resources)
						streamWriter.WriteLine(s);
				}
			}
			else
			{
				try
				{
					// The backup folder is created before it is known whether anything will move,
					// and it is deleted again below when nothing did.
					var backupPath = GetTimeStampedFolderPath();

					bool saveTrackerFile = false;
					bool filesMoved = false;
					//Open a file stream and read each line into a list
					var existingFilePaths= new List<string>(File.ReadAllLines(trackerPath));

					//If the count is different, we need to make some changes
					saveTrackerFile = existingFilePaths.Count != this._resources.Count;
					//Iterate through the all of the found path, and determine which file are no longer in the list of resources used in the application
					for (int i = 0; i < existingFilePaths.Count; i++)
					{
						// A path in the old list but not in the new one is moved to backup. Old
						// [A, B, C] and new [A, C] move B and rewrite the file with A and C.
						// Contains is an ordinal, case-sensitive match, so the same path in a
						// different case counts as removed.
						var filePath = existingFilePaths[i];
						//If the resources don't contain the file path
						if (!this._resources.Contains(filePath))
						{
							// The tracker is rewritten even when the file is already gone and
							// nothing moves, because the list changed.
							filesMoved |= MoveFile(backupPath, filePath);

							//We moved files to the backup folder, and need to update the tracker file
							saveTrackerFile = true;
						}
					}

					//If tracker file needs updating, delete & then create it and save the new tracker data.
					if (saveTrackerFile)
					{
						// The file is rewritten when the counts differ, for example when entries
						// were only added, or when any old path was dropped. Otherwise it is left
						// unchanged.
						File.Delete(trackerPath);

						using (StreamWriter streamWriter = new StreamWriter(trackerPath))
						{
							foreach (var s in _resources)
								streamWriter.WriteLine(s);
						}
					}

					//No files were replaced delete backup folder.
					if (!filesMoved)
					{
						// Directory.Delete without recursion works only on an empty folder, and
						// this line is reached only when no move succeeded.
						Directory.Delete(backupPath);						
					}
				}
				catch (Exception ex)
				{
					//Even in an error state, let this fall through without throwing any exceptions,
					//simply allow the logging to capture the issue and take no further action.
					Logger.Log($"Error trying to move legacy files to backup location, reason: {ex.Message}", EventLogEntryType.Error, "GENERAL");
				}
			}
		}

		private string GetTimeStampedFolderPath()
		{
			var contentBackupFolderPath = GetContentBackupFolderPath();

			// The folder name holds day, month abbreviation, hour, minute and second but no year.
			// Directory.CreateDirectory also creates Content and Backup when they are missing.
			string timeStampedPath = Path.Combine(contentBackupFolderPath, $"Res_{DateTime.Now.ToString("dd_MMM_HH_mm_ss")}");

			//If the directory doesn't exist, we create it.
			if (!Directory.Exists(timeStampedPath))
				Directory.CreateDirectory(timeStampedPath);

			return timeStampedPath;
		}

		private string GetContentBackupFolderPath()
		{
			// Backup is created here only when Content already exists; otherwise only the path is
			// returned.
			var backupFolderPath = Path.Combine(GetContentFolderPath(), "Backup");

			//If Contents directory exists but no Backup folder exists, create it.
			if(Directory.Exists(GetContentFolderPath())
				&& !Directory.Exists(backupFolderPath))
				Directory.CreateDirectory(backupFolderPath);
			return backupFolderPath;
		}

		private string GetContentFolderPath()
		{
			return Path.Combine(_applicationPath, CONTENT_PATH);
		}

		private string GetTrackerFilePath()
		{
			return Path.Combine(GetContentFolderPath(), TRACKER_FILENAME);
		}
    }
}
