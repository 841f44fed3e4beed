/*
 * Replaces the GAC copy of SourceCode.HostClientAPI.dll with the one shipped in the setup's
 * Licensing folder, and can later put the old copy back. PreloadHostClientApi backs up and removes
 * each GAC copy whose bitness matches the process and whose file version differs from the shipped
 * file, then installs the shipped file. It records the replaced version in the static
 * FallbackHostClientApiCurrentVersion, which RestoreHostClientApi reads, so a restore does nothing
 * unless a preload in the same process recorded a version first. The restore compares the GAC
 * copies with SourceCode.SecurityManagementAPI's version. On a mismatch it removes them and queues
 * delayed cmd commands that reinstall the backups.
 */
using System;
using System.Diagnostics;
using System.EnterpriseServices.Internal;
using System.IO;
using System.Linq;
using SourceCode.Install;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;
using Processes = SourceCode.Install.Windows.Processes;

namespace SourceCode.SetupManager
{
    internal static class ManageHostClientApi
    {
        /// <summary>
        /// Holds the file version of the GAC copy that PreloadHostClientApi replaced, and doubles
        /// as the backup folder name under Settings.TempDir. If several copies differ, the last one
        /// processed wins.
        /// </summary>
        public static string FallbackHostClientApiCurrentVersion;

