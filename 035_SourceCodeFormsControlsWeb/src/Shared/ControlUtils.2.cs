/*
 * Loads control types from uploaded assemblies, finds which assembly in a control's inheritance
 * chain embeds a given resource, and adds script and stylesheet references to an ASP.NET page
 * header. A single shared instance is created by the static constructor and reached through
 * Instance. The Ensure* methods choose a URL for each resource: a prebuilt bundle from
 * ControlCssBundles or ControlJsBundles when UseBundledFiles is on, otherwise a web resource URL
 * for the type that GetResourceType picks. They pass that URL to RegisterJavaScript or
 * RegisterStyleSheet, which add version query parameters and use HasJavaScript or HasStyleSheet to
 * skip references already in the header. Each cache has its own lock, and RetrieveControl loads
 * the control assemblies before it looks up a type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using Control = System.Web.UI.Control;
using FileInfo = SourceCode.Forms.Management.FileInfo;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public class ControlUtils
    {
        /// <summary>
        /// RegisterStyleSheet counts this token to see how many imports a style block already
        /// holds.
        /// </summary>
        private const string IMPORT_TOKEN = "@import";

        /// <summary>
        /// A path that contains this prefix is used as a URL as it stands, not as an embedded
        /// resource name.
        /// </summary>
        public const string JS_BUNDLE_PATH = "~/Bundles/Js/";
        public const string CSS_BUNDLE_PATH = "~/Bundles/Css/";

        /// <summary>
        /// The shared instance is created by the static constructor and can be replaced through the
        /// internal setter of Instance.
        /// </summary>
        private static ControlUtils _instance;

        /// <summary>
        /// Each of these locks guards exactly one cache, so lookups in different caches never wait
        /// on each other.
        /// </summary>
        private readonly object _fileSystemSync = new object();
        private readonly object _syncResourceType = new object();
        private readonly object _assemblyVersionsLock = new object();
        private readonly object _typeCacheLock = new object();
        private readonly object _assemblyTypeVersionsLock = new object();

        /// <summary>
        /// This lock is static, so every instance shares it, even though the dictionary it guards
        /// belongs to one instance.
        /// </summary>
        private static object _controlAssembliesSync = new object();

        /// <summary>
        /// Caches, per virtual path and ignoring case, whether the path maps to an existing file.
        /// Only RegisterStyleSheet fills it, and only when validateExists is true. Nothing in this
        /// class removes entries.
        /// </summary>
        private readonly Dictionary<string, bool> _fileExists;
        /// <summary>
        /// Maps a full type name, ignoring case, to its Type. A name that could not be resolved is
        /// stored with a null value, so later calls return null without searching again.
        /// </summary>
        private readonly Dictionary<string, Type> _typeCache;
        /// <summary>
        /// Maps a resource name and control type name to the type whose assembly embeds that
        /// resource. When no assembly in the chain embeds it, the control type itself is stored.
        /// </summary>
        private readonly Dictionary<Key<string, string>, Type> _resolvedResourceTypes;
        /// <summary>
        /// Holds the manifest resource names of each assembly, keyed by the assembly's full name,
        /// so the names are read only once per assembly.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _assemblyResourceNames;

        /// <summary>
        /// Maps a file hash to the assembly loaded from that file's bytes. It stays null until the
        /// first load, and LoadControlAssemblies replaces the whole dictionary rather than changing
        /// it in place.
        /// </summary>
        internal Dictionary<string, System.Reflection.Assembly> _controlAssemblies;

        /// <summary>
        /// GetResourceType stops its walk up the base types when it reaches the type with this
        /// name.
        /// </summary>
        private readonly string _baseControlTypeFullName = typeof(BaseControl).FullName;
        /// <summary>
        /// The version cache per Type sits in front of the cache per assembly name, so a second
        /// type from the same assembly still reuses the assembly's entry.
        /// </summary>
        private readonly Dictionary<Type, string> _assemblyTypeVersions;
        private readonly Dictionary<string, string> _assemblyVersions;

        /// <summary>
        /// ConfigurationManager must be set before the instance is built, because the instance
        /// constructor reads AppSettings from it.
        /// </summary>
        static ControlUtils()
        {
            ConfigurationManager = new ConfigurationManagerProvider();
            _instance = new ControlUtils();
        }

        internal ControlUtils()
        {
            // GetHttpContext is static, but every new instance resets it to the default here, so a
            // replacement must be set after any instance is created.
            GetHttpContext = DefaultGetHttpContext;

            // A missing setting counts as "false". The value is lowercased because
            // XmlConvert.ToBoolean accepts only lowercase "true"/"false" or "1"/"0", so "True"
            // works but "yes" throws a FormatException.
            UseBundledFiles = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["UseBundledFiles"] ?? "false").ToLowerInvariant());
            PostRenderCombiningEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.PostRenderCombining.Enabled"] ?? "false").ToLowerInvariant());

            _fileExists = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            _typeCache = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            _resolvedResourceTypes = new Dictionary<Key<string, string>, Type>();
            _assemblyResourceNames = new Dictionary<string, HashSet<string>>();
            _assemblyTypeVersions = new Dictionary<Type, string>();
            _assemblyVersions = new Dictionary<string, string>();
            ControlCssBundles = new Dictionary<string, string>();
            ControlJsBundles = new Dictionary<string, string>();
        }

        public static ControlUtils Instance
        {
            get { return _instance; }
            internal set { _instance = value; }
        }

        internal static IConfigurationManager ConfigurationManager { get; set; }

        /// <summary>
        /// Actual method used by this class for getting the current HTTP context.
        /// This is mockable in unit tests to use a different mechanism for getting the context.
        /// </summary>
        internal static Func<HttpContext> GetHttpContext { get; set; }

        /// <summary>
        /// Global switch to determine whether or not CSS and JS resources should be loaded using
        /// the modern HTTP handler system.
        /// </summary>
        public bool UseBundledFiles { get; private set; }

        /// <summary>
        /// Global switch to determine whether or not CSS and JS resources are delivered in a post-render
        /// combined set of files instead of directly from a control.
        /// </summary>
        internal bool PostRenderCombiningEnabled { get; private set; }

        /// <summary>
        /// A dictionary of bundle urls by the control type name as
        /// of the time the bundles were generated.
        /// </summary>
        public Dictionary<string, string> ControlCssBundles { get; set; }

        /// <summary>
        /// A dictionary of bundle urls by the control type name as
        /// of the time the bundles were generated.
        /// </summary>
        public Dictionary<string, string> ControlJsBundles { get; set; }
        
        /// <summary>
        /// HttpContext.Current is null outside a request. The Ensure methods then skip their
        /// per-request deduplication by type.
        /// </summary>
        private static HttpContext DefaultGetHttpContext()
        {
            return HttpContext.Current;
        }

        /// <summary>
        /// Gets the file version of the assembly containing a Type
        /// </summary>
        /// <param name="assemblyType">The Type which is located in the assembly.</param>
        /// <returns>The major.minor.build.rev of the assembly containing the Type.</returns>
        /// <exception cref="ArgumentNullException">When assemblyType is <value>null</value></exception>
        /// <exception cref="ArgumentException">When the Type does not belong to an assembly</exception>
        public string GetAssemblyFileVersion(Type assemblyType)
        {
            // Looks up the version first by Type under its own lock. On a miss it calls the
            // overload for assemblies while still holding that lock, so the nesting order is the
            // type lock first, then the assembly lock.
            if (assemblyType == null)
                throw new ArgumentNullException("assemblyType");

            string result;
            lock (_assemblyTypeVersionsLock)
            {
                if (!_assemblyTypeVersions.TryGetValue(assemblyType, out result))
                {
                    result = GetAssemblyFileVersion(assemblyType.Assembly);
                    _assemblyTypeVersions[assemblyType] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the file version of the assembly (major.minor.build.rev)
        /// </summary>
        /// <param name="assembly">The assembly to retrieve information about.</param>
        /// <returns></returns>
        public string GetAssemblyFileVersion(System.Reflection.Assembly assembly)
        {
            // The cache is keyed by the assembly's full name, so assemblies with the same identity
            // share one entry.
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            string result;
            lock (_assemblyVersionsLock)
            {
                if (!_assemblyVersions.TryGetValue(assembly.FullName, out result))
                {
                    var attribs = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
                    if (attribs.Length > 0)
                    {
                        var assemblyFileVersionAttribute = attribs[0] as System.Reflection.AssemblyFileVersionAttribute;
                        if (assemblyFileVersionAttribute != null)
                        {
                            result = assemblyFileVersionAttribute.Version;
                        }
                    }

                    if (string.IsNullOrEmpty(result))
                    {
                        result = assembly.GetName().Version.ToString();
                    }

                    _assemblyVersions[assembly.FullName] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// This function loads all of the design time resources needed by the designtimecsscodepaths as well as the
        /// designtimeformattingpaths.  This function is only being called right now by the Form API and the ViewDesigner
        /// when they load controls.  It is important that these function allow the page to come before
        /// it is called.
        /// </summary>
        /// <param name="page">The page instance to load the controls onto.</param>
        /// <param name="loadedDesignTimeCode">All the file names that we loaded based on the resource string</param>
        /// <param name="loadedStyleSheetPath">All the file names that we loaded as CSS</param>
        /// <param name="control">The control whose type we inspect to load resources</param>
        public void EnsureLegacyControlResourcesForDesigner(Page page, List<string> loadedDesignTimeCode, List<string> loadedStyleSheetPath, IControl control)
        {
            // The two lists belong to the caller and hold path keys, not URLs. When the caller
            // passes the same lists for several controls, resources shared between them are
            // registered once. The control must not be null.
            Type type = control.GetType();
            foreach (KeyValuePair<string, string> path in control.DesignFormattingPaths)
            {
                if (!loadedStyleSheetPath.Contains(path.Key))
                {
                    string appResource;

                    // The bundle key uses the simple assembly name: a control type in assembly Foo
                    // looks for "~/Bundles/Css/DT.Foo". Every formatting path of that control then
                    // maps to the same bundle URL.
                    var bundlePath = "~/Bundles/Css/DT." + type.Assembly.GetName().Name;
                    if (this.UseBundledFiles && this.ControlCssBundles.ContainsKey(bundlePath))
                    {
                        appResource = this.ControlCssBundles[bundlePath];
                    }
                    else
                    {
                        // Resolves which assembly in the control's inheritance chain embeds the
                        // file, so the web resource URL points at the right assembly.
                        appResource = page.ClientScript.GetWebResourceUrl(GetResourceType(type, path.Value), path.Value);
                    }

                    // Even though most controls don't use the @import rule, we're using it so it matches the runtime handling too.
                    RegisterStyleSheet(page, appResource, true, false, true, true);
                    loadedStyleSheetPath.Add(path.Key);
                }
            }

            // This first pass registers only code paths that contain JsonResources.axd, so they
            // land in the header before the other design scripts. Passing the type adds the
            // assembly version parameter to their URLs.
            foreach (KeyValuePair<string, string> path in control.DesignCodePaths)
            {
                if (!loadedDesignTimeCode.Contains(path.Key))
                {
                    if (path.Value.IndexOf("JsonResources.axd", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // The key is recorded before registering, so the second loop below skips
                        // this entry.
                        loadedDesignTimeCode.Add(path.Key);
                        RegisterJavaScript(page, path.Value, true, false, true, type);
                    }
                }
            }

            foreach (KeyValuePair<string, string> path in control.DesignCodePaths)
            {
                if (!loadedDesignTimeCode.Contains(path.Key))
                {
                    loadedDesignTimeCode.Add(path.Key);
                    // A value with neither '~' nor '/' is treated as an embedded resource name.
                    // Anything else is treated as a URL and added straight to the header.
                    if (path.Value.IndexOfAny(new char[] { '~', '/' }) == -1)
                    {
                        // Uses the same key pattern as the CSS bundles, with the Js prefix, for
                        // example "~/Bundles/Js/DT.Foo".
                        var bundlePath = "~/Bundles/Js/DT." + type.Assembly.GetName().Name;
                        if (this.UseBundledFiles && this.ControlJsBundles.ContainsKey(bundlePath))
                        {
                            string appResource = this.ControlJsBundles[bundlePath];

                            RegisterJavaScript(page, appResource, true, false);
                        }
                        else
                        {
                            // This branch registers the script through ClientScript instead of
                            // adding a header control, so HasJavaScript does not see it.
                            page.ClientScript.RegisterClientScriptResource(GetResourceType(type, path.Value), path.Value);
                        }
                    }
                    else
                    {
                        RegisterJavaScript(page, path.Value, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a control type's stylesheets at most once per request by keeping a set of
        /// types in HttpContext.Items. The type is added to the set only after all its paths are
        /// handled. With no context, every call processes the paths again.
        /// </summary>
        internal void EnsureClientStylesheets(Page page, Type type, Dictionary<string, string> formattingPaths)
        {
            HttpContext context = GetHttpContext();

            HashSet<Type> alreadyEnsuredTypes = null;
            if (context != null)
            {
                // Optimal runtime is that each control type only is registered once for each page

                alreadyEnsuredTypes = context.Items["SharedEnsuredControlTypesCSS"] as HashSet<Type>;
                if (alreadyEnsuredTypes == null)
                {
                    alreadyEnsuredTypes = new HashSet<Type>();
                    context.Items["SharedEnsuredControlTypesCSS"] = alreadyEnsuredTypes;
                }

                if (alreadyEnsuredTypes.Contains(type))
                {
                    // jump out early since we already ensured this type
                    return;
                }
            }

            if (formattingPaths.Count > 0)
            {
                foreach (KeyValuePair<string, string> formattingPath in formattingPaths)
                {
                    bool registeredAlready = false;
                    // Looks for a literal control in the header whose ID equals the path key, and
                    // treats a match as already registered.
                    for (int i = 0; i < page.Header.Controls.Count; i++)
                    {
                        if (page.Header.Controls[i] is LiteralControl)
                        {
                            LiteralControl literal = (LiteralControl)page.Header.Controls[i];
                            if (literal.ID != null && literal.ID.Equals(formattingPath.Key))
                            {
                                registeredAlready = true;
                                break;
                            }
                        }
                    }

                    if (!registeredAlready)
                    {
                        // The type is resolved per path, because a resource can live in a base
                        // type's assembly.
                        Type resourseType = this.GetResourceType(type, formattingPath.Value);
                        // The bundle key is built from the resource type's assembly, not the
                        // control's. A stylesheet inherited from a base control in assembly Bar
                        // therefore uses "~/Bundles/Css/RT.Bar".
                        var bundlePath = "~/Bundles/Css/RT." + resourseType.Assembly.GetName().Name;
                        if (this.UseBundledFiles && this.ControlCssBundles.ContainsKey(bundlePath))
                        {
                            string appResource = this.ControlCssBundles[bundlePath];
                            RegisterStyleSheet(page, appResource, true, false);
                        }
                        else
                        {
                            AddStyleSheetLink(page, formattingPath.Value, resourseType);
                        }
                    }
                }
            }

            if (alreadyEnsuredTypes != null)
            {
                alreadyEnsuredTypes.Add(type);
            }
        }

        /// <summary>
        /// Works like EnsureClientStylesheets for scripts, but tracks types under its own Items
        /// key, so CSS and JS are deduplicated separately within a request.
        /// </summary>
        internal void EnsureClientScripts(Page page, Type type, Dictionary<string, string> codePaths)
        {
            HttpContext context = GetHttpContext();

            HashSet<Type> alreadyEnsuredTypes = null;
            if (context != null)
            {
                // Optimal runtime is that each control type only is registered once for each page

                alreadyEnsuredTypes = context.Items["SharedEnsuredControlTypesJS"] as HashSet<Type>;
                if (alreadyEnsuredTypes == null)
                {
                    alreadyEnsuredTypes = new HashSet<Type>();
                    context.Items["SharedEnsuredControlTypesJS"] = alreadyEnsuredTypes;
                }

                if (alreadyEnsuredTypes.Contains(type))
                {
                    // jump out early since we already ensured this type
                    return;
                }
            }

            if (codePaths.Count > 0)
            {
                foreach (KeyValuePair<string, string> codePath in codePaths)
                {
                    // Checks the ClientScript include registry by key. The script itself goes into
                    // the header, where RegisterJavaScript also checks for an identical src.
                    if (!page.ClientScript.IsClientScriptIncludeRegistered(codePath.Key))
                    {
                        // This runs even when the value is a bundle URL, so an empty code path
                        // value throws ArgumentNullException here.
                        Type resourceType = this.GetResourceType(type, codePath.Value);
                    
                        string scriptUrl;

                        if (codePath.Value.Contains(JS_BUNDLE_PATH))
                        {
                            scriptUrl = codePath.Value;
                        }
                        else
                        {
                            scriptUrl = page.ClientScript.GetWebResourceUrl(resourceType, codePath.Value);
                        }

                        // No assembly type is passed, so the URL gets only the _v parameter and
                        // not _av.
                        RegisterJavaScript(page, scriptUrl, true, false);
                    }
                }
            }

            if (alreadyEnsuredTypes != null)
            {
                alreadyEnsuredTypes.Add(type);
            }
        }

        /// <summary>
        /// Walks from controlType up through its base types and checks each assembly once for a
        /// manifest resource with exactly this name. For example, if Derived in assembly A extends
        /// Mid in assembly B and only B embeds "x.css", A misses, B matches, and Mid is returned
        /// and cached. Throws when resourceName is empty.
        /// </summary>
        public Type GetResourceType(Type controlType, string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException("resourceName");

            Key<string, string> lookup = new Key<string, string>(resourceName, controlType.FullName);
            Type resolvedType;
            // Every read and write is done under the lock, so only one thread fills in a given
            // resource/type pair.
            lock (_syncResourceType)
            {
                if (!_resolvedResourceTypes.TryGetValue(lookup, out resolvedType))
                {
                    resolvedType = controlType;

                    HashSet<string> allProcessedAssemblies = new HashSet<string>();

                    // The walk stops at BaseControl by comparing full names, so neither
                    // BaseControl's assembly nor anything above it is searched.
                    while (resolvedType != null && resolvedType.FullName != _baseControlTypeFullName)
                    {
                        System.Reflection.Assembly currentAssembly = resolvedType.Assembly;
                        // Base types declared in an assembly that was already checked are skipped,
                        // so each assembly is checked once per walk.
                        if (!allProcessedAssemblies.Contains(currentAssembly.FullName))
                        {
                            HashSet<string> resourceNames;
                            if (!_assemblyResourceNames.TryGetValue(currentAssembly.FullName, out resourceNames))
                            {
                                resourceNames =
                                    new HashSet<string>(currentAssembly.GetManifestResourceNames());
                                _assemblyResourceNames.Add(currentAssembly.FullName, resourceNames);
                            }

                            if (resourceNames.Contains(resourceName) && !_resolvedResourceTypes.ContainsKey(lookup))
                            {
                                _resolvedResourceTypes.Add(lookup, resolvedType);
                                break;
                            }

                            allProcessedAssemblies.Add(currentAssembly.FullName);
                        }

                        resolvedType = resolvedType.BaseType;
                    }

                    // When no assembly matched, the control type itself is cached as the answer
                    // for later calls with the same pair.
                    if (!_resolvedResourceTypes.ContainsKey(lookup))
                    {
                        _resolvedResourceTypes.Add(lookup, controlType);
                    }
                }
            }

            // Only a walk that ran past the top of the hierarchy without a match, and without
            // reaching BaseControl, leaves this null. A cache hit or a match leaves it set.
            if (resolvedType == null)
            {
                throw new Exception(string.Format(Resources.ErrorResourceNotFoundForControlType, resourceName, controlType));
            }

            return resolvedType;
        }
        
        /// <summary>Returns a control object by its full type name</summary>
        /// <param name="fullName">Detailed type, for example "SourceCode.Forms.Controls.Web.TextBox, SourceCode.Forms.Controls.Web.TextBox"</param>
        /// <param name="explorer">Optional explorer to use when loading control types</param>
        public IControl RetrieveControl(string fullName, ControlTypeExplorer explorer = null)
        {
            // The control assemblies are loaded even when fullName is empty. The type must have a
            // public parameterless constructor, and a type that doesn't implement IControl gives
            // null because of the 'as' cast.
            EnsureControlAssembliesLoaded(explorer);

            IControl control = null;

            if (!string.IsNullOrEmpty(fullName))
            {
                Type t = RetrieveType(fullName);
                if (t != null)
                {
                    control = Activator.CreateInstance(t) as IControl;
                }
            }

            return control;
        }

        /// <summary>Ensure that all control assemblies have been loaded into memory before we ask for types.</summary>
        /// <param name="explorer">Optional explorer to use when loading control types</param>
        public void EnsureControlAssembliesLoaded(ControlTypeExplorer explorer = null)
        {
            // Uses double-checked locking, so only the first call loads anything. After that the
            // explorer argument is ignored.
            if (_controlAssemblies == null)
            {
                lock (_controlAssembliesSync)
                {
                    if (_controlAssemblies == null)
                    {
                        if (explorer == null)
                        {
                            explorer =
                                ConnectionClass
                                    .GetInternalFormsManager()
                                    .GetControlTypes();
                        }

                        // Runs under the static lock, which is the only caller in this class that
                        // serialises LoadControlAssemblies.
                        LoadControlAssemblies(explorer.ControlTypes, explorer.Files);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current map, adds an assembly for every referenced file hash not yet present,
        /// then swaps the field in one assignment, so readers see either the old map or the
        /// complete new one. Files with no Data are skipped and never added.
        /// </summary>
        internal void LoadControlAssemblies(IEnumerable<SourceCode.Forms.Management.ControlTypeInfo> controlTypes, FileInfoCollection files)
        {
            Dictionary<string, System.Reflection.Assembly> controlAssemblies = _controlAssemblies == null
                ? new Dictionary<string, System.Reflection.Assembly>()
                : new Dictionary<string, System.Reflection.Assembly>(_controlAssemblies);

            // This must run before the field is replaced, because GetLoadedAssemblies skips hashes
            // already in the current map. For example, with H1 already loaded and types that
            // reference H1 and H2, only H2's bytes are loaded, and H1 comes over from the copy.
            IDictionary<string, System.Reflection.Assembly> loadedAssemblies = GetLoadedAssemblies(controlTypes, files);

            foreach (SourceCode.Forms.Management.ControlTypeInfo controlTypeInfo in controlTypes)
            {
                foreach (ControlTypeImplementation controlTypeImplementation in controlTypeInfo.Implementations)
                {
                    foreach (ControlTypeFile controlTypeFile in controlTypeImplementation.Files)
                    {
                        // The check on the new map means a hash shared by several implementations
                        // or control types is added only once.
                        if (!controlAssemblies.ContainsKey(controlTypeFile.Hash))
                        {
                            if (files.Contains(controlTypeFile.Hash))
                            {
                                FileInfo file = files[controlTypeFile.Hash];
                                
                                if (file.Data != null)
                                {
                                    System.Reflection.Assembly assembly;
                                    // Every hash in files with non-null Data that is missing from
                                    // the old map should have been loaded by GetLoadedAssemblies.
                                    // A miss here throws with the file name.
                                    if (!loadedAssemblies.TryGetValue(file.Hash, out assembly))
                                    {
                                        // this is a "just in case" kind of exception, because it avoids
                                        // a null reference one, and we'll want to know why it happens
                                        throw new Exception(string.Format(Resources.ErrorAssemblyNotLoadedForFile, file.Name));
                                    }
                                    controlAssemblies.Add(controlTypeFile.Hash, assembly);
                                }
                            }
                        }
                    }
                }
            }

            _controlAssemblies = controlAssemblies;
        }

        /// <summary>
        /// Loads an assembly from the raw bytes of each referenced file that has data and isn't
        /// already in _controlAssemblies. It returns the assemblies keyed by the file's hash, and
        /// the indexer assignment lets a repeated hash overwrite its earlier entry.
        /// </summary>
        private IDictionary<string, System.Reflection.Assembly> GetLoadedAssemblies(IEnumerable<SourceCode.Forms.Management.ControlTypeInfo> controlTypes, FileInfoCollection files)
        {
            Dictionary<string, System.Reflection.Assembly> assemblies = new Dictionary<string, System.Reflection.Assembly>();
            foreach(SourceCode.Forms.Management.ControlTypeInfo controlTypeInfo in controlTypes)
            {
                foreach(ControlTypeImplementation controlTypeImplementation in controlTypeInfo.Implementations)
                {
                    foreach(ControlTypeFile controlTypeFile in controlTypeImplementation.Files)
                    {
                        if (_controlAssemblies == null || !_controlAssemblies.ContainsKey(controlTypeFile.Hash))
                        {
                            if (files.Contains(controlTypeFile.Hash))
                            {
                                FileInfo file = files[controlTypeFile.Hash];
                                byte[] uploadData = file.Data;
                                if (uploadData != null)
                                {
                                    assemblies[file.Hash] = System.Reflection.Assembly.Load(uploadData);
                                }
                            }
                        }
                    }
                }
            }

            return assemblies;
        }

        /// <summary>
        /// Works the same way as RetrieveControl, always with the default explorer, and casts the
        /// new instance to IPropertyConfiguration.
        /// </summary>
        public IPropertyConfiguration RetrievePropertyConfigurationControl(string fullName)
        {
            EnsureControlAssembliesLoaded();

            IPropertyConfiguration control = null;

            if (!string.IsNullOrEmpty(fullName))
            {
                Type t = RetrieveType(fullName);
                if (t != null)
                {
                    control = Activator.CreateInstance(t) as IPropertyConfiguration;
                }
            }

            return control;
        }

        /// <summary>
        /// Splits the name at its first comma. "Ns.TextBox, Ns.Lib" gives type "Ns.TextBox" in
        /// assembly "Ns.Lib", and any Version or Culture parts stay with the assembly name for
        /// Assembly.Load.
        /// </summary>
        private Type RetrieveType(string fullName)
        {
            Type t;

            lock (_typeCacheLock)
            {
                if (!this._typeCache.TryGetValue(fullName, out t))
                {
                    int i = fullName.IndexOf(',');
                    // A name with no comma is cached as null. If Assembly.Load throws, the
                    // exception propagates and nothing is cached.
                    if (i >= 0)
                    {
                        string assemblyName = fullName.Substring(i + 1).Trim();
                        string typeName = fullName.Substring(0, i).Trim();
                        System.Reflection.Assembly a = System.Reflection.Assembly.Load(assemblyName);
                        if (a != null)
                        {
                            t = a.GetType(typeName);
                        }
                    }
                    this._typeCache[fullName] = t;
                }
            }

            return t;
        }

        public void ApplyProperties(System.Web.UI.Control control, PropertyCollection propertiesCollection)
        {
            PropertyCollection props = propertiesCollection;
            // Each name is matched to a public property by exact name, and the string value is
            // converted to the property's type. A failure on one property is swallowed so the
            // remaining properties are still applied.
            foreach (string name in props)
            {
                System.Reflection.PropertyInfo pInfo = control.GetType().GetProperty(name);
                if (pInfo != null && pInfo.CanWrite)
                {
                    try
                    {
                        pInfo.SetValue(control, Common.CoherceStringToPropertyType(control.GetType(), name, props[name]), null);
                    }
                    catch (Exception)
                    { 
                        // this should not break the process. we need to avoid when some props doesn't match.
                    }
                }
            }
        }

        /// <summary>
        /// Parses the XML and replaces the control's Styles collection as a whole instead of
        /// merging it.
        /// </summary>
        public void ApplyStyles(IControl control, string styleXml)
        {
            StyleCollection styles = StyleCollection.FromXml(styleXml);
            control.Styles = styles;
        }
       
        private void AddStyleSheetLink(Page page, string styleSheetFileName, Type styleSheetDllType)
        {
            string styleSheetHref;

            if (styleSheetDllType == null || styleSheetFileName.Contains(CSS_BUNDLE_PATH))
            {
                /* This is to support old way to call css. Now we are calling directly the file name. (ex: references in Shared Links controls ) */
                styleSheetHref = styleSheetFileName;
                
            }
            else
            {
                styleSheetHref = page.ClientScript.GetWebResourceUrl(GetResourceType(styleSheetDllType, styleSheetFileName), styleSheetFileName);
            }

            RegisterStyleSheet(page, styleSheetHref, true, false);
        }

        /// <summary>
        /// Adds the file version parameter, skips the existence check and roots the URL.
        /// </summary>
        public bool RegisterJavaScript(Page page, string path)
        {
            return this.RegisterJavaScript(page, path, true, false);
        }

        public bool RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, bool convertToRootedUrl = true, Type assemblyType = null)
        {
            string sFile = convertToRootedUrl ? page.ResolveUrl(path) : path;
            
            if (assemblyType != null)
            {
                if (sFile.IndexOf("?") > 0)
                {
                    sFile = string.Format("{0}&_av={1}", sFile, GetAssemblyFileVersion(assemblyType));
                }
                else
                {
                    sFile = string.Format("{0}?_av={1}", sFile, GetAssemblyFileVersion(assemblyType));
                }
            }

            if (addFileVersion)
            {
                sFile = string.Format(
                    sFile.IndexOf('?') > 0 ? "{0}&_v={1}" : "{0}?_v={1}",
                    sFile,
                    ConnectionClass.GetCurrentFileVersion());
            }
            
            // The duplicate check compares the final URL, version parameters included. The
            // existence check maps the original path and does not cache the result.
            if (!this.HasJavaScript(page, sFile))
            {
                if ( ! validateExists || File.Exists(page.Server.MapPath(path)))
                {
                    HtmlGenericControl jsToAdd = new HtmlGenericControl("script");
                    jsToAdd.Attributes.Add("type", "text/javascript");
                    jsToAdd.Attributes.Add("src", sFile);

                    // Creates a header when the page has none, so the script element has somewhere
                    // to go.
                    if (page.Header == null)
                    {
                        page.Controls.Add(new HtmlHead());
                    }

                    page.Header.Controls.Add(jsToAdd);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at script elements among the header's controls and compares the whole src
        /// value, ignoring case. It returns false when the page has no header.
        /// </summary>
        public bool HasJavaScript(Page page, string path)
        {
            if (page.Header == null)
            {
                return false;
            }

            foreach (Control ctrl in page.Header.Controls)
            {
                HtmlGenericControl gCtrl = ctrl as HtmlGenericControl;
                if (gCtrl != null && gCtrl.TagName.ToLower() == "script")
                {
                    if (path.Equals(gCtrl.Attributes["src"], StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null)
        {
            return this.RegisterStyleSheet(page, path, addFileVersion, validateExists, !this.PostRenderCombiningEnabled, true, assemblyType);
        }

        public bool RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, bool asImport, bool convertToRootedUrl, Type assemblyType = null)
        {
            string sFile = convertToRootedUrl ? page.ResolveUrl(path) : path;

            if (assemblyType != null)
            {
                if (sFile.IndexOf("?", StringComparison.Ordinal) > 0)
                {
                    sFile = string.Format("{0}&_av={1}", sFile, GetAssemblyFileVersion(assemblyType));
                }
                else
                {
                    sFile = string.Format("{0}?_av={1}", sFile, GetAssemblyFileVersion(assemblyType));
                }
            }
            
            if (addFileVersion)
            {
                sFile = string.Format(
                                        sFile.IndexOf('?') > 0 ? "{0}&_v={1}" : "{0}?_v={1}",
                                        sFile,
                                        ConnectionClass.GetCurrentFileVersion());
            }

            bool exists = false;
            // The existence result is cached per original path under its lock, so each path is
            // checked on disk once for the life of the instance.
            if (validateExists)
            {
                lock (_fileSystemSync)
                {
                    if (!this._fileExists.TryGetValue(path, out exists))
                    {
                        exists = File.Exists(page.Server.MapPath(path));
                        this._fileExists[path] = exists;
                    }
                }
            }

            if ((!validateExists || exists) && !HasStyleSheet(page, sFile))
            {
                if (page.Header == null)
                {
                    page.Controls.Add(new HtmlHead());
                }

                if (asImport)
                {
                    // Looks for the first styleImports block that still has room. For example, if
                    // styleImports0 holds 31 imports and styleImports1 holds 5, the loop stops at
                    // styleImports1. If both were full, nextStyleNumber would be 2 and a new
                    // styleImports2 block would be created.
                    HtmlGenericControl styleControlToAdd = null;
                    int nextStyleNumber = 0;
                    foreach (Control control in page.Header.Controls)
                    {
                        if (!string.IsNullOrEmpty(control.ID) && control.ID.StartsWith("styleImports"))
                        {
                            nextStyleNumber++;
                            styleControlToAdd = control as HtmlGenericControl;
                            
                            // See how many import statements exist in this block
                            // The browsers seem to start ignoring @import statements if there are more than 31 statements in a stylesheet!
                            // So we'll chop them up a bit
                            var style = styleControlToAdd.InnerText;
                            var importCount = 0;
                            // Starting at minus the token length makes the first search begin at
                            // index 0. Each later search begins just past the previous match, so
                            // "@import a; @import b;" counts 2.
                            var index = -IMPORT_TOKEN.Length;
                            do
                            {
                                index = style.IndexOf(IMPORT_TOKEN, index + IMPORT_TOKEN.Length, StringComparison.Ordinal);
                                if (index != -1)
                                {
                                    importCount++;
                                }
                            } while (index != -1);
                            if (importCount < 31)
                            {
                                // There is room to add more
                                break;
                            }
                            
                            // There is too much for this existing control, clear it so we'll create another
                            styleControlToAdd = null;
                        }
                    }

                    if (styleControlToAdd == null)
                    {
                        styleControlToAdd = new HtmlGenericControl("style");
                        styleControlToAdd.Attributes.Add("type", "text/css");
                        // nextStyleNumber counts only the blocks visited before a break. A new
                        // block is created only when no break happened, so here it equals the
                        // total number of styleImports blocks and the new ID is unique among them.
                        styleControlToAdd.ID = "styleImports" + nextStyleNumber;
                        page.Header.Controls.Add(styleControlToAdd);
                    }

                    // Double quotes in the URL are encoded as %22 so they cannot end the quoted
                    // url() argument. The text is appended through InnerHtml, and the import count
                    // above reads it back through InnerText.
                    styleControlToAdd.InnerHtml += Environment.NewLine + "@import url(\"" + sFile.Replace("\"", "%22") + "\");";
                }
                else
                {
                    HtmlLink link = new HtmlLink();
                    link.Attributes.Add("type", "text/css");
                    link.Attributes.Add("rel", "stylesheet");
                    link.Href = sFile;

                    page.Header.Controls.Add(link);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws when page is null and returns false for an empty path. It compares the path as
        /// given, as a URL relative to the page, and as an application-rooted URL.
        /// </summary>
        public bool HasStyleSheet(Page page, string path)
        {
            if (page == null)
                throw new ArgumentNullException("page");
            if (!string.IsNullOrEmpty(path))
            {
                // Look for sheet link... 
                // We're looking for link elements with attributes which match path. But...
                // path could be a rooted url, while the attribute may be a relative url, or vice versa.
                // So we need to handle all combinations when matching.
                var clientPath = page.ResolveClientUrl(path);
                var resolvedPath = page.ResolveUrl(path);
                if (page.Header != null)
                {
                    foreach (Control ctrl in page.Header.Controls)
                    {
                        var hCtrl = ctrl as HtmlLink;
                        if (hCtrl != null && hCtrl.TagName.ToLower() == "link")
                        {
                            var href = hCtrl.Attributes["href"];
                            if (!string.IsNullOrEmpty(href))
                            {
                                // Link hrefs must match one of the three forms exactly, ignoring
                                // case.
                                if (href.Equals(path, StringComparison.OrdinalIgnoreCase) ||
                                        href.Equals(clientPath, StringComparison.OrdinalIgnoreCase) ||
                                        href.Equals(resolvedPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    // Look for literal (+style) content prefixed by styleImports
                    foreach (Control ctrl in page.Header.Controls)
                    {
                        var gCtrl = ctrl as HtmlGenericControl;
                        if (gCtrl != null && gCtrl.TagName.ToLower() == "style")
                        {
                            var innerText = gCtrl.InnerText;
                            if (!string.IsNullOrEmpty(innerText))
                            {
                                // Style blocks are searched by substring, so a path that appears
                                // anywhere in an @import entry, even one with a query string after
                                // it, counts as present.
                                if (innerText.IndexOf(path, StringComparison.OrdinalIgnoreCase) != -1 ||
                                        innerText.IndexOf(clientPath, StringComparison.OrdinalIgnoreCase) != -1 ||
                                        innerText.IndexOf(resolvedPath, StringComparison.OrdinalIgnoreCase) != -1)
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
    }
}
