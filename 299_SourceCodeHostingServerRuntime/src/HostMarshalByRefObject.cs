#region

using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

#endregion

namespace SourceCode.Hosting.Server.Runtime {
    #region HostMarshalByRefObject class

    /// <summary>
    /// MarshalByRef object, disconnected from the remoting infrastructure and deterministically garbage collected when Dispose is called.
    /// </summary>
    public class HostMarshalByRefObject : MarshalByRefObject, IDisposable {
        /// <summary>
        /// Set once the object has been detached from remoting, so a second Dispose never calls
        /// Disconnect again.
        /// </summary>
        private bool m_Disconnected;

        /// <summary>
        ///   Initializes a new instance of the <see cref = "HostMarshalByRefObject" /> class.
        /// </summary>
        public HostMarshalByRefObject() {
            m_Disconnected = false;
        }

        #region IDisposable Members

        /// <summary>
        /// Managed path: disconnects from remoting, then drops the finalizer because nothing
        /// remains for it to do.
        /// </summary>
        private void InternalDispose() {
            Cleanup(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path: Cleanup(false) skips Disconnect, since another object may already be
        /// gone when the finalizer thread runs.
        /// </summary>
        private void InternalFinalize() {
            Cleanup(false);
        }

        #endregion

        #region Overrides of MarshalByRefObject

        /// <summary>
        /// Obtains a lifetime service object to control the lifetime policy for this instance.
        /// </summary>
        /// <returns>
        /// An object of type <see cref="T:System.Runtime.Remoting.Lifetime.ILease"/> used to control the lifetime policy for this instance. This is the current <see cref="P:System.Runtime.Remoting.Lifetime.ILease.CurrentState"/> for this instance unless the <see cref="P:System.MarshalByRefObject.CurrentLease"/> is null (<see langword="Nothing"/> in Visual Basic), in which case a new lease with the <see cref="P:System.Runtime.Remoting.Lifetime.ILease.InitialLeaseTime"/> is assigned to the <see cref="P:System.MarshalByRefObject.CurrentLease"/>.
        /// </returns>
        /// <exception cref="T:System.Security.SecurityException">The immediate caller does not have infrastructure permission. </exception>
        /// <PermissionSet>
        ///   <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1"/>
        ///   <IPermission class="System.Diagnostics.PerformanceCounterPermission, System, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1"/>
        /// </PermissionSet>
        /// <EnvironmentPermission class="System.Security.Permissions.EnvironmentPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="USERNAME;COMPUTERNAME"/>
        public override object InitializeLifetimeService() {
            // Returning null gives an infinite lease, so the object stays reachable remotely until
            // Dispose disconnects it, not until a lease expires.
            return (null);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Disconnect runs only when disposing and at most once; the finalizer path leaves remoting
        /// state alone.
        /// </summary>
        private void Cleanup([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing && !m_Disconnected) {
                RemotingServices.Disconnect(this);
                m_Disconnected = true;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="e">True if we are disposing managed resources as well.</param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool e) {
            // true comes from Dispose(), false from a finalizer; derived classes must pass the
            // same flag through to keep this split.
            if (e) {
                InternalDispose();
            } else {
                InternalFinalize();
            }
        }

        /// <summary>
        /// SuppressFinalize is also called in InternalDispose; calling it twice has no further
        /// effect.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    #endregion
}