        /// <summary>
        /// Restores the old version of HostClientAPI.dll assemblies
        /// </summary>
        /// <param name="delay">Seconds to wait before the restore command runs.</param>
        public static void RestoreHostClientApi(int delay = 5)
        {
            try
            {
                Log.Write($"Start, delay: {delay}");
                // Null or empty means no preload replaced a file, so there is no backup to
                // restore.
                if (string.IsNullOrEmpty(FallbackHostClientApiCurrentVersion))
                {
                    Log.Write("No version set, do not restore.");
                    return;
                }

                var backupPath = Path.Combine(Settings.TempDir, FallbackHostClientApiCurrentVersion);
                if (!Directory.Exists(backupPath))
                {
                    Log.Write("Nothing backed up, do not restore.");
                    return;
                }

                var assemblies = GacHelper.GetAllFileVersionsForAssembly("SourceCode.HostClientAPI.dll", false);
                #region Verify if old backup files has to be restored

                // Only the first entry's version is used, whatever its bitness. If no entry is
                // found, First throws and the catch below logs the failure.
                var currentSecurityManagementApiVersion = GacHelper.GetAllFileVersionsForAssembly("SourceCode.SecurityManagementAPI.dll", false).First().Value;
                Log.Write($"Current SourceCode.SecurityManagementAPI: {currentSecurityManagementApiVersion}");

                var restoreCurrentVersion = false;
                foreach (var kvp in assemblies)
                {
                    var file = kvp.Key;
                    Log.Write($"Checking: {file}");

                    if (!FileIsValidArchitecture(file))
                    {
                        Log.Write("File is not valid architecture");
                        continue;
                    }

                    var version = kvp.Value;
                    Log.Write($"Version: {version}");
                    if (!version.Equals(currentSecurityManagementApiVersion, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Log.Write("Found a version mismatch, restore old files.");
                        restoreCurrentVersion = true;
                        break;
                    }

                    Log.Write("Version matches SourceCode.SecurityManagementAPI");
                }

                #endregion

                if (restoreCurrentVersion)
                {
                    //make sure that the server is stopped before doing anyting else
                    Services.EnsureServerIsStopped();
                    // Only the last file that survived deletion is kept, because each later one
                    // overwrites it.
                    var lockedFile = string.Empty;
                    foreach (var file in assemblies.Keys)
                    {
                        if (!FileIsValidArchitecture(file))
                        {
                            continue;
                        }

                        Log.Write($"Remove current file: {file}");
                        var p = new Publish();
                        // The assembly is unregistered from the GAC before its file is deleted
                        // from disk.
                        p.GacRemove(file);

                        IOHelper.DeleteFile(file, false, false);

                        // Remember the file if it still exists, so the delayed command can delete it
                        if (File.Exists(file))
                        {
                            lockedFile = file;
                        }
                    }

                    foreach (var backupFile in Directory.EnumerateFiles(backupPath, "*.dll", SearchOption.AllDirectories))
                    {
                        // A parent folder named "32" marks an x86 backup, following the layout
                        // PreloadHostClientApi writes. Backups whose bitness differs from the
                        // process are skipped.
                        var backupIs32 = Path.GetFileName(Path.GetDirectoryName(backupFile)) == "32";
                        if (backupIs32 != (IntPtr.Size == 4))
                        {
                            continue;
                        }

                        var restoreAfterDeleteAndGac = string.Empty;
                        if (!string.IsNullOrEmpty(lockedFile))
                            restoreAfterDeleteAndGac = $"del /f /q \"{lockedFile}\" & ";
                        // The locked file is force-deleted first, then the GAC tool is run with
                        // the backup path as its argument.
                        restoreAfterDeleteAndGac += $"\"{Path.Combine(DefaultFolderPaths.CurrentAssemblyDirectory, "SourceCode.Configuration.GAC.Net4.exe")}\" \"{backupFile}\"";

                        var command = "/c ";
                        if (delay > 0)
                            command += $"echo Waiting {delay} seconds before running command... & PING localhost -n {delay} &";
                        command += $" {restoreAfterDeleteAndGac} & echo Done! ";
                        // Example with delay 5 and no locked file: "/c echo Waiting 5 seconds
                        // before running command... & PING localhost -n 5 &
                        // "<dir>\SourceCode.Configuration.GAC.Net4.exe" "<backup>" & echo Done! ".
                        Processes.ExecuteDelayedProcess(command, false);
                    }
                }
                else
                {
                    Log.Write("Not set to restore, skipping.");
                }
            }
            catch (Exception exception)
            {
                // Every failure is swallowed here, so callers get no signal that the restore did
                // not happen.
                Log.Write($"Could not restore hostclientAPI, restore manually from latest version in {Settings.TempDir}\n\n Exception: {exception}");
            }
        }

        /// <summary>
        /// Backs up and removes an installed HostClientAPI.dll whose version differs from the one shipped with setup, then installs the shipped version into the GAC.
        /// </summary>
        public static void PreloadHostClientApi()
        {
            try
            {
                Log.Write("Start");
                // The shipped file is chosen by process bitness: Licensing\x86 for a 32-bit
                // process, otherwise Licensing\x64.
                var newFile = Path.Combine(DefaultFolderPaths.CurrentAssemblyDirectory, "Licensing", IntPtr.Size == 4 ? "x86" : "x64", "SourceCode.HostClientAPI.dll");
                Log.Write($"File: {newFile}");
                if (!File.Exists(newFile))
                {
                    Log.Write("File does not exist, skipping.");
                    return;
                }

                var versionInfo = FileVersionInfo.GetVersionInfo(newFile);
                // Compared with == below, so any text difference counts as a new version, unlike
                // the case-insensitive check in the restore.
                var newVersion = versionInfo.FileVersion;
                Log.Write($"This version of HostClientAPI: {newVersion}");

                var assemblies = GacHelper.GetAllFileVersionsForAssembly("SourceCode.HostClientAPI.dll", false);
                foreach (var kvp in assemblies)
                {
                    var file = kvp.Key;
                    // The bitness folder must match what FileIsValidArchitecture accepts, because
                    // the restore only reinstalls backups whose bitness folder matches the process.
                    var bitness = Isx86File(file) ? "32" : "64";

                    if (!FileIsValidArchitecture(file))
                    {
                        continue;
                    }

                    var existingVersion = kvp.Value;
                    Log.Write($"Current version of HostClientAPI: {existingVersion}");
                    if (newVersion == existingVersion)
                    {
                        Log.Write("No need to preload, version already matches.");
                    }
                    else
                    {
                        FallbackHostClientApiCurrentVersion = existingVersion;
                        Log.Write($"Set fallback version to: {FallbackHostClientApiCurrentVersion}");

                        Log.Write("Backup GAC file");
                        // Written to TempDir\<old version>\<32|64>\SourceCode.HostClientAPI.dll,
                        // overwriting any earlier backup. This is the tree RestoreHostClientApi
                        // enumerates.
                        IOHelper.CopyFile(file, Path.Combine(Settings.TempDir, FallbackHostClientApiCurrentVersion, bitness, "SourceCode.HostClientAPI.dll"), true);
                        // The server is stopped before the GAC entry is removed. This runs once
                        // for each mismatching file.
                        Services.EnsureServerIsStopped();
                        Log.Write($"Remove: {file}");
                        var p = new Publish();
                        p.GacRemove(file);
                        IOHelper.DeleteFile(file, false, false);
                    }
                }

                // Doing this afterwards so it won't interfere with the removal of the old version
                if (!string.IsNullOrEmpty(FallbackHostClientApiCurrentVersion))
                {
                    // The install runs only when the fallback field is set, which an earlier call
                    // in the same process may also have done. If no differing GAC copy was found,
                    // nothing is installed.
                    Log.Write($"GAC new file: {newFile}");
                    new Publish().GacInstall(newFile);
                    Log.Write("Preloaded HostClientApi.dll");
                }
                else
                {
                    Log.Write("No need to preload");
                }
            }
            catch (Exception exception)
            {
                Log.Write($"Could not preload assemblies: {exception}");
            }
        }

        private static bool FileIsValidArchitecture(string file)
        {
            var is32 = Isx86File(file);
            // A file is valid when the process is 32-bit and its path contains GAC_32, or the
            // process is 64-bit and its path does not. Any other path, such as a GAC_MSIL one,
            // therefore counts as 64-bit.
            var result = (IntPtr.Size == 4 && is32) || (IntPtr.Size == 8 && !is32);
            Log.Write($"File {file} is valid for current scenario: {result}");
            return result;
        }

        private static bool Isx86File(string filePath)
        {
            // A plain case-sensitive substring test on the full path.
            return filePath.Contains("GAC_32");
        }
    }
}
