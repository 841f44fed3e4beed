using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Client;
using System.IO;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Utilities;
using System.Diagnostics;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client.Styling;
using System.Reflection;
using System.Xml;
using ConnectionClass = SourceCode.Forms.Controls.Web.Utilities.ConnectionClass;

namespace SourceCode.Forms.Controls.Web.Shared
{
    using Logging = SourceCode.Forms.Utilities.Logging;

    /// <summary>
    /// ControlUtils provides shared facilities for control development.
    /// This enables the framework to track the assemblies that have
    /// been in use along with other assets.
    /// </summary>
    public class ControlUtils : IControlUtils
    {
        #region Definitions

        private const string IMPORT_TOKEN = "@import";

        /// <summary>
        /// An object used when holding a lock convert a resource type
        /// </summary>
        private readonly object _syncResourceType;

        /// <summary>
        /// The full name of <see cref="BaseControl"/>.
        /// </summary>
        private readonly string _baseControlTypeFullName = typeof(BaseControl).FullName;

        // Bundle path definitions
        public const string JS_BUNDLE_PATH = "~/Bundles/Js/";
        public const string CSS_BUNDLE_PATH = "~/Bundles/Css/";

        #endregion
        /// <summary>
        /// An objec to synchronise file system access.
        /// </summary>
        private readonly object _fileSystemSync;

        /// <summary>
        /// Specifies whether Bundles are to be used during op rendering
        /// </summary>
        public bool UseBundledFiles { get; private set; }

        /// <summary>
        /// Specifies whether Post Render Css and JS combining is supported for theme CSS/JS
        /// </summary>
        internal bool PostRenderCombiningEnabled { get; private set; }

        /// <summary>
        /// A dictionary containing all the CSS Bundles and their equivalent BundleResourceHandler URL
        /// </summary>
        public Dictionary<string, string> ControlCssBundles { get; set; }

        /// <summary>
        /// A dictionary containing all the JS Bundles and their equivalent BundleResourceHandler URL
        /// </summary>
        public Dictionary<string, string> ControlJsBundles { get; set; }

        /// <summary>
        /// Sets up the shared configuration manager and the default instance.
        /// </summary>
        static ControlUtils()
        {
            // The configuration manager must be assigned before the instance is built, because the
            // constructor reads AppSettings through it.
            ConfigurationManager = new ConfigurationManagerProvider();
            _instance = new ControlUtils();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlUtils"/> class.
        /// </summary>
        internal ControlUtils()
        {
            // Setup thread static configuration resources.
            GetHttpContext = DefaultGetHttpContext;
            
            // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0". The value is
            // lower-cased so that "True" also parses, and a missing setting means false. Any other
            // value throws here, and inside the static constructor that surfaces as a
            // TypeInitializationException.
            UseBundledFiles = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["UseBundledFiles"] ?? "false").ToLowerInvariant());
            PostRenderCombiningEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.PostRenderCombining.Enabled"] ?? "false").ToLowerInvariant());
            _fileSystemSync = new object();
            _syncResourceType = new object();
            _assemblyVersionsLock = new object();
            _typeCacheLock = new object();
            _assemblyTypeVersionsLock = new object();

            // File paths and type names are looked up ignoring case. The other maps use the
            // default comparers of their key types.
            _fileExists = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            _typeCache = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            _resolvedResourceTypes = new Dictionary<Key<string, string>, Type>();
            _assemblyResourceNames = new Dictionary<string, HashSet<string>>();
            _assemblyTypeVersions = new Dictionary<Type, string>();
            _assemblyVersions = new Dictionary<string, string>();
            ControlCssBundles = new Dictionary<string, string>();
            ControlJsBundles = new Dictionary<string, string>();
        }

        #region Static Properties

        public static IControlUtils Instance
        {
            get => _instance;
            // The setter casts, so assigning an IControlUtils that is not a ControlUtils throws
            // InvalidCastException.
            internal set => _instance = (ControlUtils) value;
        }

        /// <summary>
        /// Configuration manager provider by the configuration manager object (CM.cs)
        /// </summary>
        internal static IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Retrieves the current HttpContext.
        /// </summary>
        internal static Func<HttpContext> GetHttpContext { get; set; }
        #endregion

        #region Instance
        private static ControlUtils _instance;

        /// <summary>
        /// Clears the control assembly cache.
        /// </summary>
        public void ClearControlAssemblies()
        {
            // EnsureControlAssembliesLoaded and LoadControlAssemblies only load when the field is
            // null, so after this call they load the assemblies again.
            _controlAssemblies = null;
        }
        #endregion

        /// <summary>
        /// The default implementation of <see cref="GetHttpContext"/>, 
        /// used to allow us to mock the HTTP context in tests.
        /// </summary>
        /// <returns></returns>
        private static HttpContext DefaultGetHttpContext()
        {
            return HttpContext.Current;
        }

        /// <summary>
        /// A dictionary storing assembly types and their appropriate versions.
        /// </summary>
        private Dictionary<Type, string> _assemblyTypeVersions;

        /// <summary>
        /// An object used to synchronize access to the assembly type versions.
        /// </summary>
        private readonly object _assemblyTypeVersionsLock;

