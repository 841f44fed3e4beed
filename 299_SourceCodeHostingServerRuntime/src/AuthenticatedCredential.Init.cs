using System;
using System.Security;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
	internal partial class AuthenticatedCredential
	{
		/// <summary>
		/// Shared by both constructors: the lock, an empty password and a fresh sliding expiry. The
		/// credential is not authenticated until its state is set.
		/// </summary>
		private void Init()
		{
			m_Lock = new object();
			m_AuthState = AuthResult.Begin;
			m_Password = new SecureString();
			m_Password.MakeReadOnly();
			m_IdentityName = string.Empty;
			this.UpdateLastAccessDate();
		}
	}
}
