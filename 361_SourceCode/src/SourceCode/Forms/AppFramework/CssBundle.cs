using System;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.Optimization;
using SourceCode.Forms.Utilities;
using Microsoft.Ajax.Utilities;
using System.Collections.Generic;
using System.Web.UI;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Extension of the Bundle class
    /// <para>
    /// Handles manual inclusion of files and embedded resources, as well as calculating the bundle's virtual path
    /// </para>
    /// </summary>
    public class CssBundle : Bundle
    {
        /// <summary>
        /// Initializes a new instance of the CssBundle class with the specified virtual path and Css minifier settings.
        /// </summary>
        /// <param name="virtualPath">The virtual path that is used to reference the bundle in markup.</param>
        /// <param name="cssSettings">Settings to use when minifying Css</param>
        public CssBundle(string virtualPath, CssSettings cssSettings)
            : this(virtualPath, cssSettings, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CssBundle class with the specified virtual path, Css minifier settings and the CDN path.
        /// </summary>
        /// <param name="virtualPath">The virtual path that is used to reference the bundle in markup.</param>
        /// <param name="cdnPath">The virtual path to use when referencing the bundle in markup in production</param>
        /// <param name="cssSettings">Settings to use when minifying Css</param>
        public CssBundle(string virtualPath, CssSettings cssSettings, string cdnPath)
            : base(virtualPath, cdnPath, new[] { new CssBundleTransform(cssSettings) })
        {
            // CRLF between items stops a file with no trailing newline from merging its last rule
            // with the next file's first line.
            this.ConcatenationToken = "\r\n";
        }

        /// <summary>
        /// Creates and adds items to the bundle
        /// </summary>
        /// <param name="assemblyName">The name of the Assembly where the resource is embedded.</param>
        /// <param name="className">The class containing the collection of resources.</param>
        /// <param name="embeddedResourceNames">Collection of embedded resource names</param>
        public Bundle IncludeEmbedded(string assemblyName, string className, params string[] embeddedResourceNames)
        {
            for (int i = 0; i < embeddedResourceNames.Length; i++)
            {
                if (!BundlingUtility.EmbeddedBundledAssemblies.Contains(assemblyName))
                    BundlingUtility.EmbeddedBundledAssemblies.Add(assemblyName);

                if (!BundlingUtility.EmbeddedBundledClassNames.Contains(className))
                    BundlingUtility.EmbeddedBundledClassNames.Add(className);

                // Resulting path format is "~/{assemblyIndex}${classIndex}${name}", for example
                // "~/0$2$Styles.css"; the indexes point into shared static lists, so their order
                // must stay stable for the life of the process.
                embeddedResourceNames[i] = "~/" + BundlingUtility.EmbeddedBundledAssemblies.IndexOf(assemblyName) + '$' + BundlingUtility.EmbeddedBundledClassNames.IndexOf(className) + '$' + embeddedResourceNames[i];
            }

            return this.Include(embeddedResourceNames);
        }

        /// <summary>
        /// Creates and adds items to the bundle
        /// </summary>
        /// <param name="assemblyName">The name of the Assembly where the resource is embedded.</param>
        /// <param name="className">The class containing the collection of resources.</param>
        /// <param name="embeddedResourceName">Name of the embedded resource name</param>
        /// <param name="transforms">Any transforms to apply to this bundle item.</param>
        public Bundle IncludeEmbedded(string assemblyName, string className, string embeddedResourceName, params IItemTransform[] transforms)
        {
            if (!BundlingUtility.EmbeddedBundledAssemblies.Contains(assemblyName))
                BundlingUtility.EmbeddedBundledAssemblies.Add(assemblyName);

            if (!BundlingUtility.EmbeddedBundledClassNames.Contains(className))
                BundlingUtility.EmbeddedBundledClassNames.Add(className);

            // Same encoding as the multi-item overload; the indexes stay valid only while entries
            // are never removed from the shared lists.
            embeddedResourceName = "~/" + BundlingUtility.EmbeddedBundledAssemblies.IndexOf(assemblyName) + '$' + BundlingUtility.EmbeddedBundledClassNames.IndexOf(className) + '$' + embeddedResourceName;

            return this.Include(embeddedResourceName, transforms);
        }

       /// <summary>
        /// Recursively goes through all the files and directories and creates a CssBundleItem in the passed bundle for all the Css files found
        /// </summary>
        public static void IncludeDirectory(string bundleVirtualPath, string directoryVirtualPath, string searchPattern, bool searchSubdirectories, List<CssBundle> cssBundles, CssSettings cssSettings, CssBundleItemTransform itemTransform)
        {
            // A null list is replaced locally, so the caller never sees bundles created for it.
            if (cssBundles == null)
                cssBundles = new List<CssBundle>();

            // The first bundle gets the suffix "0"; all files are added to the last bundle in the
            // list.
            if (cssBundles.Count == 0)
                cssBundles.Add(new CssBundle(bundleVirtualPath+"0", cssSettings));
                

            DirectoryInfo directory = new DirectoryInfo(DirectoryHelper.MapVirtualPath(directoryVirtualPath));

            foreach (FileInfo file in directory.GetFiles(searchPattern))
            {
                int nbrClasses = 0;
                bool commentFound = false;

                using (var reader = new StreamReader(file.FullName))
                {
                    string content = reader.ReadToEnd();
                    // The rule and selector count is computed but not used when including the
                    // file.
                    for(int i = 0 ; i < content.Length; i++)
                    {
                        if (content[i] == '{')
                        {
                            nbrClasses += 1;
                            commentFound = true;
                        }
                        else if (!commentFound && content[i] == ',')
                            nbrClasses += 1;
                        else if (content[i] == '}')
                            commentFound = false;
                    }
                }

                cssBundles[cssBundles.Count - 1].Include(directoryVirtualPath + "/" + file.Name, itemTransform);
            }

            if (searchSubdirectories)
            {
                foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                {
                    // Subdirectories are included after the files of the current directory, depth
                    // first.
                    IncludeDirectory(bundleVirtualPath, directoryVirtualPath + "/" + subDirectory.Name, searchPattern, searchSubdirectories, cssBundles, cssSettings, itemTransform);
                }
            }
        }
    }
}
