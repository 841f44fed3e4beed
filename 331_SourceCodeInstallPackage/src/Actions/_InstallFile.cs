/*
 * Installs and uninstalls single packaged files, including into the global assembly cache. A
 * file's bytes come from the zip entry matched by Source; that entry is extracted once into a
 * MemoryStream held in the shared ZipDataCache under the Crc key, and ExtractFile writes the file
 * out from there. Execute checks the architecture, the RemoveFirst parameter and the target
 * attribute before it chooses Install or Uninstall. Install backs up any file it will overwrite
 * and writes satellites from FileDataRepository. For the cache route it writes to a temp folder,
 * publishes from there and deletes the copy. ExtractFile can fill a missing cache entry only after
 * CacheZipData has set the archive.
 */
using Ionic.Zip;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using System;
using System.Collections.Generic;
using System.EnterpriseServices.Internal;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SourceCode.Install.Package.Actions
{
    /// <summary>
    /// Selects the operating system bitness a file installs on; see ValidArchitecture.
    /// </summary>
    public enum Architechture
    {
        MSIL,
        x86,
        x64
    }

    public class InstallFile : ActionBase, IInstallActionWithZipData, IInstallAction, IUninstallAble
    {
        /// <summary>
        /// This is the archive kept by CacheZipData; while it is null, GetCachedZipData does
        /// nothing.
        /// </summary>
        public ZipFile _zipFile;
        /// <summary>
        /// This text is filled lazily. An empty value is read again from the cache on every access.
        /// </summary>
        private string _stringData = string.Empty;

        /// <summary>
        /// These are process names that ExtractFile stops once the retry count passes two, if they
        /// hold the target file open.
        /// </summary>
        public static readonly List<string> PotentialLockingProcesses = new List<string>
        {
            "K2HostServer",
            "K2TokenService"
        };

        /// <summary>
        /// Crc is the key into ZipDataCache.Cache, so actions with the same Crc share one extracted
        /// stream.
        /// </summary>
        [ActionProperty(false)]
        public string Crc { get; set; }

        [ActionProperty(false, DesiredValueType = DesiredValueType.File)]
        public string Origin { get; set; }

        [ActionProperty(false, DefaultValue = Architechture.MSIL)]
        public Architechture Architecture { get; set; }

        /// <summary>
        /// This is the path of the entry inside the archive. It is matched with backslashes turned
        /// into forward slashes, ignoring case.
        /// </summary>
        [ActionProperty(true, DesiredValueType = DesiredValueType.File)]
        public string Source { get; set; }

        /// <summary>
        /// Files packed and installed beside the file, by their paths relative to its folder,
        /// '|'-separated; e.g. "de\\Name.resources.dll".
        /// </summary>
        [ActionProperty(false)]
        public string Satellites { get; set; }

        public IDataRepository FileDataRepository { get; set; }

        /// <summary>
        /// Empty pieces are dropped, so "a.dll||b.dll" yields two entries, and null or empty yields
        /// an empty list.
        /// </summary>
        public List<string> GetSatellites()
        {
            return string.IsNullOrEmpty(Satellites) ? new List<string>() : Satellites.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public string StringData
        {
            get
            {
                if (string.IsNullOrEmpty(_stringData))
                {
                    // Decodes the cached bytes with the system default encoding, removes NUL
                    // characters and the listed marker sequence, then trims.
                    _stringData = Encoding.Default.GetString(ZipDataCache.Cache[Crc].ToArray())
                        .Replace("\0", string.Empty)
                        .Replace("ï»¿", string.Empty)   // Strip out junk chars, probably due to utf-8 etc.
                        .Trim();
                }

                return _stringData;
            }
            set
            {
                _stringData = value;
            }
        }

        /// <summary>
        /// RenameTo overrides the installed file name. RemoveFirst is parsed as a bool by Execute
        /// and triggers an uninstall before the install.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("RenameTo", true)
            {
                DesiredvalueType = DesiredValueType.File
            },
            new TargetParameter("RemoveFirst", true)
            {
                Required = false,
                DefaultValue = false
            }
        };

        /// <summary>
        /// Installs installFile for one target. It returns false only when the write steps throw; a
        /// missing or unreadable RenameTo is logged and ignored.
        /// </summary>
        public bool Install(ITarget target, InstallFile installFile)
        {
            var tempFile = string.Empty;
            try
            {
                // A target of another class makes this cast throw, and the catch treats that as no
                // rename. A rename sets installFile.Name itself, so later uninstalls by this
                // action use the new name.
                var renameTarget = ((Target)target).GetValue(TargetParameters["RenameTo"]);
                if (!string.IsNullOrEmpty(renameTarget))
                {
                    Log.Write("Rename the file to: {0}", renameTarget);
                    installFile.Name = renameTarget;
                }
            }
            catch
            {
                Log.Write("Target does not need to be renamed, proceeding with file install...");
            }

            try
            {
                // fixedDestination is the expanded folder. tempFile first holds the expanded path
                // of the existing file, used for the backup and update-only checks, and is reset
                // to the write path afterwards.
                var fixedDestination = FixPathVariables(target.Destination);
                tempFile = Path.Combine(target.Destination, installFile.Name);
                tempFile = FixPathVariables(tempFile);
                Log.Write("Installing file: {0}", tempFile);

                // Cache targets write to a fresh temp folder instead, and get no backup or
                // update-only check.
                if (target.Destination == "[GlobalAssemblyCache]" || target.Destination == "![GAC]!")
                {
                    fixedDestination = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                }
                else if (File.Exists(tempFile))
                {
                    BackupFile(tempFile);
                }
                else if (target.Attribute == TargetAttribute.UpdateOnly)
                {
                    Log.Write("Skipped: {0}, only update existing file.", target.ID);
                    return true;
                }

                Directory.CreateDirectory(fixedDestination);
                tempFile = Path.Combine(fixedDestination, installFile.Name);

                ExtractFile(tempFile, installFile);
                foreach (var satellite in installFile.GetSatellites())
                {
                    // Satellite paths keep their folders, so "de\Name.resources.dll" lands in
                    // fixedDestination\de. The repository key is built beside Source, with '/'
                    // turned into '\'.
                    var satelliteFile = Path.Combine(fixedDestination, satellite.Replace('\\', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(satelliteFile));
                    using (var stream = new FileStream(satelliteFile, FileMode.Create, FileAccess.Write))
                    {
                        installFile.FileDataRepository.GetStream(Path.Combine(Path.GetDirectoryName(installFile.Source), satellite).Replace('/', '\\')).WriteTo(stream);
                    }
                }

                if (target.Destination == "[GlobalAssemblyCache]" || target.Destination == "![GAC]!")
                {
                    // The assembly is published from the temp copy, and that copy is then deleted.
                    var sourceFile = Path.Combine(fixedDestination, installFile.Name);
                    var publisher = new Publish();
                    publisher.GacInstall(sourceFile);
                    IOHelper.DeleteFile(sourceFile, false, false);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, a missing cache entry included, ends in false after the path
                // is logged.
                Log.WriteError("Could not install file: {0}", tempFile);
                Log.WriteError("Exception: {0}", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the file under the temp path, keeping its folder layout with the drive root
        /// swapped for a backup folder. For example, "C:\App\a.dll" becomes "%TEMP%\CALRELIO
        /// Backup\App\a.dll". Failure is only a warning and does not stop the install.
        /// </summary>
        private static void BackupFile(string fullPath)
        {
            try
            {
                var actualDestination = fullPath.Replace(Path.GetPathRoot(fullPath), "CALRELIO Backup\\");
                actualDestination = Path.Combine(Path.GetTempPath(), actualDestination);
                IOHelper.CopyFile(fullPath, actualDestination, true);
                Log.Write("Backed up existing file");
            }
            catch (Exception ex)
            {
                Log.WriteWarning("Could not backup file: {0}: {1}", fullPath, ex.ToString());
            }
        }

        /// <summary>
        /// Removes the file for one target. NeverRemove targets report success without being
        /// touched. Passing logIssues as false lets the RemoveFirst pass in Execute fail without
        /// logging.
        /// </summary>
        public static bool Uninstall(ITarget target, InstallFile installFile, bool logIssues = true)
        {
            // filePath is not expanded and is used only for log text.
            var filePath = Path.Combine(target.Destination, installFile.Name);
            Log.Write("Uninstalling file: {0}", filePath);

            if (target.Attribute == TargetAttribute.NeverRemove)
            {
                return true;
            }

            try
            {
                var fixedDestination = FixPathVariables(target.Destination);
                var fullPath = Path.Combine(fixedDestination, installFile.Name);

                if (target.Destination == "[GlobalAssemblyCache]" || target.Destination == "![GAC]!")
                {
                    Log.Write("File is in GAC");

                    // Manual removal
                    fixedDestination = Path.Combine(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), installFile.Name);
                    // Removal from the cache needs the assembly file itself, so it is extracted
                    // again to a temp path, using the action attached to the target.
                    ExtractFile(fixedDestination, target.Action as InstallFile);
                    Log.Write("Using temp path: {0}", fixedDestination);
                    new Publish().GacRemove(fixedDestination);
                    IOHelper.DeleteFile(fixedDestination, false, false);
                }
                else
                {
                    IOHelper.DeleteFile(fullPath, false, false);

                    // Remove directory if empty
                    try
                    {
                        // All subfolders are searched, so a folder that holds only empty
                        // subfolders is deleted too.
                        if (Directory.Exists(fixedDestination) && !Directory.EnumerateFiles(fixedDestination, "*.*", SearchOption.AllDirectories).Any())
                        {
                            IOHelper.DeleteFolder(fixedDestination);
                        }
                    }
                    catch (DirectoryNotFoundException)
                    {
                        Log.Write("Could not remove directory, directory not found.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (logIssues)
                {
                    Log.WriteError("Could not uninstall file: {0}", filePath);
                    Log.WriteError("Exception: {0}", ex.ToString());
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// A null archive keeps any earlier one. Extraction is skipped when every target is
        /// AlwaysRemove, which includes the case of no targets at all.
        /// </summary>
        public void CacheZipData(ZipFile zipFile)
        {
            if (zipFile != null)
            {
                _zipFile = zipFile;
            }
            if (Targets.All(t => t.Attribute == TargetAttribute.AlwaysRemove))
            {
                Log.Write("All targets flagged to only remove, skip extraction.");
                return;
            }
            GetCachedZipData();
        }

        /// <summary>
        /// A file of the wrong bitness counts as success, so the package goes on. Targets not of
        /// class Target skip the RemoveFirst and attribute checks and go straight to Install.
        /// </summary>
        public override bool Execute(ITarget target)
        {
            if (!ValidArchitecture(Architecture))
            {
                Log.Write("Architecture not valid, skipping target: {0}", target.ID);
                return true;
            }

            if (!(target is Target t))
            {
                return Install(target, this);
            }

            // bool.Parse accepts only "true" or "false" in any case; other text throws out of
            // Execute.
            if (bool.Parse(t.GetValue(TargetParameters["RemoveFirst"])))
            {
                Log.Write("Target set to remove before installing");
                // The result is ignored and errors are not logged, so a file that is not there yet
                // does not stop the install.
                Uninstall(target, this, false);
            }

            switch (t.Attribute)
            {
                case TargetAttribute.AlwaysRemove:
                    return Uninstall(target, this);

                case TargetAttribute.DoNotInstall:
                    Log.Write("Skip target: {0}", target.ID);
                    return true;
            }

            return Install(target, this);
        }

        /// <summary>
        /// The entry is extracted once per Crc, and a later action with the same Crc reuses that
        /// stream. If no entry matches Source, the error is logged and nothing is cached.
        /// </summary>
        public void GetCachedZipData()
        {
            if (_zipFile == null)
            {
                return;
            }

            if (!ZipDataCache.Cache.ContainsKey(Crc))
            {
                var memoryStream = new MemoryStream();
                var file = _zipFile.Entries.FirstOrDefault(z => z.FileName.Equals(Source.Replace("\\", "/"), StringComparison.OrdinalIgnoreCase));
                if (file == null)
                {
                    Log.WriteError("Could not cache data for {0}, check metadata integrity.", Source);
                    return;
                }

                // The stream is stored at its end position. This does not matter, because WriteTo
                // and ToArray read the whole buffer whatever the position.
                file.Extract(memoryStream);
                ZipDataCache.Cache.Add(Crc, memoryStream);
            }
            else
            {
                Log.WriteDebug("ZipData already cached: {0}", Crc);
            }
        }

        public override string ToString()
        {
            return Source;
        }

        public virtual bool Uninstall(Target target)
        {
            return Uninstall((ITarget)target);
        }

        /// <summary>
        /// Wraps the static uninstall with progress reporting and marks a Target complete with the
        /// result.
        /// </summary>
        public virtual bool Uninstall(ITarget target)
        {
            ProgressCounter.EntryStarted(target.ID);
            var result = Uninstall(target, this);
            ProgressCounter.EntryProcessed(target.ID);
            (target as Target)?.Complete(result);
            return result;
        }

        /// <summary>
        /// Rewrites fullPath from the cached stream and retries on any exception, waiting one
        /// second and recursing with the count raised. Failures at counts 3, 4 and 5 first stop any
        /// listed process found locking the file. The failure at count 5 rethrows, so there are at
        /// most six attempts, counts 0 to 5.
        /// </summary>
        public static void ExtractFile(string fullPath, InstallFile action, int retryCount = 0)
        {
            try
            {
                if (!ZipDataCache.Cache.ContainsKey(action.Crc))
                {
                    action.GetCachedZipData();
                }

                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                // The old file is deleted first because OpenOrCreate does not truncate, so a
                // longer old file would otherwise leave trailing bytes.
                IOHelper.DeleteFile(fullPath, false, false);
                using (FileStream fileStream = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    ZipDataCache.Cache[action.Crc].WriteTo(fileStream);
                    fileStream.Close();
                }
                // Resetting attributes to Normal keeps a read-only flag from blocking a later
                // overwrite or delete.
                File.SetAttributes(fullPath, FileAttributes.Normal);
            }
            catch (Exception ex)
            {
                if (retryCount > 2)
                {
                    Log.Write("Second retry reached. Detect locking process and unlock.");
                    foreach (var procName in PotentialLockingProcesses)
                    {
                        if (Handle.WhatIsLocking(fullPath).Any(process => string.Equals(process.ProcessName, procName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            Processes.EnsureProcessIsStopped($"{procName}.exe");
                        }
                    }
                }

                if (retryCount < 5)
                {
                    Log.Write("Could not extract file: {0}", ex.ToString());
                    Log.Write("Retry: {0}/5", retryCount);
                    retryCount++;
                    Thread.Sleep(1000);
                    Log.Write($"Extracting file {fullPath}");
                    ExtractFile(fullPath, action, retryCount);
                    Log.Write($"Extraction of {fullPath} complete");
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// MSIL installs anywhere, x64 needs a 64-bit OS and x86 a 32-bit one, so an x86 file is
        /// skipped on 64-bit Windows. A value outside the enum gives false.
        /// </summary>
        protected static bool ValidArchitecture(Architechture requiredArchitecture)
        {
            var valid = false;
            switch (requiredArchitecture)
            {
                case Architechture.MSIL:
                    valid = true;
                    break;

                case Architechture.x64:
                    valid = Environment.Is64BitOperatingSystem;
                    break;

                case Architechture.x86:
                    valid = !Environment.Is64BitOperatingSystem;
                    break;
            }
            return valid;
        }

        /// <summary>
        /// With replaceVariables set, ActionVariables substitution is applied to a local copy, so
        /// StringData itself stays unexpanded.
        /// </summary>
        protected string GetStringData(bool replaceVariables = false, bool addEscapeChar = false)
        {
            var stringData = StringData;

            if (replaceVariables)
                stringData = ActionVariables.ReplaceVariables(stringData, addEscapeChar);

            return stringData;
        }

        /// <summary>
        /// Only a leading prefix is expanded, whatever its case.
        /// "program files\" and "Common\" map to the 32-bit Program Files folder, "Common64\" to
        /// the native one. Any path still without a root is made relative to the current directory.
        /// </summary>
        public static string FixPathVariables(string tempPath)
        {
            if (tempPath.StartsWith(@"program files\", StringComparison.OrdinalIgnoreCase))
            {
                tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\" + tempPath.Substring(@"program files\".Length);
            }

            if (tempPath.StartsWith(@"Common\", StringComparison.OrdinalIgnoreCase))
            {
                tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Common Files\" + tempPath.Substring(@"Common\".Length);
            }

            if (tempPath.StartsWith(@"Common64\", StringComparison.OrdinalIgnoreCase))
            {
                tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Common Files\" + tempPath.Substring(@"Common64\".Length);
            }

            if (tempPath.StartsWith(@"StartMenu\", StringComparison.OrdinalIgnoreCase))
            {
                // The second part has no leading backslash, so Path.Combine keeps the data
                // folder in front of it.
                tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\") + tempPath.Substring(@"StartMenu\".Length);
            }

            // The prefix is joined by concatenation, not Path.Combine, so "[INSTALLDIR]\bin"
            // relies on its own backslash.
            if (tempPath.StartsWith(@"[INSTALLDIR]", StringComparison.OrdinalIgnoreCase))
            {
                tempPath = DefaultFolderPaths.InstallDir + tempPath.Substring(@"[INSTALLDIR]".Length);
            }

            // For example, "Tools\a.dll" becomes the current directory followed by Tools\a.dll. A
            // path such as "\x" already has a root and is left as it is.
            if (string.IsNullOrEmpty(Path.GetPathRoot(tempPath)))
            {
                tempPath = Path.Combine(Environment.CurrentDirectory, tempPath);
            }

            return tempPath;
        }
    }
}
