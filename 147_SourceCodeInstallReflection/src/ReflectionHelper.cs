/*
 * Finds every type assignable to a given type by scanning the assemblies in the static
 * TypeLoadDirectory, which GetAllTypes reads on each call. GetValidReflectionFiles lists the
 * candidate dlls, and GetAllTypes loads each one and keeps its matching types. An assembly that
 * fails to load is logged and skipped, so one bad dll does not stop the scan. If no dll yields a
 * match, the types come from the executing assembly instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Pipe-separated wildcard patterns; each is split out and passed to Directory.GetFiles on
        /// its own, because GetFiles accepts a single pattern.
        /// </summary>
        const string validDllFilter = "SourceCode.Install*dll|SourceCode.Configuration*dll";

        /// <summary>
        /// The path to use for loading types.
        /// </summary>
        /// <remarks>Default value is CurrentFolder.</remarks>
        public static string TypeLoadDirectory { get; set; } = DefaultFolderPaths.CurrentFolder;

        /// <summary>
        /// Find all types that are of the specified type
        /// </summary>
        /// <param name="targetType">Type to find</param>
        /// <returns>Returns all types of the specified type</returns>
        public static List<Type> GetAllTypes(Type targetType)
        {
            Log.Write($"Current directory: {TypeLoadDirectory}");
            List<Type> resultTypes = new List<Type>();
            // Types from different dlls are appended in file order, and the target type itself
            // counts as a match if one of these assemblies defines it.
            foreach (var dll in GetValidReflectionFiles(TypeLoadDirectory))
            {
                Log.Write($"Load activities from: {dll}");
                try
                {
                    resultTypes.AddRange(Assembly
                                         .LoadFile(dll)
                                         .GetTypes()
                                         .Where(p => targetType.IsAssignableFrom(p))
                                         .ToList());
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When loading fails here, none of that assembly's types are kept, even ones
                    // that loaded; each LoaderException is logged as an error to show which
                    // dependency failed.
                    Log.Write($"Could not load activities from: {ex}");
                    foreach (var innerEx in ex.LoaderExceptions)
                    {
                        Log.WriteError($"LoaderException: {innerEx}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Write($"Could not load activities from: {ex}");
                }
            }
            // Fallback only when every dll gave nothing, e.g. an empty directory or all loads
            // failed; matches from the dlls suppress it entirely.
            if (resultTypes.Count == 0)
            {
                resultTypes.AddRange(Assembly
                                     .GetExecutingAssembly()
                                     .GetTypes()
                                     .Where(p => targetType.IsAssignableFrom(p))
                                     .ToList());
            }

            Log.Write($"Loaded types {resultTypes.Count}");

            // Sorting by name affects only the debug log; the returned list keeps load order.
            foreach (Type t in resultTypes.OrderBy(a => a.Name))
            {
                Log.WriteDebug(t.Name);
            }

            return resultTypes;
        }

        public static List<string> GetValidReflectionFiles(params string[] typeLoadDirectories)
        {
            List<string> typeLoadFiles = new List<string>();

            foreach (var typeLoadDirectory in typeLoadDirectories)
            {
                foreach (string filter in validDllFilter.Split('|'))
                {
                    // Only the top folder is searched; a directory that does not exist makes
                    // GetFiles throw, and the exception reaches the caller.
                    typeLoadFiles.AddRange(Directory.GetFiles(typeLoadDirectory, filter, SearchOption.TopDirectoryOnly));
                }
            }

            // Test assemblies are dropped by their file-name suffix, ignoring case.
            typeLoadFiles.RemoveAll(f => f.EndsWith("UTest.dll", StringComparison.OrdinalIgnoreCase)
                                         || f.EndsWith("ITest.dll", StringComparison.OrdinalIgnoreCase));

            // Distinct removes repeats, such as the same directory passed twice.
            return typeLoadFiles.Distinct().ToList();
        }
    }
}
