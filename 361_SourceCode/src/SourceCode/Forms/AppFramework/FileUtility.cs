/*
 * Stores uploaded files under paths of the form "hash\name", either in the machine-level isolated
 * store or under a local root folder depending on UseIsolatedStorage, and mirrors them to a remote
 * forms server through ConnectionClass. Every on-disk name gets a ".temp" suffix and is validated
 * before use. Exists, Open and DeleteFile turn unexpected errors into an HTTP 403. Uploads are
 * queued to the thread pool and sent in 8 MiB chunks, and Open can wait for a queued remote file
 * and download it before opening. A static timer created in the static constructor periodically
 * deletes stored files older than a configured age.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Xml;
using SourceCode.Forms.AppFramework.IO;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Security.Cryptography;
using FileInfo = SourceCode.Forms.Management.FileInfo;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Facade for all File Link operations
    /// </summary>
    public class FileUtility
    {
        /// <summary>
        /// GetLocalPath and GetIsolatedPath append this to every stored name, so "report.pdf" is
        /// kept as "report.pdf.temp". GetLocalPath also rejects any resolved path whose extension
        /// is not exactly this value.
        /// </summary>
        private const string TEMP_EXTENSION = ".temp";

        /// <summary>
        /// Held in a static field so the timer stays referenced for the life of the type. It calls
        /// OnPurgeFiles on a thread-pool thread once per purge interval.
        /// </summary>
        private static readonly Timer _purgeFilesTimer;
        /// <summary>
        /// Re-entrancy flag for OnPurgeFiles: 1 while a purge runs and 0 otherwise, changed only
        /// through Interlocked.Exchange.
        /// </summary>
        private static int _isPurgingFiles;

        /// <summary>
        /// Stored items created before now minus this age are purged. It comes from the
        /// DeleteTempFiles.Age setting in seconds and defaults to 3600, one hour.
        /// </summary>
        private static readonly TimeSpan _purgeAge;
        /// <summary>
        /// Substrings that exempt a path from the isolated-store purge. PurgeIgnored compares them
        /// ignoring case.
        /// </summary>
        private static readonly string[] _purgeIgnoredPaths;

        /// <summary>
        /// When false, Open never fetches missing files from the remote server and TrySetFile never
        /// uploads.
        /// </summary>
        private static readonly bool _remoteFileEnabled;
        /// <summary>
        /// Milliseconds that Open sleeps between polls of a queued remote file, 10000 by default.
        /// </summary>
        private static readonly int _reTryTime;
        /// <summary>
        /// Seconds that Open waits for a queued remote file when no timeout is passed, 1800 (30
        /// minutes) by default.
        /// </summary>
        private static readonly int _getFileTimeout;

        /// <summary>
        /// Every setting is read once, when the type is first used. A malformed value makes
        /// int.Parse or XmlConvert throw here, and the type then fails with a
        /// TypeInitializationException on every use.
        /// </summary>
        static FileUtility()
        {
            UseIsolatedStorage = XmlConvert.ToBoolean(
                ConfigurationManager.AppSettings["Forms.Runtime.UseIsolatedStorage"] ?? "true");

            // The timer uses this interval as both its due time and its period (300 seconds by
            // default), so the first purge only happens one interval after start-up.
            var purgeInterval = TimeSpan.FromSeconds(
                int.Parse(ConfigurationManager.AppSettings["Forms.Runtime.DeleteTempFiles.Interval"] ?? "300"));

            _purgeAge =
                TimeSpan.FromSeconds(
                    int.Parse(
                        ConfigurationManager.AppSettings["Forms.Runtime.DeleteTempFiles.Age"] ?? "3600"));

            // Entries may be separated by commas or semicolons. Empty entries are dropped and the
            // rest trimmed, so ".snapshot;backup, temp" gives ".snapshot", "backup" and "temp".
            _purgeIgnoredPaths =
              (ConfigurationManager.AppSettings["Forms.Runtime.DeleteTempFiles.IgnoredPaths"] ?? ".snapshot;").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToArray();

            // Created after UseIsolatedStorage, _purgeAge and _purgeIgnoredPaths are set, because
            // OnPurgeFiles reads them on each tick.
            _purgeFilesTimer = new Timer(OnPurgeFiles, null, purgeInterval, purgeInterval);

            _remoteFileEnabled = XmlConvert.ToBoolean(ConfigurationManager.AppSettings["Forms.Runtime.RemoteFileEnabled"] ?? "true");
            _reTryTime = XmlConvert.ToInt32(ConfigurationManager.AppSettings["Forms.Runtime.RetryInMilliseconds"] ?? "10000");
            _getFileTimeout = XmlConvert.ToInt32(ConfigurationManager.AppSettings["Forms.Runtime.GetFileTimeout"] ?? "1800");
        }

        /// <summary>
        /// Gets the machine store (which requires impersonation) instead of user store (which requires full trust)
        /// </summary>
        static IsolatedStorageFile GetIsolatedStoreInstance()
        {
            // Reverts to the process identity while the machine store is obtained. The caller owns
            // the returned store and must dispose it.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                return IsolatedStorageFile.GetMachineStoreForAssembly();
            }
        }

        /// <summary>
        /// True or False. If True, By Default "Isolated store is On", If True, Any file uploaded will be placed in the
        /// “System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + “\IsolatedStorage” folder,
        /// where all data stored for this application. If False "Isolated store is Off", If False, Any file uploaded will be placed in your corresponding “Forms files FOLDER” folder.
        /// </summary>
        internal static bool UseIsolatedStorage { get; set; }

        /// <summary>
        /// Path to the isolated path with a trailing backslash.
        /// </summary>
        internal static string LocalStoragePath { get; set; }

        /// <summary>
        /// Substitutes a random name for an empty or invalid file name or directory name. The new
        /// names are written back through the ref parameters, so the caller learns the names
        /// actually used in the combined path.
        /// </summary>
        public static string EnsurePath(ref string directoryName, ref string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                fileName = System.IO.Path.GetRandomFileName();
            }

            if (string.IsNullOrEmpty(directoryName) || directoryName.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                directoryName = System.IO.Path.GetRandomFileName();
            }

            return System.IO.Path.Combine(directoryName, fileName);
        }

        /// <summary>
        /// Checks for the stored ".temp" file in the active store. Resolving the path can create
        /// the hash folder as a side effect, and a path that fails validation yields a 403.
        /// </summary>
        public static bool Exists(string path)
        {
            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    if (UseIsolatedStorage)
                    {
                        using (var isolatedStore = GetIsolatedStoreInstance())
                        {
                            string isolatedPath = GetIsolatedPath(isolatedStore, path);

                            return isolatedStore.FileExists(isolatedPath);
                        }
                    }
                    else
                    {
                        return System.IO.File.Exists(GetLocalPath(path));
                    }
                }
            }
            catch (HttpException)
            {
                // HttpExceptions, including the 403 from path validation, pass through unchanged,
                // so only unexpected errors are logged and wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, string.Format("{0}.{1}(Path={2})", "FileUtility", "Exists", path));

                throw new HttpException(403, Resources.CommonPhrases.ErrorNotAuthorized);
            }
        }

        /// <summary>
        /// Gets a file stream from the file system
        /// </summary>
        /// <param name="timeout">This should only be used as part of a download operation</param>
        public static Stream Open(string path, FileMode fileMode, FileAccess fileAccess, int timeout = -1)
        {
            Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "FileUtility", "Open", string.Format("path=\"{0}\" fileMode={1}", path, fileMode.ToString()), LogType.Debug);

            // Readers share the file with other readers, while writers lock it exclusively.
            var fileShare = fileAccess == FileAccess.Read ? FileShare.Read : FileShare.None;
            Stream fileStream = null;

            // Only Create and Open are accepted. Create is converted below into Truncate or
            // CreateNew.
            if (fileMode != FileMode.Create && fileMode != FileMode.Open)
            {
                throw new NotSupportedException();
            }

            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // A missing local copy triggers a remote fetch only in Open mode. The Create
                    // call that TryGetFile makes back into this method therefore never re-enters
                    // this branch.
                    if (fileMode == FileMode.Open && !Exists(path) && _remoteFileEnabled)
                    {
                        // A negative timeout, the default, means the configured GetFileTimeout in
                        // seconds is used.
                        if (timeout < 0)
                        {
                            timeout = _getFileTimeout;
                        }

                        // The first segment of "hash\name" is the hash used to look up the remote
                        // record. A path with no backslash skips the fetch and goes straight to
                        // the local open.
                        var paths = path.Split('\\');
                        if (paths.Length > 1)
                        {
                            string hash = paths[0];

                            FileInfo fileInfo = GetFile(hash);

                            // Polls while the server reports the file as queued but its content
                            // not yet available, sleeping _reTryTime each round. With the defaults
                            // that is at most about 180 polls of 10 s within 1800 s. A null
                            // record, for example from a failed GetFile, ends the wait.
                            DateTime timeoutDateTime = DateTime.UtcNow.AddSeconds(timeout);
                            while (DateTime.UtcNow < timeoutDateTime &&
                                fileInfo != null &&
                                fileInfo.Flags.HasFlag(FileFlags.Queued) &&
                                !fileInfo.Flags.HasFlag(FileFlags.ContentAvailable))
                            {
                                Thread.Sleep(_reTryTime);

                                fileInfo = GetFile(hash);
                            }

                            // When the wait ran out, nothing is downloaded. Control falls through
                            // to the open below, which gives a 403 if the file is still missing.
                            if (DateTime.UtcNow < timeoutDateTime)
                            {
                                // HasFlag with the combined value is true only when both Queued
                                // and ContentAvailable are set.
                                if (fileInfo != null && fileInfo.Flags.HasFlag(FileFlags.Queued | FileFlags.ContentAvailable))
                                {
                                    // With both flags set, the download happens only when the
                                    // server's name for the file equals the last segment of path,
                                    // ignoring case. For example, "abc\Report.PDF" matches a
                                    // record named "report.pdf".
                                    if (fileInfo.Flags.HasFlag(FileFlags.ContentAvailable) == false ||
                                        fileInfo.Name.Equals(System.IO.Path.GetFileName(path), StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Writes the remote content to this same path. A failure
                                        // is logged and rethrown by TryGetFile, then becomes a 403
                                        // below.
                                        TryGetFile(path, hash);
                                    }
                                    else
                                    {
                                        Logging.Instance.WriteToLog(LoggingCategoryType.Processing, nameof(FileUtility), nameof(Open), $"Not attempting to retrieve file as the filenames do not match - Path: '{path}' and fileInfo.Name: '{fileInfo.Name}'", LogType.Warning);
                                    }
                                }
                            }
                        }
                    }

                    if (UseIsolatedStorage)
                    {
                        // The store is not disposed here. It is handed to
                        // IsolatedStorageDisposingStream together with the stream opened from it.
                        var isolatedStore = GetIsolatedStoreInstance();
                        var localPath = GetIsolatedPath(isolatedStore, path);

                        Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "FileUtility", "Open", string.Format("Isolated localPath=\"{0}\"", localPath), LogType.Debug);

                        // Create becomes Truncate when the file exists and CreateNew otherwise.
                        if (fileMode == FileMode.Create)
                        {
                            if (isolatedStore.FileExists(localPath))
                                fileMode = FileMode.Truncate;
                            else
                                fileMode = FileMode.CreateNew;
                        }

                        fileStream = new IsolatedStorageDisposingStream(isolatedStore.OpenFile(localPath, fileMode, fileAccess, fileShare), isolatedStore);
                    }
                    else
                    {
                        var localPath = GetLocalPath(path);

                        Logging.Instance.WriteToLog(LoggingCategoryType.Processing, "FileUtility", "Open", string.Format("Non-Isolated localPath=\"{0}\"", localPath), LogType.Debug);

                        if (fileMode == FileMode.Create)
                        {
                            fileMode = Exists(path) ? FileMode.Truncate : FileMode.CreateNew;
                        }

                        fileStream = new FileStream(localPath, fileMode, fileAccess, fileShare);
                    }
                }

                return fileStream;
            }
            catch (HttpException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Logged with the path and turned into a 403, so callers see one not-authorized
                // error whatever went wrong.
                Logging.Instance.LogException(ex, nameof(FileUtility) + "." + nameof(Open) + "(Path=" + path + ")");

                throw new HttpException(403, Resources.CommonPhrases.ErrorNotAuthorized);
            }
        }

        /// <summary>
        /// Deletes the stored ".temp" file for path, using the same 403 handling as Exists,
        /// including for a path that fails validation.
        /// </summary>
        public static void DeleteFile(string path)
        {
            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    if (UseIsolatedStorage)
                    {
                        using (var isolatedStore = GetIsolatedStoreInstance())
                        {
                            var isolatedPath = GetIsolatedPath(isolatedStore, path);

                            isolatedStore.DeleteFile(isolatedPath);
                        }
                    }
                    else
                    {
                        System.IO.File.Delete(GetLocalPath(path));
                    }
                }
            }
            catch (HttpException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, "FileUtility.DeleteFile(Path=" + path + ")");

                throw new HttpException(403, Resources.CommonPhrases.ErrorNotAuthorized);
            }
        }

        /// <summary>
        /// Timer-driven purges come through here, and the store is chosen by UseIsolatedStorage.
        /// </summary>
        internal static void Purge(TimeSpan purgeAge)
        {
            if (UseIsolatedStorage)
            {
                PurgeIsolatedFiles(purgeAge);
            }
            else
            {
                PurgeLocalFiles(purgeAge);
            }
        }

        /// <summary>
        /// Used to purge specific hash
        /// </summary>
        internal static void Purge(string hash)
        {
            if (UseIsolatedStorage)
            {
                using (var isolatedStorageFile = GetIsolatedStoreInstance())
                {
                    // Deletes each file in the hash folder, logging and skipping any that fail,
                    // then removes the folder itself. The folder delete is not caught, so an error
                    // there reaches the caller.
                    if (isolatedStorageFile.DirectoryExists(hash))
                    {
                        foreach (var name in isolatedStorageFile.GetFileNames(hash + "\\*"))
                        {
                            try
                            {
                                isolatedStorageFile.DeleteFile(hash + "\\" + name);
                            }
                            catch (Exception ex)
                            {
                                Logging.Instance.LogException(ex, string.Format("FileUtility.Purge: = {0}\\{1}", hash, name));
                            }
                        }

                        isolatedStorageFile.DeleteDirectory(hash);
                    }
                }
            }
            else
            {
                // Falls back to ~/Files/ without reading the LocalFiles.RootPath setting when
                // GetLocalPath has not yet set LocalStoragePath. The hash is then appended by
                // plain concatenation, so "D:\Files\" plus "abc" gives "D:\Files\abc".
                if (string.IsNullOrEmpty(LocalStoragePath))
                {
                    LocalStoragePath = System.IO.Path.GetFullPath(HttpContext.Current.Server.MapPath("~/Files/"));
                }

                var targetPath = $"{LocalStoragePath}{hash}";

                // Only the top-level files are deleted before the non-recursive Directory.Delete,
                // which throws if subfolders remain.
                if (System.IO.Directory.Exists(targetPath))
                {
                    foreach (var localPath in System.IO.Directory.GetFiles(targetPath))
                    {
                        System.IO.File.Delete(localPath);
                    }

                    System.IO.Directory.Delete(targetPath);
                }
            }
        }

        /// <summary>
        /// Resolves "hash\name" to an absolute ".temp" path under LocalStoragePath and creates the
        /// parent folder if needed. For example, root "D:\Files\" and "abc\x.pdf" give
        /// "D:\Files\abc\x.pdf.temp". LocalStoragePath is set on first use from the RootPath
        /// setting or ~/Files/ and then kept.
        /// </summary>
        private static string GetLocalPath(string path)
        {
            if (string.IsNullOrEmpty(LocalStoragePath))
            {
                LocalStoragePath = System.IO.Path.GetFullPath(ConfigurationManager.AppSettings["Forms.Runtime.LocalFiles.RootPath"] ?? HttpContext.Current.Server.MapPath("~/Files/"));
            }

            string fullPath = System.IO.Path.Combine(LocalStoragePath, path);
            // GetFullPath collapses segments such as "..", so the checks below see the real
            // target.
            fullPath = System.IO.Path.GetFullPath(fullPath) + TEMP_EXTENSION;

            // A trailing separator is ensured so that a root of "D:\Files" does not also accept a
            // sibling such as "D:\FilesOld\x".
            var rootPath = LocalStoragePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? LocalStoragePath : LocalStoragePath + System.IO.Path.DirectorySeparatorChar;
            // Failing any of these checks means the path leaves the root or contains invalid
            // characters, and the caller gets a 403.
            if (!fullPath.StartsWith(rootPath)
              || !System.IO.Path.GetExtension(fullPath).Equals(TEMP_EXTENSION, StringComparison.Ordinal)
              || fullPath.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0
              || System.IO.Path.GetFileNameWithoutExtension(fullPath).IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new HttpException(403, Resources.CommonPhrases.ErrorNotAuthorized);
            }

            // Because the folder is created here, even Exists and DeleteFile can leave an empty
            // hash folder behind.
            var folderPath = System.IO.Path.GetDirectoryName(fullPath);
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            return fullPath;
        }

        /// <summary>
        /// returns "path + “.temp”, where path is the file path in the file upload control, and where the first section may be a hashed folder
        /// </summary>
        private static string GetIsolatedPath(IsolatedStorageFile isolatedStore, string path)
        {
            // Accepts only "name" or "folder\name". More segments, an empty name or invalid
            // characters fall through to the 403 at the end. For example, "abc\x.pdf" yields
            // "abc\x.pdf.temp" and creates folder "abc", while "a\b\c" is refused.
            var paths = path.Split('\\');
            if (paths.Length == 1 || paths.Length == 2)
            {
                string folderName = null, fileName;

                if (paths.Length == 2)
                {
                    folderName = paths[0];
                    fileName = paths[1];
                }
                else
                {
                    folderName = null;
                    fileName = paths[0];
                }

                if (string.IsNullOrEmpty(folderName) || folderName.IndexOfAny(System.IO.Path.GetInvalidPathChars()) == -1)
                {
                    if (!string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) == -1)
                    {
                        fileName += TEMP_EXTENSION;

                        if (!string.IsNullOrEmpty(folderName))
                        {
                            // The hash folder is created on demand, so even a lookup through
                            // Exists creates it.
                            if (!isolatedStore.DirectoryExists(folderName))
                            {
                                isolatedStore.CreateDirectory(folderName);
                            }

                            fileName = folderName + "\\" + fileName;
                        }

                        return fileName;
                    }
                }
            }

            throw new HttpException(403, Resources.CommonPhrases.ErrorNotAuthorized);
        }

        /// <summary>
        /// Timer callback. Errors are logged here, because an exception escaping a thread-pool
        /// timer callback would terminate the process.
        /// </summary>
        private static void OnPurgeFiles(object state)
        {
            // System.Threading.Timer has inherent re-entrancy problems, so 
            // we avoid it by re-entrancy guard
            if (Interlocked.Exchange(ref _isPurgingFiles, 1) != 0)
            {
                // Exchange returned 1, so a previous tick is still purging; this tick is skipped
                // rather than queued.
                return;
            }

            try
            {
                Purge(_purgeAge);
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, "FileUtitlity - Error in delete temp files");
            }
            finally
            {
                // Reset in finally so that a failed purge does not block every later tick.
                Interlocked.Exchange(ref _isPurgingFiles, 0);
            }
        }

        /// <summary>
        /// Deletes old files at the store root, then recurses into each top-level folder that is
        /// not ignored. Creation times are compared with DateTime.Now minus purgeAge.
        /// </summary>
        private static void PurgeIsolatedFiles(TimeSpan purgeAge)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var olderThan = DateTime.Now.Subtract(purgeAge);

                using (var isolatedStore = GetIsolatedStoreInstance())
                {
                    // GetFileNames without a pattern lists only the root-level files. Nested files
                    // are handled by the recursive overload.
                    foreach (var fileName in isolatedStore.GetFileNames())
                    {
                        // skip any ignored paths
                        if (PurgeIgnored(fileName))
                        {
                            continue;
                        }

                        if (isolatedStore.GetCreationTime(fileName) < olderThan)
                        {
                            try
                            {
                                isolatedStore.DeleteFile(fileName);
                            }
                            catch (Exception ex)
                            {
                                Logging.Instance.LogException(ex, string.Format("FileUtility.PurgeIsolatedStore: = {0}", fileName));
                            }
                        }
                    }

                    foreach (var directoryName in isolatedStore.GetDirectoryNames())
                    {
                        // skip any ignored paths
                        if (PurgeIgnored(directoryName))
                        {
                            continue;
                        }

                        // The return value is not needed here: a folder that is kept stays until a
                        // later tick finds it fully expired.
                        PurgeIsolatedFiles(directoryName, isolatedStore, olderThan);
                    }
                }
            }
        }

        /// <summary>
        /// Matches a path if it contains any configured entry as a substring, ignoring case. With
        /// the default ".snapshot", both ".snapshot" and "abc\x.snapshot.temp" are skipped.
        /// </summary>
        private static bool PurgeIgnored(string path)
        {
            foreach (string t in _purgeIgnoredPaths)
            {
                if (path.IndexOf(t, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <returns><c>true</c> if directory was delete; otherwise <c>false</c>, includes fault.</returns>
        static bool PurgeIsolatedFiles(string directoryPath, IsolatedStorageFile isolatedStore, DateTime olderThan)
        {
            // When this flag is true, the directory is kept. It becomes true when any entry is
            // ignored, is too new, fails to delete, or is a subfolder that was not removed.
            var deleteDirectory = false;

            // The "dir\*" pattern returns bare names, so each one is joined back onto the
            // directory path.
            foreach (var fileName in isolatedStore.GetFileNames(directoryPath + "\\*"))
            {
                var path = System.IO.Path.Combine(directoryPath, fileName);

                // skip any ignored paths
                if (PurgeIgnored(path))
                {
                    deleteDirectory = true; // ignored path
                    continue;
                }

                if (isolatedStore.GetCreationTime(path) < olderThan)
                {
                    try
                    {
                        isolatedStore.DeleteFile(path);
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.LogException(ex, string.Format("FileUtility.PurgeIsolatedStore: = {0}", path));

                        deleteDirectory = true;
                    }
                }
                else
                {
                    deleteDirectory = true;
                }
            }

            foreach (var directoryName in isolatedStore.GetDirectoryNames(directoryPath + "\\*"))
            {
                var path = System.IO.Path.Combine(directoryPath, directoryName);

                // skip any ignored paths
                if (PurgeIgnored(path))
                {
                    deleteDirectory = true; // ignored path
                    continue;
                }

                // Recursion removes nested folders bottom-up, and a subfolder that is kept also
                // keeps this folder.
                if (PurgeIsolatedFiles(path, isolatedStore, olderThan) == false)
                {
                    deleteDirectory = true;
                }
            }

            // Only an emptied folder that is itself older than the cutoff is deleted. For example,
            // with the one-hour default, a two-hour-old hash folder whose only file was just
            // purged is removed.
            if (!deleteDirectory && isolatedStore.GetCreationTime(directoryPath) < olderThan)
            {
                try
                {
                    isolatedStore.DeleteDirectory(directoryPath);

                    return true;
                }
                catch (Exception ex)
                {
                    // A failed directory delete is logged and reported as false, which also keeps
                    // the parent.
                    Logging.Instance.LogException(ex, string.Format("FileUtility.PurgeIsolatedStore: = {0}", directoryPath));
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes root-level files, and whole top-level folders recursively, when their own
        /// creation time is before the cutoff, whatever the age of their contents. The ignored-path
        /// list is not used here, and any error ends the pass and propagates to the caller.
        /// </summary>
        private static void PurgeLocalFiles(TimeSpan purgeAge)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var olderThan = DateTime.Now.Subtract(purgeAge);

                // Uses the same ~/Files/ fallback as Purge(string) when LocalStoragePath is still
                // unset.
                if (string.IsNullOrEmpty(LocalStoragePath))
                {
                    LocalStoragePath = System.IO.Path.GetFullPath(HttpContext.Current.Server.MapPath("~/Files/"));
                }

                foreach (var filePath in System.IO.Directory.GetFiles(LocalStoragePath))
                {
                    if (System.IO.File.GetCreationTime(filePath) < olderThan)
                    {
                        System.IO.File.Delete(filePath);
                    }
                }

                foreach (var directory in System.IO.Directory.GetDirectories(LocalStoragePath))
                {
                    if (System.IO.Directory.GetCreationTime(directory) < olderThan)
                    {
                        System.IO.Directory.Delete(directory, true);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the stored file at filePath to the remote server on a thread-pool thread and
        /// returns at once; errors there are only logged. The request's HttpContext and cultures
        /// are captured on the calling thread before queueing.
        /// </summary>
        public static void QueueFileUpload(FileInfo file, string filePath, int fileLength)
        {
            var context = HttpContext.Current;
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // Runs under the per-hash "Upload" lock name that UpdatePath also uses.
                    using (var locker = new MutexExecutor<bool>($"SourceCode.Forms.Web.Upload.{file.Hash}"))
                    {
                        locker.Execute(() =>
                        {
                            // In Open mode, Open may itself wait for and fetch a remote copy if
                            // the local file is missing. StoreFileToRemoteServer disposes the
                            // stream in its finally block.
                            using (var stream = Open(filePath, FileMode.Open, FileAccess.Read))
                            {
                                StoreFileToRemoteServer(file, stream, fileLength);
                            }
                            return true;
                        });
                    }

                    // The captured context and cultures are applied to the worker thread only
                    // after the upload has finished.
                    HttpContext.Current = context;
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = uiCulture;
                }
                catch (Exception ex)
                {
                    Logging.Instance.LogException(ex, string.Format("FileUtility.StoreFileToRemoteServer(File={0}, Hash={1}).", file?.Name, file?.Hash));
                }
            });
        }

        /// <summary>
        /// Sends the file record plus its first chunk with SetFile, then any remaining content with
        /// SetFileContents in 8,388,608-byte (8 MiB) chunks. A null file returns before the stream
        /// is touched, and otherwise the stream is disposed when done.
        /// </summary>
        internal static void StoreFileToRemoteServer(FileInfo file, Stream stream, int fileLength)
        {
            if (file == null)
            {
                return;
            }

            try
            {
                var internalFormsManager = ConnectionClass.GetInternalFormsManager();

                // if less then 8MB, send it as part of the file info
                if (fileLength < 8388608)
                {
                    file.Flags |= FileFlags.ContentAvailable;
                    file.Data = new byte[fileLength];
                    stream.Read(file.Data, 0, fileLength);
                }
                else
                {
                    // Larger files send only the first 8 MiB here and stay without
                    // ContentAvailable, which is the state Open waits on.
                    file.Data = new byte[8388608]; // 8MB (full chunk)
                    stream.Read(file.Data, 0, 8388608);
                }

                // save the file info w/ first chunk
                internalFormsManager.SetFile(file);

                if (!file.Flags.HasFlag(FileFlags.ContentAvailable))
                {
                    string hash = file.Hash;
                    byte[] data = new byte[8388608]; // 8MB (full chunk)
                    // Offsets start after the first chunk. For 20,000,000 bytes, the loop sends
                    // 8,388,608 bytes at offset 8,388,608 with appendOnly false, then 3,222,784
                    // bytes at offset 16,777,216 with appendOnly true.
                    for (int i = 8388608; i < fileLength; i += 8388608)
                    {
                        // default read "bytes to read" is 8MB
                        int bytesToRead = 8388608;
                        // if the remaining bytes are less than 8MB, set the bytes to read = the remaining bytes for the correct last chunk size (appendOnly = false)
                        bool appendOnly = i + 8388608 >= fileLength;
                        // Only a short final chunk gets a smaller buffer. A file that ends exactly
                        // on a chunk boundary reuses the full buffer and is still flagged
                        // appendOnly on its last chunk.
                        if (i + 8388608 > fileLength)
                        {
                            bytesToRead = fileLength - i; // adjust for last chunk
                            data = new byte[bytesToRead]; // buffer of exact size
                        }

                        stream.Read(data, 0, bytesToRead);
                        internalFormsManager.SetFileContents(hash, data, appendOnly, i);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, string.Format("FileUtility.StoreFileToRemoteServer(File={0}, Hash={1}).", file?.Name, file?.Hash));
                // Rethrown after logging; QueueFileUpload catches it and logs it again.
                throw;
            }
            finally
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// Downloads the remote content for hash into path unless a local copy already exists,
        /// under a per-hash "Download" lock name. Nothing is written when the server reports no
        /// contents, and errors are logged and rethrown.
        /// </summary>
        public static void TryGetFile(string path, string hash)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    // As we can't store it locally we can't do anything here.
                    return;
                }

                using (var locker = new MutexExecutor<bool>($"SourceCode.Forms.Web.Download.{hash}"))
                {
                    locker.Execute(() =>
                    {
                        // Checked inside Execute, so a file already written by an earlier holder
                        // of the same lock name is not fetched again.
                        if (!Exists(path))
                        {
                            Stream remoteFileContents = null;
                            // The server answers false (and an empty stream) when it holds no contents for the hash.
                            if (!ConnectionClass.GetInternalFormsManager().TryGetFileContents(hash, out remoteFileContents))
                            {
                                return true;
                            }

                            using (remoteFileContents)
                            using (Stream stream = Open(path, FileMode.Create, FileAccess.Write))
                            {
                                remoteFileContents.CopyTo(stream);
                            }
                        }
                        return true;
                    });
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, nameof(FileUtility) + "." + nameof(GetFile) + "(Path=" + path + ".");

                throw;
            }
        }

        /// <summary>
        /// Returns the server's record for hash, or null for a blank hash or any failure, which is
        /// logged. Open stops waiting on null, and TrySetFile treats null as "not on the server
        /// yet".
        /// </summary>
        public static FileInfo GetFile(string hash)
        {
            FileInfo file = null;

            try
            {
                if (string.IsNullOrWhiteSpace(hash))
                {
                    // As we did not get a hash there is no way to get the file info
                    return null;
                }

                file = ConnectionClass.GetInternalFormsManager().GetFile(hash);
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, string.Format("FileUtility.GetFile(Hash={0})", hash));
            }

            return file;
        }

        /// <summary>
        /// Queues an upload only when remote storage is enabled and the server has no record for
        /// hash. Because GetFile also returns null on failure, a lookup error leads to an upload
        /// attempt. The record starts with only the Queued flag, takes its extension from the name
        /// ("report.pdf" gives ".pdf"), and is sent in the background after this returns.
        /// </summary>
        public static void TrySetFile(string hash, string fileName, string filePath, int contentLength)
        {
            try
            {
                if (!_remoteFileEnabled)
                {
                    // remote disabled.
                    return;
                }

                // As an extra safety precaution we check to see if the file already exist before we send it
                if (GetFile(hash) != null)
                {
                    // File already exist so we can just exit.
                    return;
                }

                var file = new FileInfo
                {
                    Hash = hash,
                    Name = fileName,
                    Extension = new System.IO.FileInfo(fileName).Extension,
                    Flags = FileFlags.Queued
                };

                QueueFileUpload(file, filePath, contentLength);
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, string.Format("FileUtility.TrySetFile(File={0}.", fileName));

                throw;
            }
        }

        /// <returns>returns a hash as a <see cref="string"/></returns>
        public static string WriteStream(Stream streamReadFrom, Stream streamWriteTo)
        {
            // Copies all of streamReadFrom, from position 0, into streamWriteTo while hashing the
            // bytes with Murmur3. The hash is returned as uppercase hex, two digits per byte, so
            // bytes 0x0A and 0xFF give "0AFF". Returns null when either stream is null or lacks
            // seek, read or write support, or when copying fails (logged).
            string returnHash = null;

            if (streamReadFrom == null || !streamReadFrom.CanSeek || !streamReadFrom.CanRead
              || streamWriteTo == null || !streamWriteTo.CanSeek || !streamWriteTo.CanWrite)
            {
                return returnHash;
            }

            try
            {
                using (var cryptoHasher = new Murmur3())
                {
                    using (var cryptoStream = new CryptoStream(streamWriteTo, cryptoHasher, CryptoStreamMode.Write))
                    {
                        // Copy to the destination stream
                        streamReadFrom.Position = 0;
                        streamReadFrom.CopyTo(cryptoStream);
                        // FlushFinalBlock completes the hash computation, so Hash holds the final
                        // value only after this call.
                        cryptoStream.FlushFinalBlock();

                        // Get the hash
                        var builder = new System.Text.StringBuilder(32);
                        for (var i = 0; i < cryptoHasher.Hash.Length; i++)
                        {
                            builder.Append(cryptoHasher.Hash[i].ToString("X2"));
                        }
                        returnHash = builder.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, "FileUtility.WriteStream(StreamFrom, StreamTo)");
            }

            return returnHash;
        }

        /// <summary>
        /// This method will update the path on the filesystem for the file stored, it will not update the path and or hash on the file record as this is the responsibility of the caller.
        /// </summary>
        /// <param name="currentPath">The current path (non rooted path, includes hash)</param>
        /// <param name="newPath">The new path (non rooted path, includes hash)</param>
        /// <param name="hash">The hash that identifies the file to be updated</param>
        /// <returns>Boolean indicating success or failure</returns>
        public static bool UpdatePath(string currentPath, string newPath, string hash)
        {
            // Stays false for blank paths, for any exception (which is logged) and when the target
            // is missing after the move. The result comes only from the final existence check, not
            // from Execute's return value.
            var success = false;

            if (string.IsNullOrWhiteSpace(currentPath) || string.IsNullOrWhiteSpace(newPath))
            {
                return success;
            }

            try
            {
                // Uses the same per-hash "Upload" lock name as QueueFileUpload, so a move and an
                // upload of one hash are not run together under it.
                using (var locker = new MutexExecutor<bool>($"SourceCode.Forms.Web.Upload.{hash}"))
                {
                    locker.Execute(() =>
                    {
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            if (UseIsolatedStorage)
                            {
                                using (var isolatedStore = GetIsolatedStoreInstance())
                                {
                                    // Both paths resolve to their ".temp" names, creating their
                                    // folders if needed. A bad path throws a 403 that is caught
                                    // below and becomes false.
                                    currentPath = GetIsolatedPath(isolatedStore, currentPath);
                                    newPath = GetIsolatedPath(isolatedStore, newPath);

                                    // An existing target is deleted first, so the move replaces
                                    // it.
                                    if (isolatedStore.FileExists(newPath))
                                    {
                                        isolatedStore.DeleteFile(newPath);
                                    }

                                    isolatedStore.MoveFile(currentPath, newPath);

                                    success = isolatedStore.FileExists(newPath);
                                }
                            }
                            else
                            {
                                var oldFilePath = GetLocalPath(currentPath);
                                var newFilePath = GetLocalPath(newPath);

                                // File.Move throws when newFilePath already exists, which ends in
                                // false here. The isolated branch instead replaces the target.
                                System.IO.File.Move(oldFilePath, newFilePath);

                                success = System.IO.File.Exists(newFilePath);
                            }
                        }

                        return true;
                    });
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, string.Format("FileUtility.UpdatePath(currentPath={0}, newPath={1})", currentPath, newPath));
            }

            return success;
        }

        /// <summary>
        /// Maps an extension to a MIME type by using it as a resource key. Blank input, a missing
        /// key or a missing resource set all give "application/octet-stream".
        /// </summary>
        internal static string GetContentTypeForFileExtension(string fileExtension, ResourceManager resourceManager)
        {
            string contentType = "application/octet-stream";

            // Normalises " .PDF" to "pdf"; null stays null and returns the default.
            fileExtension = fileExtension?.Trim().TrimStart('.').ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(fileExtension))
            {
                return contentType;
            }

            // The key is formed by turning -, + and $ into underscores and prefixing an underscore
            // to a leading digit or to "class" and "for". For example, "tar-gz" becomes "tar_gz"
            // and "7z" becomes "_7z".
            fileExtension = fileExtension.Replace("-", "_").Replace("+", "_").Replace("$", "_");
            if ((fileExtension[0] >= '0' && fileExtension[0] <= '9') || (fileExtension == "class" || fileExtension == "for"))
            {
                fileExtension = "_" + fileExtension;
            }

            try
            {
                contentType = resourceManager.GetString(fileExtension);
            }
            catch (MissingManifestResourceException ex)
            {
                Logging.Instance.LogException(ex, "FileUtility.GetContentTypeForFileExtension(string fileExtension, ResourceManager resourceManager)");
            }
            
            if (string.IsNullOrEmpty(contentType))
            {
                contentType = "application/octet-stream";
            }

            return contentType;
        }
    }
}