        /// <summary>
        /// Retrieve the file version of an assembly for the provided type.
        /// </summary>
        /// <param name="assemblyType">assembly types</param>
        /// <returns>file version</returns>
        public string GetAssemblyFileVersion(Type assemblyType)
        {
            if (assemblyType == null)
            {
                throw new ArgumentNullException(nameof(assemblyType));
            }

            string version;

            lock (_assemblyTypeVersionsLock)
            {
                if (!_assemblyTypeVersions.TryGetValue(assemblyType, out version))
                {
                    version = GetAssemblyFileVersion(assemblyType.Assembly);
                    _assemblyTypeVersions[assemblyType] = version;
                }
            }

            return version;
        }

        /// <summary>
        /// A dictionary storing assemblies and their appropriate versions.
        /// </summary>
        private Dictionary<string, string> _assemblyVersions;

        /// <summary>
        /// An object used to synchronize access to the assembly versions.
        /// </summary>
        private readonly object _assemblyVersionsLock;

        /// <summary>
        /// Retrieve the file version of an assembly for the provided type.
        /// </summary>
        /// <param name="assembly">assembly</param>
        /// <returns>file version</returns>
        public string GetAssemblyFileVersion(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            string version;

            lock (_assemblyVersionsLock)
            {
                if (!_assemblyVersions.TryGetValue(assembly.FullName, out version))
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                    // The file version attribute is preferred. The assembly's own version is used
                    // when the attribute is absent or empty.
                    if (attributes.Length > 0)
                    {
                        if (attributes[0] is AssemblyFileVersionAttribute fileVersionAttribute)
                        {
                            version = fileVersionAttribute.Version;
                        }
                    }

                    if (string.IsNullOrEmpty(version))
                    {
                        version = assembly.GetName().Version.ToString();
                    }

                    // Versions are cached by assembly full name, so all types from one assembly
                    // share a single lookup.
                    _assemblyVersions[assembly.FullName] = version;
                }
            }

