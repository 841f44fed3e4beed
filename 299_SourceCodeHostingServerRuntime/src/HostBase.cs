#region

using System.Runtime.InteropServices;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

#endregion

namespace SourceCode.Hosting.Server.Runtime {
    #region HostBase class

    /// <summary>
    /// Base class for Host instances, provides the Framework context property
    /// </summary>
    internal partial class HostBase : HostMarshalByRefObject {
        protected IFramework m_FrameWorkContext;

        protected ILogger m_SCLogger;

        /// <summary>
        /// No resources of its own yet; a hook that runs before the base class disconnects.
        /// </summary>
        private void InternalDispose() {
        }

        #region Overrides of HostMarshalByRefObject

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="e">True if we are disposing managed resources as well.</param>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool e) {
            // finally makes sure the base disconnect still happens when this class's own cleanup
            // throws.
            if (e) {
                try {
                    InternalDispose();
                } finally {
                    base.Dispose(true);
                }
            } else {
                // Explicit finalizer called by CLR
                base.Dispose(false);
            }
        }

        #endregion
    }

    #endregion
}
