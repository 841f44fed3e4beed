using System;
using System.Security.Principal;
using System.Collections;
using System.Runtime.InteropServices;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using Microsoft.Win32;

namespace SourceCode.Hosting.Server.Runtime
{
	/// <summary>
	/// Holds the owner, impersonation state and hosted servers of a single client session.
	/// </summary>
	internal class HostSessionData : IHostSession, IDisposable
	{
		private ILogger m_SCLogger = null;
		private Hashtable hostedServers;
		private CredentialSet m_Owner = null;
		private bool m_Disconnected = false;
		private DateTime m_ExpiryDate;
		private WindowsImpersonationContext m_WIC = null;

		/// <summary>
		/// Reverts the calling thread to the process security context.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool RevertToSelf();

		/// <summary>
		/// Public constructor. Constructs a new HostSessionData Object;
		/// </summary>
		public HostSessionData(ILogger scLogger)
		{
			m_SCLogger = scLogger;
			this.hostedServers = new Hashtable();
		}

		private void ReleaseResources()
		{
			/// Clean up all resources.
			RemoveAllHostedServers();

			/// Check the UserToken and UserContext and undo all security parameters.
			if (m_WIC != null)
			{
				// The impersonation context is undone before its handle is disposed, so the thread
				// returns to its previous identity and the handle is never used after release.
				m_WIC.Undo();
				((IDisposable) m_WIC).Dispose();
				m_WIC = null;
			}

			/// Reset owner.
			ChangeOwnership(null);
			// The owner is reset before the logger is dropped, and nothing that runs later in this
			// method logs.
			m_SCLogger = null;
		}

		/// <summary>
		/// Public property to obtain a boolean value to signal if the current
		/// SessionData Object is impersonating for the current thread.
		/// </summary>
		public virtual bool Impersonating
		{
			get
			{
				// False only when no impersonation context is held and the session cannot be
				// impersonating: pass-through is active, the thread user is not the owner, or the
				// owner is anonymous. Owner must not be null here.
				if (m_WIC == null && (IsPassThroughActive || !IsThreadUser() || this.Owner.PrimaryCredential.IsAnonymous))
				{
					return false;
				}
				else
					return true;
			}
		}

		/// <summary>
		/// Public property to check whether the Session is authenticated or not.
		/// </summary>
		public virtual bool Authenticated
		{
			// A session with no owner or no primary credential counts as unauthenticated.
			get { return (m_Owner == null || m_Owner.PrimaryCredential == null) ? false : m_Owner.PrimaryCredential.Authenticated; }
		}

		/// <summary>
		/// Public property to obtain the owner.
		/// </summary>
		public virtual ICredentialSet Owner
		{
			get { return m_Owner; }
		}

		/// <summary>
		/// Public property to obtain the disconnected state.
		/// </summary>
		public virtual bool Disconnected
		{
			get { return m_Disconnected; }
			internal set { m_Disconnected = value; }
		}

		/// <summary>
		/// Public property to obtain the ExpiryDate.
		/// </summary>
		public virtual DateTime ExpiryDate
		{
			get { return m_ExpiryDate; }
			internal set { m_ExpiryDate = value; }
		}

		/// <summary>
		/// Public method to create a new connection on this Session.
		/// </summary>
		/// <param name="credentialSet"></param>
		public virtual void ChangeOwnership(ICredentialSet credentialSet)
		{
			CredentialSet newOwner = null;

			// The session is detached from its previous owner first, so it is never registered
			// with two credential sets at once.
			if (m_Owner != null)
				m_Owner.RemoveSession(this);

			if(credentialSet != null)
			{
				// The cast assumes every ICredentialSet passed in is a CredentialSet; any other
				// implementation throws InvalidCastException.
				newOwner = (CredentialSet) credentialSet;
				newOwner.AddSession(this);
				if (newOwner.PrimaryCredential != null)
					newOwner.PrimaryCredential.UpdateLastAccessDate();
			}

			if (m_Owner != newOwner)
				m_Owner = newOwner;
		
		}

