using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Linq;

namespace SourceCode.Forms.Controls.Web.SDK
{
    /// <summary>
    /// Class to move resources deployed to applicationpath/styles and applicationpath/scripts when 4.6.1.1 SDK was released.
    /// This occured due to path length of controls, which hit max limitation and bove to simpler read-writable content directory
    /// </summary>
    internal class ResourceTracker
    {

        private const string CONTENT_PATH = "Content";
        private const string TRACKER_FILENAME = "ResourceTracker.txt";

        private readonly string[] _legacy_4611_Files;
        public ResourceTracker()
        {
            _legacy_4611_Files = new[] {
                "SourceCode.Forms.Controls.Web.ControlPack.AutoComplete.Resources.Style.AutoComplete.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.Choice.Resources.Style.Choice.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.Currency.Resources.Style.Currency.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.GeoLocation.Styles.GeoLocation.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.HTMLEditor.Resources.Style.HTMLEditor.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.ListBox.Resources.Style.ListBox.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.LocationServices.Styles.LocationServices.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.MultiChoice.Resources.Style.MultiChoice.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.SharePointHyperLink.Resources.Style.SharePointHyperLink.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.Timer.Resources.Style.Timer.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.Tree.Scripts.Styles.TreeView.css",
                "SourceCode.Forms.Controls.Web.ControlPack.Worklist.PickerCollection.Resources.Style.WorklistPickers.ControlPack.css",
                "SourceCode.Forms.Controls.Web.ControlPack.Worklist.Worklist.Resources.Style.Worklist.ControlPack.css"
            };
        }

        /// <summary>
        /// Method to clear files previosly deployed, this is to be run only once, at first deploy in new SDK release which changes path of resorurce to Content dir
        /// </summary>
        /// <returns>Success status of deploy</returns>
        public bool ClearLegacyFiles()
        {
            // Stays true when the tracker file already exists or no legacy file is found; only a
            // failed move turns it false.
            bool success = true;
            // broadly we are moving 4.6.1.1 deployed resources to a folder within Content/Backup , on application save
            if (!File.Exists(GetTrackerFilePath())) // additional safty check if file exists ... I do not think thisvers the first deploy in >4.6.1.1
            {
                var applicationResourcesPath = Path.Combine(HttpRuntime.AppDomainAppPath, "Styles");
                // No tracker .... check in existing stlyes directory
                List<string> pathsOfFilesToMove = new List<string>();

                // Each name is a file-name search pattern with no wildcards, so only files with
                // exactly that name match, at any depth under Styles.
                foreach (var file in _legacy_4611_Files)
                {
                    var newPath = Directory.GetFiles(applicationResourcesPath, file, SearchOption.AllDirectories);
                    if (newPath.Length > 0)
                    {
                        pathsOfFilesToMove.AddRange(newPath);
                    }
                }

                if (pathsOfFilesToMove.Count > 0)
                {
                    try
                    {
                        // Move the 4.6.1.1 styles inside of backup folder   
                        string backupDirPath = GetTimeStampedFolderPath();
                        // Each file keeps the name of its immediate parent folder under the backup
                        // folder, so style files that share a name but sit in different folders
                        // land apart. Deeper folder levels are not kept.
                        foreach (var filePath in pathsOfFilesToMove)
                        {
                            var fi = new FileInfo(filePath);
                            var currentDirectoryName = fi.Directory.Name;

                            var newDirectory = Path.Combine(backupDirPath, currentDirectoryName);
                            if (!Directory.Exists(newDirectory))
                            {
                                Directory.CreateDirectory(newDirectory);
                            }

                            File.Move(filePath, Path.Combine(newDirectory, fi.Name));
                        }
                    }
                    catch (Exception ex)
                    {
                        ControlResourceHandler.Log("Error tryring to move legacy files to backup location, reason: " + ex.Message, EventLogEntryType.Error);
                        success = false;
                    }
                }

            }
            return success;
        }

