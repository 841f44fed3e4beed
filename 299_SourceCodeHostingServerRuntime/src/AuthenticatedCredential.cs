/*
 * Holds one authenticated login: its name, a password kept in a SecureString, claims token data,
 * native security handles, an optional Windows identity and a sliding expiry. UpdateLastAccessDate
 * moves the expiry to now plus m_Timeout minutes. Load calls it after reading, so a restored
 * credential starts a fresh window. Save and Load use the same field order on an ArchiveX, with a
 * non-primary credential's parent nested inline. Members that touch the Windows identity lock on
 * m_Lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;

namespace SourceCode.Hosting.Server.Runtime
{
	internal partial class AuthenticatedCredential : ICredential, IDisposable
	{
		internal Guid m_ID;
		internal ICredential m_Parent;
		internal bool m_IsPrimary;
		internal FQName m_FullyQualifiedName;
		internal string m_AuthenticationRequestSource;
		internal DateTime m_AuthenticationTime;

		internal string m_CustomUserID;
		internal SecureString m_Password;
		internal string m_AuthData;
		internal bool m_SavePassword;

		internal string m_TokenXml;
		internal ClaimsTokenType m_TokenType;
		internal DateTime m_TokenExpiration;
		internal ushort m_AuthType;
		internal DateTime m_CredentialLastAccessUtc;
		internal DateTime m_CredentialExpirationUtc;
		internal unsafe _SecHandle* m_CredentialHandle;
		internal unsafe _SecHandle* m_ContextHandle;					// context for continued Kerberos API Auth

		internal WindowsIdentity m_WindowsUser;
		internal AuthResult m_AuthState;
		internal double m_Timeout;					// in minutes

		internal string m_ConnectionString;
		internal ClaimsVersion m_ClaimsVersion;
		internal string m_IdentityName;
		internal bool m_IsAnonymous;

		internal object m_Lock;

		public Guid ID
		{
			get { return m_ID; }
			internal set
			{
				m_ID = value;
			}
		}

		public ICredential Parent
		{
			get	{ return m_Parent; }
			internal set
			{
				m_Parent = value;
			}
		}

		public bool IsPrimary
		{
			get	{ return m_IsPrimary; }
			internal set
			{
				m_IsPrimary = value;
			}
		}

		public FQName FullyQualifiedName
		{
			get	{ return m_FullyQualifiedName; }
			internal set
			{
				m_FullyQualifiedName = value;
			}
		}

		public bool Authenticated
		{
			get
			{
				// special handling for claims - check for claims token expiration
				if( m_AuthType == 3 )
				{
					// For auth type 3, the token expiry is converted to UTC and compared with now.
					// An expiry at or before now makes this report false even when m_AuthState is
					// Authenticated. Example: an expiry of 10:00 UTC checked at 10:00 gives
					// Compare 0, so false. A value of Kind Unspecified is treated as local time by
					// ToUniversalTime.
					DateTime utcExpiry = DateTime.UtcNow;

					int nExpired = DateTime.Compare( m_TokenExpiration.ToUniversalTime(), utcExpiry );

					if( nExpired <= 0 )
						return false;
				}
			
				return( m_AuthState == AuthResult.Authenticated );
			}
		}

		public string AuthenticationRequestSource
		{
			get
			{
				return m_AuthenticationRequestSource;
			}
			internal set
			{
				m_AuthenticationRequestSource = value;
			}
		}

		public DateTime AuthenticationTime
		{
			get
			{
				return m_AuthenticationTime;
			}
			internal set
			{
				m_AuthenticationTime = value;
			}
		}

		public string CustomUserID
		{
			get
			{
				return m_CustomUserID;
			}
			internal set
			{
				m_CustomUserID = value;
			}
		}

		public string Password
		{
			get
			{
				// Copies the SecureString into an unmanaged BSTR and converts that to a managed
				// string. The finally block frees the BSTR even if the conversion throws.
				IntPtr Asterisks = Marshal.SecureStringToBSTR(m_Password);
				try
				{
					string Password = Marshal.PtrToStringBSTR(Asterisks);
					return(Password);
				}
				finally
				{
					Marshal.FreeBSTR(Asterisks);
				}
			}
			internal set
			{
				// Any earlier SecureString is disposed before being replaced. The new one is
				// filled one character at a time and made read-only, so any later change must come
				// through this setter again.
				if(m_Password != null)
				{
					m_Password.Dispose();
				}

				m_Password = new SecureString();

				char[] SecureChars = value.ToCharArray();
				for(int i = 0; i < SecureChars.Length; i++)
				{
					m_Password.AppendChar(SecureChars[i]);
				}

				m_Password.MakeReadOnly();
			}
		}

		public string AuthData
		{
			get
			{
				return m_AuthData;
			}
			internal set
			{
				m_AuthData = value;
			}
		}

		public bool SavePassword
		{
			get
			{
				return m_SavePassword;
			}
			internal set
			{
				m_SavePassword = value;
			}
		}

		public string TokenXml
		{
			get
			{
				return m_TokenXml;
			}
			internal set
			{
				m_TokenXml = value;
			}
		}

		public ClaimsTokenType TokenType
		{
			get
			{
				return m_TokenType;
			}
			internal set
			{
				m_TokenType = value;
			}
		}

		public DateTime TokenExpiration
		{
			get
			{
				return m_TokenExpiration;
			}
			internal set
			{
				m_TokenExpiration = value;
			}
		}

		public ushort AuthType
		{
			get
			{
				return m_AuthType;
			}
			internal set
			{
				m_AuthType = value;
			}
		}

		public DateTime CredentialExpirationUtc
		{
			get
			{
				return m_CredentialExpirationUtc;
			}
		}

		public unsafe _SecHandle* CredentialHandle
		{
			get { return m_CredentialHandle; }
			internal set
			{
				m_CredentialHandle = value;
			}
		}

		public unsafe _SecHandle* ContextHandle
		{
			get
			{
				return m_ContextHandle;
			}
			internal set
			{
				m_ContextHandle = value;
			}
		}

		public AuthResult AuthState
		{
			get
			{
				return m_AuthState;
			}
			internal set
			{
				m_AuthState = value;
			}
		}

		public bool IsAnonymous
		{
			get
			{
				return m_IsAnonymous;
			}
		}

		public DateTime CredentialLastAccessUtc
		{
			get { return m_CredentialLastAccessUtc; }
		}

		public string ConnectionString
		{
			get
			{
				return m_ConnectionString;
			}
			internal set
			{
				m_ConnectionString = value;
			}
		}

		public ClaimsVersion Version
		{
			get
			{
				return m_ClaimsVersion;
			}
			set
			{
				m_ClaimsVersion = value;
			}
		}

		/// <summary>
		/// Example of the sliding expiry: with m_Timeout 20, a call at 12:00 UTC sets the
		/// expiration to 12:20 UTC. With m_Timeout 0 the expiration equals the last access time.
		/// </summary>
		public void UpdateLastAccessDate()
		{
			DateTime dtUtcNow = DateTime.UtcNow;

			m_CredentialLastAccessUtc = dtUtcNow;

			DateTime dtUtcExp = m_CredentialLastAccessUtc.AddMinutes(m_Timeout);
			m_CredentialExpirationUtc = dtUtcExp;
		}

		public void Save(ArchiveX ar)
		{
			ar.AddGuid(m_ID);

			// Layout: ID, IsPrimary, a has-parent flag and, only for a non-primary credential with
			// a parent, the parent's full record; then name, source, time, user ID, password, auth
			// data, save flag, auth type and connection string. Load reads in exactly this order,
			// so the two must change together.
			ar.AddBool(m_IsPrimary);
			if(!m_IsPrimary && m_Parent != null)
			{
				ar.AddBool(true);
				m_Parent.Save(ar);
			}
			else
			{
				ar.AddBool(false);
			}

			ar.AddString(m_FullyQualifiedName.Label);
			ar.AddString(m_FullyQualifiedName.FullName);
			ar.AddString(m_AuthenticationRequestSource);
			ar.AddDateTime(m_AuthenticationTime);
			if(m_CustomUserID == null)
			{
				ar.AddString(string.Empty);
			}
			else
			{
				ar.AddString(m_CustomUserID);
			}
			// The password is written as plain text through the Password getter only when
			// SavePassword is set; otherwise an empty string keeps the layout.
			ar.AddString(m_SavePassword ? Password : string.Empty);
			ar.AddString(m_AuthData);
			ar.AddBool(m_SavePassword);
			// Narrowing to Int16 here and widening back to ushort in Load round-trips every ushort
			// value bit for bit.
			ar.AddInt16((Int16)m_AuthType);
			ar.AddString(m_ConnectionString);
		}

		public void Load(ArchiveX ar)
		{
			m_ID = ar.GetGuid();
			m_IsPrimary = ar.GetBool();
			
			// The flag is always read so the archive stays aligned with Save. Save only writes
			// true for a non-primary credential, so the two conditions agree.
			bool HasParent = ar.GetBool();
			if(!m_IsPrimary && HasParent)
			{
				// The parent starts with a zero timeout and a primary flag, but its own Load
				// overwrites IsPrimary from the archive.
				AuthenticatedCredential Parent = new AuthenticatedCredential(0, true);
				m_Parent = Parent;
				Parent.Load(ar);
			}
			
			string Label = ar.GetString();
			string FullName = ar.GetString();
			m_FullyQualifiedName = new FQName(Label, FullName);
			
			m_AuthenticationRequestSource = ar.GetString();
			m_AuthenticationTime = ar.GetDateTime();

			// An empty stored user ID leaves m_CustomUserID unchanged, which on a fresh object is
			// null.
			string CustomUID = ar.GetString();
			if(!string.IsNullOrEmpty(CustomUID))
			{
				m_CustomUserID = CustomUID;
			}

			// Going through the Password setter rebuilds the SecureString; an unsaved password
			// arrives here as an empty string.
			this.Password = ar.GetString();
			m_AuthData = ar.GetString();
			m_SavePassword = ar.GetBool();

			m_AuthType = (ushort)ar.GetInt16();

			m_ConnectionString = ar.GetString();

			this.UpdateLastAccessDate();
		}

		/// <summary>
		/// Both constructors store the given value unchanged in m_Timeout, which
		/// UpdateLastAccessDate adds as minutes, then call Init.
		/// </summary>
		internal AuthenticatedCredential(int expirationSeconds, bool isPrimary)
		{
			m_IsPrimary = isPrimary;
			m_Timeout = expirationSeconds;
			Init();
		}

		internal AuthenticatedCredential(int expirationSeconds)
		{
			m_Timeout = expirationSeconds;
			Init();
		}

		/// <summary>
		/// Takes ownership of identity after disposing the one held before. Doing this under m_Lock
		/// keeps ImpersonateIdentity and CopyIdentity from using an identity mid-swap. Only an
		/// account SID becomes the custom user ID. Null clears the user ID, the anonymous flag and
		/// the name.
		/// </summary>
		internal void UpdateWindowsIdentity(WindowsIdentity identity)
		{
			lock (m_Lock)
			{
				WindowsIdentity wi = m_WindowsUser;
				if(wi != null) wi.Dispose();

				// set new setting
				m_WindowsUser = identity;
				if (identity != null)
				{
					// Has to be a real SID in order to store it.
					if (m_WindowsUser.User.IsAccountSid())
					{
						m_CustomUserID = m_WindowsUser.User.Value;
					}
					else
					{
						m_CustomUserID = null;
					}

					m_IsAnonymous = m_WindowsUser.IsAnonymous;
					m_IdentityName = m_WindowsUser.Name;
				}
				else
				{
					m_CustomUserID = null;
					m_IsAnonymous = false;
					m_IdentityName = string.Empty;
				}
			}
		}

		internal bool SupportsImpersonation
		{
			get
			{
				lock (m_Lock)
				{
					if (m_WindowsUser == null) return false;
					else return true;
				}
			}
		}

		/// <summary>
		/// Returns null when no identity is held; otherwise the caller owns the returned context
		/// and must undo or dispose it.
		/// </summary>
		internal WindowsImpersonationContext ImpersonateIdentity()
		{
			lock (m_Lock)
			{
				WindowsIdentity wi = m_WindowsUser;
				if (wi == null)
				{
					return null;
				}
				else
				{
					return wi.Impersonate();
				}
			}
		}

		/// <summary>
		/// Builds a separate WindowsIdentity from the held token, so the caller's copy outlives
		/// disposal of this credential's identity.
		/// </summary>
		internal WindowsIdentity CopyIdentity()
		{
			lock (m_Lock)
			{
				WindowsIdentity wi = m_WindowsUser;
				if (wi == null)
				{
					return null;
				}
				else
				{
					return new WindowsIdentity(wi.Token);
				}
			}
		}

		internal string IdentityName
		{
			get
			{
				return m_IdentityName;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// The disposing path drops the password reference and zeroes the timeout. It also disposes
		/// the Windows identity and nulls both handle pointers. The other path does nothing.
		/// </summary>
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.m_Password = null;
				this.m_Timeout = 0;

				if (m_WindowsUser != null)
				{
					m_WindowsUser.Dispose();
				}
				m_WindowsUser = null;
				m_CredentialHandle = null;
				m_ContextHandle = null;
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
