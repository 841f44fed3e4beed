/*
 * Script bundle that joins files with ";\r\n" and applies JsBundleTransform to the whole response.
 * Embedded resources are added by encoding the owning assembly and class as indexes into
 * BundlingUtility's shared lists, so later steps can decode the virtual path back to them.
 */
using System;
using System.Web.Optimization;
using Microsoft.Ajax.Utilities;

namespace SourceCode.Forms.AppFramework
{
    public class JsBundle : Bundle
    {
        public JsBundle(string virtualPath, CodeSettings codeSettings)
            : this(virtualPath, codeSettings, null)
        {
        }

        public JsBundle(string virtualPath, CodeSettings codeSettings, string cdnPath)
            : base(virtualPath
                , cdnPath
                , new[] { new JsBundleTransform(codeSettings) })
        {
            // The separator ends each file's last statement, so a file without a trailing
            // semicolon cannot merge into the next one.
            ConcatenationToken = ";\r\n";
        }

        /// <summary>
        /// Rewrites the caller's array in place; an empty array registers nothing and includes
        /// nothing.
        /// </summary>
        public Bundle IncludeEmbedded(string assemblyName, string className, params string[] embeddedResourceNames)
        {
            for (int i=0;i < embeddedResourceNames.Length; i++)
            {
                if (!BundlingUtility.EmbeddedBundledAssemblies.Contains(assemblyName))
                    BundlingUtility.EmbeddedBundledAssemblies.Add(assemblyName);
                if (!BundlingUtility.EmbeddedBundledClassNames.Contains(className))
                    BundlingUtility.EmbeddedBundledClassNames.Add(className);

                // Example: the first registered assembly and class with resource "x.js" give
                // "~/0$0$x.js".
                embeddedResourceNames[i] = "~/" + BundlingUtility.EmbeddedBundledAssemblies.IndexOf(assemblyName) + '$' + BundlingUtility.EmbeddedBundledClassNames.IndexOf(className) + '$' + embeddedResourceNames[i];
            }
            return this.Include(embeddedResourceNames);

        }

        /// <summary>
        /// Same encoding for one resource, with per-item transforms passed on to Include.
        /// </summary>
        public Bundle IncludeEmbedded(string assemblyName, string className, string embeddedResourceName, params IItemTransform[] transforms)
        {
            if (!BundlingUtility.EmbeddedBundledAssemblies.Contains(assemblyName))
                BundlingUtility.EmbeddedBundledAssemblies.Add(assemblyName);
            if (!BundlingUtility.EmbeddedBundledClassNames.Contains(className))
                BundlingUtility.EmbeddedBundledClassNames.Add(className);

            embeddedResourceName = "~/" + BundlingUtility.EmbeddedBundledAssemblies.IndexOf(assemblyName) + '$' + BundlingUtility.EmbeddedBundledClassNames.IndexOf(className) + '$' + embeddedResourceName;
            return this.Include(embeddedResourceName, transforms);

        }
    }
}
