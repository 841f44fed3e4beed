/*
 * Builds static script and style bundle files on disk and decides, each time a bundle is
 * requested, whether that file can be reused or must be rebuilt. The public
 * CheckCreatePhysicalBundle overloads gather the current version info from assemblies and an
 * optional directory of .css files. They then compare it with the stored .bdl lines. On a match
 * they point the bundle's registered URL at the static file. GenerateStaticBundleFiles writes
 * content and .bdl together and registers the same kind of URL, so both paths fill the same
 * ControlUtils dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Hosting;
using System.Web.Optimization;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Writes the site's bundles as static files under the static file generation path (StaticFileGenerationPath,
    /// "Content" by default): each bundle's files joined into Bundles/Js/{name}.js or Bundles/Css/{name}.css, beside a
    /// {name}.bdl file that holds the version info (one CSV line per assembly or file) the bundle was made from.
    /// A bundle is made again when its .bdl is missing or its version info differs from the current one.
    /// </summary>
    public class BundlingFileGenerator : IBundlingFileGenerator
    {
        private static BundlingFileGenerator _instance;

        public static BundlingFileGenerator Instance
        {
            // Created on first read; the internal setter lets another instance take its place.
            get { return _instance ?? (_instance = new BundlingFileGenerator()); }
            internal set { _instance = value; }
        }

        /// <summary>
        /// The hash algorithm files are compared by (Forms.Bundling.FileHashAlgorithm, MD5 by default; "none" compares
        /// dates and sizes only).
        /// </summary>
        internal static string FileHashAlgorithm
        {
            get { return ConfigurationManager.AppSettings["Forms.Bundling.FileHashAlgorithm"] ?? "MD5"; }
        }

        internal static bool UseFileHashAlgorithm
        {
            // An empty or whitespace setting also turns hashing off, because the "MD5" default
            // applies only when the key is absent.
            get { return !String.IsNullOrWhiteSpace(FileHashAlgorithm) && !String.Equals(FileHashAlgorithm, "none", StringComparison.OrdinalIgnoreCase); }
        }

        internal static string StaticFileGenerationPath
        {
            // Leading and trailing slashes and tildes are stripped, so "~/Static/" becomes
            // "Static" and fits between the "~/" and "/Bundles" added by callers.
            get { return (ConfigurationManager.AppSettings["StaticFileGenerationPath"] ?? "Content").Trim('/', '~'); }
        }

        public string BaseGenerationPath
        {
            get
            {
                string path = DirectoryHelper.MapVirtualPath("~/" + StaticFileGenerationPath + "/Bundles");
                // The result always ends in exactly one separator, whether or not the mapped path
                // had one.
                return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }

        public bool CheckCreatePhysicalBundle(string bundleName, List<Assembly> assemblies, Dictionary<string, string> assemblyFileHashes, bool isCssBundle, bool onlyVerifyFirstAssembly = false, string bundleIncludeDirectory = null, List<string> bundleIncludeDirectoryExclusions = null)
        {
            // With onlyVerifyFirstAssembly only the first assembly is compared; an empty list
            // gives no assembly entries.
            IEnumerable<Assembly> verified = onlyVerifyFirstAssembly ? assemblies.Take(1) : assemblies;
            var current = GetGenerationAssemblyVersionsForBundle(verified, assemblyFileHashes);
            // Directory entries follow the assembly entries, so the .css files in the include
            // directory also decide whether the bundle is rebuilt.
            current.AddRange(GetDirectoryVersions(bundleIncludeDirectory, bundleIncludeDirectoryExclusions));
            return CheckCreatePhysicalBundle(bundleName, current, isCssBundle);
        }

        public bool CheckCreatePhysicalBundle(string bundleName, Assembly assembly, Dictionary<string, string> assemblyFileHashes, bool isCssBundle, string bundleIncludeDirectory = null, List<string> bundleIncludeDirectoryExclusions = null)
        {
            // With a single assembly, onlyVerifyFirstAssembly makes no difference, so false is
            // passed.
            return CheckCreatePhysicalBundle(bundleName, new List<Assembly> { assembly }, assemblyFileHashes, isCssBundle, false, bundleIncludeDirectory, bundleIncludeDirectoryExclusions);
        }

        /// <summary>
        /// Also serves the overloads the site calls without hashes and type (a script bundle).
        /// </summary>
        public bool CheckCreatePhysicalBundle(string bundleName, Assembly assembly, Dictionary<string, string> assemblyFileHashes = null)
        {
            // Passing false makes these calls script bundles.
            return CheckCreatePhysicalBundle(bundleName, assembly, assemblyFileHashes, false);
        }

        public bool CheckCreatePhysicalBundle(string bundleName, List<Assembly> assemblies, Dictionary<string, string> assemblyFileHashes)
        {
            return CheckCreatePhysicalBundle(bundleName, assemblies, assemblyFileHashes, false);
        }

        /// <summary>
        /// True when the bundle must be built: bundled files are off, or its .bdl is missing or tells of other
        /// versions. Otherwise the bundle's static file is registered as the bundle's URL.
        /// </summary>
        private bool CheckCreatePhysicalBundle(string bundleName, List<StaticBundleFileVersionInfo> current, bool isCssBundle)
        {
            if (!BundlingUtility.UseBundledFiles)
            {
                return true;
            }

            string versionFile = GetPhysicalPath(bundleName, ".bdl", isCssBundle);
            if (!File.Exists(versionFile))
            {
                return true;
            }

            // Lines for which GenerateVersionInfoItemFromCsv returns null are dropped before
            // comparing.
            var stored = File.ReadAllLines(versionFile)
                .Select(StaticBundleFileVersionInfo.GenerateVersionInfoItemFromCsv)
                .Where(item => item != null)
                .ToList();
            // Matching is by FilePath, not by position, so line order in the .bdl does not matter.
            // For example, 2 stored lines against 3 current items means a rebuild, as does one
            // item whose stored twin IsFileModified reports as changed.
            if (stored.Count != current.Count || current.Any(item => !stored.Any(s => s.FilePath == item.FilePath && !s.IsFileModified(item))))
            {
                return true;
            }

            // The _gv query comes from the stored versions, so the URL changes whenever the
            // versions it was built from change.
            string url = GetStaticBundlePath(bundleName, (isCssBundle ? ".css" : ".js") + "?_gv=" + StaticBundleFileVersionInfo.GetVersionHashCode(stored), isCssBundle);
            var bundles = isCssBundle ? ControlUtils.Instance.ControlCssBundles : ControlUtils.Instance.ControlJsBundles;
            // The key is the same bundle virtual path that GenerateStaticBundleFiles uses, so both
            // paths overwrite one entry.
            bundles[GetBundleVirtualPath(bundleName, isCssBundle)] = url;
            return false;
        }

        /// <summary>
        /// Joins each bundle's files (read through the bundle table's virtual path provider, each through its
        /// item transforms) with the bundle's token and writes it with its version info.
        /// </summary>
        public void GenerateStaticBundleFiles(Dictionary<string, List<StaticBundleFileVersionInfo>> _bundleFilesToBeProcessed)
        {
            foreach (var entry in _bundleFilesToBeProcessed)
            {
                // A key with no matching bundle in the bundle table is skipped, and nothing is
                // written for it.
                Bundle bundle = BundleTable.Bundles.FirstOrDefault(b => String.Equals(b.Path, entry.Key, StringComparison.OrdinalIgnoreCase));
                if (bundle == null)
                {
                    continue;
                }

                // Any key without the Css prefix is treated as script. The name is the last
                // segment, so "~/Bundles/Js/forms" gives "forms".
                bool isCssBundle = entry.Key.StartsWith("~/Bundles/Css/", StringComparison.OrdinalIgnoreCase);
                string bundleName = entry.Key.Substring(entry.Key.LastIndexOf('/') + 1);
                // Items are joined in bundle order, with a new line when the bundle has no token.
                string content = String.Join(bundle.ConcatenationToken ?? Environment.NewLine, bundle.Items.Select(item => ReadItem(bundle, item)));

                string bundleFile = GetPhysicalPath(bundleName, isCssBundle ? ".css" : ".js", isCssBundle);
                // This creates the Css or Js folder on first use and does nothing if it exists.
                Directory.CreateDirectory(Path.GetDirectoryName(bundleFile));
                File.WriteAllText(bundleFile, content, Encoding.UTF8);
                // Assembly entries get an "assemblyInfo=" prefix; CheckCreatePhysicalBundle reads
                // these lines back through GenerateVersionInfoItemFromCsv.
                File.WriteAllLines(GetPhysicalPath(bundleName, ".bdl", isCssBundle), entry.Value.Select(item => (item.IsAssembly ? "assemblyInfo=" : "") + item.CreateCsvRepresentation(item.IsAssembly)));

                // The hash is computed as in CheckCreatePhysicalBundle, but from the versions just
                // written rather than read back.
                string url = GetStaticBundlePath(bundleName, (isCssBundle ? ".css" : ".js") + "?_gv=" + StaticBundleFileVersionInfo.GetVersionHashCode(entry.Value), isCssBundle);
                var bundles = isCssBundle ? ControlUtils.Instance.ControlCssBundles : ControlUtils.Instance.ControlJsBundles;
                bundles[entry.Key] = url;
                Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, $"Generated static bundle {bundleFile}", LogType.Info);
            }
        }

        public List<StaticBundleFileVersionInfo> GetGenerationAssemblyVersionsForBundle(IEnumerable<Assembly> assembyList, Dictionary<string, string> assemblyFileHashes)
        {
            // One entry per assembly, in the list's order; a null hash dictionary is passed on to
            // Init unchanged.
            return assembyList.Select(assembly => GetGenerationAssemblyVersionForBundle(assembly, assemblyFileHashes)).ToList();
        }

        public List<StaticBundleFileVersionInfo> GetGenerationAssemblyVersionsForBundle(Assembly assembly, Dictionary<string, string> assemblyFileHashes)
        {
            return new List<StaticBundleFileVersionInfo> { GetGenerationAssemblyVersionForBundle(assembly, assemblyFileHashes) };
        }

        /// <summary>
        /// Also serves the call without hashes.
        /// </summary>
        public List<StaticBundleFileVersionInfo> GetGenerationAssemblyVersionsForBundle(Assembly assembly)
        {
            return GetGenerationAssemblyVersionsForBundle(assembly, null);
        }

        public StaticBundleFileVersionInfo GetGenerationAssemblyVersionForBundle(Assembly assembly, Dictionary<string, string> assemblyFileHashes)
        {
            var info = new StaticBundleFileVersionInfo();
            info.Init(assembly, assemblyFileHashes);
            return info;
        }

        public string GetStaticBundlePath(string bundleName, string fileExtension, bool isCssBundle)
        {
            // The extension may carry a query. For example, "forms" with ".css?_gv=7" as a style
            // bundle gives "~/Content/Bundles/Css/forms.css?_gv=7" under the default path.
            return "~/" + StaticFileGenerationPath + "/Bundles/" + (isCssBundle ? "Css/" : "Js/") + bundleName + fileExtension;
        }

        private string GetPhysicalPath(string bundleName, string extension, bool isCssBundle)
        {
            // This is the disk counterpart of GetStaticBundlePath. For example, "forms" with
            // ".bdl" as a script bundle gives BaseGenerationPath plus Js and forms.bdl.
            return Path.Combine(BaseGenerationPath, isCssBundle ? "Css" : "Js", bundleName + extension);
        }

        private static string GetBundleVirtualPath(string bundleName, bool isCssBundle)
        {
            // The prefixes match the one GenerateStaticBundleFiles tests, so keys made here and
            // there agree.
            return (isCssBundle ? "~/Bundles/Css/" : "~/Bundles/Js/") + bundleName;
        }

        private static IEnumerable<StaticBundleFileVersionInfo> GetDirectoryVersions(string directory, List<string> exclusions)
        {
            // A null, empty or missing directory adds nothing, leaving only assembly entries to
            // compare.
            if (String.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return Enumerable.Empty<StaticBundleFileVersionInfo>();
            }

            // The search takes only .css files, in all subfolders. Exclusions match the bare file
            // name without regard to case, so one name excludes that file in every folder. The
            // ordinal sort gives the same order on every run.
            return Directory.GetFiles(directory, "*.css", SearchOption.AllDirectories)
                .Where(file => exclusions == null || !exclusions.Contains(Path.GetFileName(file), StringComparer.OrdinalIgnoreCase))
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => new StaticBundleFileVersionInfo(file));
        }

        private static string ReadItem(Bundle bundle, string virtualPath)
        {
            string content;
            // The bundle table's provider is tried first, then the hosting environment's. A file
            // neither provider has is read from the mapped disk path.
            VirtualPathProvider provider = BundleTable.VirtualPathProvider ?? HostingEnvironment.VirtualPathProvider;
            if (provider != null && provider.FileExists(virtualPath))
            {
                using (var reader = new StreamReader(provider.GetFile(virtualPath).Open()))
                {
                    content = reader.ReadToEnd();
                }
            }
            else
            {
                content = File.ReadAllText(DirectoryHelper.MapVirtualPath(virtualPath));
            }

            IItemTransform[] transforms;
            // Transforms run in array order, each taking the previous one's output; items without
            // transforms are returned as read.
            if (bundle.ItemTransforms.TryGetValue(virtualPath, out transforms))
            {
                foreach (IItemTransform transform in transforms)
                {
                    content = transform.Process(virtualPath, content);
                }
            }

            return content;
        }
    }
}