		/// <summary>
		/// Public property to check whether pass through impersonation is active
		/// or not.
		/// </summary>
		public virtual bool IsPassThroughActive
		{
			get
			{
				if (m_Owner != null && m_Owner.PrimaryCredential != null)
				{
					AuthenticatedCredential m_cred = (AuthenticatedCredential) this.Owner.PrimaryCredential;
					
					if (m_cred.SupportsImpersonation)
					{
						// Pass-through means the credential's fully qualified name differs from
						// its identity name, compared case-insensitively.
						if (!m_cred.FullyQualifiedName.FullName.Equals(m_cred.m_IdentityName, StringComparison.InvariantCultureIgnoreCase))
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Public method to add a new type to the list of hosted servers. During server
		/// impersonation a new instance of the type will be created and hosted on this
		/// session.
		/// </summary>
		/// <param name="typeName"></param>
		/// <param name="typeInstance"></param>
		public void AddHostedServer(string typeName, object typeInstance)
		{
			// Hashtable.Add throws ArgumentException when the type name is already hosted.
			this.hostedServers.Add(typeName, typeInstance);
		}

		/// <summary>
		/// Public method to remove a hosted server.
		/// </summary>
		/// <param name="typeName"></param>
		public void RemoveHostedServer(string typeName)
		{
			try
			{
				// The entry is removed before Unload, so a throwing Unload still leaves the server
				// out of the table. The exception is logged, not rethrown.
				IHostableType instance = (IHostableType) this.hostedServers[typeName];
				hostedServers.Remove(typeName);
				if (instance != null)
					instance.Unload();
			}
			catch (Exception RemoveHostedServerEx)
			{
                string[] paramStr = new string[1];
				// Log this exception!
                paramStr[0] = RemoveHostedServerEx.Message;
                this.m_SCLogger.LogExceptionMsg(this.GetType().ToString() + ".RemoveHostedServer", 1L, paramStr, RemoveHostedServerEx);
			}
		}

		/// <summary>
		/// Public method to remove all hosted servers associated with this session data object.
		/// </summary>
		public void RemoveAllHostedServers()
		{
			// The key list is copied first because RemoveHostedServer changes the table while it
			// is being walked.
			string [] serverList = ListHostedServers();
			for(int i = 0; i < serverList.Length; i++)
				RemoveHostedServer(serverList[i]);
		}


		/// <summary>
		/// Public method to obtain a hosted type based on typeName.
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		public object GetHostedServer(string typeName)
		{
			return this.hostedServers[typeName];
		}
		
		/// <summary>
		/// Public method to check that type is hosted.
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		public bool IsServerHosted(string typeName)
		{
			return this.hostedServers.ContainsKey(typeName);
		}
		
		/// <summary>
		/// Public overload method to obtain a list of all hosted servers.
		/// </summary>
		/// <returns></returns>
		public string[] ListHostedServers()
		{
			string[] list = new string[this.hostedServers.Keys.Count];
			this.hostedServers.Keys.CopyTo(list, 0);
			return list;
		}

		/// <summary>
		/// Public method to impersonate the primary credentials for the session.
		/// </summary>
		/// <returns>This method will return true if impersonation succeeds or false
		/// if impersonation fails.</returns>
		public bool ImpersonatePrimaryCredential()
		{
			// Owner and its primary credential must be set; a null owner throws
			// NullReferenceException.
			AuthenticatedCredential m_cred = (AuthenticatedCredential) this.Owner.PrimaryCredential;
			if(m_cred.SupportsImpersonation && (!m_cred.IsAnonymous))
			{
				// Revert Security Context.
				if (m_WIC != null)
				{
					m_WIC.Undo();
					((IDisposable) m_WIC).Dispose();
					m_WIC = null;
				}
				// Any existing context is undone and the thread is reverted to the process
				// identity before the new identity is taken, so impersonations never stack.
				RevertToSelf();
				m_WIC = m_cred.ImpersonateIdentity();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Public method to revert impersonation context to original thread context.
		/// </summary>
		/// <returns></returns>
		public bool RevertImpersonationContext()
		{
			// With no held context, or with pass-through active, the thread may still carry an
			// identity that the held context cannot undo, so it is reverted to the process
			// identity directly.
			if (m_WIC == null || this.IsPassThroughActive)
				RevertToSelf();

			if (m_WIC != null)
			{
				m_WIC.Undo();
				((IDisposable) m_WIC).Dispose();
				m_WIC = null;
			}
			
			// Always returns true.
			return true;
		}

		/// <summary>
		/// Private member method to determine if thread user matches the user in the
		/// thread.
		/// </summary>
		/// <returns>Will return true if the user in the thread matches the primary
		/// credential user sid.</returns>
		private bool IsThreadUser()
		{
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
			AuthenticatedCredential m_cred = (AuthenticatedCredential) this.Owner.PrimaryCredential;

			try
			{
                // True only when the credential supports impersonation and its custom user ID
                // equals the SID string of the current account.
                if (m_cred.SupportsImpersonation && (m_cred.CustomUserID != null) && wi.User.IsAccountSid() && m_cred.CustomUserID.Equals(wi.User.Value))
                {
                    return true;
                }
                else
                {
                    return false;
                }
			}
			finally
			{
                // WindowsIdentity.GetCurrent holds a token handle, which is released here on every
                // return path.
                if (wi != null)
                    ((IDisposable)wi).Dispose();
			}
		}
		#region IDisposable Members

        /// <summary>
        /// Private method to do the actual disposing on the class and allow proper
        /// Garbage Collection.
        /// </summary>
        /// <param name="disposing">Indicates if this object is being Disposed of or Finalised.</param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // If we are disposing
                ReleaseResources();
                // We need to cleanup also
            }
        }

        public void Dispose()
        {
            Dispose(true); // Cleanup ourselves
            GC.SuppressFinalize(this); // Don't run Finalize
        }

        #endregion
    }
}
