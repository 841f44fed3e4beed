/*
 * Static file-system helpers for an installer: copying, moving and deleting files and folders,
 * saving XML, checking locks, CRCs and on-disk size. Most methods log each step through Log and
 * report failure as a false return instead of throwing. DeleteFile is the shared delete path:
 * CopyFile, CopyFolder (through CopyFile), CanWriteToDirectory and DeleteFolder all call it. When
 * a delete fails and IIS worker processes hold the file, it stops IIS, retries once and starts IIS
 * again. GacLocations and BackupDirs are computed on first read and cached in static fields for
 * the life of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Ionic.Crc;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.IO
{
    [Guid("D667B17D-2C0C-40E2-8D8A-14119D074FBF")]
    public static class IOHelper
    {
        #region Private variables

        /// <summary>
        /// Specify GAC locations
        /// </summary>
        private static List<string> _gacLocations;

        /// <summary>
        /// Filled by the BackupDirs getter on its first read and never rebuilt afterwards.
        /// </summary>
        private static List<string> _backupDirs;

        #endregion

        public static List<string> GacLocations
        {
            get
            {
                // Built once from the windir environment variable. The list holds seven GAC roots
                // under windir, each with a trailing backslash.
                if (_gacLocations == null)
                {
                    var windowsDir = Environment.GetEnvironmentVariable("windir");
                    _gacLocations = new List<string>
                    {
                        $"{windowsDir}\\Microsoft.NET\\assembly\\GAC_MSIL\\",
                        $"{windowsDir}\\Microsoft.NET\\assembly\\GAC_32\\",
                        $"{windowsDir}\\Microsoft.NET\\assembly\\GAC_64\\",
                        $"{windowsDir}\\assembly\\GAC_MSIL\\",
                        $"{windowsDir}\\assembly\\GAC_32\\",
                        $"{windowsDir}\\assembly\\GAC_64\\",
                        $"{windowsDir}\\assembly\\GAC\\"
                    };
                }
                return _gacLocations;
            }
        }

        #region PathHasInvalidChars

        public static bool PathHasInvalidChars(string path)
        {
            // Null or empty paths report false; otherwise true when any character from
            // Path.GetInvalidPathChars appears.
            return (!string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) >= 0);
        }

        #endregion

        #region System File Handling

        #region BackupFileAppend

        /// <summary>
        /// The file extension to be appended to files that are being backed up during a deployment process.
        /// </summary>
        public static string BackupFileAppend = "_backup";

        #endregion

        #region BackupLevel

        /// <summary>
        /// Specifies to which level the installer should modify an existing installation.
        /// </summary>
        public static BackupLevel BackupLevel { get; set; } = BackupLevel.ConfigOnly;

        #endregion

        #region BeautifyXML

        /// <summary>
        /// This will avoid white-space text in an Xml file.  It does this
        /// ridiculously as we need to clean white space from a string on disk.
        /// Xml -> String -> Xml
        /// </summary>
        /// <param name="doc">Xml to clean up</param>
        /// <returns>XmlDocument cleaned</returns>
        public static XmlDocument BeautifyXml(XmlDocument doc)
        {
            var sb = new StringBuilder();
            // Writing into a StringBuilder and loading the text back gives a copy with two-space
            // indentation and CRLF line breaks.
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };
            using (var writer = XmlWriter.Create(sb, settings))
                doc.Save(writer);

            var returnDoc = new XmlDocument();
            returnDoc.LoadXml(sb.ToString());
            // Writing to a StringBuilder makes XmlWriter declare UTF-16, so the original
            // declaration's encoding is copied back when both documents start with a declaration.
            if (doc.FirstChild is XmlDeclaration originalDecl && returnDoc.FirstChild is XmlDeclaration newDecl)
                newDecl.Encoding = originalDecl.Encoding;
            return returnDoc;
        }

        #endregion

        #region CanWriteToDirectory

        public static bool CanWriteToDirectory(string directory)
        {
            var returnValue = true;

            try
            {
                // A GUID name makes a clash with an existing file practically impossible.
                var testfilename = Path.Combine(directory, Guid.NewGuid().ToString());

                File.Create(testfilename).Close();

                // DeleteFile catches its own exceptions and its result is not checked, so only a
                // failure to create the test file makes this method return false.
                DeleteFile(testfilename);
            }
            catch (Exception)
            {
                returnValue = false;
            }

            Log.Write($"Permissions to write to Current dir: {returnValue}");

            return returnValue;
        }

        #endregion

        #region BackupDirs

        /// <summary>
        /// This will be a list of the folders that the installer can write to to backup data.
        /// </summary>
        public static List<string> BackupDirs
        {
            get
            {
                if (_backupDirs == null)
                {
                    // The temp folder is always the first entry; the current folder is added only
                    // if a test file can be written there. The result is cached, so a later change
                    // in permissions is not reflected.
                    _backupDirs = new List<string> { Path.GetTempPath() };

                    if (CanWriteToDirectory(DefaultFolderPaths.CurrentFolder))
                        _backupDirs.Add(DefaultFolderPaths.CurrentFolder);
                }
                return _backupDirs;
            }
        }

        #endregion BackupDirs

        #region CopyFile

        /// <summary>
        /// Helper method to copy a file.  This wraps up the code to make sure that the directory exists
        /// and any other file based code required.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destinationFile"></param>
        /// <param name="keepSourceFile"></param>
        /// <returns></returns>
        public static bool CopyFile(string sourceFile, string destinationFile, bool keepSourceFile = true)
        {
            Log.WriteDebug("Source file: {0}", sourceFile);
            Log.WriteDebug("Destination file: {0}", destinationFile);
            Log.WriteDebug("Keep source file: {0}", keepSourceFile);

            var returnValue = true;

            try
            {
                if (FileExists(sourceFile))
                {
                    Log.WriteDebug("File to copy exists.");

                    // DeleteFile returns true when the destination does not exist, so a missing
                    // destination does not stop the copy. An existing one is cleared of attributes
                    // and removed first.
                    if (DeleteFile(destinationFile))
                    {
                        var directory = Path.GetDirectoryName(destinationFile);
                        if (!string.IsNullOrEmpty(directory))
                            Directory.CreateDirectory(directory);

                        Log.Write($"Copy {sourceFile} to {destinationFile}");

                        File.Copy(sourceFile, destinationFile, true);

                        // When the source must go, a failed delete is only logged; the method
                        // still returns true because the copy itself succeeded.
                        if (!keepSourceFile)
                            Log.Write(DeleteFile(sourceFile)
                                ? "Removed source file"
                                : "Could not remove source file");
                    }
                    else
                    {
                        Log.Write("Could not remove destination file before copy. {0}", destinationFile);
                        returnValue = false;
                    }
                }
                else
                {
                    Log.Write("The file set to be copied does not exist.");
                    returnValue = false;
                }
            }
            catch (Exception e)
            {
                Log.Write("An error occurred while trying to copy file: {0}\nError:\n{1}", sourceFile, e.ToString());
                returnValue = false;
            }

            Log.WriteDebug("End Copy File. Success: {0}", returnValue);

            return returnValue;
        }

        #endregion

        #region CopyFolder

        /// <summary>
        /// This is a simple method to copy all files from one folder to another.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="filter"></param>
        /// <param name="overWrite"></param>
        public static bool CopyFolder(string source, string target, string filter = "*.*", bool overWrite = true)
        {
            Log.WriteIndent("Start Copy folder");
            Log.Write("Source: {0}", source);
            Log.Write("Target: {0}", target);

            var returnValue = true;

            if (string.IsNullOrEmpty(target))
            {
                Log.Write("Target cannot be an empty string.");
                returnValue = false;
            }
            else if (DirectoryExists(source))
            {
                var files = Directory.GetFiles(source, filter, SearchOption.AllDirectories);
                Log.Write("Found {0} files to copy", files.Length);

                foreach (var s in files)
                {
                    // The target path comes from replacing the source text in each full path. With
                    // source "C:\a", target "D:\t" and file "C:\a\b\x.dll", the result is
                    // "D:\t\b\x.dll". Every occurrence of the source text in the path is replaced.
                    var targetFile = s.Replace(source, target);
                    // The parent directory is created only when the target file is missing; an
                    // existing file is either skipped (overWrite false) or overwritten through
                    // CopyFile.
                    if (!FileExists(targetFile))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    }
                    else if (!overWrite)
                    {
                        Log.Write("Will not overwrite");
                        continue;
                    }

                    // And now we copy
                    if (!CopyFile(s, targetFile))
                        returnValue = false;
                }
            }
            else
            {
                Log.Write("Source directory does not exist. Skipping copy.");
                returnValue = false;
            }
            Log.WriteUnindent("End Copy Folder");
            return returnValue;
        }

        #endregion

        #region DirectoryExists

        [Logging.CommonAttribute.AvailableAsVariable()]
        public static bool DirectoryExists(string source)
        {
            return Directory.Exists(source);
        }

        #endregion

        #region FileExists

        [Logging.CommonAttribute.AvailableAsVariable()]
        public static bool FileExists(string file)
        {
            return File.Exists(file);
        }

        #endregion

        #region MoveFile

        public static bool MoveFile(string oldFilePath, string newFilePath)
        {
            Log.Write($"Move file from {oldFilePath} to {newFilePath}");
            var returnValue = true;
            try
            {
                // Any exception from File.Move is logged and reported as false.
                File.Move(oldFilePath, newFilePath);
            }
            catch (Exception e)
            {
                Log.Write($"Could not move file: {oldFilePath}: {e}");
                returnValue = false;
            }

            return returnValue;
        }

        #endregion

        #region DeleteFile

        public static bool DeleteFile(string filename, bool retryIfFailed = false, bool log = true)
        {
            if (log)
                Log.Write($"Delete file: {filename}");
            else
                Log.WriteDebug($"Delete file: {filename}");

            var returnValue = true;

            try
            {
                // A file that does not exist counts as deleted and returns true. Attributes are
                // reset to Normal first so a read-only file can be removed.
                if (FileExists(filename))
                {
                    File.SetAttributes(filename, FileAttributes.Normal);
                    File.Delete(filename);
                    Log.WriteDebug("File deleted.");
                }
            }
            catch (Exception e)
            {
                var skipLog = false;
                var retrySucceeded = false;

                // On failure, the processes holding the file are looked up through
                // Handle.WhatIsLocking and any that have already exited are ignored.
                var lockingProcesses = Handle.WhatIsLocking(filename);
                foreach (var process in lockingProcesses)
                {
                    if (process.HasExited)
                        continue;
                    Log.Write("Locking process: {0}", process.ProcessName);

                    // IIS is stopped only on the first attempt: the retry passes retryIfFailed as
                    // true, so it cannot stop IIS again. IIS is started again after the retry,
                    // whatever its outcome.
                    if (!retryIfFailed && process.ProcessName.Equals("w3wp", StringComparison.OrdinalIgnoreCase))
                    {
                        skipLog = true;
                        Log.Write($"Detected locking process to be IIS, kill IIS and retry.");

                        IISController.Stop();

                        Log.Write($"Retry file delete.");
                        retrySucceeded = DeleteFile(filename, true);

                        IISController.Start();
                    }
                }

                // After an IIS retry, this method's own error is not logged, because the retry
                // logs its own outcome. The result is the retry's outcome, or false without one.
                if (!skipLog)
                {
                    Log.Write("An error occurred while trying to delete file: {0}\nError:\n{1}", filename,
                        e);
                }
                returnValue = retrySucceeded;
            }

            if (log) {
                Log.Write($"End Delete File. Success: {returnValue}");
            }

            return returnValue;
        }

        #endregion

        #region DeleteFolder

        public static bool DeleteFolder(string target)
        {
            Log.WriteIndent("Start Delete folder");
            Log.Write("Target: {0}", target);
            // Starts false, so a folder that does not exist is reported as a failure.
            var returnValue = false;

            try
            {
                if (DirectoryExists(target))
                {
                    Log.Write("Folder exists, deleting.");
                    var files = Directory.GetFiles(target, "*.*", SearchOption.AllDirectories);
                    // Each file goes through DeleteFile first, which clears attributes and applies
                    // its IIS handling; failures here are only logged by DeleteFile and do not
                    // stop the recursive delete below.
                    foreach (var file in files)
                    {
                        DeleteFile(file);
                    }

                    Directory.Delete(target, true);
                    returnValue = true;
                    Log.Write("Folder deleted.");
                }
            }
            catch (Exception e)
            {
                Log.Write("Could not delete folder: {0}", e.ToString());
            }
            Log.WriteUnindent("End Delete Folder, Success: {0}", returnValue);
            return returnValue;
        }

        #endregion

        #region GetCrcFromFile

        /// <summary>
        /// Get the CRC32 from the file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static int GetCrcFromFile(string file)
        {
            // A missing file gives 0, which looks the same as a real CRC of 0.
            if (!FileExists(file)) return 0;

            int returnInt;
            //Get the CRC32 value of the given file
            using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                returnInt = new CRC32().GetCrc32(stream);
            }

            return returnInt;
        }

        #endregion GetCrcFromFile

        #region SaveFile

        public static bool TrySaveXMLFile(XmlDocument doc, string filename, int retryCount = 0)
        {
            var returnValue = false;

            Log.Write("Try to save XML file: {0}", filename);
            try
            {
                // doc is replaced by the reformatted copy, so each retry saves that copy again.
                doc = BeautifyXml(doc);
                doc.Save(filename);
                Log.Write("File saved successfully.");
                returnValue = true;
            }
            catch (Exception e)
            {
                // The post-increment means that with MaxRetry at 5 the calls run with retryCount 0
                // to 5: one first attempt plus up to five retries, each after a 5-second sleep.
                // Every nested call logs its own "Done trying" line.
                if (retryCount++ < MaxRetry)
                {
                    Log.Write("Could not save the XML file. Retrying in 5 seconds. Exception: {0}", e.Message);

                    System.Threading.Thread.Sleep(5000);
                    returnValue = TrySaveXMLFile(doc, filename, retryCount);
                }
                else
                {
                    Log.Write("Could not save the XML file. Retry count of {0} exceeded.", MaxRetry);
                    returnValue = false;
                }
            }

            Log.Write("Done trying to save the XML file. Success: {0}", returnValue);
            return returnValue;
        }
        /// <summary>
        /// Public and mutable, so callers can change the retry limit used by TrySaveXMLFile.
        /// </summary>
        public static int MaxRetry = 5;

        #endregion SaveFile

        #region UnlockFile

        public static void UnlockFile(string fileName)
        {
            if (FileExists(fileName))
            {
                // Only the file attributes are reset to Normal; nothing is done about processes
                // holding the file open.
                File.SetAttributes(fileName, FileAttributes.Normal);
            }
        }

        #endregion

        #region IsFileLocked

        public static bool IsFileLocked(string filePath)
        {
            Log.Write("Check if file is locked: {0}", filePath);
            try
            {
                // File.Open with only a FileMode asks for read-write access with no sharing, so
                // any other open handle makes it fail. Exceptions that are not IOException, such
                // as denied access, are not caught and reach the caller.
                using (File.Open(filePath, FileMode.Open))
                {
                }
            }
            catch (IOException e)
            {
                // Masking with (1 << 16) - 1, which is 0xFFFF, keeps the low 16 bits of the
                // HRESULT, which hold the Win32 error code. For example, 0x80070020 gives 32. Only
                // codes 32 and 33 count as locked.
                var errorCode = Marshal.GetHRForException(e) & ((1 << 16) - 1);
                return errorCode == 32 || errorCode == 33;
            }

            return false;
        }

        #endregion

        #region Size on Disk

        [DllImport("kernel32.dll")]
        static extern uint GetCompressedFileSizeW([In, MarshalAs(UnmanagedType.LPWStr)] string lpFileName,
           [Out, MarshalAs(UnmanagedType.U4)] out uint lpFileSizeHigh);

        public static long GetFileSizeOnDisk(string file)
        {
            var info = new FileInfo(file);
            var unitSize = 0u;
            // The root "C:\" becomes "C:", with backslashes and single quotes escaped for use
            // inside the quoted WQL string below.
            var driveLetter = info.Directory.Root.FullName.TrimEnd('\\').Replace("\\", "\\\\").Replace("'", "\\'");

            using (var searcher = new ManagementObjectSearcher($"select BlockSize,NumberOfBlocks from Win32_Volume WHERE DriveLetter = '{driveLetter}'"))
            {
                // The block size of the first matching volume is used. If no volume matches,
                // unitSize stays 0.
                foreach (var o in searcher.Get())
                {
                    unitSize = uint.Parse(((ManagementObject)o)["BlockSize"].ToString());
                    break;
                }

            }


            // The high and low halves are combined into one 64-bit size.
            var low = GetCompressedFileSizeW(file, out uint high);
            if (unitSize == 0)
                return (long)((ulong)high << 32 | low);
            // Rounds the stored size up to a whole number of blocks: 5000 bytes with a 4096-byte
            // block give (5000 + 4095) / 4096 = 2 blocks, so 8192.
            return (long)(((ulong)high << 32 | low) + unitSize - 1) / unitSize * unitSize;
        }

        #endregion


        #endregion System File Handling
    }

    /// <summary>
    /// Specifies backup levels for upgrades.
    /// </summary>
    public enum BackupLevel
    {
        /// <summary>
        /// Only copy configuration files.
        /// </summary>
        ConfigOnly,
        /// <summary>
        /// Copy everything, including all secondary files.
        /// </summary>
        All,
        /// <summary>
        /// Copy only what the update itself must keep.
        /// </summary>
        Mandatory
    }
}
