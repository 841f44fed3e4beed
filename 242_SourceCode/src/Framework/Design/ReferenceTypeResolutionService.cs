/*
 * Finds assemblies for design-time use from an assembly name or a file path, and records each one
 * it finds. Construction first builds a list of search folders from the current framework path and
 * the registry. It then caches an entry for every assembly already loaded in the AppDomain.
 * Resolve, called directly or through ReferenceAssembly, tries an existing code base file first,
 * then falls back to the Fusion lookup, the loaded AppDomain assemblies and the search folders in
 * that order, loading files into the reflection-only context. Each assembly it finds is appended
 * to the cache, and Dispose empties both lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SourceCode.Framework.Design
{
    public class ReferenceTypeResolutionService : ITypeResolutionService, IDisposable
    {
        /// <summary>
        /// Folders are loaded before the AppDomain scan. Both lists exist once construction
        /// returns, so Resolve can run right away.
        /// </summary>
        public ReferenceTypeResolutionService(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            _serviceProvider = serviceProvider;
            assemblyCache = new List<AssemblyEntry>();
            LoadAssemblyFolders();
            LoadAppDomainAssemblies();
        }

        #region ITypeResolution Members
        /// <summary>
        /// Always returns null, whatever name is asked for.
        /// </summary>
        public Assembly GetAssembly(AssemblyName name, bool throwOnError)
        {
            //At design-time, return null
            return null;
        }

        public Assembly GetAssembly(AssemblyName name)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetPathOfAssembly(AssemblyName name)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Type GetType(string name, bool throwOnError, bool ignoreCase)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Type GetType(string name, bool throwOnError)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Type GetType(string name)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The resolved assembly is not returned, but a successful lookup still adds a cache entry.
        /// </summary>
        public void ReferenceAssembly(AssemblyName name)
        {
            Resolve(name);
        }

        #endregion

        /// <summary>
        /// Pairs a found assembly with the name it was requested under, plus its local file path
        /// when the assembly has a code base.
        /// </summary>
        private class AssemblyEntry: IDisposable
        {
            private Assembly _assembly;
            private AssemblyName _assemblyName;
            private string fileName;
            private ReferenceTypeResolutionService _service;

            public AssemblyEntry(ReferenceTypeResolutionService service, AssemblyName assemblyName, Assembly assembly)
            {
                _assembly = assembly;
                _assemblyName = assemblyName;
                _service = service;
                if (!string.IsNullOrEmpty(assembly.CodeBase))
                {
                    fileName = new Uri(assembly.CodeBase).LocalPath;
                }
            }

            /// <summary>
            /// The match is made against the name of the loaded assembly, not the stored requested
            /// name.
            /// </summary>
            public bool Match(AssemblyName name)
            {
                if (name == null)
                {
                    return false;
                }

                return AssemblyName.ReferenceMatchesDefinition(name, _assembly.GetName());
            }

            public bool Match(Assembly assembly)
            {
                if (assembly == null)
                {
                    return false;
                }
                return Match(assembly.GetName());
            }

            public void Dispose()
            {
                _assembly = null;
                _assemblyName = null;
                _service = null;
            }
        }

        /// <summary>
        /// Disposes each entry before clearing the list, so no entry keeps its assembly or service
        /// reference.
        /// </summary>
        private void ClearAssemblyCache()
        {
            foreach (AssemblyEntry entry in assemblyCache)
            {
                entry.Dispose();
            }
            assemblyCache.Clear();
        }

        /// <summary>
        /// Every assembly loaded at construction time gets an entry, keyed by its own name.
        /// </summary>
        private void LoadAppDomainAssemblies()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                assemblyCache.Add(new AssemblyEntry(this, assembly.GetName(), assembly));
            }
        }

        /// <summary>
        /// The current framework path is always first, so it is searched before any registry
        /// folder. Each registry subkey contributes its default value, lowercased and added only if
        /// that exact string is not already listed.
        /// </summary>
        private void LoadAssemblyFolders()
        {
            assemblyFolders = new List<string>();
            assemblyFolders.Add(Fusion.GetCurrentFrameworkPath());
            // When the key is absent, only the framework path is searched.
            using (RegistryKey assemblyFoldersKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework\AssemblyFolders"))
            {
                if (assemblyFoldersKey == null)
                {
                    return;
                }

                foreach (string keyName in assemblyFoldersKey.GetSubKeyNames())
                {
                    using (RegistryKey valueKey = assemblyFoldersKey.OpenSubKey(keyName, false))
                    {
                        if (valueKey == null)
                        {
                            continue;
                        }

                        string folder = (string)valueKey.GetValue(string.Empty);
                        if (!string.IsNullOrEmpty(folder))
                        {
                            folder = folder.ToLower();
                            if (!(assemblyFolders.Contains(folder)))
                            {
                                assemblyFolders.Add(folder);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a .dll, .ocx, .tlb or .exe path containing ":\", ".\" or "..\"
        /// that also fits the pattern. The pattern allows an optional drive or backslash root, then
        /// "." or ".." segments or segments free of \ / : * ? " | &lt; &gt; that do not start or
        /// end with a dot or space. Example: "C:\libs\My.Tools.dll" passes, while "My.dll" has no
        /// such marker and returns false.
        /// </summary>
        private bool IsValidAssemblyPath(string path)
        {
            string extension = Path.GetExtension(path);

            if (string.Compare(extension, ".dll", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(extension, ".ocx", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(extension, ".tlb", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(extension, ".exe", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (path.IndexOf(":\\", StringComparison.OrdinalIgnoreCase) > -1 ||
                    path.IndexOf (@".\", StringComparison.OrdinalIgnoreCase) > -1 ||
                    path.IndexOf (@"..\", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return Regex.Match(path, @"^(([a-zA-Z]:|\\)\\)?(((\.)|(\.\.)|([^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?))\\)*[^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?$").Success;
                }
            }

            return false;
        }

        /// <summary>
        /// True only for names ending in .dll or .exe under a culture-aware, case-insensitive
        /// compare. "Lib.DLL" gives true, and a name without a dot gives false.
        /// </summary>
        private bool IsValidFileExtension(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (name.IndexOf(".", StringComparison.OrdinalIgnoreCase) > -1)
            {
                string extension = Path.GetExtension(name);
                if (string.Compare(extension, ".dll", StringComparison.CurrentCultureIgnoreCase) == 0 || string.Compare(extension, ".exe", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void EnsureAssemblyName(AssemblyName assemblyName)
        {
            if (assemblyName.Version == null)
            {
                assemblyName.Version = EmptyVersion;
            }

            if (assemblyName.CultureInfo == null)
            {
                assemblyName.CultureInfo = System.Globalization.CultureInfo.InvariantCulture;
            }

            if (assemblyName.GetPublicKeyToken() == null)
            {
                assemblyName.SetPublicKeyToken(new byte[0]);
            }
        }

        /// <summary>
        /// A code base is tried first, and when it yields nothing the lookup falls back to
        /// name-based resolution. Each success appends a new cache entry, even when the same
        /// assembly is already cached. Null means every source failed.
        /// </summary>
        public Assembly Resolve(AssemblyName name)
        {
            Assembly assembly = null;
            if (!string.IsNullOrEmpty(name.CodeBase))
            {
                assembly = ResolveFromFileLocation(name);
            }

            if (assembly == null)
            {
                assembly = ResolveFromAssemblyName(name);
            }
            if (assembly != null)
            {
                assemblyCache.Add(new AssemblyEntry(this, name, assembly));
                return assembly;
            }

            return null;
        }

        /// <summary>
        /// A string that passes IsValidAssemblyPath becomes a name built from the file name plus a
        /// code base from its URI. Any other string is treated as an assembly name, and only an
        /// exact lowercase ".dll" is stripped, so "Foo.dll" becomes "Foo" while "Foo.DLL" is kept
        /// whole.
        /// </summary>
        public Assembly Resolve(string name)
        {
            bool isFilePath = false;

            if (IsValidAssemblyPath(name))
            {
                isFilePath = true;
            }

            AssemblyName assemblyName = null;
            if (isFilePath)
            {
                assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(name));
                assemblyName.CodeBase = new Uri(name).AbsolutePath;
            }
            else
            {
                if (Path.GetExtension(name) == ".dll")
                {
                    name = Path.GetFileNameWithoutExtension(name);
                }

                assemblyName = new AssemblyName(name);
            }

            return Resolve(assemblyName);
        }

        /// <summary>
        /// An existing file is loaded reflection-only, so its types can be inspected but not run. A
        /// missing file falls back to name-based lookup, and because ResolveFromAssemblyFolders
        /// calls this only with a file it has just found, the two methods do not loop.
        /// </summary>
        private Assembly ResolveFromFileLocation(AssemblyName name)
        {
            string path = new Uri(name.CodeBase).LocalPath;
            if (File.Exists(path))
            {
                return Assembly.ReflectionOnlyLoadFrom(path);
            }
            return ResolveFromAssemblyName(name);
        }

        /// <summary>
        /// Each source is tried only when the previous one returned null: Fusion first, then the
        /// loaded AppDomain assemblies, then the search folders.
        /// </summary>
        private Assembly ResolveFromAssemblyName(AssemblyName assemblyName)
        {
            Assembly assembly = ResolveFromGAC(assemblyName);
            if (assembly == null)
            {
                assembly = ResolveFromAppDomain(assemblyName);
            }
            if (assembly == null)
            {
                assembly = ResolveFromAssemblyFolders(assemblyName);
            }

            assemblyName = null;

            return assembly;
        }

        /// <summary>
        /// Every path returns null on failure instead of throwing, so the caller moves on to the
        /// next source.
        /// </summary>
        private Assembly ResolveFromGAC(AssemblyName assemblyName)
        {

            if (Fusion.IsAssemblyInstalled(assemblyName))
            {
                // When Fusion gives an existing file, the name is reread from that file, and its
                // full name drives the reflection-only load. A FileLoadException leaves the result
                // null.
                string filePath = Fusion.GetAssemblyPathFromAssemblyName(assemblyName);
                if (File.Exists(filePath))
                {
                    try
                    {
                        assemblyName = AssemblyName.GetAssemblyName(filePath);
                        return Assembly.ReflectionOnlyLoad(assemblyName.FullName);
                    }
                    catch (FileLoadException)
                    {
                    }
                }
                else
                {
                    // Without a file, a load is attempted only for a fully specified name, meaning
                    // version, key token and culture are all set. Bad-image, not-found and load
                    // failures all give null.
                    if (assemblyName.Version != null && assemblyName.GetPublicKeyToken() != null && assemblyName.CultureInfo != null)
                    {
                        try
                        {
                            return Assembly.ReflectionOnlyLoad(assemblyName.FullName);
                        }
                        catch (System.BadImageFormatException)
                        {
                        }
                        catch (FileNotFoundException)
                        {
                        }
                        catch (FileLoadException)
                        {
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the live AppDomain, not assemblyCache, and returns the first loaded assembly
        /// whose name matches the request.
        /// </summary>
        private Assembly ResolveFromAppDomain(AssemblyName assemblyName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (AssemblyName.ReferenceMatchesDefinition(assembly.GetName(), assemblyName))
                {
                    return assembly;
                }
            }
            return null;
        }

        /// <summary>
        /// Folders are searched in list order, trying Name.dll and then Name.exe in each. For
        /// folder "c:\tools" and name "Foo", it checks "c:\tools\Foo.dll" and then
        /// "c:\tools\Foo.exe". The found path is written into the caller's AssemblyName as its code
        /// base before loading.
        /// </summary>
        private Assembly ResolveFromAssemblyFolders(AssemblyName assemblyName)
        {
            foreach (string folder in assemblyFolders)
            {
                if (folder != null)
                {
                    string filePath = Path.Combine(folder, assemblyName.Name) + ".dll";
                    if (File.Exists(filePath))
                    {
                        assemblyName.CodeBase = filePath;
                        return ResolveFromFileLocation(assemblyName);
                    }
                    filePath = Path.ChangeExtension(filePath, "exe");
                    if (File.Exists(filePath))
                    {
                        assemblyName.CodeBase = filePath;
                        return ResolveFromFileLocation(assemblyName);
                    }
                }
            }
            return null;
        }

        #region Object Lifetime Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Lists are emptied only when disposing is true, but the fields are set to null in both
        /// cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (assemblyCache != null)
                {
                    ClearAssemblyCache();
                }
                if (assemblyFolders != null)
                {
                    assemblyFolders.Clear();
                }
            }
            _serviceProvider = null;
            assemblyCache = null;
            assemblyFolders = null;
            EmptyVersion = null;
        }
        #endregion

        private IServiceProvider _serviceProvider;
        private List<string> assemblyFolders;
        /// <summary>
        /// Holds entries for the assemblies loaded at construction plus one for each successful
        /// Resolve, and may contain duplicates.
        /// </summary>
        private List<AssemblyEntry> assemblyCache;
        /// <summary>
        /// Stands in for a missing version in EnsureAssemblyName.
        /// </summary>
        private Version EmptyVersion = new Version(0,0,0,0);
    }
}