        /// <summary>
        /// Synchronizes tracked files with deployed files, files to new/updated controls track if they are deleted either moves or deletes the file
        /// </summary>
        /// <param name="deployedResources">All files that were deployed are kept track in tracker file</param>
        public void Synchronize(List<string> deployedResources)
        {
            var trackerPath = GetTrackerFilePath();

            // If thee file does not exist it means its first time we create the file when earlier paths were unavailable to deploy to, 
            // under limits of maxPath (in windows)
            if (!File.Exists(trackerPath))
            {
                // write all files and return
                using (StreamWriter writer = new StreamWriter(trackerPath))
                {
                    foreach (string s in deployedResources)
                    {
                        writer.WriteLine(s);
                    }
                    // Returning inside the using block still disposes the writer, so the tracker
                    // is flushed and closed before the method exits.
                    return;
                }
            }

            try
            {
                // its an update of controls,
                // files wich are no longer deployed should be moved } in folder in backup or 
                // updated with new path 
                var timeStampedFolderPath = GetTimeStampedFolderPath();
                bool hasChanges = false;

                // Each line of the tracker is taken as a full file path and is moved by that path
                // below.
                List<string> files = new List<string>(File.ReadAllLines(trackerPath));

                for (int i = 0; i < files.Count; i++)
                {
                    string file = files[i];
                    // The match is an exact, case-sensitive string comparison, so the same path
                    // written with different casing counts as no longer deployed.
                    if (!deployedResources.Contains(file))
                    {
                        var fi = new FileInfo(file);
                        // Moved files go straight into the time-stamped folder with no subfolder,
                        // so two stale files with the same name clash and the second move throws.
                        if (fi.Exists)
                        {
                            File.Move(file, Path.Combine(timeStampedFolderPath, fi.Name));
                        }
                        files.RemoveAt(i);
                        // Removing the entry shifts the next one down into index i, so stepping
                        // back keeps it from being skipped.
                        i--;

                        hasChanges = true;

                    }
                }

                if (hasChanges)
                {
                    // updated tracked path
                    File.Delete(trackerPath);
                    // The tracker is rewritten from deployedResources rather than from the pruned
                    // list, so newly deployed files are also recorded.
                    using (StreamWriter writer = new StreamWriter(trackerPath))
                    {
                        foreach (var deployedResource in deployedResources)
                        {
                            writer.WriteLine(deployedResource);
                        }
                    }
                }
                else
                {
                    // not really required, but structure created
                    Directory.Delete(timeStampedFolderPath);
                }
            }
            catch (Exception ex)
            {
                // A failure partway leaves the tracker unchanged, so files already moved stay
                // listed and are skipped as missing once the tracker is read again.
                ControlResourceHandler.Log("Error trying to move legacy files to backup location, reason: " + ex.Message, EventLogEntryType.Error);
                return;
            }
        }

        /// <summary>
        /// Gets the folder path with Res_dd_MMM_HH_mm_ss, this is a format of maintaining versions
        /// </summary>
        /// <returns></returns>
        private string GetTimeStampedFolderPath()
        {
            // The name has no year and is only precise to the second, so two calls in the same
            // second share a folder, for example Res_05_Mar_14_07_09. The month name follows the
            // current culture.
            string backupFolderNameFormat = "Res_" + DateTime.Now.ToString("dd_MMM_HH_mm_ss");
            var directoryPath = Path.Combine(GetContentBackupFolderPath(), String.Format((backupFolderNameFormat)));
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return directoryPath;
        }

        /// <summary>
        /// Path to content directory within application
        /// </summary>
        /// <returns></returns>
        private string GetContentBackupFolderPath()
        {
            var directoryPath = Path.Combine(GetContentFolderPath(), "Backup");
            // Backup is only created when Content already exists. Otherwise the path is still
            // returned, and CreateDirectory in the caller builds both levels.
            if (Directory.Exists(GetContentFolderPath()) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return directoryPath;
        }

        private string GetContentFolderPath()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, CONTENT_PATH);
        }
        private string GetTrackerFilePath()
        {
            return Path.Combine(GetContentFolderPath(), TRACKER_FILENAME);
        }
    }
}
