/*
 * Groups credentials with the host sessions that share them; the primary credential is found and
 * cached on demand. UpdateCredential folds a new primary into the existing primary object. A
 * non-primary replaces any earlier one with the same ID and gets the primary as its parent. Each
 * list serves as its own lock. Dispose disposes every session and then every credential but leaves
 * both lists filled.
 */
using System;
using System.Collections.Generic;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
	internal class CredentialSet : ICredentialSet, IDisposable
	{
		ICredential m_PrimaryCredential;
		IList<ICredential> m_Credentials;
		IList<IHostSession> m_Sessions;

		public ICredential PrimaryCredential
		{
			get
			{
				// The first credential flagged primary is cached. While none exists, null is
				// returned and the list is searched again on the next call. The lock is reentrant,
				// so UpdateCredential can read this while holding it.
				lock (m_Credentials)
				{
					if (m_PrimaryCredential == null)
					{
						foreach (ICredential cred in m_Credentials)
						{
							if (cred.IsPrimary)
							{
								m_PrimaryCredential = cred;
								break;
							}
						}
					}

					return m_PrimaryCredential;
				}
			}
		}

		public IList<ICredential> Credentials
		{
			get
			{
				return m_Credentials;
			}
			internal set
			{
				m_Credentials = value;
			}
		}

		public IList<ICredential> GetCredentials(string securityLabelName)
		{
			// Returns a new list with the credentials whose label matches ignoring case; no match
			// gives an empty list.
			List<ICredential> creds = new List<ICredential>();

			lock (m_Credentials)
			{
				foreach (ICredential cred in m_Credentials)
				{
					if (string.Equals(cred.FullyQualifiedName.Label, securityLabelName, StringComparison.OrdinalIgnoreCase))
					{
						creds.Add(cred);
					}
				}
			}

			return creds;
		}

		public IList<IHostSession> Sessions
		{
			get { return m_Sessions; }
		}

		internal CredentialSet()
		{
			m_PrimaryCredential = null;
			m_Credentials = new List<ICredential>();
			m_Sessions = new List<IHostSession>();
		}

		/// <summary>
		/// Clears the cached primary, then disposes each session and credential that implements
		/// IDisposable. Entries stay in the lists afterwards.
		/// </summary>
		void ReleaseAll()
		{
			m_PrimaryCredential = null;
			lock (m_Sessions)
			{
				for (int i = 0; i < m_Sessions.Count; i++)
				{
					IDisposable disp = m_Sessions[i] as IDisposable;
					if (disp != null)
					{
						disp.Dispose();
					}
				}
			}
			lock (m_Credentials)
			{
				for (int i = 0; i < m_Credentials.Count; i++)
				{
					IDisposable disp = m_Credentials[i] as IDisposable;
					if (disp != null)
					{
						disp.Dispose();
					}
				}
			}
		}

		internal void AddSession(IHostSession session)
		{
			lock (m_Sessions)
			{
				if (session != null)
				{
					m_Sessions.Add(session);
				}
			}
		}

		internal void RemoveSession(IHostSession session)
		{
			lock (m_Sessions)
			{
				m_Sessions.Remove(session);
			}
		}

		internal void UpdateCredential(ICredential credential)
		{
			lock (m_Credentials)
			{
				if (credential.IsPrimary)
				{
					if (PrimaryCredential != null)
					{
						{
							// A different incoming primary has its values copied onto the existing
							// primary object rather than replacing it. This keeps non-primary
							// credentials whose Parent points at that object linked. Both objects
							// must be AuthenticatedCredential or the casts throw, and the incoming
							// one is disposed afterwards.
							if (!object.Equals(credential, m_PrimaryCredential))
							{
								AuthenticatedCredential currentCredential = (AuthenticatedCredential)m_PrimaryCredential;
								currentCredential.AuthenticationRequestSource = credential.AuthenticationRequestSource;
								currentCredential.Password = credential.Password;
								currentCredential.AuthenticationTime = credential.AuthenticationTime;
								currentCredential.TokenXml = credential.TokenXml;
								currentCredential.AuthType = credential.AuthType;
								currentCredential.ConnectionString = credential.ConnectionString;
								currentCredential.TokenType = credential.TokenType;
								currentCredential.TokenExpiration = credential.TokenExpiration;
								currentCredential.Version = credential.Version;
								currentCredential.AuthData = credential.AuthData;

								AuthenticatedCredential newCredential = (AuthenticatedCredential)credential;
								if (newCredential.SupportsImpersonation)
								{
									// Must copy the Identity instead of holding a reference because it gets Disposed
									currentCredential.UpdateWindowsIdentity(newCredential.CopyIdentity());
								}
								else
								{
									currentCredential.UpdateWindowsIdentity(null);
								}

								IDisposable disp = credential as IDisposable;
								if (disp != null)
								{
									disp.Dispose();
								}
							}
						}
					}
					else
					{
						// With no primary yet, the incoming credential is added and
						// PrimaryCredential finds it on its next call.
						m_Credentials.Add(credential);
					}
				}
				else
				{
					// Looks for a non-primary with the same ID; Guid.Empty never matches. When
					// nothing matches, credID stays null, Remove finds nothing and the new
					// credential is just appended. Example: an entry with ID G is removed and the
					// incoming G takes its place.
					ICredential credID = null;
					foreach (ICredential trash in m_Credentials)
					{
						if (!trash.IsPrimary)
						{
							Guid id = credential.ID;
							if (trash.ID == id &&
								trash.ID != Guid.Empty)
							{
								credID = trash;
								break;
							}
						}
					}
					m_Credentials.Remove(credID);

					((AuthenticatedCredential)credential).Parent = PrimaryCredential;

					m_Credentials.Add(credential);

					// The replaced credential is disposed only after it has left the list.
					IDisposable disp = credID as IDisposable;
					if (disp != null)
					{
						disp.Dispose();
					}
				}
			}
		}

		#region IDisposable Members

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseAll();
			}
			else
			{
				// We are in the finalizer thread. Only release unmanaged stuff here.
				// Releasing managed stuff will cause undefined behavior. The GC will
				// take care of managed resources.
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
