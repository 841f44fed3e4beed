/*
 * Compiles LESS stylesheets to CSS for the configured folders and recompiles on file changes.
 * Initialize builds a single static instance and runs Init. Init compares a stored file-system
 * snapshot with the current .less files and compiles every included folder only when they differ.
 * It then writes a fresh snapshot in the background and attaches a compile handler to the shared
 * file watcher. Folder lists come from app settings, with defaults that depend on
 * ConnectionClass.IsRuntime.
 */
using SourceCode.Forms.AppFramework.IO;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Web.Less;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Compiles LESS to CSS.  Watches for file system changes to LESS files and does recompile.
    /// </summary>
    public class LessFileGenerator
    {
        /// <summary>
        /// Gets whether the current static LessFileGenerator instance is initialized.
        /// </summary>
        /// <returns>True if initialized</returns>
        public static bool Initialized
        {
            // Initialize assigns the instance before Init runs, so this stays true even when Init
            // throws.
            get { return _instance != null; }
        }

        private static LessFileGenerator _instance;

        /// <summary>
        /// Initialize LESS.  We have to specify configuration manager since we're using it behind the scenes.  Automatically compiles.
        /// </summary>
        /// <param name="configurationManager">Configuration manager for application settings</param>
        public static void Initialize(IConfigurationManager configurationManager)
        {
            _instance = new LessFileGenerator(configurationManager);
            _instance.Init();
        }
        /// <summary>
        /// Static LessFileGenerator instance.
        /// </summary>
        /// <returns>LessFileGenerator</returns>
        internal static LessFileGenerator Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }
        private FileWatcherHandler<CompileDirectoryResult> _lessCompileHandler;

        private string _snapshotPath;

        private LessFileGenerator(IConfigurationManager configurationManager)
        {
            // A value containing '/' is treated as a virtual path and mapped; otherwise it is used
            // as a physical path.
            _snapshotPath = configurationManager.AppSettings["Forms.Less.SnapshotPath"] ?? "~/Content/.less.snapshot";
            if (_snapshotPath.IndexOf("/") != -1) // if it is a virtual directory path then we need to map it
                _snapshotPath = DirectoryHelper.MapVirtualPath(_snapshotPath);

            // Each entry is trimmed and mapped to a physical path; without a setting,
            // ConnectionClass.IsRuntime picks the runtime or designer list.
            _includedFolders = (configurationManager.AppSettings["Forms.Less.IncludedFolders"] ?? (ConnectionClass.IsRuntime ? RUNTIME_LESS_FOLDERS : DESIGNER_LESS_FOLDERS))
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => DirectoryHelper.MapVirtualPath(t.Trim()))
                .ToList();

            // An empty list, e.g. a setting of ";", falls back to the whole site root.
            if (_includedFolders.Count == 0)
            {
                _includedFolders.Add(DirectoryHelper.MapVirtualPath("~/"));
            }

            _excludedFolders = (configurationManager.AppSettings["Forms.Less.ExcludedFolders"] ?? @"~/Content;")
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => DirectoryHelper.MapVirtualPath(t.Trim()))
                .ToList();
        }

        /// <summary>
        /// Init only creates a snapshot when this is null, so a snapshot assigned beforehand is the
        /// one compared; Init clears it afterwards.
        /// </summary>
        internal IFileSystemSnapshot Snapshot { get; set; }

        /// <summary>
        /// Static, so every instance shares it; StartFileWatcher attaches a handler only while it
        /// is still null.
        /// </summary>
        internal static FileSystemWatcher FileSystemWatcher { get; set; }

        /// <summary>
        /// On failure the error is logged and rethrown before the watcher starts. Success always
        /// ends by starting the watcher, whether or not anything was compiled.
        /// </summary>
        internal void Init()
        {
            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), "Start");

            try
            {
                // Impersonate with a zero token runs the block as the process identity rather than
                // the request's impersonated user.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    var lessCompileStrategy = CreateLessCompileStrategy();

                    // Paths containing '/' are mapped as virtual paths; others, including null,
                    // pass through unchanged.
                    Func<string, string> pathProcessor = (path) =>
                    {
                        if ((path ?? "").Contains("/")) // if it is a virtual directory path then we need to map it
                            return DirectoryHelper.MapVirtualPath(path);
                        return path;
                    };

                    // LESS files hash algorithm
                    string hashAlgorithmName = ConfigurationManager.AppSettings["Forms.Less.Snapshot.HashAlgorithm"] ?? "MD5";
                    /* Other algo:
                     * MD5 (default)
                     * MD5CryptoServiceProvider
                     * SHA1
                     * SHA256
                     * SHA512
                     * .....
                     * none (This option means that we don't want to create a hash of the file, and just want to use FileInfo.LastWriteTimeUtc)
                     */
                    Func<System.Security.Cryptography.HashAlgorithm> hashAlgorithm = () =>
                    {
                        System.Security.Cryptography.HashAlgorithm result = null;
                        // Returns null for a blank name or "none"; HashAlgorithm.Create also
                        // returns null for a name it does not recognise.
                        if (!String.IsNullOrWhiteSpace(hashAlgorithmName) && String.Compare(hashAlgorithmName, "none", true) != 0)
                        {
                            result = System.Security.Cryptography.HashAlgorithm.Create(hashAlgorithmName);
                        }
                        return result;
                    };

                    Func<IEnumerable<string>> pathsInvoker = () =>
                    {
                        return lessCompileStrategy.GetPhysicalFilePaths(pathProcessor);
                    };
                    if (Snapshot == null)
                    {
                        Snapshot = new FileSystemSnapshot(_snapshotPath, pathsInvoker, hashAlgorithm);
                    }

                    // The using block releases the snapshot, and its mutex, on this thread, which
                    // owns the mutex. The background Take below runs on a snapshot of its own, which
                    // takes the mutex once it is released here. A later Init call creates a new one.
                    using (IFileSystemSnapshot snapshot = Snapshot)
                    {
                        Snapshot = null;
                        Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), $"Checking for changes since last startup...");                        
                        if (snapshot.HasChanged())
                        {
                            Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), $"Changes detected. Compiling less stylesheets...");
                            // One Changed event per included folder, with an empty name, so the
                            // strategy treats each whole folder as changed; the sequence is lazy
                            // and is enumerated by Execute.
                            var fileSystemEventArgs = lessCompileStrategy.IncludeDirectories.Select(path => new FileSystemEventArgs(WatcherChangeTypes.Changed, path, ""));
                            // This strategy instance is private to Init, so enabling folder events
                            // here does not affect the watcher's strategy.
                            lessCompileStrategy.FolderEventsEnabled = true;
                            var result = MutexFileWatcherStrategyExecutor<CompileDirectoryResult>.Execute(lessCompileStrategy, fileSystemEventArgs);
                            if (result == null)
                            {
                                throw new Exception("Failed to compile less to css");                                
                            }

                            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), $"Taking new less stylesheets snapshot...");
                            // Not awaited: Init goes on to start the watcher while the snapshot is
                            // written. The snapshot is only retaken after a compile.
                            Task.Run(() => {
                                using (IFileSystemSnapshot newSnapshot = new FileSystemSnapshot(_snapshotPath, pathsInvoker, hashAlgorithm))
                                {
                                    newSnapshot.Take();
                                }
                                Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), $"Taking less stylesheets snapshot complete");
                            });
                          
                            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), $"Compiling less stylesheets complete");
                        }
                        else
                        {
                            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), $"No changes since last startup...");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LogType.Error, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), "Failed to compile less stylesheets : {0}",ex.ToString());
                // Bubble up the exception
                throw;
            }
            
            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), "Starting file watcher...");            
            // Runs after the using blocks, so watching starts only once the startup compile has
            // succeeded or been skipped.
            StartFileWatcher();            
            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(Init), "End");
        }

        internal void StartFileWatcher()
        {
            Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(StartFileWatcher), "Start");

            // A second instance created by another Initialize call finds the watcher already set
            // and attaches no handler of its own.
            if (FileSystemWatcher == null)
            {
                Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.WebServerCommon,
                    nameof(LessFileGenerator), nameof(StartFileWatcher),
                    "Associating with file watcher instance...");

                FileSystemWatcher = FileWatcher.Instance;

                var lessCompileStrategy = CreateLessCompileStrategy();

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The handler uses the watcher's AccumulationDelay and a strategy with the
                    // watcher's folder-event setting; creation and listening happen under the
                    // process identity.
                    _lessCompileHandler = new FileWatcherHandler<CompileDirectoryResult>(FileSystemWatcher, lessCompileStrategy, FileWatcher.AccumulationDelay);

                    _lessCompileHandler.StartListening();
                }
            }
            else
            {
                Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.WebServerCommon,
                    nameof(LessFileGenerator), nameof(StartFileWatcher), "Already associated with file watcher.");
            }

            // Called on every path, so the shared watcher is running even when the handler was
            // attached earlier.
            FileWatcher.Start(); // Ensure (again) that the watcher is started.

            Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.WebServerCommon, nameof(LessFileGenerator), nameof(StartFileWatcher), "End");
        }

        /// <summary>
        /// A fresh strategy on each call, restricted to .less files within the included and
        /// excluded folder lists.
        /// </summary>
        private LessCompileStrategy CreateLessCompileStrategy()
        {
            return new LessCompileStrategy()
            {
                FolderEventsEnabled = FileWatcher.FolderEventsEnabled,
                IncludeDirectories = _includedFolders,
                ExcludeDirectories = _excludedFolders,
                IncludeExtensions = new List<string>() { ".less" }
            };
        }
        /// <summary>
        /// Semicolon-separated virtual folders; the trailing empty entry is dropped by the split.
        /// </summary>
        private const string DESIGNER_LESS_FOLDERS = @"~/Styles/Themes;~/Forms/Styles;~/Rules/Styles;~/StyleBuilder/Styles;~/Styles;~/Views/Styles;";
        private const string RUNTIME_LESS_FOLDERS = @"~/Styles/Themes;~/Rules/Styles;~/Styles";
        private List<string> _includedFolders;
        private List<string> _excludedFolders;
    }
}
