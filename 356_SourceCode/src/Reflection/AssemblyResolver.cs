/*
 * Finds assemblies that the runtime cannot resolve by searching a directory tree for a matching
 * DLL. Initialize creates the resolver inside a target AppDomain, sets its search options through
 * the returned proxy, and subscribes it to that domain's AssemblyResolve and DomainUnload events.
 * On unload, the handler detaches itself and disposes, which disconnects the object from remoting.
 * File system access and loading go through IAssemblyStore, so the internal constructors can run
 * the search logic against another store.
 */
using System;
using System.Reflection;
using System.Security.Permissions;

namespace SourceCode.Reflection
{
    internal class AssemblyResolver : MarshalByRefObject, IDisposable
    {
        private readonly IAssemblyStore AssemblyStore;

        internal bool Disposed
        {
            get;
            private set;
        }

        /// <summary>
        /// CreateInstanceAndUnwrap runs the parameterless constructor inside domain and returns a
        /// proxy. safeCompatibility permits falling back to a file with the same major and minor
        /// version when no build and revision match is found, and the "Subscribed" flag is stored
        /// in the domain's data.
        /// </summary>
        public static AssemblyResolver Initialize(AppDomain domain, string searchPath, bool safeCompatibility = false)
        {
            Type type = typeof (AssemblyResolver);
            AssemblyResolver resolver = (AssemblyResolver) domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
            resolver.SearchPath = searchPath;
            resolver.SafeCompatibility = safeCompatibility;
            domain.AssemblyResolve += resolver.ResolveAssembly;
            domain.DomainUnload += resolver.Unload;
            domain.SetData("Subscribed", true);
            return resolver;
        }

        public AssemblyResolver() : this(SourceCode.Reflection.AssemblyStore.Default)
        {
        }

        internal AssemblyResolver(IAssemblyStore assemblyStore)
        {
            if (assemblyStore == null)
                throw new ArgumentNullException("assemblyStore");
            AssemblyStore = assemblyStore;
        }

        internal AssemblyResolver(IAssemblyStore assemblyStore, string searchPath, bool safeCompatibility)
        {
            if (assemblyStore == null)
                throw new ArgumentNullException("assemblyStore");
            // An empty path is rejected too, with ArgumentNullException.
            if (String.IsNullOrEmpty(searchPath))
                throw new ArgumentNullException("searchPath");
            AssemblyStore = assemblyStore;
            SearchPath = searchPath;
            SafeCompatibility = safeCompatibility;
        }

        internal string SearchPath { get; set; }

        internal bool SafeCompatibility { get; set; }

        /// <summary>
        /// Returns null on any failure, including a malformed name, so the request is left to other
        /// handlers or fails as usual; names containing ".resources" are never searched.
        /// </summary>
        internal Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            try
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);
                if (args.Name.Contains(".resources")) return null;
                return SearchAssembly(assemblyName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reacts only when the sender is an AppDomain; it detaches the resolve handler and then
        /// disposes, which disconnects this object from remoting.
        /// </summary>
        internal void Unload(object sender, EventArgs e)
        {
            AppDomain domain = sender as AppDomain;
            if (domain != null)
            {
                domain.AssemblyResolve -= ResolveAssembly;
                Dispose();
            }
        }

        internal Assembly SearchAssembly(AssemblyName assemblyName)
        {
            if (assemblyName == null)
                throw new ArgumentNullException("assemblyName");

            // When reached through ResolveAssembly, this exception is caught there and becomes
            // null.
            if (String.IsNullOrEmpty(SearchPath))
                throw new ArgumentNullException("SearchPath");

            if (!AssemblyStore.DirectoryExists(SearchPath))
                return null;

            string safeMatch = null;
            try
            {
                string directoryPattern = assemblyName.Name + "*";
                foreach (string directoryPath in AssemblyStore.GetDirectories(SearchPath, directoryPattern, false))
                {
                    string filePattern = assemblyName.Name + ".dll";
                    foreach (string filePath in AssemblyStore.GetFiles(directoryPath, filePattern, true))
                    {
                        // A file that cannot be read as an assembly is skipped, and the search
                        // goes on.
                        try
                        {
                            AssemblyName fileAssemblyName = AssemblyStore.GetAssemblyName(filePath);
                            // Name comparison ignores case. A request without a version takes the
                            // first file of that name; otherwise major and minor versions must be
                            // equal, and build and revision decide between an exact match and a
                            // fallback.
                            if (assemblyName.Name.Equals(fileAssemblyName.Name, StringComparison.OrdinalIgnoreCase) && (assemblyName.Version == null || (assemblyName.Version.Major == fileAssemblyName.Version.Major && assemblyName.Version.Minor == fileAssemblyName.Version.Minor)))
                            {
                                safeMatch = filePath;
                                // Each major and minor match overwrites safeMatch, so the fallback
                                // is the last such file in enumeration order.
                                if (assemblyName.Version != null && (assemblyName.Version.Build != fileAssemblyName.Version.Build || assemblyName.Version.Revision != fileAssemblyName.Version.Revision))
                                    continue;
                                return AssemblyStore.GetAssembly(filePath);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (SafeCompatibility && !String.IsNullOrEmpty(safeMatch))
                    return AssemblyStore.GetAssembly(safeMatch);
            }
            catch (Exception)
            {
            }
            // Directory enumeration errors and a failed load of the fallback also end here as
            // null.
            return null;
        }

        #region Overrides of MarshalByRefObject

        /// <summary>
        /// Returning null gives the object an unlimited remoting lifetime, so the proxy does not
        /// expire; Disconnect ends it instead.
        /// </summary>
        public sealed override object InitializeLifetimeService()
        {
            return null;
        }

        #endregion

        #region IDisposable Implementation

        private void Disconnect()
        {
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disconnects only once; later calls, and calls with disposing false, do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Disposed)
                    return;

                Disconnect();
                Disposed = true;
            }
        }

        #endregion
    }
}