            return version;
        }

        /// <summary>
        /// Ensures the legacy control resource locations on the page for a given control,
        /// (Client shared resources and locations referenced within the Design assembly should
        /// be handled by CBP.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="loadedDesignTimeCode"></param>
        /// <param name="loadedStyleSheetPath"></param>
        /// <param name="control"></param>
        public void EnsureLegacyControlResourcesForDesigner(Page page, List<string> loadedDesignTimeCode, List<string> loadedStyleSheetPath, IControl control)
        {
            var controlType = control.GetType();
            foreach (KeyValuePair<string, string> file in control.DesignFormattingPaths)
            {
                if (!loadedStyleSheetPath.Contains(file.Key))
                {
                    string styleSheetPath;
                    // The design-time bundle is keyed by the control assembly's simple name with a
                    // "DT." prefix. For example, "~/Bundles/Css/DT.Acme.Grid".
                    var cssBundleKey = $"{CSS_BUNDLE_PATH}DT.{controlType.Assembly.GetName().Name}";
                    // With bundles enabled, every formatting path of the assembly maps to the same
                    // bundle URL. The header check in RegisterStyleSheet keeps that URL from being
                    // added more than once.
                    if (UseBundledFiles && ControlCssBundles.ContainsKey(cssBundleKey))
                    {
                        styleSheetPath = ControlCssBundles[cssBundleKey];
                    }
                    else
                    {
                        // Legacy CSS support
                        styleSheetPath = page.ClientScript.GetWebResourceUrl(GetResourceType(controlType, file.Value), file.Value);
                    }

                    // Designer stylesheets are always added as @import entries, whatever the
                    // post-render combining setting.
                    RegisterStyleSheet(page, styleSheetPath, true, false, true, true);
                    loadedStyleSheetPath.Add(file.Key);
                }
            }

            // We use JSON's last segment to identify is a controls uses JSON-based dynamic JS declaration.
            // Other shared scripts are ignored
            foreach (KeyValuePair<string, string> file in control.DesignCodePaths)
            {
                // First pass: only JsonResources.axd scripts are registered, each stamped with the
                // control assembly's file version. Their keys are marked before the second pass,
                // so they are not registered twice.
                if (!loadedDesignTimeCode.Contains(file.Key) && file.Value.IndexOf("JsonResources.axd", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    loadedDesignTimeCode.Add(file.Key);
                    RegisterJavaScript(page, file.Value, true, false, true, controlType);
                }
            }

            // We ensure the last of the legacy scripts to ensure they have been loaded to satisfy any dependancies
            foreach (KeyValuePair<string, string> file in control.DesignCodePaths)
            {
                if (!loadedDesignTimeCode.Contains(file.Key))
                {
                    loadedDesignTimeCode.Add(file.Key);

                    // We ignore scripts which dont have a relative path e.g. webresource. assumption is made that these scripts are shared scripts within the framework
                    // also these scripts are loaded with a legacy ClientScript.IsStartupScriptRegistered so will blow up
                    if (file.Value.IndexOfAny(new[] { '~', '/' }) == -1)
                    {
                        if (UseBundledFiles && ControlJsBundles.ContainsKey($"{JS_BUNDLE_PATH}DT.{controlType.Assembly.GetName().Name}"))
                        {
                            RegisterJavaScript(page, ControlJsBundles[$"{JS_BUNDLE_PATH}DT.{controlType.Assembly.GetName().Name}"]);
                        }
                        else
                        {
                            // Shared client script
                            page.ClientScript.RegisterClientScriptResource(GetResourceType(controlType, file.Value), file.Value);
                        }
                    }
                    else
                    {
                        // Legacy control script
                        RegisterJavaScript(page, file.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Ensures the stylesheets referenced in code paths are loaded into the page.
        /// </summary>
        /// <param name="page">The page to add the code to.</param>
        /// <param name="type">The type of control being loaded.</param>
        /// <param name="formattingPaths">The formatting paths.</param>
        public void EnsureClientStylesheets(Page page, Type type, Dictionary<string, string> formattingPaths)
        {
            var http = GetHttpContext();
            HashSet<Type> ensured = null;

            if (http != null)
            {
                // The set of handled control types lives in HttpContext.Items, so it lasts for one
                // request. Without a context, each call falls back to checking the header for
                // every path.
                ensured = http.Items["SharedEnsuredControlTypesCSS"] as HashSet<Type>;

                if (ensured == null)
                {
                    ensured = new HashSet<Type>();
                    http.Items["SharedEnsuredControlTypesCSS"] = ensured;
                }

                if (ensured.Contains(type))
                {
                    // We can short-circuit since we've already loaded the items for this control
                    // type.
                    return;
                }
            }

            if (formattingPaths.Count > 0)
            {
                foreach (var item in formattingPaths)
                {
                    bool alreadyHasStyleSheet = false;
                    // A path counts as present only when a LiteralControl in the head has an ID
                    // equal to the path's key.
                    for (int i = 0; i < page.Header.Controls.Count; i++)
                    {
                        if (page.Header.Controls[i] is LiteralControl ctrl)
                        {
                            if (ctrl.ID != null && ctrl.ID.Equals(item.Key))
                            {
                                alreadyHasStyleSheet = true;
                                break;
                            }
                        }
                    }

                    if (!alreadyHasStyleSheet)
                    {
                        var styleSheetDllType = GetResourceType(type, item.Value);

                        // The runtime bundle is keyed by the assembly that actually embeds the
                        // resource, which can be a base type's assembly rather than the control's
                        // own.
                        if (UseBundledFiles && ControlCssBundles.ContainsKey($"{CSS_BUNDLE_PATH}RT.{styleSheetDllType.Assembly.GetName().Name}"))
                        {
                            // Use its equivalent BundleResourceHandler (.ashx from the Bundle object)
                            var url = ControlCssBundles[$"{CSS_BUNDLE_PATH}RT.{styleSheetDllType.Assembly.GetName().Name}"];
                            RegisterStyleSheet(page, url, true, false);
                        }
                        else
                        {
                            AddStyleSheetLink(page, item.Value, styleSheetDllType);
                        }
                    }
                }
            }

            // The type is recorded even when it had no paths, so later calls for it return at
            // once.
            ensured?.Add(type);
        }

        /// <summary>
        /// Ensures the scripts references in code paths are loaded into the page.
        /// </summary>
        /// <param name="page">The page to add the code to.</param>
        /// <param name="type">The type of control being loaded.</param>
        /// <param name="codePaths">The code paths.</param>
        public void EnsureClientScripts(Page page, Type type, Dictionary<string, string> codePaths)
        {
            var http = GetHttpContext();
            HashSet<Type> ensured = null;

            if (http != null)
            {
                ensured = http.Items["SharedEnsuredControlTypesJS"] as HashSet<Type>;

                if (ensured == null)
                {
                    ensured = new HashSet<Type>();
                    http.Items["SharedEnsuredControlTypesJS"] = ensured;
                }

                if (ensured.Contains(type))
                {
                    // This scenario should never happen, but harden nonetheless
                    // of ensuring there is nothing to do if the control type has
                    // alredy been processed.
                    return;
                }
            }

            if (codePaths.Count > 0)
            {
                foreach (var item in codePaths)
                {
                    // This only detects includes registered through ClientScriptManager. Scripts
                    // added by RegisterJavaScript go into the head and are deduplicated there by
                    // their final URL.
                    if (!page.ClientScript.IsClientScriptIncludeRegistered(item.Key))
                    {
                        // The resource type is resolved even for bundle paths, so an empty value
                        // throws here.
                        var assemblyType = GetResourceType(type, item.Value);

                        // JIRA FORMS-6996 -Script is referencing a bundle resource, register it as-is
                        string resourceUrl;
                        // A value containing the JS bundle path is already a URL and is registered
                        // unchanged instead of being turned into a web resource URL.
                        if (item.Value.Contains(JS_BUNDLE_PATH))
                        {
                            resourceUrl = item.Value;
                        }
                        else
                        {
                            resourceUrl = page.ClientScript.GetWebResourceUrl(assemblyType, item.Value);
                        }

                        RegisterJavaScript(page, resourceUrl);
                    }
                }
            }

            ensured?.Add(type);
        }

        /// <summary>
        /// A dictionary storing type names and their types.
        /// </summary>
        private Dictionary<string, Type> _typeCache;

        /// <summary>
        /// An object used to ensure type cache synchronisation.
        /// </summary>
        private readonly object _typeCacheLock;

        /// <summary>
        /// A dictionary storing calculated and resolved types for given resources.
        /// </summary>
        private Dictionary<Key<string, string>, Type> _resolvedResourceTypes;

        /// <summary>
        /// A dictionary storing an assembly and it's resource names.
        /// </summary>
        private Dictionary<string, HashSet<string>> _assemblyResourceNames;

        /// <summary>
        /// Retrieves the type that holds the provided web resource.
        /// </summary>
        /// <param name="controlType">The type of control that contains the first level of reference.</param>
        /// <param name="resourceName">The name of the resource to look for.</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public Type GetResourceType(Type controlType, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            // A lazy loader
            var key = new Key<string, string>(resourceName, controlType.FullName);

            // The cache is read and filled under the lock, which ensures that only one thread walks
            // the hierarchy and adds the entry for a given resource name and control type name.
            Type result;
            lock(_syncResourceType)
            {
                if (!_resolvedResourceTypes.TryGetValue(key, out result))
                {
                    result = controlType;
                    var traversedAssemblies = new HashSet<string>();
                    // The walk climbs base types until it reaches BaseControl, which is itself
                    // never searched, or runs out of base types. Each assembly's manifest is
                    // checked at most once per walk, even when several types in the chain live
                    // in the same assembly.
                    for (; result != null && result.FullName != _baseControlTypeFullName; result = result.BaseType)
                    {
                        var assembly = result.Assembly;
                        if (!traversedAssemblies.Contains(assembly.FullName))
                        {
                            if (!_assemblyResourceNames.TryGetValue(assembly.FullName, out _))
                            {
                                // Manifest resource names are cached per assembly full name,
                                // so later lookups from any control type avoid reading the
                                // manifest again.
                                _assemblyResourceNames.Add(assembly.FullName, new HashSet<string>(assembly.GetManifestResourceNames()));
                            }

                            // Optimistic calculation.
                            if (_assemblyResourceNames[assembly.FullName].Contains(resourceName) && !_resolvedResourceTypes.ContainsKey(key))
                            {
                                _resolvedResourceTypes.Add(key, result);
                                break;
                            }

                            traversedAssemblies.Add(assembly.FullName);
                        }
                    }

                    if (!_resolvedResourceTypes.ContainsKey(key))
                    {
                        // When no assembly in the chain holds the resource, the control type
                        // itself is cached as the answer. Later calls return it without
                        // repeating the walk.
                        _resolvedResourceTypes.Add(key, controlType);
                    }
                }
            }

            // Result is null here only when this call's walk ran past the top of the type
            // hierarchy without a match.
            if (result == null)
            {
                throw new Exception(string.Format(Resources.ErrorResourceNotFoundForControlType, resourceName, controlType));
            }

            return result;
        }

        /// <summary>
        /// Loads up a control, if it's not already been set.
        /// </summary>
        public IControl RetrieveControl(string fullName, ControlTypeExplorer explorer = null)
        {
            return RetrieveControl(fullName, explorer, null);
        }

        /// <summary>
        /// Loads up a control, if it's not already been set.
        /// </summary>
        public IControl RetrieveControl(string fullName, ControlTypeExplorer explorer, ControlTypeInfo controlTypeInfo)
        {
            // Assemblies are loaded before the lookup so that the stored control assemblies have
            // been loaded for this process.
            EnsureControlAssembliesLoaded(explorer);

            IControl control = null;

            if (!string.IsNullOrEmpty(fullName))
            {
                var type = RetrieveType(fullName);

                if (type != null)
                {
                    // A control qualifies for the info constructor if it has one taking
                    // ControlTypeInfo exactly, or any single-parameter constructor whose parameter
                    // type accepts a ControlTypeInfo, such as object.
                    var hasConstructorWithControlTypeInfo = type.GetConstructor(new[] {typeof(ControlTypeInfo)}) != null || type.GetConstructors().Any(c =>
                    {
                        var args = c.GetParameters();
                        return (args.Length == 1 && args[0].ParameterType.IsAssignableFrom(typeof(ControlTypeInfo)));
                    });

                    if (controlTypeInfo != null && hasConstructorWithControlTypeInfo)
                    {
                        control = Activator.CreateInstance(type, controlTypeInfo) as IControl;
                    }
                    else
                    {
                        // Without info, or without a suitable constructor, a public parameterless
                        // constructor is required, otherwise Activator throws
                        // MissingMethodException. A type that does not implement IControl yields
                        // null.
                        control = Activator.CreateInstance(type) as IControl;
                    }
                }
            }

            return control;
        }

        public void EnsureControlAssembliesLoaded(ControlTypeExplorer explorer = null)
        {
            // We load explorer if required and sync.
            if (_controlAssemblies == null)
            {
                // This is double-checked locking on a static lock object, so all instances share
                // one lock even though the assembly map belongs to each instance.
                lock (_controlAssembliesSync)
                {
                    if (_controlAssemblies == null)
                    {
                        if (explorer == null)
                        {
                            // The control type list is fetched from the forms manager only when
                            // the caller supplied none and nothing has been loaded yet.
                            explorer = ConnectionClass.GetInternalFormsManager().GetControlTypes("ALL");
                        }

                        LoadControlAssemblies(explorer.ControlTypes, explorer.Files);
                    }
                }
            }
        }

        internal Dictionary<string, Assembly> _controlAssemblies;
        static private object _controlAssembliesSync = new object();

        public void LoadControlAssemblies(IEnumerable<ControlTypeInfo> controlTypes, FileInfoCollection files)
        {
            if (_controlAssemblies == null)
            {
                Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadControlAssemblies), "Starting control assembly load.");
                var controlAssemblies = new Dictionary<string, Assembly>();
                var filesReferenced = false;
                // All assembly bytes are loaded before the map is built. The loop below then only
                // looks up each file hash in that result.
                var loadedAssemblies = GetLoadedAssemblies(controlTypes, files);
                foreach (var controlType in controlTypes)
                {
                    if (!controlType.IsCustomControl)
                    {
                        foreach (var controlImpl in controlType.Implementations)
                        {
                            foreach (var file in controlImpl.Files)
                            {
                                // Implementations that share a file hash map to one assembly
                                // entry.
                                if (!controlAssemblies.ContainsKey(file.Hash))
                                {
                                    // This is set for any file reference, even one missing from
                                    // the collection or lacking data. That is what makes the check
                                    // after the loop fail when nothing could be loaded.
                                    filesReferenced = true;
                                    if (files.Contains(file.Hash))
                                    {
                                        var fi = files[file.Hash];
                                        // Check if data is null, incase only file info data is returned
                                        if (fi.Data != null)
                                        {
                                            if (!loadedAssemblies.TryGetValue(fi.Hash, out var assembly))
                                            {
                                                Logging.Instance.WriteToLog(LogType.Error, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadControlAssemblies), "Assembly was not loaded for file '{0}' (hash '{1}').", fi.Name, fi.Hash);
                                                // A file with data but no loaded assembly is an
                                                // error. The field stays null, so the next call
                                                // tries the load again.
                                                throw new Exception(string.Format(Resources.ErrorAssemblyNotLoadedForFile, fi.Name));
                                            }

                                            controlAssemblies.Add(file.Hash, assembly);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                // The map is published when at least one assembly loaded or when no control type
                // referenced a file. For example, three references that all lack data publish
                // nothing and throw, leaving the field null for a retry.
                if (controlAssemblies.Count > 0 || !filesReferenced)
                {
                    // The map is assigned only after it is complete, so readers never see it half
                    // built.
                    _controlAssemblies = controlAssemblies;
                    Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadControlAssemblies), "Published {0} control assemblies. Saw file references: {1}.", controlAssemblies.Count, filesReferenced);
                }
                else
                {
                    Logging.Instance.WriteToLog(LogType.Error, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadControlAssemblies), "Control files were referenced but no control assembly data could be loaded.");
                    throw new Exception("No control assembly file data could be loaded for the registered control types.");
                }
            }
            else
            {
                Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadControlAssemblies), "Control assemblies already loaded. Skipping load.");
            }
        }

        private IDictionary<string, Assembly> GetLoadedAssemblies(IEnumerable<ControlTypeInfo> controlTypes, FileInfoCollection files)
        {
            var loadedAssembliesByHash = new Dictionary<string, Assembly>();
            var loadedCount = 0;
            var reusedCount = 0;
            var stopwatch = Stopwatch.StartNew();

            foreach (var controlType in controlTypes)
            {
                if (controlType.IsCustomControl)
                {
                    continue;
                }

                foreach (var controlImpl in controlType.Implementations)
                {
                    foreach (var file in controlImpl.Files)
                    {
                        // Hashes already published in the control assembly map are not loaded
                        // again.
                        if (_controlAssemblies != null && _controlAssemblies.ContainsKey(file.Hash))
                        {
                            continue;
                        }

                        if (loadedAssembliesByHash.ContainsKey(file.Hash))
                        {
                            continue;
                        }

                        if (!files.Contains(file.Hash))
                        {
                            continue;
                        }

                        var fi = files[file.Hash];
                        var assemblyData = fi.Data;
                        if (assemblyData == null)
                        {
                            // Incase only file info data is returned
                            continue;
                        }

                        if (loadedAssembliesByHash.ContainsKey(fi.Hash))
                        {
                            reusedCount++;
                            continue;
                        }

                        // The result is keyed by the stored file's hash, which is the key
                        // LoadControlAssemblies uses to look it up.
                        loadedAssembliesByHash[fi.Hash] = LoadAssembly(fi.Name, assemblyData);
                        loadedCount++;
                    }
                }
            }

            stopwatch.Stop();
            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadControlAssemblies), "Loaded {0} assemblies from memory, skipped {1} assemblies in {2} ms.", loadedCount, reusedCount, stopwatch.ElapsedMilliseconds);

            return loadedAssembliesByHash;
        }

        private static Assembly LoadAssembly(string assemblyName, byte[] assemblyData)
        {
            try
            {
                // A trailing ".dll" is removed in any casing before matching. For example,
                // "Acme.Grid.DLL" is matched as "Acme.Grid". An empty or null name skips the scan.
                var lookupName = assemblyName ?? string.Empty;
                if (lookupName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    lookupName = lookupName.Substring(0, lookupName.Length - 4);
                }

                if (lookupName.Length > 0)
                {
                    foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Only the simple name is compared; version and public key are ignored.
                        // The first assembly in the domain with that name is reused instead of
                        // loading a second copy from bytes.
                        if (!string.Equals(loadedAssembly.GetName().Name, lookupName, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadAssembly), "Reusing already loaded assembly '{0}'.", lookupName);
                        return loadedAssembly;
                    }
                }
            }
            catch (Exception ex)
            {
                // Newlines in the exception text are replaced so the log entry stays on one line.
                // A failed scan falls through to the byte load.
                Logging.Instance.WriteToLog(LogType.Warning, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadAssembly), "Failed to scan loaded assemblies for '{0}'. Falling back to byte-load. Error: {1}", assemblyName, ex.ToString().Replace(Environment.NewLine, "\\"));
            }

            Logging.Instance.WriteToLog(LogType.Info, LoggingCategoryType.ControlBP, nameof(ControlUtils), nameof(LoadAssembly), "Loading assembly '{0}' from byte array.", assemblyName);
            // Each call here loads a separate copy from the bytes. A load failure is not caught
            // and propagates to the caller.
            return Assembly.Load(assemblyData);
        }

        public IPropertyConfiguration RetrievePropertyConfigurationControl(string fullName)
        {
            EnsureControlAssembliesLoaded();

            IPropertyConfiguration control = null;

            if (!string.IsNullOrEmpty(fullName))
            {
                var type = RetrieveType(fullName);

                if (type != null)
                {
                    // A type that does not implement IPropertyConfiguration yields null rather
                    // than throwing. A public parameterless constructor is still required.
                    control = Activator.CreateInstance(type) as IPropertyConfiguration;
                }
            }

            return control;
        }

        private Type RetrieveType(string fullName)
        {
            Type outputType;

            // The whole resolution, including Assembly.Load, runs under the lock, so concurrent
            // lookups of different names wait on each other.
            lock (_typeCacheLock)
            {
                if (!_typeCache.TryGetValue(fullName, out outputType))
                {
                    var index = fullName.IndexOf(',');

                    if (index >= 0)
                    {
                        var assemblyName = fullName.Substring(index + 1).Trim();
                        var typeName = fullName.Substring(0, index).Trim();
                        // If Assembly.Load throws, nothing is cached and the exception reaches the
                        // caller.
                        var assembly = Assembly.Load(assemblyName);

                        if (assembly != null)
                        {
                            outputType = assembly.GetType(typeName);
                        }
                    }

                    // A null result is cached as well, so a type that could not be found is not
                    // searched for again by this instance.
                    _typeCache[fullName] = outputType;
                }
            }

            return outputType;
        }

        /// <summary>
        /// Applies the properties of propertiesCollection to the control.
        /// </summary>
        public void ApplyProperties(Control control, PropertyCollection propertiesCollection)
        {
            foreach (string propertyName in propertiesCollection)
            {
                var property = control.GetType().GetProperty(propertyName);

                if (property != null && property.CanWrite)
                {
                    try
                    {
                        // A failed conversion or setter is ignored and the remaining properties
                        // are still applied. Property lookup is by exact public name.
                        property.SetValue(control, Common.CoherceStringToPropertyType(control.GetType(), propertyName, propertiesCollection[propertyName]), null);
                    }
                    catch (Exception)
                    {
                        // DO not propagate these exceptions. It has to be managed elsewhere.
                    }
                }
            }
        }

        /// <summary>
        /// Applies the styles to the control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="styleXml">The styles xml.</param>
        public void ApplyStyles(IControl control, string styleXml)
        {
            var styles = StyleCollection.FromXml(styleXml);

            control.Styles = styles;
        }

        /// <summary>
        /// Adds a style sheet link to the page. If the library is specified, the path to the style sheet is
        /// determined using the <seealso cref="ClientScriptManager"/>.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="styleSheetFileName">The style sheet file name.</param>
        /// <param name="styleSheetDllType">The style sheet DLL.</param>
        private void AddStyleSheetLink(Page page, string styleSheetFileName, Type styleSheetDllType)
        {
            string styleSheetUrl;

            // A missing type or a bundle path means the file name is already a usable URL.
            if (styleSheetDllType == null || styleSheetFileName.Contains(CSS_BUNDLE_PATH))
            {
                styleSheetUrl = styleSheetFileName;
            }
            else
            {
                styleSheetUrl = page.ClientScript.GetWebResourceUrl(GetResourceType(styleSheetDllType, styleSheetFileName), styleSheetFileName);
            }

            RegisterStyleSheet(page, styleSheetUrl, true, false);
        }

        /// <summary>
        /// Adds a javascript file to the page.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The path.</param>
        public bool RegisterJavaScript(Page page, string path)
        {
            return RegisterJavaScript(page, path, true, false);
        }

        /// <summary>
        /// Adds a javascript file to the page.
        /// </summary>
        public bool RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, bool convertToRootedUrl = true, Type assemblyType = null)
        {
            // Change all URL's to rooted for correct processing.
            var rootedUrl = convertToRootedUrl ? page.ResolveUrl(path) : path;

            if (assemblyType != null)
            {
                if (rootedUrl.IndexOf("?") > 0)
                {
                    rootedUrl = string.Format("{0}&_av={1}", rootedUrl, GetAssemblyFileVersion(assemblyType));
                }
                else
                {
                    rootedUrl = string.Format("{0}?_av={1}", rootedUrl, GetAssemblyFileVersion(assemblyType));
                }
            }

            rootedUrl = addFileVersion ? string.Format(rootedUrl.IndexOf('?') > 0 ? "{0}&_v={1}" : "{0}?_v={1}", rootedUrl, ConnectionClass.GetCurrentFileVersion()) : rootedUrl;

            // Check if the path has already been inserted into the page's javascripts
            if (!HasJavaScript(page, rootedUrl))
            {
                bool fileExists = false;

                // The existence check runs on every call here, even when validation is off, and
                // its result is not cached. A path MapPath cannot handle counts as existing.
                try
                {
                    fileExists = File.Exists(page.Server.MapPath(path));
                }
                catch
                {
                    fileExists = true;
                }

                if (!validateExists || (validateExists & fileExists))
                {
                    var script = new HtmlGenericControl("script");
                    script.Attributes.Add("type", "text/javascript");
                    script.Attributes.Add("src", rootedUrl);

                    // A head control is added when the page reports none.
                    if (page.Header == null)
                    {
                        page.Controls.Add(new HtmlHead());
                    }

                    page.Header.Controls.Add(script);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a javascript file is already in the html head.
        /// </summary>
        /// <param name="page">The page to search.</param>
        /// <param name="path">The path.</param>
        public bool HasJavaScript(Page page, string path)
        {
            return IsScriptRegisteredInHeader(page.Header, path);
        }

        /// <summary>
        /// Checks to see if a javascript is already registered within the head
        /// </summary>
        /// <param name="header"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsScriptRegisteredInHeader(HtmlHead header, string path)
        {
            // A page without a head has no registered scripts.
            if (header == null)
            {
                return false;
            }

            foreach (object ctrl in header.Controls)
            {
                HtmlGenericControl genCtrl = ctrl as HtmlGenericControl;
                if (genCtrl != null && genCtrl.TagName.ToLower() == "script")
                {
                    if (path.Equals(genCtrl.Attributes["src"], StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A dictionary storing path values and whether the file exists.
        /// </summary>
        private Dictionary<string, bool> _fileExists;

        /// <summary>
        /// Adds a style sheet link to the page.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The path.</param>
        public bool RegisterStyleSheet(Page page, string path)
        {
            return RegisterStyleSheet(page, path, true, false);
        }

        public bool RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
        {
            // With post-render combining enabled, sheets go in as link elements. Otherwise they go
            // in as @import entries in style blocks.
            return RegisterStyleSheet(page, path, addFileVersion, validateExists, !PostRenderCombiningEnabled, true, assemblyType);
        }

        /// <summary>
        /// Adds a stylesheet to the page.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="path">The path.</param>
        /// <param name="addFileVersion">Whether to add the current file version.</param>
        /// <param name="validateExists">Whether to validate that the file exists.</param>
        /// <param name="asImport">Whether to add as an import to a style tag, or to add support as a link.</param>
        /// <param name="convertToRootedUrl">Whether the given path needs converting to an absolute path.</param>
        /// <param name="assemblyType">The type of the assembly the style sheet belongs to.</param>
        /// <returns>true/false depending on success</returns>
        public bool RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, bool asImport, bool convertToRootedUrl, Type assemblyType = null)
        {
            // Change all URL's to rooted for correct processing.
            // IsStyleSheetRegisteredOnHeader expects a rooted path
            var rootedUrl = convertToRootedUrl ? page.ResolveUrl(path) : path;
            if (assemblyType != null)
            {
                if (rootedUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                {
                    rootedUrl = string.Format("{0}&_av={1}", rootedUrl, GetAssemblyFileVersion(assemblyType));
                }
                else
                {
                    rootedUrl = string.Format("{0}?_av={1}", rootedUrl, GetAssemblyFileVersion(assemblyType));
                }
            }

            rootedUrl = addFileVersion ? string.Format(rootedUrl.IndexOf('?') > 0 ? "{0}&_v={1}" : "{0}?_v={1}", rootedUrl, ConnectionClass.GetCurrentFileVersion()) : rootedUrl;

            bool fileExists = false;
            if (validateExists)
            {
                lock (_fileSystemSync)
                {
                    // Existence is cached per original path, ignoring case, for the life of this
                    // instance. A file created later is not noticed, and a MapPath failure is
                    // cached as existing.
                    if (!_fileExists.TryGetValue(path, out fileExists))
                    {
                        try
                        {
                            fileExists = File.Exists(page.Server.MapPath(path));
                        }
                        catch
                        {
                            fileExists = true;
                        }

                        _fileExists[path] = fileExists;
                    }
                }
            }

            // Without validation the sheet is always added. With validation it is added only when
            // the cached check found the file.
            if (!validateExists || (validateExists && fileExists))
            {
                if (!HasStyleSheet(page, rootedUrl))
                {
                    if (page.Header == null)
                    {
                        page.Controls.Add(new HtmlHead());
                    }

                    if (!asImport)
                    {
                        var link = new HtmlLink();
                        link.Attributes.Add("type", "text/css");
                        link.Attributes.Add("rel", "stylesheet");
                        link.Href = rootedUrl;

                        page.Header.Controls.Add(link);
                    }
                    else
                    {
                        HtmlGenericControl import = null;
                        int importTokenCount = 0;

                        foreach (Control ctrl in page.Header.Controls)
                        {
                            if (!string.IsNullOrEmpty(ctrl.ID) && ctrl.ID.StartsWith("styleImports"))
                            {
                                importTokenCount++;
                                import = ctrl as HtmlGenericControl;
                                var content = import.InnerText;
                                var foundCount = 0;
                                // Starting the search index one token length below zero makes the
                                // first IndexOf begin at position 0. Each later search starts just
                                // past the previous match, so every "@import" in the block is
                                // counted once.
                                var index = -IMPORT_TOKEN.Length;
                                do
                                {
                                    index = content.IndexOf(IMPORT_TOKEN, index + IMPORT_TOKEN.Length, StringComparison.Ordinal);
                                    if (index != -1)
                                    {
                                        foundCount++;
                                    }
                                } while (index != -1);

                                // If this hits the limit, we probably need to add it to
                                // next control on the page, so we continue to the next
                                // ID'ed control...
                                // We handle this case by setting import back to null so that
                                // if we have not found a good 'empty spot' we create it.
                                if (foundCount < 31)
                                    break;

                                import = null;
                            }
                        }

                        // The new block's ID takes the number of "styleImports" blocks seen so
                        // far. For example, two full blocks named styleImports0 and styleImports1
                        // lead to a new block named styleImports2.
                        if (import == null)
                        {
                            import = new HtmlGenericControl("style");
                            import.Attributes.Add("type", "text/css");
                            import.ID = "styleImports" + importTokenCount;

                            page.Header.Controls.Add(import);
                        }

                        import.InnerHtml += Environment.NewLine + @"@import url(""" + rootedUrl.Replace("\"", "%22") + @""");";
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether a style sheet is already in the html head.
        /// </summary>
        /// <param name="page">The page to search.</param>
        /// <param name="path">The path.</param>
        public bool HasStyleSheet(Page page, string path)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // An empty path is never reported as registered.
            if (!string.IsNullOrEmpty(path))
            {
                // On Load paths get rooted...
                var rooted = page.ResolveClientUrl(path);
                var url = page.ResolveUrl(path);

                if (page.Header != null)
                {
                    // Check by link
                    foreach (var hLink in page.Header.Controls)
                    {
                        var ctrl = hLink as HtmlLink;

                        if (ctrl != null && ctrl.TagName.ToLower() == "link")
                        {
                            var attr = ctrl.Attributes["href"];

                            if (!string.IsNullOrEmpty(attr))
                            {
                                // The href is compared in three forms: the path as given, the form
                                // resolved against the page (ResolveClientUrl), and the app-rooted
                                // form (ResolveUrl). A sheet added under any of these forms is
                                // detected.
                                if (attr.Equals(path, StringComparison.OrdinalIgnoreCase) ||
                                    attr.Equals(rooted, StringComparison.OrdinalIgnoreCase) ||
                                    attr.Equals(url, StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    // Check if by style / inline style with import
                    // Instead of doing an InnerHtml -> InnerHtml string concat
                    // when adding @imports, we do an additional check to see if
                    // the string exists :(

                    foreach (var hLink in page.Header.Controls)
                    {
                        var ctrl = hLink as HtmlGenericControl;

                        if (ctrl != null && ctrl.TagName.ToLower() == "style")
                        {
                            var attr = ctrl.InnerText;

                            if (!string.IsNullOrEmpty(attr))
                            {
                                // Style blocks are matched by substring, because a block's text
                                // holds many @import lines. A hit on the given, client-resolved or
                                // app-rooted form of the path counts as already registered.
                                if ((attr.IndexOf(path, StringComparison.OrdinalIgnoreCase) != -1 ||
                                    attr.IndexOf(rooted, StringComparison.OrdinalIgnoreCase) != -1 ||
                                    attr.IndexOf(url, StringComparison.OrdinalIgnoreCase) != -1))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        #region Client caching
        /// <summary>
        /// Gets the file path for the controls script file
        /// </summary>
        /// <param name="controlName">The name of the control</param>
        /// <param name="controlVersion">The version number of the control</param>
        /// <param name="scriptFileName">The name of the script file</param>
        /// <returns>The file path to the required script</returns>
        public string GetCustomControlScriptPath(string controlName, string controlVersion, string scriptFileName)
        {
            // The result is relative and unescaped. For example,
            // "CustomControls/Scripts/Grid/1.0/grid.js".
            return string.Format("{0}/Scripts/{1}/{2}/{3}", CUSTOMCONTROLFOLDER, controlName, controlVersion, scriptFileName);
        }

        /// <summary>
        /// The location of the Custom Control Code repository folder
        /// </summary>
        public const string CUSTOMCONTROLFOLDER = "CustomControls";
        #endregion
    }
}
