/*
 * Builds and registers the site's ASP.NET script and stylesheet bundles, and records which of them
 * should also be written out as static bundle files. Init runs Execute at most once at a time
 * through AttemptMethod, which pairs a lock with a status value. Execute loads the control types,
 * makes sure Less is set up, then adds the fixed script bundles, the fixed runtime CSS bundle, the
 * per-theme CSS bundles and the per-control bundles. Each of these is gated by
 * BundlingFileGenerator.CheckCreatePhysicalBundle and queued in StaticBundlesToGenerate.
 * CreateControlBundles runs last, and when UseBundledFiles is on it hands that queue to the
 * generator and clears it. Settings are read once in the static constructor, and Reset clears the
 * built state so that Init can build it again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Optimization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using BaseControl = SourceCode.Forms.Controls.Web.SDK.BaseControl;
using System.Xml;
using Microsoft.Ajax.Utilities;
using SourceCode.Forms.AppFramework.IO;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Web.Less;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Static holder for the bundling configuration and state of the whole application domain; all
    /// members are static, so every request shares one bundle table and one status.
    /// </summary>
    public class BundlingUtility
    {
        /// <summary>
        /// Backing field for ConfigurationManager; it stays null until the property getter creates
        /// the default provider or a caller assigns one.
        /// </summary>
        private static IConfigurationManager _configurationManager;

        /// <summary>
        /// JavaScript minifier settings built by Configure and passed to every JsBundle created in
        /// this class.
        /// </summary>
        private static CodeSettings _minimisationCodeSettings;

        /// <summary>
        /// CSS minifier settings built by Configure and passed to every CssBundle created in this
        /// class.
        /// </summary>
        internal static CssSettings _minimisationCssSettings;

        /// <summary>
        /// Maps a theme name to the set of stylesheet URLs for that theme;
        /// AddThemeSpecificCssBundles replaces the whole dictionary at once rather than editing it.
        /// </summary>
        private static Dictionary<string, HashSet<string>> _designThemeBundles;

        /// <summary>
        /// Queue of bundles to write as static files, keyed by bundle virtual path such as
        /// "~/Bundles/Js/RT", with the assembly version data for each; it is null after generation
        /// and after Reset, and the property recreates it when it is next read.
        /// </summary>
        private static Dictionary<string, List<StaticBundleFileVersionInfo>> _staticBundlesToGenerate;

        /// <summary>
        /// Gate read by AddThemeSpecificCssBundles: theme bundles are built only while this is
        /// zero, and Reset sets it back to zero.
        /// </summary>
        private static int _dynamicBundlesCreated;

        /// <summary>
        /// Lock object taken by AttemptMethod so that initialization and reset never run at the
        /// same time in this process.
        /// </summary>
        private static object _sync = new object();

        /// <summary>
        /// Wires the default implementations into the replaceable delegate fields and then reads
        /// configuration. Configure comes last because it reads settings through
        /// ConfigurationManager, which the getter creates on first use.
        /// </summary>
        static BundlingUtility()
        {
            // Resolves a stylesheet bundle path to its URL. If System.Web.Optimization throws, the
            // error is logged and the input path is returned unchanged, so callers always get a
            // string back.
            StylesUrl = inputUrl =>
            {
                try
                {
                    return System.Web.Optimization.Styles.Url(inputUrl).ToString();
                }
                catch (Exception ex)
                {
                    Logging.Instance.LogException(ex, $"{nameof(StylesUrl)} could not load {inputUrl}");
                    return inputUrl;
                }
            };

            // Same fallback as StylesUrl but for script bundles: an exception is logged and the
            // raw virtual path is returned.
            ScriptsUrl = inputUrl =>
            {
                try
                {
                    return System.Web.Optimization.Scripts.Url(inputUrl).ToString();
                }
                catch (Exception ex)
                {
                    Logging.Instance.LogException(ex, $"{nameof(ScriptsUrl)} could not load {inputUrl}");
                    return inputUrl;
                }
            };

            // The delegate fields set here are internal and writable, so other code in the
            // assembly can swap in its own forms manager, theme folder list, file check or path
            // provider.
            GetFormsManager = DefaultGetFormsManager;

            GetThemeDirectories = DefaultGetThemeDirectories;

            FileExists = DefaultFileExists;

            GetVirtualPathProvider = DefaultGetVirtualPathProvider;

            // Configure reads UseBundledFiles, UseMinifiedFiles, LegacyBrowserSupport,
            // CDNPathPrefixes and Style only here. Assigning ConfigurationManager later does not
            // re-read them, although methods such as StartFileWatcher read through the property on
            // each call.
            Configure(ConfigurationManager);
        }

        /// <summary>
        /// Lazily creates a ConfigurationManagerProvider on first read; the setter replaces the
        /// instance for every later read through this property.
        /// </summary>
        internal static IConfigurationManager ConfigurationManager
        {
            get
            {
                if (_configurationManager == null)
                {
                    _configurationManager = new ConfigurationManagerProvider();
                }

                return _configurationManager;
            }

            set
            {
                _configurationManager = value;
            }
        }

        /// <summary>
        /// Used to map virtual paths to disk paths in ValidateCssContent,
        /// AddThemeSpecificCssBundles and MapThemeDirectory. This class never assigns it, so it
        /// must be set before those methods run.
        /// </summary>
        internal static DirectoryHelper DirectoryHelper { get; set; }

        /// <summary>
        /// Lifecycle state driven by AttemptMethod: Init moves it through BeingCreated to Created,
        /// and Reset moves it through BeingReset to NotInitialized.
        /// </summary>
        internal static BundlingStatus BundlingStatus { get; private set; }

        /// <summary>
        /// When true, Execute turns on BundleTable.EnableOptimizations, CreateControlBundles writes
        /// the queued static bundle files, and the per-file core and condition-widget CSS bundles
        /// are skipped.
        /// </summary>
        public static bool UseBundledFiles { get; private set; }

        /// <summary>
        /// Prefix map parsed from the CdnPathPrefixes setting by GetCDNPaths; a value with no comma
        /// is stored under the key "*".
        /// </summary>
        internal static Dictionary<string, string> CDNPathPrefixes { get; private set; }

        public static bool UseMinifiedFiles { get; private set; }

        public static bool LegacyBrowserSupport { get; private set; }

        /// <summary>
        /// Style folder name used in the RTCSS bundle path; it defaults to "Platinum2" when the
        /// setting is missing.
        /// </summary>
        private static string Style { get; set; }

        internal static CodeSettings MinimisationCodeSettings
        {
            get
            {
                return _minimisationCodeSettings;
            }
        }

        internal static CssSettings MinimisationCssSettings
        {
            get
            {
                return _minimisationCssSettings;
            }
        }

        /// <summary>
        /// Lazily created on read. The setter lets AddThemeSpecificCssBundles publish a fully built
        /// dictionary in a single assignment.
        /// </summary>
        internal static Dictionary<string, HashSet<string>> DesignThemeBundles
        {
            get
            {
                if (_designThemeBundles == null)
                {
                    _designThemeBundles = new Dictionary<string, HashSet<string>>();
                }

                return _designThemeBundles;
            }

            set
            {
                _designThemeBundles = value;
            }
        }

        /// <summary>
        /// Lazily recreated after CreateControlBundles or Reset sets it to null, so the Add*
        /// methods can always index into it.
        /// </summary>
        private static Dictionary<string, List<StaticBundleFileVersionInfo>> StaticBundlesToGenerate
        {
            get
            {
                if (_staticBundlesToGenerate == null)
                {
                    _staticBundlesToGenerate = new Dictionary<string, List<StaticBundleFileVersionInfo>>();
                }

                return _staticBundlesToGenerate;
            }

            set
            {
                _staticBundlesToGenerate = value;
            }
        }

        /// <summary>
        /// Reset replaces both collections with new empty ones.
        /// </summary>
        internal static Collection<string> EmbeddedBundledAssemblies { get; private set; } = new Collection<string>();

        internal static Collection<string> EmbeddedBundledClassNames { get; private set; } = new Collection<string>();

        /// <summary>
        /// Replaceable resolver from a bundle virtual path to the stylesheet URL that is stored in
        /// ControlUtils.ControlCssBundles and DesignThemeBundles.
        /// </summary>
        internal static Func<string, string> StylesUrl;

        internal static Func<string, string> ScriptsUrl;

        /// <summary>
        /// Factory for the forms manager client that Execute uses to read control types; Execute
        /// disposes the client it returns.
        /// </summary>
        internal static Func<IFormsManager> GetFormsManager;

        /// <summary>
        /// Returns the full disk paths of the theme folders; only each folder's last name segment
        /// is used as the theme name.
        /// </summary>
        internal static Func<string[]> GetThemeDirectories;

        /// <summary>
        /// Disk-existence check used by AddThemeSpecificCssBundles to find already generated theme
        /// bundle files.
        /// </summary>
        internal static Func<string, bool> FileExists;

        /// <summary>
        /// Provider installed on BundleTable at the start of Execute, before any bundle is added.
        /// </summary>
        internal static Func<VirtualPathProvider> GetVirtualPathProvider;

        /// <summary>
        /// Upper-cased file names that stop Init from building bundles. It is filled on the first
        /// request with a non-empty path, and Reset does not clear it.
        /// </summary>
        internal static string[] IgnoredPathsOnInit;

        private static IFormsManager DefaultGetFormsManager()
        {
            return ConnectionClass.GetInternalFormsManager();
        }

        /// <summary>
        /// Maps "~/Styles/Themes" against the current request, so it needs a live HttpContext.
        /// </summary>
        private static string[] DefaultGetThemeDirectories()
        {
            return Directory.GetDirectories(HttpContext.Current.Server.MapPath("~/Styles/Themes"));
        }

        private static bool DefaultFileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Wraps the hosting environment's provider so that bundle lookups go through
        /// BundleVirtualPathProvider.
        /// </summary>
        private static VirtualPathProvider DefaultGetVirtualPathProvider()
        {
            return new BundleVirtualPathProvider(HostingEnvironment.VirtualPathProvider);
        }

        /// <summary>
        /// Called only from the static constructor. Each flag is lower-cased before
        /// XmlConvert.ToBoolean, so "True" or "TRUE" parse, while values other than true, false, 1
        /// or 0 throw a FormatException, which surfaces as a TypeInitializationException on first
        /// use of the class.
        /// </summary>
        private static void Configure(IConfigurationManager configurationManager)
        {
            ConfigurationManager = configurationManager;
            UseBundledFiles = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["UseBundledFiles"] ?? "false").ToLowerInvariant());
            UseMinifiedFiles = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["UseMinifiedFiles"] ?? "false").ToLowerInvariant());
            LegacyBrowserSupport = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.LegacyBrowserSupport"] ?? "false").ToLowerInvariant());
            // Parsed after ConfigurationManager is assigned on the line above, because GetCDNPaths
            // reads through that property.
            CDNPathPrefixes = GetCDNPaths();
            Style = ConfigurationManager.AppSettings["Style"] ?? "Platinum2";

            // Eval is made immediate-safe and important comments are kept. Scope declarations are
            // not reordered. Local renaming comes from the VariableRenaming setting, parsed with
            // case-sensitive Enum.Parse so an unknown name throws, and defaults to CrunchAll. The
            // ExcludedVariables setting is passed through as the no-rename list.
            _minimisationCodeSettings = new CodeSettings()
            {
                EvalTreatment = EvalTreatment.MakeImmediateSafe,
                PreserveImportantComments = true,
                ReorderScopeDeclarations = false,
                LocalRenaming = (LocalRenaming)Enum.Parse(
                    typeof(LocalRenaming),
                    ConfigurationManager.AppSettings["Forms.Minification.VariableRenaming"]
                        ?? LocalRenaming.CrunchAll.ToString()),
                NoAutoRenameList = ConfigurationManager.AppSettings["Forms.Minification.ExcludedVariables"],
            };

            // CSS minification keeps only comments the minifier treats as important.
            _minimisationCssSettings = new CssSettings()
            {
                CommentMode = CssComment.Important,
            };
        }

        /// <summary>
        /// Runs an action once under a status guard. It returns early when the status is already
        /// completedStatus, or, inside the lock, when work is in progress or done. On success the
        /// status becomes completedStatus. On failure the previous status is restored, so a later
        /// call can retry, and the exception is rethrown.
        /// </summary>
        private static void AttemptMethod(string logPrefix, BundlingStatus inProgressStatus, BundlingStatus completedStatus, Action functionToExecute)
        {
            // Fast path without the lock: once complete, later callers skip locking entirely.
            if (BundlingStatus.Equals(completedStatus))
            {
                return;
            }

            // The lock is held for the whole action, so a concurrent caller waits here and then
            // sees completedStatus on the re-check below and returns.
            lock (_sync)
            {
                // The re-check inside the lock is required because another thread may have
                // finished between the unlocked check and acquiring the lock.
                if (BundlingStatus.Equals(inProgressStatus)
                    || BundlingStatus.Equals(completedStatus))
                {
                    return;
                }

                // Saved so the catch block can roll back. For example, a failed Init puts the
                // status back to NotInitialized instead of leaving it stuck at BeingCreated.
                var previousStatus = BundlingStatus;
                BundlingStatus = inProgressStatus;

                try
                {
                    Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingModule), nameof(AttemptMethod), "{0} getting mutex", logPrefix);
                    // The action runs through MutexExecutor.Execute. The lambda returns true only
                    // to satisfy the generic result type, and that result is discarded.
                    using (var mutexExecutor = new MutexExecutor<bool>())
                    {
                        mutexExecutor.Execute(() =>
                        {
                            Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingModule), nameof(AttemptMethod), "{0} processing", logPrefix);
                            functionToExecute();
                            return true;
                        });
                    }

                    // Set only after the action completes without throwing; a failure leaves this
                    // line unreached.
                    BundlingStatus = completedStatus;
                }
                catch (Exception ex)
                {
                    var message = $"{logPrefix} failed";

                    Logging.Instance.WriteToLog(LogType.Error, LoggingCategoryType.Forms, nameof(BundlingModule), nameof(AttemptMethod), message);
                    Logging.Instance.LogException(ex, message);

                    BundlingStatus = previousStatus;

                    throw;
                }
            }

            return;
        }

        /// <summary>
        /// Entry point per request: filtered requests return without touching the status, and any
        /// other request triggers the one-time build.
        /// </summary>
        public static void Init(HttpContext context)
        {
            // Skipped requests do not start bundling, so the first request that is not filtered is
            // the one that builds the bundles.
            if (ShouldIgnoreRequestOnInit(context))
            {
                return;
            }

            // On exception AttemptMethod restores the status and rethrows to this caller, so a
            // later Init can try again.
            AttemptMethod("Bundling Initialization", BundlingStatus.BeingCreated, BundlingStatus.Created, () =>
            {
                Execute();
            });

            return;
        }

        /// <summary>
        /// Full bundle build. The path provider and optimization flag are set first, then control
        /// types are loaded and passed to the control modules. Less is made ready, the fixed
        /// bundles are added, and control bundles come last because CreateControlBundles also
        /// writes the static files for everything queued before it. Finally, the file watcher is
        /// started.
        /// </summary>
        internal static void Execute()
        {
            Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(Execute), "Starting");
            // Must precede the Add* calls so that bundle files resolve through the configured
            // provider.
            BundleTable.VirtualPathProvider = GetVirtualPathProvider();
            BundleTable.EnableOptimizations = UseBundledFiles;
            ControlTypeExplorer controlExplorer;

            // The client is disposed as soon as the control types are read; only the returned
            // explorer is used after this block.
            using (var client = GetFormsManager())
            {
                controlExplorer = client.GetControlTypes();
            }

            // Both modules receive the same explorer that CreateControlBundles uses below, so they
            // see the same set of control types.
            ControlsAjaxModule.Initialize(controlExplorer);
            ControlResourceHandler.Instance.Initialize(controlExplorer);

            BundlingHelper.ClearSDKEnsuredControlTypes();

            // Runs before AddThemeSpecificCssBundles and the other CSS bundles are created.
            EnsureLessCompilation();

            // Create Bundles

            AddCommonScriptBundles();
            // The design-time bundles are skipped inside these methods when
            // ConnectionClass.IsRuntime is true.
            AddDesignTimeScriptBundles();
            AddStyleProfileDesignerScriptBundles();
            AddRuntimeScriptBundles();
            AddRuntimeCssBundles();
            AddRuntimeFilterScriptBundles();
            AddThemeSpecificCssBundles();
            // Must stay last among the bundle steps: when UseBundledFiles is on it generates
            // static files from StaticBundlesToGenerate and then clears that queue, so bundles
            // added after it would not be generated.
            CreateControlBundles(controlExplorer);

            // All other files in site (js, css)
            StartFileWatcher();

            Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(Execute), "Completed");

            return;
        }

        /// <summary>
        /// Reads the watcher settings and, when enabled, starts FileWatcher with a bundling
        /// strategy limited to the configured extensions and folders. The settings are parsed
        /// before the enabled flag is checked, and the method returns early when watching is off.
        /// </summary>
        internal static void StartFileWatcher()
        {
            var runFileWatcher =
                    XmlConvert.ToBoolean(
                        (ConfigurationManager.AppSettings["Forms.BundlingFileWatcher.Enabled"] ?? "false")
                        .ToLowerInvariant());

            // Normalizes the generation folder to a backslash path without a trailing slash. For
            // example "Content/Gen/" becomes "Content\Gen", later excluded as "\Content\Gen".
            var staticFileGenerationPath =
                (ConfigurationManager.AppSettings["StaticFileGenerationPath"] ?? "Content")
                .TrimEnd('/').Replace("/", @"\");

            // The extension list defaults to ".css;.js". A trailing semicolon is removed first, so
            // ".css;.js;" still gives the two entries ".css" and ".js".
            var fileExtensionsToWatchRaw =
                (ConfigurationManager.AppSettings["Forms.BundlingFileWatcher.IncludedExtensions"]
                 ?? ".css;.js")
                .Trim()
                .TrimEnd(';')
                .Split(';')
                .ToList();

            // Included folders come from a semicolon list; an empty or missing setting falls back
            // to "~/" below, so the whole site is watched.
            var directoriesToWatchRaw = (
                    ConfigurationManager.AppSettings["Forms.BundlingFileWatcher.IncludedFolders"] ??
                    ""
                ).Trim()
                .TrimEnd(';');
            if (string.IsNullOrEmpty(directoriesToWatchRaw))
            {
                directoriesToWatchRaw = "~/";
            }

            var directoriesToWatch = directoriesToWatchRaw.Split(';').ToList();


            var excludedDirectoriesRaw =
                (
                    ConfigurationManager.AppSettings["Forms.BundlingFileWatcher.ExcludedFolders"] ?? ""
                )
                .Trim()
                .TrimEnd(';');

            var excludedDirectories = new List<string>();
            if (!string.IsNullOrEmpty(excludedDirectoriesRaw))
            {
                excludedDirectories =
                    excludedDirectoriesRaw.Split(';')
                        .ToList();
            }
            // These three exclusions are always added, whatever the setting says, so resource
            // folders and the static output folder are not watched.
            excludedDirectories.Add(@"\App_LocalResources");
            excludedDirectories.Add(@"\App_GlobalResources");
            excludedDirectories.Add(@"\" + staticFileGenerationPath);

            // With the watcher disabled, only a log line is written; no handler is created and
            // FileWatcher is not started.
            if (!runFileWatcher)
            {
                Logging.Instance.LogMessage("BundlingFileGenerator: FileWatcher not configured for use, ignoring");
                return;
            }

            Logging.Instance.LogMessage("BundlingFileGenerator: Associating with filewatcher instance");

            var fileWatcher = FileWatcher.Instance;
            // FolderEventsEnabled and AccumulationDelay are read from static members of
            // FileWatcher.
            var bundlingStrat =
                new BundlingStrategy()
                {
                    FolderEventsEnabled = FileWatcher.FolderEventsEnabled,
                    IncludeDirectories = directoriesToWatch,
                    ExcludeDirectories = excludedDirectories,
                    IncludeExtensions = fileExtensionsToWatchRaw
                };

            // The handler is attached with StartListening before FileWatcher.Start, so events
            // raised once watching begins have a listener.
            var fileWatcherHandler = new FileWatcherHandler<bool>(
                fileWatcher,
                bundlingStrat,
                FileWatcher.AccumulationDelay);

            fileWatcherHandler.StartListening();
            FileWatcher.Start();
            Logging.Instance.LogMessage("BundlingFileGenerator: File watching started");
        }

        /// <summary>
        /// Clears the built bundles and control bundle maps so that Init can build again. Because
        /// its completed status is NotInitialized, calling Reset before any Init returns at once
        /// and does nothing.
        /// </summary>
        internal static void Reset()
        {
            AttemptMethod(
                "Bundling Reset",
                BundlingStatus.BeingReset,
                BundlingStatus.NotInitialized,
                () =>
                {
                    Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(Reset), "Resetting starting...");
                    // Empties the whole bundle table, including bundles added by other code,
                    // before the tracking collections are replaced.
                    BundleTable.Bundles.Clear();
                    EmbeddedBundledAssemblies = new Collection<string>();
                    EmbeddedBundledClassNames = new Collection<string>();
                    _designThemeBundles = new Dictionary<string, HashSet<string>>();

                    ControlUtils.Instance.ControlCssBundles = new Dictionary<string, string>();
                    ControlUtils.Instance.ControlJsBundles = new Dictionary<string, string>();
                    ControlResourceHandler.Instance.Reset();
                    ControlsAjaxModule.IsInitialized = false;
                    // Zero re-enables the theme bundle build in AddThemeSpecificCssBundles.
                    _dynamicBundlesCreated = 0;
                    // Setting the field to null discards any queued bundles; the property builds a
                    // fresh dictionary on next use.
                    _staticBundlesToGenerate = null;
                    Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(Reset), "Resetting completed.");
                });

            return;
        }

        /// <summary>
        /// Adds each .js value of codePaths as an embedded resource into the bundle named prefix
        /// plus assembly name. For example, prefix "DT." and assembly "My.Controls" give key
        /// "DT.My.Controls" and path "~/Bundles/Js/DT.My.Controls". Files already recorded for that
        /// assembly in assemblyJavascriptFiles are skipped, so several controls from one assembly
        /// add each script once.
        /// </summary>
        private static void AddEmbeddedJsToBundle(Dictionary<string, string> codePaths,
            string bundleFilePrefix,
            string assemblyFullName,
            string assemblyClass,
            Dictionary<string, JsBundle> javascriptBundles,
            Dictionary<string, HashSet<string>> assemblyJavascriptFiles,
            JsBundleItemTransform itemTransform)
        {
            // A null or empty dictionary adds nothing; only the dictionary values are used, never
            // its keys.
            if (codePaths != null && codePaths.Count > 0)
            {
                foreach (var itemCode in codePaths.Values)
                {
                    if (itemCode.EndsWith(".js", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The tracker is keyed by assembly name alone, so callers pass separate
                        // design and runtime trackers to keep "DT." and "RT." files apart.
                        if (!assemblyJavascriptFiles.ContainsKey(assemblyFullName))
                        {
                            assemblyJavascriptFiles[assemblyFullName] = new HashSet<string>();
                        }

                        // The bundle is created only when the first .js file appears, so
                        // assemblies with no scripts produce no empty bundle.
                        if (!javascriptBundles.ContainsKey(bundleFilePrefix + assemblyFullName))
                        {
                            javascriptBundles[bundleFilePrefix + assemblyFullName] =
                                new JsBundle($"~/Bundles/Js/{bundleFilePrefix}{assemblyFullName}", _minimisationCodeSettings);
                        }

                        // The HashSet check makes repeated calls idempotent: each embedded file
                        // enters its bundle at most once.
                        if (!assemblyJavascriptFiles[assemblyFullName].Contains(itemCode))
                        {
                            javascriptBundles[bundleFilePrefix + assemblyFullName].IncludeEmbedded(
                                assemblyFullName,
                                assemblyClass,
                                itemCode,
                                itemTransform);

                            assemblyJavascriptFiles[assemblyFullName].Add(itemCode);
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Adds the .js items of a BundleInfo into the bundle named bundleName, reading each item's
        /// assembly and class from item.Type. The tracker key joins assembly and bundle, for
        /// example "My.Controls-DT.Grid", so one file can go into several bundles but only once
        /// into each.
        /// </summary>
        private static void AddEmbeddedJsToBundle(BundleInfo bundleInfo, string bundleName,
            Dictionary<string, JsBundle> javascriptBundles,
            Dictionary<string, HashSet<string>> assemblyJavascriptFiles,
            JsBundleItemTransform itemTransform)
        {
            foreach (var item in bundleInfo.BundleItems())
            {
                var itemCode = item.File;
                // ReSharper disable once PossibleNullReferenceException
                var assemblyFullName = item.Type.Assembly.GetName().Name;
                // The assembly's short name and the type's full name identify the embedded
                // resource for IncludeEmbedded.
                var assemblyClass = item.Type.FullName;
                var assemblyFullNameLookup = $"{assemblyFullName}-{bundleName}";

                if (itemCode.EndsWith(".js", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!assemblyJavascriptFiles.ContainsKey(assemblyFullNameLookup))
                    {
                        assemblyJavascriptFiles[assemblyFullNameLookup] = new HashSet<string>();
                    }

                    if (!javascriptBundles.ContainsKey(bundleName))
                    {
                        javascriptBundles[bundleName] = new JsBundle($"~/Bundles/Js/{bundleName}", _minimisationCodeSettings);
                    }

                    if (!assemblyJavascriptFiles[assemblyFullNameLookup].Contains(itemCode))
                    {
                        javascriptBundles[bundleName].IncludeEmbedded(assemblyFullName,
                            assemblyClass,
                            itemCode,
                            itemTransform);

                        assemblyJavascriptFiles[assemblyFullNameLookup].Add(itemCode);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Returns whether the named manifest resource exists in the assembly loaded by name; the
        /// stream is opened only for that test and is disposed at once. Assembly.Load throws if the
        /// assembly cannot be found.
        /// </summary>
        private static bool ValidateEmbeddedCssContent(string cssFile, string bundleName, string assemblyFullName, string assemblyClass)
        {
            var assembly = Assembly.Load(assemblyFullName);
            using (Stream stream = assembly.GetManifestResourceStream(cssFile))
            {
                if (stream == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns whether the virtual CSS path exists on disk after mapping through
        /// DirectoryHelper.
        /// </summary>
        internal static bool ValidateCssContent(string cssFile, string bundleName)
        {
            if (!File.Exists(DirectoryHelper.MapVirtualPath(cssFile)))
            {
                return false;
            }
            return true;
        }

        internal static string ProcessImportsAndImageUrls(string fileContent, string cssFile, string bundleName, string applicationPath = null, string uriAuthority = null)
        {
            // Without an explicit application path the current request supplies it, so calls that
            // omit both optional arguments need an HttpContext.
            applicationPath = applicationPath ?? HttpContext.Current.Request.ApplicationPath;
            // A root application "/" becomes empty so the joined paths do not start with "//".
            if (applicationPath == "/")
            {
                applicationPath = string.Empty;
            }
            // The literal "~/Bundles/Css/" loses its tilde here, and bundleName and cssFile lose
            // theirs, before the application path is prefixed.
            var svCssFile = applicationPath + "~/Bundles/Css/".Replace("~", "") + bundleName.Replace("~", "");
            var cssFileUrlPath = applicationPath + cssFile.Replace("~", "");
            // The scheme and host come from uriAuthority or the current request URL, making the
            // absolute Uri required on the next line.
            svCssFile = (uriAuthority ?? HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority)) + svCssFile;
            var svCssPath = new Uri(svCssFile, UriKind.Absolute);

            // Starts at 200 and is passed by reference, so DoCssImports can change it while it
            // processes nested imports.
            int maxImportNestLevel = 200;
            fileContent = CombinedResourceHandler.DoCssImports(svCssPath, cssFileUrlPath, fileContent, ref maxImportNestLevel);

            // Runs after imports are inlined, so url() references inside imported content are
            // fixed as well.
            fileContent = CombinedResourceHandler.FixCssUrls(svCssPath, cssFileUrlPath, fileContent);

            return fileContent;
        }

        /// <summary>
        /// Adds .css items of a BundleInfo into bundleName. Items with a Type are embedded
        /// resources, checked with ValidateEmbeddedCssContent and tracked per
        /// "{assembly}-{bundle}". Items without a Type are site files, checked on disk and included
        /// by path with no duplicate tracking. The bundle is created only when the first valid file
        /// is found.
        /// </summary>
        private static void AddEmbeddedCssToBundle(BundleInfo bundleInfo, string bundleName,
            Dictionary<string, CssBundle> cssBundles,
            Dictionary<string, HashSet<string>> assemblyCssFiles,
            CssBundleItemTransform cssItemTransform)
        {
            foreach (var item in bundleInfo.BundleItems())
            {
                var itemCode = item.File;
                if (itemCode.EndsWith(".css", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (item.Type != null)
                    {
                        var assemblyFullName = item.Type.Assembly.GetName().Name;
                        var assemblyClass = item.Type.FullName;
                        var assemblyFullNameLookup = $"{assemblyFullName}-{bundleName}";
                        if (!assemblyCssFiles.ContainsKey(assemblyFullNameLookup))
                        {
                            assemblyCssFiles[assemblyFullNameLookup] = new HashSet<string>();
                        }

                        // The HashSet test runs first, so files that were already added skip the
                        // assembly load in ValidateEmbeddedCssContent.
                        if (!assemblyCssFiles[assemblyFullNameLookup].Contains(itemCode) && ValidateEmbeddedCssContent(itemCode, bundleName, assemblyFullName, assemblyClass))
                        {
                            if (!cssBundles.ContainsKey(bundleName))
                            {
                                cssBundles[bundleName] = new CssBundle($"~/Bundles/Css/{bundleName}", _minimisationCssSettings);
                            }
                            cssBundles[bundleName].IncludeEmbedded(assemblyFullName, assemblyClass, itemCode, cssItemTransform);
                            assemblyCssFiles[assemblyFullNameLookup].Add(itemCode);
                        }
                    }
                    else if (ValidateCssContent(itemCode, bundleName))
                    {
                        // Disk-file branch: a CSS path whose file does not exist is silently left
                        // out of the bundle.
                        if (!cssBundles.ContainsKey(bundleName))
                        {
                            cssBundles[bundleName] = new CssBundle($"~/Bundles/Css/{bundleName}", _minimisationCssSettings);
                        }
                        cssBundles[bundleName].Include(itemCode, cssItemTransform);
                    }
                }
            }
        }

        /// <summary>
        /// CSS counterpart of the dictionary overload of AddEmbeddedJsToBundle: .css values are
        /// embedded into "~/Bundles/Css/{prefix}{assembly}", tracked per assembly name, and added
        /// only when the manifest resource exists.
        /// </summary>
        private static void AddEmbeddedCssToBundle(Dictionary<string, string> codePaths,
            string bundleFilePrefix,
            string assemblyFullName,
            string assemblyClass,
            Dictionary<string, CssBundle> cssBundles,
            Dictionary<string, HashSet<string>> assemblyCssFiles,
            CssBundleItemTransform cssItemTransform)
        {
            if (codePaths != null && codePaths.Count > 0)
            {
                foreach (var itemCode in codePaths.Values)
                {
                    if (itemCode.EndsWith(".css", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!assemblyCssFiles.ContainsKey(assemblyFullName))
                        {
                            assemblyCssFiles[assemblyFullName] = new HashSet<string>();
                        }

                        // A missing resource is skipped without logging, and it stays untracked,
                        // so a later control from the same assembly checks it again.
                        if (!assemblyCssFiles[assemblyFullName].Contains(itemCode) && ValidateEmbeddedCssContent(itemCode, bundleFilePrefix + assemblyFullName, assemblyFullName, assemblyClass))
                        {
                            if (!cssBundles.ContainsKey(bundleFilePrefix + assemblyFullName))
                            {
                                cssBundles[bundleFilePrefix + assemblyFullName] =
                                    new CssBundle($"~/Bundles/Css/{bundleFilePrefix}{assemblyFullName}", _minimisationCssSettings);
                            }

                            cssBundles[bundleFilePrefix + assemblyFullName].IncludeEmbedded(assemblyFullName, assemblyClass, itemCode, cssItemTransform);
                            assemblyCssFiles[assemblyFullName].Add(itemCode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses CdnPathPrefixes into a prefix map. A missing or empty setting gives an empty map.
        /// A value without any comma is one catch-all entry, for example "X" becomes {"*": "X"}.
        /// Otherwise the value is split on ';' and each "key,value" pair is trimmed, so "js, X;
        /// css, Y" becomes {"js": "X", "css": "Y"}.
        /// </summary>
        private static Dictionary<string, string> GetCDNPaths()
        {
            var result = new Dictionary<string, string>();

            var keyValue = ConfigurationManager.AppSettings[@"CdnPathPrefixes"];

            if (string.IsNullOrEmpty(keyValue))
            {
                return result;
            }

            if (keyValue.IndexOf(",") < 0)
            {
                result.Add("*", keyValue);
            }
            else
            {
                foreach (var prefixPath in keyValue.Split(';'))
                {
                    var prefixPathArray = prefixPath.Split(',');
                    // Entries that do not split into exactly two parts are skipped; a repeated key
                    // makes Dictionary.Add throw.
                    if (prefixPathArray.Length == 2)
                        result.Add(prefixPathArray[0].Trim(), prefixPathArray[1].Trim());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when the last path segment of the request contains any configured ignore
        /// name, compared in upper case. A null context, an empty path or an empty segment never
        /// matches.
        /// </summary>
        internal static bool ShouldIgnoreRequestOnInit(HttpContext context)
        {
            string requestedFilePath = null;

            if (context != null)
            {
                requestedFilePath = context.Request.FilePath;

                if (!String.IsNullOrEmpty(requestedFilePath))
                {
                    // Keeps only the text after the last '/', unless the slash is the final
                    // character. For example "/Runtime/Startup_Runtime.html" becomes
                    // "Startup_Runtime.html", while "/Designer/" is kept whole.
                    var lastSlashLocation = requestedFilePath.LastIndexOf('/');

                    if (lastSlashLocation >= 0 && lastSlashLocation < requestedFilePath.Length - 1)
                    {
                        requestedFilePath = requestedFilePath.Substring(requestedFilePath.LastIndexOf('/') + 1);
                    }
                }
            }

            if (!String.IsNullOrEmpty(requestedFilePath))
            {
                requestedFilePath = requestedFilePath.ToUpperInvariant();
                // Built once and cached. The setting may use ',' or ';' as separators, and empty
                // entries are dropped.
                if (IgnoredPathsOnInit == null)
                {
                    var ignoredPaths = (ConfigurationManager.AppSettings["BundlingInitializationIgnoreRequests"] ?? "Startup_Designer.html;Startup_Runtime.html;CacheControl.ashx;webresource.axd")
                    .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < ignoredPaths.Length; ++i)
                    {
                        ignoredPaths[i] = ignoredPaths[i].ToUpperInvariant();
                    }
                    IgnoredPathsOnInit = ignoredPaths;
                }

                foreach (var item in IgnoredPathsOnInit)
                {
                    // A substring match, so an entry also matches longer names that contain it.
                    // For example "STARTUP_RUNTIME.HTML" matches the upper-cased request
                    // "STARTUP_RUNTIME.HTML" and also "X_STARTUP_RUNTIME.HTML".
                    if (requestedFilePath.Contains(item))
                    {
                        Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, "BundlingUtility", "ShouldIgnoreRequestOnInit", "Ignoring request: '{0}' as bundle creation in progress or request should be ignored", context?.Request?.Url);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Bundling init needs atleast one visit to every page, before the modules can have
        /// less compilation setup for dynamic less files (like themes). This method forces Less
        /// initialization even if the page is not visited first.
        /// </summary>
        private static void EnsureLessCompilation()
        {
            // Passes the backing field, which Configure has already set in the static constructor,
            // and initializes only if LessFileGenerator is not yet initialized.
            if (!LessFileGenerator.Initialized)
            {
                LessFileGenerator.Initialize(_configurationManager);
            }
        }

        /// <summary>
        /// Adds the shared jQuery bundles "Common" and "CommonLegacy" for this assembly. When
        /// CheckCreatePhysicalBundle returns false for a name, that bundle is neither added to the
        /// table nor queued for static generation.
        /// </summary>
        private static void AddCommonScriptBundles()
        {
            if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle("Common", Assembly.GetExecutingAssembly()))
            {
                var commonBundle = new JsBundle("~/Bundles/Js/Common", _minimisationCodeSettings);

                commonBundle.Include("~/Scripts/jquery.js");
                commonBundle.Include("~/Scripts/jquery-migrate.js");
                commonBundle.Include("~/Scripts/jquery.ui.all.js");
                commonBundle.Include("~/Script/js.cookie.js");
                commonBundle.Include("~/Script/SourceCode.Forms.XSRFHelper.js");

                BundleTable.Bundles.Add(commonBundle);
                // Queues the bundle's path with this assembly's version data, so
                // CreateControlBundles can write it as a static file when UseBundledFiles is on.
                StaticBundlesToGenerate[commonBundle.Path] = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
            }

            // A second bundle that carries the jquery-1.x script instead of jquery.js and leaves
            // out the cookie and XSRF helper scripts of "Common".
            if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle("CommonLegacy", Assembly.GetExecutingAssembly()))
            {
                var commonBundle = new JsBundle("~/Bundles/Js/CommonLegacy", _minimisationCodeSettings);

                commonBundle.Include("~/Script/jquery-1.x.js");
                commonBundle.Include("~/Scripts/jquery-migrate.js");
                commonBundle.Include("~/Scripts/jquery.ui.all.js");

                BundleTable.Bundles.Add(commonBundle);
                StaticBundlesToGenerate[commonBundle.Path] = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Builds the large "DT" designer script bundle only outside runtime mode and only when
        /// CheckCreatePhysicalBundle allows it. All files share one JsBundleItemTransform instance.
        /// </summary>
        private static void AddDesignTimeScriptBundles()
        {
            if (!ConnectionClass.IsRuntime)
            {
                if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle("DT", Assembly.GetExecutingAssembly()))
                {
                    var designBundle = new JsBundle("~/Bundles/Js/DT", _minimisationCodeSettings);
                    var transform = new JsBundleItemTransform();
                    designBundle.Include("~/Script/SourceCode.Forms.Settings.ErrorHandling.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.AutoGenerator.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.history.js", transform);
                    designBundle.Include("~/Script/jquery.color.min.js", transform);
                    designBundle.Include("~/Script/Services/services.analyzer.resources.js", transform);
                    designBundle.Include("~/Script/Services/services.xmlhelper.smartobject.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ExceptionHandler.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.SessionManagement.js", transform);
                    designBundle.Include("~/Script/jquery.forms.interface.forms.js", transform);
                    designBundle.Include("~/AppStudio/Script/sourcecode.Forms.interfaces.appstudio.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.Forms.designers.form.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.StyleHelper.js", transform);
                    designBundle.Include("~/SmartObjects/Script/sourcecode.Forms.designers.smartobject.js", transform);
                    designBundle.Include("~/SmartObjects/Script/sourcecode.Forms.designers.smartobject.properties.js", transform);
                    designBundle.Include("~/SmartObjects/Script/sourcecode.Forms.designers.smartobject.associations.js", transform);
                    designBundle.Include("~/SmartObjects/Script/sourcecode.Forms.designers.smartobject.methods.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.ajax.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.steps.details.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.steps.layout.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.steps.parameters.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.steps.rules.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.steps.summary.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.styles.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.deparam.js", transform);
                    designBundle.Include("~/Script/native.Forms.library.js", transform);
                    designBundle.Include("~/Script/native.Forms.string.js", transform);
                    designBundle.Include("~/Script/native.Forms.number.js", transform);
                    designBundle.Include("~/Script/native.Forms.hash.js", transform);
                    designBundle.Include("~/Script/native.Forms.xml.js", transform);
                    designBundle.Include("~/Script/native.Forms.window.js", transform);
                    designBundle.Include("~/Script/native.Forms.array.js", transform);
                    designBundle.Include("~/Script/native.Forms.date.js", transform);
                    designBundle.Include("~/Script/native.forms.objectUtils.js", transform);
                    designBundle.Include("~/Script/big.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ControlWriter.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.Menu.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.CanvasWidgetHelper.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.CanvasToolbar.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ControlALMBadgeManager.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.TableHelper.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.TableColumnResizer.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.MoveWidget.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ImagePositionWidget.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.SelectionLoop.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ImagePicker.js", transform);
                    designBundle.Include("~/Script/jquery.forms.widget.button.js", transform);
                    designBundle.Include("~/Script/jquery.forms.widget.popupwindow.js", transform);
                    designBundle.Include("~/Script/jquery.forms.widget.categorybrowserpopup.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.Modalizer.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.array.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.caret.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.json.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.metadata.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.overlay.js", transform);
                    designBundle.Include("~/Script/jquery.forms.utilities.history.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.deparam.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.events.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.compare.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.dimensions.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.scroll.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.textnodes.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.pseudo.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.common.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.fileinput.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.sort.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.visible.js", transform);
                    designBundle.Include("~/Script/jquery.Forms.utilities.classTransitions.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.form.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.view.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.areaItem.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.avatar.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.badge.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.formfield.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.textbox.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.dropdown.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.lookupbox.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.checkradio.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.pane.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.panel.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.navpanel.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.grid.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.toolbar.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.tree.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.checkmenu.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.radiomenu.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.filtercheckmenu.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.wizard.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.radiobox.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.categorylookup.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.categorytree.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.twisty.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.spinner.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.filetab.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.searchbox.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.quickaccesstoolbar.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.Calendar.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ServerTabControl.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.CultureHelper.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.DateTime.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.Utilities.Performance.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.Utilities.Data.js", transform);
                    designBundle.Include("~/Script/rangy-core.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.tokenbox.js", transform);
                    designBundle.Include("~/Script/CajaHtmlSanitizer.min.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.TypeHelpers.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Mappings.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.RuleMappingTargetItems.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartForm.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartObject.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartObjectMethod.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartObjectAssociation.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartObjectAssociationProperty.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartObjectProperty.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.View.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Control.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Collection.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Event.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Action.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Handler.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Parameter.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Property.js", transform);
                    designBundle.Include("~/Script/Types/SourceCode.Forms.Types.Result.js", transform);
                    designBundle.Include("~/Rules/Script/RuleGrid.js", transform);
                    designBundle.Include("~/Rules/Script/RuleList.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.forms.wizardcontainer.js", transform);
                    designBundle.Include("~/Script/jquery.forms.widget.expressionbuilder.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.HelpHelper.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.MenuHelper.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.controls.canvas.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.controls.panel.js", transform);
                    designBundle.Include("~/Forms/Script/sourcecode.forms.designers.form.controls.tab.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.DropTextBox.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.customdropdown.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.dynamicstyledropdown.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ServerTabControl.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.StyleBuilder.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.ConditionalFormatting.js", transform);
                    designBundle.Include("~/Script/Sourcecode.Forms.DesignRenderHelper.js", transform);
                    designBundle.Include("~/Rules/Script/Plugins.js", transform);
                    designBundle.Include("~/Rules/Script/ConditionWidget.js", transform);
                    designBundle.Include("~/Rules/Script/ConfigurationWidget.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.wizard.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.actions.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.ajaxcall.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.handlers.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.conditions.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.events.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.Forms.designers.rule.templates.js", transform);
                    designBundle.Include("~/Rules/Script/ContextMenuWidget.js", transform);
                    designBundle.Include("~/Rules/Script/CustomValueWidget.js", transform);
                    designBundle.Include("~/Rules/Script/PopupSelectorWidget.js", transform);
                    designBundle.Include("~/Rules/Script/TreeSelectorWidget.js", transform);
                    designBundle.Include("~/Rules/Script/ValidationWidget.js", transform);
                    designBundle.Include("~/Rules/Script/CategorySelectorWidget.js", transform);
                    designBundle.Include("~/Rules/Script/BasicMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.forms.designers.rule.targetmappingwidget.js", transform);
                    designBundle.Include("~/Rules/Script/sourcecode.forms.designers.rule.mappingwidgetbase.js", transform);
                    designBundle.Include("~/Rules/Script/ActivityMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/TwoSectionsMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/OpenWorkItemMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/MailMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/MessageMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/ReadOnlyWidget.js", transform);
                    designBundle.Include("~/Rules/Script/ControlPropertiesMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/FilterWidget.js", transform);
                    designBundle.Include("~/Rules/Script/OrderWidget.js", transform);
                    designBundle.Include("~/Rules/Script/BrowserNavigateMappingWidget.js", transform);
                    designBundle.Include("~/Rules/Script/FormNavigateMappingWidget.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.GenericMapping.js", transform);
                    designBundle.Include("~/Script/jquery.forms.controls.expander.js", transform);
                    designBundle.Include("~/Views/Script/ViewSettingsFilterWidget.js", transform);
                    designBundle.Include("~/Views/Script/ViewSettingsOrderWidget.js", transform);
                    designBundle.Include("~/Script/sourcecode.forms.designers.js", transform);
                    designBundle.Include("~/Script/StackTrace.js", transform);
                    designBundle.Include("~/Script/ObjectModels/NamespaceUtility.js", transform);
                    designBundle.Include("~/Script/ObjectModels/EventTarget.js", transform);
                    designBundle.Include("~/Script/ObjectModels/ObservableCollection.js", transform);
                    designBundle.Include("~/Script/ObjectModels/Property.js", transform);
                    designBundle.Include("~/Script/ObjectModels/PropertyCollection.js", transform);
                    designBundle.Include("~/Script/ObjectModels/Control.js", transform);
                    designBundle.Include("~/Script/ObjectModels/ControlCollection.js", transform);
                    designBundle.Include("~/Script/ObjectModels/ControlManager.js", transform);
                    designBundle.Include("~/Script/ObjectModels/DesignerFileManager.js", transform);
                    designBundle.Include("~/Script/ObjectModels/DesignerFile.js", transform);
                    designBundle.Include("~/Script/ObjectModels/FormFile.js", transform);
                    designBundle.Include("~/Script/ObjectModels/StyleProfileFile.js", transform);
                    designBundle.Include("~/Script/ObjectModels/StyleProfileFileCollection.js", transform);
                    designBundle.Include("~/Script/ObjectModels/StyleProfileManager.js", transform);
                    designBundle.Include("~/Script/ObjectModels/StyleProfileVariable.js", transform);
                    designBundle.Include("~/Script/ObjectModels/StyleProfileVariableCollection.js", transform);
                    designBundle.Include("~/Script/ObjectModels/StyleProfileTemplate.js", transform);
                    designBundle.Include("~/Script/UIUtilities/IconManager.js", transform);
                    designBundle.Include("~/Script/UIUtilities/Throttle.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.Forms.designers.view.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.viewdesigner.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.ajaxcall.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.designertable.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.dragdrop.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.conditions.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.propertygrid.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.checkout.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.parameters.js", transform);
                    designBundle.Include("~/Views/Script/AutoGenerateViewPopup.js", transform);
                    designBundle.Include("~/Views/Script/ViewSettingsPopup.js", transform);
                    designBundle.Include("~/Script/jpicker-1.1.2.js", transform);
                    designBundle.Include("~/Script/jquery.forms.utilities.embed.js", transform);
                    designBundle.Include("~/Views/Script/sourcecode.forms.designers.view.styles.js", transform);
                    designBundle.Include("~/SmartObjects/Script/sourcecode.forms.designers.smartobject.trees.js", transform);
                    designBundle.Include("~/Rules/Script/SettingsMappingWidget.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.DependencyHelper.js", transform);
                    designBundle.Include("~/Workflows/Script/sourcecode.forms.designers.workflow.js", transform);
                    designBundle.Include("~/Script/SourceCode.Forms.TransitionHelper.js", transform);

                    BundleTable.Bundles.Add(designBundle);
                    StaticBundlesToGenerate[designBundle.Path] = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
                }
            }
        }

        /// <summary>
        /// Builds the "DTStyleProfileDesigner" script bundle, also only outside runtime mode, from
        /// the category model and the style profile designer scripts.
        /// </summary>
        private static void AddStyleProfileDesignerScriptBundles()
        {
            if (!ConnectionClass.IsRuntime)
            {
                if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle("DTStyleProfileDesigner", Assembly.GetExecutingAssembly()))
                {
                    var designBundle = new JsBundle("~/Bundles/Js/DTStyleProfileDesigner", _minimisationCodeSettings);
                    var transform = new JsBundleItemTransform();
                    designBundle.Include("~/Script/ObjectModels/Category.js", transform);
                    designBundle.Include("~/StyleProfiles/Script/sourcecode.forms.designers.styleprofile.js", transform);
                    designBundle.Include("~/StyleProfiles/Script/sourcecode.forms.designers.styleprofile.ajax.js", transform);
                    designBundle.Include("~/StyleProfiles/Script/k2-style-profile-designer.min.js", transform);

                    BundleTable.Bundles.Add(designBundle);
                    StaticBundlesToGenerate[designBundle.Path] = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
                }
            }
        }

        /// <summary>
        /// Builds "RTCSS" from the core theme stylesheet and the condition widget stylesheet of the
        /// configured Style. The trailing true is passed to CheckCreatePhysicalBundle for every CSS
        /// bundle in this class, while the script bundles leave it out.
        /// </summary>
        private static void AddRuntimeCssBundles()
        {
            if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle("RTCSS", Assembly.GetExecutingAssembly(), null, true))
            {
                var runtimeCssBundle = new CssBundle("~/Bundles/Css/RTCSS", _minimisationCssSettings);
                var transform = new CssBundleItemTransform();
                runtimeCssBundle.Include("~/Styles/Themes/Core.css", transform);
                // With the default Style this path becomes
                // "~/Rules/Styles/Platinum2/CSS/ConditionWidget.css".
                runtimeCssBundle.Include($"~/Rules/Styles/{Style}/CSS/ConditionWidget.css", transform);

                BundleTable.Bundles.Add(runtimeCssBundle);

                StaticBundlesToGenerate[runtimeCssBundle.Path] = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Builds the "RT" runtime script bundle, added in both design and runtime modes, and
        /// queues it for static generation.
        /// </summary>
        private static void AddRuntimeScriptBundles()
        {
            if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle("RT", Assembly.GetExecutingAssembly()))
            {
                var runtimeBundle = new JsBundle("~/Bundles/Js/RT", _minimisationCodeSettings);
                var transform = new JsBundleItemTransform();
                runtimeBundle.Include("~/Script/javascript-xpath.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.xml.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.string.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.number.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.hash.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.date.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.array.js", transform);
                runtimeBundle.Include("~/Script/big.js", transform);
                runtimeBundle.Include("~/Script/Types/SourceCode.Forms.Types.Mappings.js", transform);
                runtimeBundle.Include("~/Script/Types/SourceCode.Forms.Types.RuleMappingTargetItems.js", transform);
                runtimeBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartForm.js", transform);
                runtimeBundle.Include("~/Script/Types/SourceCode.Forms.Types.SmartObject.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.json.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.widget.button.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.widget.popupwindow.js", transform);
                runtimeBundle.Include("~/Script/jquery.forms.widget.categorybrowserpopup.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.ExceptionHandler.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.SessionManagement.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.library.js", transform);
                runtimeBundle.Include("~/Script/native.forms.objectUtils.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.modalizer.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.formfield.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.textbox.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.lookupbox.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.checkradio.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.dropdown.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.panel.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.pane.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.grid.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.toolbar.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.tree.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.spinner.js", transform);
                runtimeBundle.Include("~/Script/jquery.forms.controls.categorytree.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.overlay.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.metadata.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.array.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.events.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.dimensions.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.pseudo.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.caret.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.visible.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.tokenbox.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.menu.js", transform);
                runtimeBundle.Include("~/Script/rangy-core.js", transform);
                runtimeBundle.Include("~/Script/StackTrace.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.ServerTabControl.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.CultureHelper.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.DateTime.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.StyleHelper.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.MenuHelper.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.Utilities.Performance.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.Utilities.Data.js", transform);
                runtimeBundle.Include("~/Script/CajaHtmlSanitizer.min.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Init.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Helper.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Events.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Fields.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Information.js", transform);
                runtimeBundle.Include("~/RunTime/Script/AJAX.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Populate.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Filter.js", transform);
                runtimeBundle.Include("~/RunTime/Script/List.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Depend.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Calculations.js", transform);
                runtimeBundle.Include("~/RunTime/Script/StyleProfileDesigner.js", transform);
                runtimeBundle.Include("~/Script/jquery.forms.controls.form.js", transform);
                runtimeBundle.Include("~/Script/jquery.forms.controls.areaItem.js", transform);
                runtimeBundle.Include("~/RunTime/Script/MobileBridge.js", transform);
                runtimeBundle.Include("~/RunTime/Script/Drafts.js", transform);
                runtimeBundle.Include("~/Script/jquery.forms.utilities.embed.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.Login.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.Calendar.js", transform);
                runtimeBundle.Include("~/Script/native.Forms.window.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.utilities.compare.js", transform);

                BundleTable.Bundles.Add(runtimeBundle);

                StaticBundlesToGenerate[runtimeBundle.Path] = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Builds "RTFilter", the rule, filter and order widget scripts that
        /// AddRuntimeFilterJsFileNames later hands to pages.
        /// </summary>
        private static void AddRuntimeFilterScriptBundles()
        {
            if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle("RTFilter", Assembly.GetExecutingAssembly()))
            {
                var runtimeBundle = new JsBundle("~/Bundles/Js/RTFilter", _minimisationCodeSettings);
                var transform = new JsBundleItemTransform();
                runtimeBundle.Include("~/Rules/Script/Plugins.js", transform);
                runtimeBundle.Include("~/Rules/Script/ConditionWidget.js", transform);
                runtimeBundle.Include("~/Rules/Script/ConfigurationWidget.js", transform);
                runtimeBundle.Include("~/Rules/Script/FilterWidget.js", transform);
                runtimeBundle.Include("~/Rules/Script/OrderWidget.js", transform);
                runtimeBundle.Include("~/Rules/Script/RuntimeFilterOrderWidget.js", transform);
                runtimeBundle.Include("~/Script/SourceCode.Forms.DropTextBox.js", transform);
                runtimeBundle.Include("~/Script/jquery.Forms.controls.twisty.js", transform);

                BundleTable.Bundles.Add(runtimeBundle);
                StaticBundlesToGenerate[runtimeBundle.Path] = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Builds CSS bundles per theme, only while _dynamicBundlesCreated is zero. If
        /// CheckCreatePhysicalBundle allows it, the theme's stylesheets are split into bundles,
        /// registered and queued. Otherwise, URLs are collected for the numbered .bdl files that
        /// already exist. Either way the URLs are stored per theme in DesignThemeBundles and by
        /// bundle path in ControlUtils.ControlCssBundles.
        /// </summary>
        private static void AddThemeSpecificCssBundles()
        {
            Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(AddThemeSpecificCssBundles), "Start");

            if (_dynamicBundlesCreated == 0)
            {
                Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(AddThemeSpecificCssBundles), "Adding Theme Specific CssBundles");
                var themeDirectories = GetThemeDirectories();
                var designThemeBundles = new Dictionary<string, HashSet<string>>();
                // "default.alt.css" is ignored by the bundle table and is also passed below as an
                // override file name to CheckCreatePhysicalBundle.
                BundleTable.Bundles.IgnoreList.Ignore("default.alt.css");
                var overrideFileNames = new List<string> { "default.alt.css" };
                var transform = new CssBundleItemTransform();
                List<CssBundle> cssBundles = null;
                // Computed once and shared by every theme, because all theme bundles belong to
                // this assembly.
                var thisAssemblyVersions = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(Assembly.GetExecutingAssembly());
                foreach (var themeDirectory in themeDirectories)
                {
                    cssBundles = new List<CssBundle>();
                    // The theme name is the folder name under "~/Styles/Themes", but the
                    // stylesheets are read from "~/Styles/{theme}" below.
                    var theme = new DirectoryInfo(themeDirectory).Name;
                    // The check uses the first numbered name, "{theme}StyleBundle0", for the whole
                    // theme, together with the theme's mapped CSS folder.
                    if (BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(
                            theme + "StyleBundle0",
                            Assembly.GetExecutingAssembly(),
                            null,
                            true,
                            MapThemeDirectory(theme),
                            overrideFileNames))
                    {
                        // When "~/Styles/{theme}" does not exist, the theme gets no entry in
                        // DesignThemeBundles.
                        if (Directory.Exists(DirectoryHelper.MapVirtualPath("~/Styles/" + theme)))
                        {
                            // Collects every *.css file, with the true argument, into bundles
                            // under the "~/Bundles/Css/{theme}StyleBundle" prefix, filling the
                            // cssBundles list; the list is new for each theme, so bundles do not
                            // leak across themes.
                            CssBundle.IncludeDirectory("~/Bundles/Css/" + theme + "StyleBundle",
                                "~/Styles/" + theme,
                                "*.css",
                                true,
                                cssBundles,
                                _minimisationCssSettings,
                                transform);
                            var hashSetBundles = new HashSet<string>();
                            foreach (var item in cssBundles)
                            {
                                BundleTable.Bundles.Add(item);
                                // Each bundle's resolved URL goes both into the theme's set and
                                // into ControlCssBundles under the bundle path.
                                var linkRender = StylesUrl(item.Path);
                                hashSetBundles.Add(linkRender);
                                StaticBundlesToGenerate[item.Path] = thisAssemblyVersions;
                                ControlUtils.Instance.ControlCssBundles[item.Path] = linkRender;
                            }
                            designThemeBundles.Add(theme, hashSetBundles);
                        }
                    }
                    else
                    {
                        // Fallback path: probes "{theme}StyleBundle0.bdl", then 1, 2 and so on,
                        // stopping at the first missing index. For example, files 0 and 1 give two
                        // URLs and the loop ends at i = 2, so a gap hides any later files.
                        int i = 0;
                        var hashSetBundles = new HashSet<string>();
                        while (FileExists(BundlingFileGenerator.Instance.BaseGenerationPath + @"Css\" + theme + "StyleBundle" + i + ".bdl"))
                        {
                            var s = theme + "StyleBundle" + i;
                            // The URL is built by GetStaticBundlePath with a ".css?_gv=" suffix
                            // carrying the version hash of this assembly's version data.
                            s = BundlingFileGenerator.Instance.GetStaticBundlePath(s, ".css?_gv=" + StaticBundleFileVersionInfo.GetVersionHashCode(thisAssemblyVersions), true);
                            hashSetBundles.Add(s);
                            ControlUtils.Instance.ControlCssBundles["~/Bundles/Css/" + theme + "StyleBundle" + i] = s;
                            i++;
                        }
                        designThemeBundles.Add(theme, hashSetBundles);
                    }
                }
                // Assigned only after every theme is processed, so readers of DesignThemeBundles
                // never see a half-built dictionary.
                DesignThemeBundles = designThemeBundles;
                Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(AddThemeSpecificCssBundles), "Adding Theme Specific CssBundles - Completed");
            }

            Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(AddThemeSpecificCssBundles), "End");

            return;
        }

        /// <summary>
        /// Adds the plain "core" CSS bundle only when bundled files are off; with UseBundledFiles
        /// on, the core stylesheet is served through RTCSS instead.
        /// </summary>
        private static void AddCoreCssBundle()
        {
            if (!UseBundledFiles)
            {
                var coreBundle = new CssBundle("~/Bundles/Css/core", _minimisationCssSettings);
                var transform = new CssBundleItemTransform();
                coreBundle.Include("~/Styles/Themes/Core.css", transform);

                BundleTable.Bundles.Add(coreBundle);
            }

            return;
        }

        /// <summary>
        /// Adds the "conditionwidget" CSS bundle only when bundled files are off; its path names
        /// the Platinum style folder directly rather than the configured Style.
        /// </summary>
        private static void AddConditionWidgetCssBundle()
        {
            if (!UseBundledFiles)
            {
                var conditionwidgetBundle = new CssBundle("~/Bundles/Css/conditionwidget", _minimisationCssSettings);
                var transform = new CssBundleItemTransform();
                conditionwidgetBundle.Include("~/Rules/Styles/Platinum/CSS/ConditionWidget.css", transform);

                BundleTable.Bundles.Add(conditionwidgetBundle);
            }

            return;
        }

        /// <summary>
        /// Maps "~/Styles/{theme}/CSS" to a disk path through DirectoryHelper.
        /// </summary>
        private static string MapThemeDirectory(string theme)
        {
            var result = DirectoryHelper.MapVirtualPath("~/Styles/" + theme + "/CSS");
            return result;
        }

        /// <summary>
        /// Queues a bundle path with version data. A new key stores the given list itself; an
        /// existing key gains only the items not already present by Equals, so the stored list is
        /// changed in place. For example, [A] merged with [A, B] becomes [A, B].
        /// </summary>
        private static void UpdateStaticBundlesToGenerate(string key, List<StaticBundleFileVersionInfo> fileVersionInfoList)
        {
            if (!StaticBundlesToGenerate.ContainsKey(key))
            {
                StaticBundlesToGenerate[key] = fileVersionInfoList;
            }
            else
            {
                var internalFileVersionInfoList = StaticBundlesToGenerate[key];
                // A nested linear search, fine for the short per-bundle lists this receives.
                foreach (var newItem in fileVersionInfoList)
                {
                    var alreadyThere = false;
                    foreach (var line in internalFileVersionInfoList)
                    {
                        if (line.Equals(newItem))
                        {
                            alreadyThere = true;
                            break;
                        }
                    }

                    if (!alreadyThere)
                    {
                        internalFileVersionInfoList.Add(newItem);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Builds all per-control bundles. Each control type is resolved, and a BaseControl adds
        /// its bundle list to allBundles. Any other control contributes its design and runtime
        /// scripts and styles to "DT.{assembly}" and "RT.{assembly}" bundles. Property editor
        /// controls named in the XML are added as well. Then the BaseControl bundle lists are added
        /// by type, and every collected bundle is registered with its URL recorded.
        /// </summary>
        internal static void CreateControlBundles(IEnumerable<ControlTypeInfo> controlTypes, FileInfoCollection assemblyFilesInfo, ControlTypeExplorer controlExplorer)
        {
            // These two only add bundles when UseBundledFiles is off.
            AddCoreCssBundle();
            AddConditionWidgetCssBundle();

            // "DT." names design-time bundles and "RT." names runtime bundles; both prefixes are
            // used for script and CSS bundles alike.
            var bundleFilePrefixDesignCode = "DT.";
            var bundleFilePrefixRuntimeCode = "RT.";
            var allBundles = new BundleInfoCollection();
            // One script transform and one CSS transform are shared by every bundle built here,
            // including the runtime scripts.
            var designCodePathTransform = new JsBundleItemTransform();
            var cssTransform = new CssBundleItemTransform();
            var assemblyDesignJavascriptFiles = new Dictionary<string, HashSet<string>>();
            var assemblyRuntimeJavascriptFiles = new Dictionary<string, HashSet<string>>();
            var assemblyDesignCssFiles = new Dictionary<string, HashSet<string>>();
            var assemblyRuntimeCssFiles = new Dictionary<string, HashSet<string>>();
            var javascriptBundles = new Dictionary<string, JsBundle>();
            var cssBundles = new Dictionary<string, CssBundle>();
            // Assembly name to hash, compared case-insensitively, built from the explorer's file
            // list; a repeated name keeps the last hash. It is passed to every
            // CheckCreatePhysicalBundle and version lookup below.
            var assembliesHash = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in assemblyFilesInfo)
            {
                assembliesHash[item.Name] = item.Hash;
            }


            foreach (var ct in controlTypes)
            {
                // FullName is "Class, Assembly". For example "My.Controls.Text, My.Controls" gives
                // class "My.Controls.Text" and assembly "My.Controls". A name with no comma makes
                // the class Substring throw ArgumentOutOfRangeException.
                var commaIndex = ct.FullName.IndexOf(',');
                var sAssemblyName = ct.FullName.Substring(commaIndex + 1).Trim();
                var sClassName = ct.FullName.Substring(0, commaIndex).Trim();

                var controlInterface = ControlUtils.Instance.RetrieveControl(ct.FullName, controlExplorer);
                var baseControl = controlInterface as BaseControl;
                if (baseControl != null)
                {
                    // BaseControl types declare their own bundle lists; these are merged here and
                    // built after the loop instead of being built per control.
                    allBundles.MergeList(baseControl.GetBundleList());
                }
                else if (controlInterface != null)
                {
                    var controlAssembly = controlInterface.GetType().Assembly;

                    string assemblyFileBundleName = String.Empty;

                    // Design scripts are added only outside runtime mode and only when the control
                    // declares some.
                    if (!ConnectionClass.IsRuntime && controlInterface.DesignCodePaths.Count > 0)
                    {
                        assemblyFileBundleName = bundleFilePrefixDesignCode + sAssemblyName;
                        // If the bundle is already queued, an earlier control from the same
                        // assembly has passed the check, so this control's files join it without
                        // calling CheckCreatePhysicalBundle again.
                        if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Js/{assemblyFileBundleName}")
                            || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(assemblyFileBundleName, controlAssembly, assembliesHash))
                        {
                            AddEmbeddedJsToBundle(controlInterface.DesignCodePaths, bundleFilePrefixDesignCode, sAssemblyName, sClassName, javascriptBundles, assemblyDesignJavascriptFiles, designCodePathTransform);
                            UpdateStaticBundlesToGenerate(
                                $"~/Bundles/Js/{assemblyFileBundleName}",
                                BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(controlAssembly, assembliesHash));
                        }
                    }

                    // Runtime scripts are added in both modes and tracked separately from design
                    // scripts, so each prefix has its own duplicate check.
                    if (controlInterface.CodePaths.Count > 0)
                    {
                        assemblyFileBundleName = bundleFilePrefixRuntimeCode + sAssemblyName;
                        if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Js/{assemblyFileBundleName}")
                            || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(assemblyFileBundleName, controlAssembly, assembliesHash))
                        {
                            AddEmbeddedJsToBundle(controlInterface.CodePaths, bundleFilePrefixRuntimeCode, sAssemblyName, sClassName, javascriptBundles, assemblyRuntimeJavascriptFiles, designCodePathTransform);
                            UpdateStaticBundlesToGenerate(
                                $"~/Bundles/Js/{assemblyFileBundleName}",
                                BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(controlAssembly, assembliesHash));
                        }
                    }

                    // Design CSS, outside runtime mode only, goes to "DT.{assembly}" under the Css
                    // path, which does not clash with the script bundle of the same name under the
                    // Js path.
                    if (!ConnectionClass.IsRuntime && controlInterface.DesignFormattingPaths.Count > 0)
                    {
                        assemblyFileBundleName = bundleFilePrefixDesignCode + sAssemblyName;
                        if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Css/{assemblyFileBundleName}")
                            || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(
                                assemblyFileBundleName,
                                controlAssembly,
                                assembliesHash,
                                true))
                        {
                            AddEmbeddedCssToBundle(controlInterface.DesignFormattingPaths, bundleFilePrefixDesignCode, sAssemblyName, sClassName, cssBundles, assemblyDesignCssFiles, cssTransform);
                            UpdateStaticBundlesToGenerate(
                                $"~/Bundles/Css/{assemblyFileBundleName}",
                                BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(controlAssembly, assembliesHash));
                        }
                    }

                    if (controlInterface.FormattingPaths.Count > 0)
                    {
                        assemblyFileBundleName = bundleFilePrefixRuntimeCode + sAssemblyName;
                        if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Css/{assemblyFileBundleName}")
                            || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(
                                assemblyFileBundleName,
                                controlAssembly,
                                assembliesHash,
                                true))
                        {
                            AddEmbeddedCssToBundle(controlInterface.FormattingPaths, bundleFilePrefixRuntimeCode, sAssemblyName, sClassName, cssBundles, assemblyRuntimeCssFiles, cssTransform);
                            UpdateStaticBundlesToGenerate(
                                $"~/Bundles/Css/{assemblyFileBundleName}",
                                BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(controlAssembly, assembliesHash));
                        }
                    }
                }

                // If control is property configuration type get dependencies
                if (!ConnectionClass.IsRuntime && !String.IsNullOrEmpty(ct.Properties))
                {
                    // Property XML is parsed only outside runtime mode; malformed XML makes
                    // LoadXml throw and stops the whole build.
                    var properties = new XmlDocument();
                    properties.LoadXml(ct.Properties);

                    // Only Prop elements that are direct children of a root named Properties are
                    // read; those without a ServerControl attribute are skipped.
                    foreach (XmlElement prop in properties.SelectNodes("Properties/Prop"))
                    {
                        if (!String.IsNullOrEmpty(prop.GetAttribute("ServerControl")))
                        {
                            var controlName = prop.GetAttribute("ServerControl");
                            var propertyControlInterface = ControlUtils.Instance.RetrievePropertyConfigurationControl(controlName);

                            // Reuses the outer variables for the editor's own "Class, Assembly"
                            // name; the outer control's values are not read again after this point
                            // in the iteration.
                            commaIndex = controlName.IndexOf(',');
                            sAssemblyName = controlName.Substring(commaIndex + 1).Trim();
                            sClassName = controlName.Substring(0, commaIndex).Trim();

                            if (propertyControlInterface != null)
                            {
                                var controlAssembly = propertyControlInterface.GetType().Assembly;
                                // Editor control styles and scripts always go to "DT." bundles,
                                // because they are used only in the designer.
                                var assemblyFileBundleName = bundleFilePrefixDesignCode + sAssemblyName;

                                if (propertyControlInterface.FormattingPaths.Count > 0)
                                {
                                    if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Css/{assemblyFileBundleName}")
                                        || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(
                                            assemblyFileBundleName,
                                            controlAssembly,
                                            assembliesHash,
                                            true))
                                    {
                                        AddEmbeddedCssToBundle(propertyControlInterface.FormattingPaths, bundleFilePrefixDesignCode, sAssemblyName, sClassName, cssBundles, assemblyDesignCssFiles, cssTransform);
                                        UpdateStaticBundlesToGenerate(
                                            $"~/Bundles/Css/{assemblyFileBundleName}",
                                            BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(controlAssembly, assembliesHash));
                                    }
                                }

                                if (propertyControlInterface.CodePaths.Count > 0)
                                {
                                    assemblyFileBundleName = bundleFilePrefixDesignCode + sAssemblyName;
                                    if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Js/{assemblyFileBundleName}")
                                        || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(assemblyFileBundleName, controlAssembly, assembliesHash))
                                    {
                                        AddEmbeddedJsToBundle(propertyControlInterface.CodePaths, bundleFilePrefixDesignCode, sAssemblyName, sClassName, javascriptBundles, assemblyDesignJavascriptFiles, designCodePathTransform);
                                        UpdateStaticBundlesToGenerate(
                                            $"~/Bundles/Js/{assemblyFileBundleName}",
                                            BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(controlAssembly, assembliesHash));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The BaseControl bundle lists are built by type: design scripts and design CSS only
            // outside runtime mode, runtime scripts and CSS always. Each bundle name is the prefix
            // plus the BundleInfo name.
            if (!ConnectionClass.IsRuntime)
            {
                foreach (var item in allBundles.GetBundleList(BundleType.DesignTimeScript))
                {
                    var assemblyFileBundleName = bundleFilePrefixDesignCode + item.BundleName;
                    if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Js/{assemblyFileBundleName}")
                        || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(assemblyFileBundleName, item.AssembliesUsed, assembliesHash))
                    {
                        AddEmbeddedJsToBundle(item, assemblyFileBundleName, javascriptBundles, assemblyDesignJavascriptFiles, designCodePathTransform);
                        UpdateStaticBundlesToGenerate(
                            $"~/Bundles/Js/{assemblyFileBundleName}",
                            BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(item.AssembliesUsed, assembliesHash));
                    }
                }
            }

            // Runtime script bundles are gated by CheckCreatePhysicalBundle on all assemblies the
            // bundle uses, not just one.
            foreach (var item in allBundles.GetBundleList(BundleType.RunTimeScript))
            {
                var assemblyFileBundleName = bundleFilePrefixRuntimeCode + item.BundleName;
                if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Js/{assemblyFileBundleName}")
                    || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(assemblyFileBundleName, item.AssembliesUsed, assembliesHash))
                {
                    AddEmbeddedJsToBundle(item, assemblyFileBundleName, javascriptBundles, assemblyRuntimeJavascriptFiles, designCodePathTransform);
                    UpdateStaticBundlesToGenerate(
                        $"~/Bundles/Js/{assemblyFileBundleName}",
                        BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(item.AssembliesUsed, assembliesHash));
                }
            }

            if (!ConnectionClass.IsRuntime)
            {
                foreach (var item in allBundles.GetBundleList(BundleType.DesignTimeCSS))
                {
                    var assemblyFileBundleName = bundleFilePrefixDesignCode + item.BundleName;
                    if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Css/{assemblyFileBundleName}")
                        || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(assemblyFileBundleName, item.AssembliesUsed, assembliesHash, true))
                    {
                        AddEmbeddedCssToBundle(item, assemblyFileBundleName, cssBundles, assemblyDesignCssFiles, cssTransform);
                        UpdateStaticBundlesToGenerate(
                            $"~/Bundles/Css/{assemblyFileBundleName}",
                            BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(item.AssembliesUsed, assembliesHash));
                    }
                }
            }

            foreach (var item in allBundles.GetBundleList(BundleType.RunTimeCSS))
            {
                var assemblyFileBundleName = bundleFilePrefixRuntimeCode + item.BundleName;
                if (StaticBundlesToGenerate.ContainsKey($"~/Bundles/Css/{assemblyFileBundleName}")
                    || BundlingFileGenerator.Instance.CheckCreatePhysicalBundle(assemblyFileBundleName, item.AssembliesUsed, assembliesHash, true))
                {
                    AddEmbeddedCssToBundle(item, assemblyFileBundleName, cssBundles, assemblyRuntimeCssFiles, cssTransform);
                    UpdateStaticBundlesToGenerate(
                        $"~/Bundles/Css/{assemblyFileBundleName}",
                        BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(item.AssembliesUsed, assembliesHash));
                }
            }

            // Every collected script bundle is registered. Its URL is recorded when none exists
            // yet, or refreshed when the bundle is queued for static generation.
            foreach (var item in javascriptBundles.Values)
            {
                BundleTable.Bundles.Add(item);
                if (!ControlUtils.Instance.ControlJsBundles.ContainsKey(item.Path) || StaticBundlesToGenerate.ContainsKey(item.Path))
                {
                    ControlUtils.Instance.ControlJsBundles[item.Path] = ScriptsUrl(item.Path).ToString();
                }
            }

            // CSS bundles go through ProcessCssBundle, which registers them with the same
            // record-or-refresh rule for their URLs.
            foreach (var item in cssBundles.Values)
            {
                ProcessCssBundle(item);
            }

            return;
        }

        /// <summary>
        /// Adds one CSS bundle to the table and records its URL in ControlCssBundles when the path
        /// is new there or the bundle is queued in StaticBundlesToGenerate.
        /// </summary>
        internal static void ProcessCssBundle(CssBundle cssBundle)
        {
            BundleTable.Bundles.Add(cssBundle);
            if (!ControlUtils.Instance.ControlCssBundles.ContainsKey(cssBundle.Path) || StaticBundlesToGenerate.ContainsKey(cssBundle.Path))
            {
                var linkRender = StylesUrl(cssBundle.Path);
                ControlUtils.Instance.ControlCssBundles[cssBundle.Path] = linkRender;
            }

            return;
        }

        /// <summary>
        /// Runs the per-control build with the explorer's types and files, then, when
        /// UseBundledFiles is on, writes static files for everything queued so far, including the
        /// fixed and theme bundles added earlier in Execute.
        /// </summary>
        private static void CreateControlBundles(ControlTypeExplorer controlExplorer)
        {
            Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(CreateControlBundles), "Start");
            Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(CreateControlBundles), "Creating Control Bundles");

            CreateControlBundles(controlExplorer.ControlTypes, controlExplorer.Files, controlExplorer);

            Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(CreateControlBundles), "Creating Control Bundles - completed");

            if (UseBundledFiles)
            {
                Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(CreateControlBundles), "Generating static bundle files");
                BundlingFileGenerator.Instance.GenerateStaticBundleFiles(StaticBundlesToGenerate);
                Logging.Instance.WriteToLog(LogType.Information, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(CreateControlBundles), "Generating static bundle files - completed");
                // Clearing the queue after generation means a later build starts with an empty
                // queue, created on first use.
                StaticBundlesToGenerate = null;
            }

            Logging.Instance.WriteToLog(LogType.Debug, LoggingCategoryType.Forms, nameof(BundlingUtility), nameof(CreateControlBundles), "Completed");

            return;
        }

        /// <summary>
        /// Gives a page the script URLs of "RTFilter". With offline true, a script tag per URL is
        /// added to the page header; otherwise the URLs are written into a JavaScript array. In
        /// both cases a "runtimeFilterScripts" variable is registered, and it is an empty array in
        /// offline mode because nothing is appended.
        /// </summary>
        public static void AddRuntimeFilterJsFileNames(Page page, bool offline)
        {
            string bundle = "~/Bundles/Js/RTFilter";

            // With bundled files on and a recorded URL, that URL is used. The else branch renders
            // the bundle through Scripts.RenderFormat, which can yield one URL per file.
            if (UseBundledFiles && ControlUtils.Instance.ControlJsBundles.ContainsKey(bundle))
            {
                bundle = ControlUtils.Instance.ControlJsBundles[bundle];
                // An app-relative URL is made root-relative. For example, application "/Forms" and
                // "~/Bundles/Js/RTFilter" give "/Forms/Bundles/Js/RTFilter"; a root application
                // "/" trims to an empty prefix.
                if (bundle.StartsWith("~"))
                {
                    bundle = $"{HttpContext.Current.Request.ApplicationPath.TrimEnd('/')}{bundle.TrimStart('~')}";
                }
            }
            else
            {
                bundle = System.Web.Optimization.Scripts.RenderFormat("{0}", bundle).ToString();
            }

            var sbFilterScripts = new StringBuilder();
            // Rendered output puts one URL per line; splitting on '\r' and trimming each part also
            // removes the '\n'.
            var multiString = bundle.Split('\r');
            foreach (var script in multiString)
            {
                // Each URL is HTML-decoded first, because the render output encodes characters
                // such as '&' in query strings.
                if (offline)
                {
                    var javascriptInclude = new HtmlGenericControl("script");
                    javascriptInclude.Attributes.Add("type", "text/javascript");
                    javascriptInclude.Attributes.Add("src", HttpUtility.HtmlDecode(script.Trim()));
                    page.Header.Controls.Add(javascriptInclude);
                }
                else
                {
                    // Builds quoted, comma-separated entries, for example "\"/a.js\",\"/b.js\",";
                    // the trailing comma is trimmed when the array is written.
                    sbFilterScripts.Append($"\"{HttpUtility.HtmlDecode(script.Trim())}\",");
                }
            }
            // Produces, for example, var runtimeFilterScripts = ["/a.js","/b.js"]; and in offline
            // mode var runtimeFilterScripts = [];.
            BasePage.RegisterJavaScriptBlock(page, $"var runtimeFilterScripts = [{sbFilterScripts.ToString().TrimEnd(',')}];");
        }
    }
}
