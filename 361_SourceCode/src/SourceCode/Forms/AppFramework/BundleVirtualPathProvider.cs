using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using SourceCode.Forms.Utilities;


namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Class for getting embedded resources from assemblies
    /// </summary>
    public class BundleVirtualPathProvider : VirtualPathProvider
    {
        /// <summary>
        /// The separator used in embedded resource virtual paths
        /// </summary>
        public const char _ASSEMBLY_RESOURCE_SEPARATOR = '$';

        /// <summary>
        /// The separator used when concatinating assembly names
        /// </summary>
        public const char _SPLIT_RESOURCE_SEPARATOR = '#';

        /// <summary>
        /// Every non-embedded path and every directory lookup is passed on to this provider.
        /// </summary>
        private VirtualPathProvider _previousProvider;

        /// <summary>
        /// Determines whether the specified path is an embedded resource path
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if is embedded resource path; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsEmbeddedPath(string path)
        {
            // Any '$' anywhere in the path marks it as embedded, including in directory parts or
            // the query.
            if (path.Contains(_ASSEMBLY_RESOURCE_SEPARATOR))
                return true;
            return false;
        }

        /// <summary>
        /// Gets the name of the embedded resource.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetEmbeddedResourceName(string path)
        {
            string[] parsedResourceData = path.Split(_ASSEMBLY_RESOURCE_SEPARATOR);
            // The third '$'-separated field is the manifest resource name; a path with fewer than
            // three fields throws IndexOutOfRangeException.
            return parsedResourceData[2];
        }

        /// <summary>
        /// Gets the name of the embedded resource assembly.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetEmbeddedResourceAssemblyName(string path)
        {
            // Only the last path segment is kept; the "~/" test after this can only match if no
            // '/' was left.
            if (path.Contains("\\"))
            {
                path = path.Substring(path.LastIndexOf('\\') + 1);
            }
            if (path.Contains("/"))
            {
                path = path.Substring(path.LastIndexOf('/') + 1);
            }
            if (path.Contains("~/"))
            {
                path = path.Replace("~/", "");
            }

            // A '#' form carries the assembly name directly before the '#'; otherwise the first
            // '$' field is a numeric index.
            if (path.Contains(_SPLIT_RESOURCE_SEPARATOR))
            {
                string splitAssemblyName = path.Substring(0, path.IndexOf(_SPLIT_RESOURCE_SEPARATOR));
                if (!BundlingUtility.EmbeddedBundledAssemblies.Contains(splitAssemblyName, StringComparer.OrdinalIgnoreCase))
                {
                    throw new FileNotFoundException("Assembly is not a bundled assembly.", splitAssemblyName);
                }
                return splitAssemblyName;
            }

            string[] parsedResourceData = path.Split(_ASSEMBLY_RESOURCE_SEPARATOR);

            // Throws FormatException when the first field is not a number.
            int assemblyIndex = Int32.Parse(parsedResourceData[0]);

            Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "GetEmbeddedResourceAssemblyName", string.Format("Returning BundlingUtility.EmbeddedBundledAssemblies[{0}]", assemblyIndex));

            return BundlingUtility.EmbeddedBundledAssemblies[assemblyIndex];
        }

        /// <summary>
        /// Gets the name of the embedded resource class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetEmbeddedResourceClassName(string path)
        {
            string[] parsedResourceData = path.Split(_ASSEMBLY_RESOURCE_SEPARATOR);

            // The second '$' field is an index into the bundled class name list; here the whole
            // path is split, not just its last segment.
            int classIndex = Int32.Parse(parsedResourceData[1]);

            Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "GetEmbeddedResourceClassName", string.Format("Returning BundlingUtility.EmbeddedBundledClassNames[{0}]", classIndex));

            return BundlingUtility.EmbeddedBundledClassNames[classIndex];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BundleVirtualPathProvider"/> class.
        /// </summary>
        /// <param name="previousProvider">The previous provider.</param>
        public BundleVirtualPathProvider(VirtualPathProvider previousProvider)
        {
            _previousProvider = previousProvider;
        }

        /// <summary>
        /// When overridden in a derived class, determines whether a virtual file exists.
        /// </summary>
        /// <param name="virtualPath">the virtual path</param>
        /// <returns>
        /// <b>true</b> if the virtual file exists; otherwise, <b>false</b>. The default is <b>false</b>.
        /// </returns>
        public override bool FileExists(string virtualPath)
        {
            if (IsEmbeddedPath(virtualPath) == true)
            {
                try
                {
                    // Only FileNotFoundException from Assembly.Load is caught; a missing resource
                    // name gives null from GetManifestResourceInfo and falls through to return
                    // false.
                    if (Assembly.Load(GetEmbeddedResourceAssemblyName(virtualPath)).GetManifestResourceInfo(GetEmbeddedResourceName(virtualPath)) != null)
                    {
                        Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "FileExists", string.Format("virtualPath='{0}' Is GetEmbeddedResourceName. Return: true", virtualPath), LogType.Trace);
                        return true;
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
            else
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "FileExists", string.Format("virtualPath='{0}' not embeded", virtualPath), LogType.Trace);
                // Non-embedded paths go straight to the previous provider; an embedded path that
                // cannot be resolved is never passed on.
                return _previousProvider.FileExists(virtualPath);
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "FileExists", string.Format("virtualPath='{0}'. Return: false", virtualPath), LogType.Trace);
            return false;
        }

        /// <summary>
        /// Creates the virtual path dependancy list.
        /// </summary>
        /// <param name="virtualPathDependencies">The virtual path dependencies.</param>
        /// <returns></returns>
        public static List<string> CreateVirtualPathDependancyList(IEnumerable virtualPathDependencies)
        {
            List<string> newDependancyCollection = new List<string>();
            foreach (string virtualPathDependancy in virtualPathDependencies)
            {
                // Embedded paths are dropped because the previous provider cannot watch files that
                // live inside assemblies.
                if (IsEmbeddedPath(virtualPathDependancy) == false)
                {
                    newDependancyCollection.Add(virtualPathDependancy);
                }
            }
            Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "CreateVirtualPathDependancyList", string.Format("newDependancyCollection.Count={0}", newDependancyCollection.Count), LogType.Trace);
            return newDependancyCollection;
        }

        /// <summary>
        /// Creates a cache dependency based on the specified virtual paths.
        /// </summary>
        /// <param name="virtualPath">The path to the primary virtual resource.</param>
        /// <param name="virtualPathDependencies">An array of paths to other resources required by the primary virtual resource.</param>
        /// <param name="utcStart">The UTC time at which the virtual resources were read.</param>
        /// <returns>
        /// A <see cref="T:System.Web.Caching.CacheDependency"/> object for the virtual resources.
        /// </returns>
        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "GetCacheDependency", string.Format("virtualPath='{0}'. utcStart={1}", virtualPath, utcStart));

            List<string> newDependancyCollection = CreateVirtualPathDependancyList(virtualPathDependencies);
            if (newDependancyCollection.Count > 0)
            {
                // A dependency exists only when at least one real file remains, so a resource with
                // only embedded dependencies gets none.
                return _previousProvider.GetCacheDependency(virtualPath, newDependancyCollection, utcStart);
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "GetCacheDependency", "Nothing found!", LogType.Trace);
            return null;
        }

        /// <summary>
        /// Gets the virtual directory from a specified path.
        /// </summary>
        /// <param name="virtualDir">The path to the virtual directory.</param>
        /// <returns>
        /// A <see cref="T:System.Web.Hosting.VirtualDirectory"/> of files and subdirectories in the requested directory.
        /// </returns>
        public override VirtualDirectory GetDirectory(string virtualDir)
        {
            return _previousProvider.GetDirectory(virtualDir);
        }

        /// <summary>
        /// Determines whether the directory at the specified virtual path exists.
        /// </summary>
        /// <param name="virtualDir">The path to the virtual directory.</param>
        /// <returns>
        /// <b>true</b> if specified directory exists; otherwise, <b>false</b> if the directory does not exist or the directory is empty. The default is <b>false</b>.
        /// </returns>
        public override bool DirectoryExists(string virtualDir)
        {
            return _previousProvider.DirectoryExists(virtualDir);
        }

        /// <summary>
        /// Gets a virtual file from a virtual path.
        /// </summary>
        /// <param name="virtualPath">The path to an item in the virtual file system.</param>
        /// <returns>
        /// A <see cref="T:System.Web.Hosting.VirtualFile"/> of files.
        /// </returns>
        public override VirtualFile GetFile(string virtualPath)
        {
            // Is this a request for an embedded file?
            if (IsEmbeddedPath(virtualPath))
            {
                // GetManifestResourceStream returns null for an unknown name, and that null is
                // passed into EmbeddedVirtualFile unchecked.
                Stream embeddedResourceStream = Assembly.Load(GetEmbeddedResourceAssemblyName(virtualPath)).GetManifestResourceStream(GetEmbeddedResourceName(virtualPath));
                Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "GetFile", string.Format("EmbeddedPath found: virtualPath={0}", virtualPath), LogType.Trace);
                return new EmbeddedVirtualFile(virtualPath, embeddedResourceStream);
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.Bundling, "BundleVirtualPathProvider", "GetFile", string.Format("EmbeddedPath using _previousProvider: virtualPath={0}", virtualPath), LogType.Trace);

            return _previousProvider.GetFile(virtualPath);
        }

        /// <summary>
        /// Embedded virtual file class
        /// </summary>
        public class EmbeddedVirtualFile : VirtualFile
        {
            private Stream _stream;

            /// <summary>
            /// Initializes a new instance of the <see cref="EmbeddedVirtualFile"/> class.
            /// </summary>
            /// <param name="virtualPath">The virtual path.</param>
            /// <param name="stream">The stream.</param>
            public EmbeddedVirtualFile(string virtualPath, Stream stream)
                : base(virtualPath)
            {
                // The stream is opened once, when GetFile is called, and is held by this file
                // object.
                _stream = stream;
            }

            /// <summary>
            /// When overridden in a derived class, returns a read-only stream to the virtual resource.
            /// </summary>
            /// <returns>
            /// A read-only stream to the virtual resource.
            /// </returns>
            public override Stream Open()
            {
                // Every Open call returns the same stream instance, so after the first reader has
                // consumed or closed it, later reads get nothing.
                return _stream;
            }
        }
    }
}
