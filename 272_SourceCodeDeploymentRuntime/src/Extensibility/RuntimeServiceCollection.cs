using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel.Services;
using SourceCode.Runtime.Services;
using SourceCode.Runtime.Services.Extensibility;
using System.Linq;

namespace SourceCode.Deployment.Runtime.Extensibility
{
    /// <summary>
    /// Runtime type services imported through MEF for one session. Disposing this collection
    /// disposes every imported service.
    /// </summary>
    public sealed class RuntimeServiceCollection : TypeHandlerCollection<ITypeService>, IDisposable
    {
        /// <summary>
        /// The MEF import of the available runtime services. Internal only.
        /// </summary>
        [ImportMany(typeof(ITypeService), AllowRecomposition = true)]
        private IEnumerable<Lazy<ITypeService, IHandlesTypeMetadata>> _runtimeServiceImports;

        /// <summary>
        /// Read-only access to the MEF import, and local import representation, cached for this collection instance.
        /// </summary>
        protected override IEnumerable<Lazy<ITypeService, IHandlesTypeMetadata>> Imports => _runtimeServiceImports;

        /// <summary>
        /// Default .ctor.
        /// </summary>
        public RuntimeServiceCollection() { _runtimeServiceImports = null; }

        public void AddRuntimeService(Tuple<String, String> key, ITypeService service)
        {
            AddService(key, service);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Accessing Value creates each lazy service, so services never used are instantiated only
        /// to be disposed. Any import that does not implement IDisposable throws
        /// InvalidCastException.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // We don't want the garbage collector to call this more than once
            // since it will potentially allocate a new instance of the Lazy
            // object for each instance of the service container that adds the
            // runtime service to the container

            // Dispose of the imported services
            if (disposing && _runtimeServiceImports != null && _runtimeServiceImports.Any())
                foreach (var service in _runtimeServiceImports)
                    ((IDisposable)service.Value).Dispose();

            // Cleared so that a second Dispose does nothing.
            _runtimeServiceImports = null;
        }
    }
}
