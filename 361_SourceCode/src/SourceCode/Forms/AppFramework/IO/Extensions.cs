using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.Forms.AppFramework.IO
{
    public static class Extensions
    {
        /// <summary>
        /// Gets all the physical files from a given directory given the <see cref="FileWatcherStrategyBase{T}"/>
        /// </summary>
        /// <typeparam name="T">The type that the file watcher strategy returns on processing changes</typeparam>
        /// <param name="strategy">File watcher strategy which implements <see cref="FileWatcherStrategyBase{T}"/></param>
        /// <param name="pathProcessor">A function to process the paths  - used if you need to convert for example from virtual to absolute physical</param>
        /// <returns>A hashset of physical paths that represent files</returns>
        internal static HashSet<string> GetPhysicalFilePaths<T>(this IFileWatcherStrategy<T> strategy, Func<string, string> pathProcessor = null)
        {
            // Paths are collected case-insensitively, so one file reached through two include
            // folders or patterns is added only once.
            var toReturn = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (strategy == null)
            {
                return toReturn;
            }

            if (pathProcessor == null)
            {
                // No path processor - just  identity function
                pathProcessor = (x) => x;
            }

            // Exclude folders go through the same path processor as include folders, so both are
            // compared in the same physical form.
            var excludeDirectories = strategy.ExcludeDirectories.Select(path => pathProcessor(path)).ToArray();

            var excludeExtensions = new HashSet<string>(strategy.ExcludeExtensions, StringComparer.OrdinalIgnoreCase);
            var includeExtensions = new List<string>();
            foreach (var extension in strategy.IncludeExtensions)
            {
                // Each extension becomes a search pattern; ".less" becomes "*.less". With no
                // include extensions, "*.*" lists every file.
                includeExtensions.Add("*" + extension);
            }
            if (includeExtensions.Count == 0)
            {
                includeExtensions.Add("*.*");
            }
            var includeDirectories = new List<string>(strategy.IncludeDirectories);
            if (includeDirectories.Count == 0)
            {
                // With no include folders, the search starts at the application root, "~/". That
                // value only resolves if pathProcessor maps virtual paths.
                includeDirectories.Add("~/");
            }

            foreach (var includeDirectory in includeDirectories)
            {
                string physicalPath = pathProcessor(includeDirectory);
                // Include folders that do not map to an existing directory are skipped silently.
                if (!Directory.Exists(physicalPath))
                {
                    continue;
                }

                foreach (var pattern in includeExtensions)
                {
                    foreach (string file in Directory.EnumerateFiles(physicalPath, pattern,
                        SearchOption.AllDirectories))
                    {
                        if (excludeExtensions.Count > 0 && excludeExtensions.Contains(Path.GetExtension(file)))
                        {
                            continue;
                        }

                        bool included = false;
                        foreach (string path in excludeDirectories)
                        {
                            // This is an ordinal, case-sensitive prefix test against the processed
                            // exclude paths, unlike the case-insensitive checks in
                            // WillProcessChange.
                            if (file.StartsWith(path))
                            {
                                // Despite its name, this flag marks a file that falls under an
                                // excluded folder.
                                included = true;
                                break;
                            }
                        }

                        if (!included)
                        {
                            toReturn.Add(file);
                        }
                    }
                }
            }

            return toReturn;
        }
    }
}
