using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using ClaimsTokenType = SourceCode.Hosting.Server.Interfaces.ClaimsTokenType;

namespace SourceCode.Hosting.Server.Runtime
{
	/// <summary>
	/// Security labels and their providers, the authentication of sessions against the label's
	/// authentication provider, the credentials that sessions own, and the server's key pair that
	/// clients encrypt credentials with. Labels, providers and cached credentials live in the host
	/// server database; the provider registry lives in the framework.
	/// </summary>
	internal class HostSecurityManager : HostBase, ISecurityManager
	{
		private const string NotAvailable = " is not available on this host server.";

		private SqlConnection m_SQLCon;
		private RSACryptoServiceProvider m_RSA;
		private string m_DefaultServerSession;
		private readonly Dictionary<string, CredentialSet> m_CredentialSets = new Dictionary<string, CredentialSet>(StringComparer.OrdinalIgnoreCase);

		public HostSecurityManager(IFramework FrameWorkContext) : base(FrameWorkContext)
		{
			InitializeCryptographyInternal();
		}

		/// <summary>
		/// Takes the host server database connection and opens the server's own session.
		/// </summary>
		internal void Init(SqlConnection sqlCon)
		{
			m_SQLCon = sqlCon;
			m_DefaultServerSession = m_FrameWorkContext.GetSessionManagerContext().StartSession("server");
		}

		/// <summary>
		/// Gives every security label of the database its authentication and role provider, each
		/// initialized with the label's init data.
		/// </summary>
		internal void LoadSecurityLabels()
		{
			List<string[]> labels = new List<string[]>();
			ExecuteReader("SELECT sl.[SecurityLabelName], ap.[ProviderClassName], sl.[AuthInit], rp.[ProviderClassName], sl.[RoleInit] FROM [SecurityLabels] AS sl " +
				"LEFT JOIN [SecurityProviders] AS ap ON sl.[AuthSecurityProviderID] = ap.[SecurityProviderID] " +
				"LEFT JOIN [SecurityProviders] AS rp ON sl.[RoleSecurityProviderID] = rp.[SecurityProviderID]",
				delegate(SqlDataReader reader)
				{
					labels.Add(new string[] { AsString(reader[0]), AsString(reader[1]), AsString(reader[2]), AsString(reader[3]), AsString(reader[4]) });
				});

			foreach (string[] label in labels)
			{
				try
				{
					if (label[1] != null && m_FrameWorkContext.IsTypeHosted(label[1]))
					{
						m_FrameWorkContext.EnrollAuthenticationProvider(label[0], label[1]);
						m_FrameWorkContext.GetAuthenticationProviderContext(label[0]).Init(label[0], label[2]);
					}
					if (label[3] != null && m_FrameWorkContext.IsTypeHosted(label[3]))
					{
						m_FrameWorkContext.EnrollRoleProvider(label[0], label[3]);
						m_FrameWorkContext.GetRoleProviderContext(label[0]).Init(label[0], label[4]);
					}
				}
				catch (Exception ex)
				{
					if (m_SCLogger != null)
						m_SCLogger.LogErrorMessage(GetType().ToString() + ".LoadSecurityLabels", label[0] + ": " + ex.Message);
				}
			}
		}

		#region Providers

		public virtual object ClaimTypeMappings
		{
			get { return null; }
		}

		/// <summary>
		/// The public half of the server's RSA key pair, as XML.
		/// </summary>
		public virtual string GetPublicKey()
		{
			return m_RSA.ToXmlString(false);
		}

		public virtual string[] ListAllSecurityProviders() { return m_FrameWorkContext.ListAllSecurityProviders(); }
		public virtual string[] ListAllAuthenticationProviderLabels() { return m_FrameWorkContext.ListAllAuthenticationProviderLabels(); }
		public virtual string[] ListAllRoleProviderLabels() { return m_FrameWorkContext.ListAllRoleProviderLabels(); }
		public virtual void AddAuthenticationProvider(string authProvider, object authInstance) { m_FrameWorkContext.AddAuthenticationProvider(authProvider, authInstance); }
		public virtual void AddRoleProvider(string roleProvider, object roleInstance) { m_FrameWorkContext.AddRoleProvider(roleProvider, roleInstance); }
		public virtual void AddGroupProvider(string securityLabelName, string providerName, object groupInstance) { m_FrameWorkContext.AddGroupProvider(securityLabelName, providerName, groupInstance); }
		public virtual void RemoveAuthenticationProvider(string authProvider) { m_FrameWorkContext.RemoveAuthenticationProvider(authProvider); }
		public virtual void RemoveRoleProvider(string roleProvider) { m_FrameWorkContext.RemoveRoleProvider(roleProvider); }
		public virtual void RemoveGroupProvider(string securityLabelName, string providerName) { m_FrameWorkContext.RemoveGroupProvider(securityLabelName, providerName); }
		public virtual void RemoveGroupProviders(string securityLabelName) { m_FrameWorkContext.RemoveGroupProviders(securityLabelName); }
		public virtual bool IsProviderHosted(string SecurityProviderTypeName) { return m_FrameWorkContext.IsProviderHosted(SecurityProviderTypeName); }
		public virtual IHostableSecurityProvider GetSecurityProviderContext(string SecurityProvider) { return m_FrameWorkContext.GetSecurityProviderContext(SecurityProvider); }
		public virtual IAuthenticationProvider GetAuthenticationProviderContext(string securityLabelName) { return m_FrameWorkContext.GetAuthenticationProviderContext(securityLabelName); }
		public virtual IRoleProvider GetRoleProviderContext(string securityLabelName) { return m_FrameWorkContext.GetRoleProviderContext(securityLabelName); }
		public virtual IGroupProvider GetGroupProviderContext(string securityLabelName, string providerName) { return m_FrameWorkContext.GetGroupProviderContext(securityLabelName, providerName); }

		public virtual void ReloadAuthenticationProvider(string securityLabelName)
		{
			string providerClassName = GetSecProviderName(GetAuthenticationProviderID(securityLabelName));
			m_FrameWorkContext.EnrollAuthenticationProvider(securityLabelName, providerClassName);
			GetAuthenticationProviderContext(securityLabelName).Init(securityLabelName, AsString(GetSecurityLabelItem("AuthInit", securityLabelName)));
		}

		public virtual void ReloadRoleProvider(string securityLabelName)
		{
			string providerClassName = GetSecProviderName(GetRoleProviderID(securityLabelName));
			m_FrameWorkContext.EnrollRoleProvider(securityLabelName, providerClassName);
			GetRoleProviderContext(securityLabelName).Init(securityLabelName, AsString(GetSecurityLabelItem("RoleInit", securityLabelName)));
		}

		public virtual void ReloadGroupProvider(string securityLabelName, string providerName)
		{
			string providerClassName = AsString(GetGroupProviderItem(securityLabelName, providerName, "ProviderClassName"));
			m_FrameWorkContext.EnrollGroupProvider(securityLabelName, providerName, providerClassName);
			GetGroupProviderContext(securityLabelName, providerName).Init(GetGroupProviderInit(securityLabelName, providerName), GetRoleProviderContext(securityLabelName), providerName);
		}

		#endregion

		#region Security labels and providers in the database

		public virtual string GetSecProviderID(string providerClassName)
		{
			return AsString(ExecuteScalar("SELECT [SecurityProviderID] FROM [SecurityProviders] WHERE [ProviderClassName] = @Name", "@Name", providerClassName));
		}

		public virtual string GetSecProviderName(string securityProviderID)
		{
			return AsString(ExecuteScalar("SELECT [ProviderClassName] FROM [SecurityProviders] WHERE [SecurityProviderID] = @ID", "@ID", securityProviderID));
		}

		/// <summary>
		/// One column of the label's row; the item name is quoted as an identifier.
		/// </summary>
		public virtual object GetSecurityLabelItem(string ItemName, string SecurityLabelName)
		{
			return ExecuteScalar("SELECT [" + ItemName.Replace("]", "]]") + "] FROM [SecurityLabels] WHERE [SecurityLabelName] = @Label", "@Label", SecurityLabelName);
		}

		public virtual string GetSecurityLabelName(string credentialID)
		{
			return AsString(ExecuteScalar("SELECT sl.[SecurityLabelName] FROM [SecurityCredentialCache] AS scc INNER JOIN [SecurityLabels] AS sl ON scc.[SecurityLabelID] = sl.[SecurityLabelID] WHERE scc.[CredentialID] = @ID", "@ID", credentialID));
		}

		public virtual string GetSecurityLabelID(string securityLabelName)
		{
			return GetSecurityLabelIDInternal(securityLabelName);
		}

		public virtual List<string> GetLabelGroupProviders(string securityLabelName)
		{
			return ExecuteList("SELECT gp.[Name] FROM [GroupProviders] AS gp INNER JOIN [SecurityLabels] AS sl ON gp.[SecurityLabelID] = sl.[SecurityLabelID] WHERE sl.[SecurityLabelName] = @Label", "@Label", securityLabelName);
		}

		public virtual List<string> GetAvailableGroupProviders()
		{
			List<string> providers = new List<string>();
			foreach (string typeName in m_FrameWorkContext.ListHostedTypes(typeof(IGroupProvider).FullName))
				providers.Add(typeName);
			return providers;
		}

		public virtual object GetGroupProviderItem(string securityLabelName, string providerName, string itemName)
		{
			return ExecuteScalar("SELECT gp.[" + itemName.Replace("]", "]]") + "] FROM [GroupProviders] AS gp INNER JOIN [SecurityLabels] AS sl ON gp.[SecurityLabelID] = sl.[SecurityLabelID] WHERE sl.[SecurityLabelName] = @Label AND gp.[Name] = @Name",
				"@Label", securityLabelName, "@Name", providerName);
		}

		public virtual string GetGroupProviderInit(string securityLabelName, string providerName)
		{
			return AsString(GetGroupProviderItem(securityLabelName, providerName, "Init"));
		}

		public virtual void AddLabelSecurityProvider(string securityLabelName, string providerName, string securityProviderTypeName, string initData)
		{
			ExecuteNonQuery("INSERT INTO [GroupProviders] ([SecurityLabelID], [Name], [ProviderClassName], [Init]) VALUES (@LabelID, @Name, @ClassName, @Init)",
				"@LabelID", GetSecurityLabelIDInternal(securityLabelName), "@Name", providerName, "@ClassName", securityProviderTypeName, "@Init", initData);
			ReloadGroupProvider(securityLabelName, providerName);
		}

		public virtual void UpdateLabelSecurityProvider(string securityLabelName, string providerName, string initData)
		{
			ExecuteNonQuery("UPDATE [GroupProviders] SET [Init] = @Init WHERE [SecurityLabelID] = @LabelID AND [Name] = @Name",
				"@Init", initData, "@LabelID", GetSecurityLabelIDInternal(securityLabelName), "@Name", providerName);
			ReloadGroupProvider(securityLabelName, providerName);
		}

		public virtual void RemoveLabelSecurityProvider(string securityLabelName, string providerName)
		{
			ExecuteNonQuery("DELETE FROM [GroupProviders] WHERE [SecurityLabelID] = @LabelID AND [Name] = @Name",
				"@LabelID", GetSecurityLabelIDInternal(securityLabelName), "@Name", providerName);
			RemoveGroupProvider(securityLabelName, providerName);
		}

		/// <summary>
		/// No identity sync runtime is hosted by this host server, so there is no sync
		/// configuration to update.
		/// </summary>
		public virtual void UpdateSyncRuntimeConfig(string securityLabelName, string providerName, string initData, bool reset)
		{
		}

		public virtual string GetAuthenticationProviderID(string securityLabelName)
		{
			return AsString(GetSecurityLabelItem("AuthSecurityProviderID", securityLabelName));
		}

		public virtual string GetRoleProviderID(string securityLabelName)
		{
			return AsString(GetSecurityLabelItem("RoleSecurityProviderID", securityLabelName));
		}

		public virtual List<string> GetAuthenticationProviderLabels(string securityProviderTypeName)
		{
			return ExecuteList("SELECT [SecurityLabelName] FROM [SecurityLabels] WHERE [AuthSecurityProviderID] = @ID", "@ID", GetSecProviderID(securityProviderTypeName));
		}

		public virtual List<string> GetRoleProviderLabels(string securityProviderTypeName)
		{
			return ExecuteList("SELECT [SecurityLabelName] FROM [SecurityLabels] WHERE [RoleSecurityProviderID] = @ID", "@ID", GetSecProviderID(securityProviderTypeName));
		}

		public virtual List<GroupProviderKey> GetGroupProviderLabels(string securityProviderTypeName)
		{
			List<GroupProviderKey> keys = new List<GroupProviderKey>();
			ExecuteReader("SELECT sl.[SecurityLabelName], gp.[Name] FROM [GroupProviders] AS gp INNER JOIN [SecurityLabels] AS sl ON gp.[SecurityLabelID] = sl.[SecurityLabelID] WHERE gp.[ProviderClassName] = @ClassName",
				delegate(SqlDataReader reader) { keys.Add(new GroupProviderKey(AsString(reader[0]), AsString(reader[1]))); },
				"@ClassName", securityProviderTypeName);
			return keys;
		}

		public virtual string GetDefaultSecurityLabel()
		{
			return GetDefaultSecurityLabelInternal();
		}

		internal string GetDefaultSecurityLabelInternal()
		{
			return AsString(ExecuteScalar("SELECT TOP 1 [SecurityLabelName] FROM [SecurityLabels] WHERE [DefaultLabel] = 1"));
		}

		internal string GetSecurityLabelIDInternal(string securityLabelName)
		{
			return AsString(ExecuteScalar("SELECT [SecurityLabelID] FROM [SecurityLabels] WHERE [SecurityLabelName] = @Label", "@Label", securityLabelName));
		}

		#endregion

		#region Sessions

		public virtual string GetSessionSecurityLabelName(string sessionCookie)
		{
			ICredential credential = GetSessionPrimaryCredentials(sessionCookie);
			return (credential == null) ? null : credential.FullyQualifiedName.Label;
		}

		public virtual string GetSessionConnectionString(string sessionCookie)
		{
			ICredential credential = GetSessionPrimaryCredentials(sessionCookie);
			return (credential == null) ? null : credential.ConnectionString;
		}

		/// <summary>
		/// Authenticates the session with the user and password of the connection string, against
		/// the authentication provider of its security label (the default label when none is given).
		/// </summary>
		public virtual AuthResult AuthenticateSession(string sessionCookie, string connectionString, string authReqSource)
		{
			SCConnectionStringBuilder builder = new SCConnectionStringBuilder(connectionString);
			if (builder.Integrated)
				return AuthenticateWindowsSession(sessionCookie, connectionString, authReqSource);

			string label = string.IsNullOrEmpty(builder.SecurityLabelName) ? GetDefaultSecurityLabel() : builder.SecurityLabelName;
			return Authenticate(sessionCookie, label, builder.UserID, builder.Password, builder.AuthData, builder.IsPrimaryLogin, authReqSource, connectionString);
		}

		/// <summary>
		/// Credentials encrypted with the server's public key.
		/// </summary>
		public virtual AuthResult AuthenticateSession(string sessionCookie, EncryptedCredentials authCredentials, bool isPrimaryLogin, string authReqSource)
		{
			string label = string.IsNullOrEmpty(authCredentials.SecurityLabelName) ? GetDefaultSecurityLabel() : authCredentials.SecurityLabelName;
			return Authenticate(sessionCookie, label, Decrypt(authCredentials.EncryptedUserName), Decrypt(authCredentials.EncryptedPassword),
				Decrypt(authCredentials.EncryptedExtraData), isPrimaryLogin, authReqSource, null);
		}

		public virtual AuthResult AuthenticateWindowsSession(string sessionCookie, string connectionString, string authReqSource)
		{
			throw new AuthenticationException(GetType().ToString() + ".AuthenticateWindowsSession", "Windows authentication" + NotAvailable, AuthExceptionCode.ProviderNotHosted, "Windows");
		}

		public virtual AuthResult AuthenticateWindowsSession(string sessionCookie, EncryptedCredentials authCredentials, bool isPrimaryLogin, string authReqSource)
		{
			return AuthenticateWindowsSession(sessionCookie, (string)null, authReqSource);
		}

		public virtual AuthResult AuthenticateNativeSession(string sessionCookie, byte[] inBuffer, ref byte[] outBufferPtr, string connectionString, string authReqSource)
		{
			return AuthenticateWindowsSession(sessionCookie, connectionString, authReqSource);
		}

		public virtual AuthResult AuthenticateNativeSession(string sessionCookie, byte[] inBuffer, ref byte[] outBufferPtr, string securityLabelName, bool isPrimaryLogin, string AuthReqSource)
		{
			return AuthenticateWindowsSession(sessionCookie, (string)null, AuthReqSource);
		}

		public virtual AuthResult AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, string connectionString, string authReqSource, ClaimsVersion claimsVersion)
		{
			throw new AuthenticationException(GetType().ToString() + ".AuthenticateIIdentitySession", "Claims authentication" + NotAvailable, AuthExceptionCode.ProviderNotHosted, "Claims");
		}

		public virtual AuthResult AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, bool isPrimaryLogin, string authReqSource, ClaimsVersion claimsVersion)
		{
			return AuthenticateIIdentitySession(sessionCookie, tokenXml, tokenType, (string)null, authReqSource, claimsVersion);
		}

		public virtual bool IsSessionAuthenticatedByAny(string SessionCookie)
		{
			IHostSession session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(SessionCookie);
			return session != null && session.Authenticated;
		}

		public virtual bool IsSessionAuthenticatedByProvider(string SessionCookie, string SecurityProvider)
		{
			IHostSession session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(SessionCookie);
			if (session == null || session.Owner == null)
				return false;
			foreach (ICredential credential in session.Owner.GetCredentials(SecurityProvider))
			{
				if (credential.Authenticated)
					return true;
			}
			return false;
		}

		public virtual ICredential GetSessionPrimaryCredentials(string sessionCookie)
		{
			IHostSession session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie);
			return (session == null || session.Owner == null) ? null : session.Owner.PrimaryCredential;
		}

		public virtual string GetDefaultServerSession()
		{
			return m_DefaultServerSession;
		}

		/// <summary>
		/// Calls come in on the host server itself.
		/// </summary>
		public virtual DelegationContext GetDelegationContextValue()
		{
			return DelegationContext.Local;
		}

		public virtual bool ImpersonateSessionUserByName(string sessionCookie, string impersonateUser, ImpersonationType impType, bool isAuthenticated)
		{
			throw new NotSupportedException("Impersonation" + NotAvailable);
		}

		public virtual bool ImpersonateSessionUser(string sessionCookie)
		{
			HostSessionData session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie) as HostSessionData;
			return session != null && session.ImpersonatePrimaryCredential();
		}

		public virtual bool RevertSessionUserToSelf(string sessionCookie)
		{
			HostSessionData session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie) as HostSessionData;
			return session != null && session.RevertImpersonationContext();
		}

		public virtual string GetConnectionSecurityContext(string sessionCookie, string credentialToken)
		{
			throw new NotSupportedException("Connection security contexts" + NotAvailable);
		}

		public virtual bool SetConnectionSecurityContext(string sessionCookie, string credentialToken)
		{
			throw new NotSupportedException("Connection security contexts" + NotAvailable);
		}

		#endregion

		#region Credentials

		public virtual string GetClaimsUserName(string tokenXml, ClaimsTokenType tokenType, ClaimsVersion claimsVersion)
		{
			throw new NotSupportedException("Claims" + NotAvailable);
		}

		public virtual ClaimTokenXmlAndType GetClaimsTokenXml(Guid credentialID)
		{
			throw new NotSupportedException("Claims" + NotAvailable);
		}

		public virtual string GetCustomUserID(Guid credentialID)
		{
			return AsString(ExecuteScalar("SELECT [CustomUserID] FROM [SecurityCredentialCache] WHERE [CredentialID] = @ID", "@ID", credentialID));
		}

		public virtual string GetPrimaryCredentialID(string credentialID)
		{
			return AsString(ExecuteScalar("SELECT [PrimaryCredentialID] FROM [SecurityCredentialCache] WHERE [CredentialID] = @ID", "@ID", credentialID));
		}

		public virtual Guid GetCredentialGuid(FQName fqn)
		{
			return GetCredentialGuidInternal(fqn);
		}

		/// <summary>
		/// The cached credential of a fully qualified user name (label:user), or null.
		/// </summary>
		public virtual string GetCredentialID(string fqUserName)
		{
			if (string.IsNullOrEmpty(fqUserName))
				return null;
			Guid id = GetCredentialGuidInternal(GetFullyQualifiedName(fqUserName));
			return (id == Guid.Empty) ? null : id.ToString();
		}

		public virtual Guid GetAdminUserCredentialID()
		{
			object id = ExecuteScalar("SELECT TOP 1 [CredentialID] FROM [SecurityCredentialCache] WHERE [IsAdmin] = 1");
			return (id == null) ? Guid.Empty : new Guid(id.ToString());
		}

		public virtual string GetDelegationTicket(string sessionCookie, EncryptedCredentials authCredentials, DateTime expiry, int uses)
		{
			throw new NotSupportedException("Delegation tickets" + NotAvailable);
		}

		public virtual EncryptedCredentials GetEncryptedCredentials(Guid CredentialUID)
		{
			throw new NotSupportedException("Credential export" + NotAvailable);
		}

		public virtual EncryptedCredentials GetEncryptedCredentials(string sessionCookie, string securityProvider, string RSAKeyHash)
		{
			throw new NotSupportedException("Credential export" + NotAvailable);
		}

		public virtual EncryptedCredentials GetEncryptedCredentials(string delegationTicket, string RSAKeyHash)
		{
			throw new NotSupportedException("Credential export" + NotAvailable);
		}

		public virtual EncryptedCredentials GetEncryptedSecondaryCredential(ICredentialSet sessionOwner, string securityLabelName, RSACryptoServiceProvider cryptoProvider)
		{
			throw new NotSupportedException("Credential export" + NotAvailable);
		}

		public virtual ICredential CreateCredential(bool isPrimary)
		{
			return new AuthenticatedCredential(m_FrameWorkContext.GetSessionTimeout(), isPrimary);
		}

		/// <summary>
		/// Keeps the credential in the credential set of its user, creating the set the first time.
		/// </summary>
		public virtual void RegisterCredential(ICredential credential)
		{
			GetCredentialSet(credential.FullyQualifiedName.FullName).UpdateCredential(credential);
		}

		public virtual Guid FindCredentialUID(string userName, string securityLabel, string password)
		{
			IAuthenticationProvider provider = GetAuthenticationProviderContext(securityLabel);
			if (provider == null || !provider.AuthenticateUser(userName, password, null))
				return Guid.Empty;
			return GetCredentialGuidInternal(GetFullyQualifiedName(securityLabel, userName));
		}

		public virtual List<string> RemoveCredential(string credentialID)
		{
			List<string> labels = ExecuteList("SELECT sl.[SecurityLabelName] FROM [SecurityCredentialCache] AS scc INNER JOIN [SecurityLabels] AS sl ON scc.[SecurityLabelID] = sl.[SecurityLabelID] WHERE scc.[CredentialID] = @ID OR scc.[PrimaryCredentialID] = @ID", "@ID", credentialID);
			ExecuteNonQuery("DELETE FROM [SecurityCredentialCache] WHERE [CredentialID] = @ID OR [PrimaryCredentialID] = @ID", "@ID", credentialID);
			return labels;
		}

		public virtual void RemoveCredentialByName(FQName fqName, string label)
		{
			Guid id = GetCredentialGuidInternal(fqName);
			if (id != Guid.Empty)
				ExecuteNonQuery("DELETE FROM [SecurityCredentialCache] WHERE [PrimaryCredentialID] = @ID AND [SecurityLabelID] = @LabelID", "@ID", id, "@LabelID", GetSecurityLabelIDInternal(label));
		}

		public virtual List<string> RemoveCredentialByName(string fqUserName)
		{
			string id = GetCredentialID(fqUserName);
			return (id == null) ? new List<string>() : RemoveCredential(id);
		}

		public virtual bool RemoveCredentialPassword(FQName fqn, IEnumerable<string> labels)
		{
			bool removed = false;
			Guid id = GetCredentialGuidInternal(fqn);
			foreach (string label in labels)
			{
				removed |= ExecuteNonQuery("UPDATE [SecurityCredentialCache] SET [Password] = NULL WHERE ([CredentialID] = @ID OR [PrimaryCredentialID] = @ID) AND [SecurityLabelID] = @LabelID",
					"@ID", id, "@LabelID", GetSecurityLabelIDInternal(label)) > 0;
			}
			return removed;
		}

		public virtual int GetUserCount(string securityLabel, bool primaryOnly)
		{
			return Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM [SecurityCredentialCache] WHERE [SecurityLabelID] = @LabelID" + (primaryOnly ? " AND [PrimaryCredentialID] IS NULL" : ""),
				"@LabelID", GetSecurityLabelIDInternal(securityLabel)));
		}

		public virtual int GetUserCount(bool primaryOnly)
		{
			return Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM [SecurityCredentialCache]" + (primaryOnly ? " WHERE [PrimaryCredentialID] IS NULL" : "")));
		}

		public virtual int GetUserCount()
		{
			return GetUserCount(true);
		}

		internal Guid GetCredentialGuidInternal(FQName fqn)
		{
			object id = ExecuteScalar("SELECT scc.[CredentialID] FROM [SecurityCredentialCache] AS scc INNER JOIN [SecurityLabels] AS sl ON scc.[SecurityLabelID] = sl.[SecurityLabelID] WHERE sl.[SecurityLabelName] = @Label AND scc.[UserName] = @Name",
				"@Label", fqn.Label, "@Name", fqn.Name);
			return (id == null) ? Guid.Empty : new Guid(id.ToString());
		}

		/// <summary>
		/// The cached ID of the credential's user; with createIfNotExist an absent one is created.
		/// </summary>
		internal Guid GetCredentialIDInternal(string sessionCookie, ICredential credential, bool createIfNotExist)
		{
			Guid id = GetCredentialGuidInternal(credential.FullyQualifiedName);
			if (id == Guid.Empty && createIfNotExist && CreateCredentialInternal(sessionCookie, credential))
				id = GetCredentialGuidInternal(credential.FullyQualifiedName);
			return id;
		}

		internal bool CreateCredentialInternal(string sessionCookie, ICredential credential)
		{
			Guid id = (credential.ID == Guid.Empty) ? Guid.NewGuid() : credential.ID;
			object parentID = (credential.Parent == null) ? (object)DBNull.Value : credential.Parent.ID;
			return ExecuteNonQuery("INSERT INTO [SecurityCredentialCache] ([CredentialID], [PrimaryCredentialID], [SecurityLabelID], [UserName], [CustomUserID]) VALUES (@ID, @ParentID, @LabelID, @Name, @CustomUserID)",
				"@ID", id, "@ParentID", parentID, "@LabelID", GetSecurityLabelIDInternal(credential.FullyQualifiedName.Label),
				"@Name", credential.FullyQualifiedName.Name, "@CustomUserID", (object)credential.CustomUserID ?? DBNull.Value) > 0;
		}

		/// <summary>
		/// Stores the password of the credential, encrypted with the server's key, when it may be
		/// cached.
		/// </summary>
		internal bool CacheCredentialsInternal(string sessionCookie, ICredential credential, EncryptedCredentials credentialsToCache, bool cachePassword)
		{
			Guid id = GetCredentialIDInternal(sessionCookie, credential, true);
			object password = cachePassword ? (object)credentialsToCache.EncryptedPassword : DBNull.Value;
			return ExecuteNonQuery("UPDATE [SecurityCredentialCache] SET [Password] = @Password, [ExtraData] = @ExtraData WHERE [CredentialID] = @ID",
				"@Password", password, "@ExtraData", (object)credentialsToCache.EncryptedExtraData ?? DBNull.Value, "@ID", id) > 0;
		}

		internal bool CacheNativeCredentialsInternal(string sessionCookie, ICredential credential)
		{
			return GetCredentialIDInternal(sessionCookie, credential, true) != Guid.Empty;
		}

		internal ICredentialSet CreateCredentialSetForUserInternal(string sessionCookie, ICredential credential)
		{
			CredentialSet credentialSet = GetCredentialSet(credential.FullyQualifiedName.FullName);
			credentialSet.UpdateCredential(credential);
			return credentialSet;
		}

		/// <summary>
		/// A new 1024-bit RSA key pair for the credentials clients send.
		/// </summary>
		internal void InitializeCryptographyInternal()
		{
			m_RSA = new RSACryptoServiceProvider(1024);
		}

		#endregion

		#region Authorization

		public virtual bool Authorize(string username, string objectUID, string action, string application, string actionType, bool isDefaultTrue, string securityProviderName)
		{
			return Authorize(username, objectUID, action, application, null, actionType, isDefaultTrue, securityProviderName);
		}

		/// <summary>
		/// True when the user holds the action on the object (or, for a system action, on the
		/// application); with no mapping at all, isDefaultTrue decides.
		/// </summary>
		public virtual bool Authorize(string username, string objectUID, string action, string application, string domain, string actionType, bool isDefaultTrue, string securityProviderName)
		{
			K2SqlDataService dataService = new K2SqlDataService(m_SQLCon, m_FrameWorkContext);
			bool objectAction = string.Equals(actionType, ActionType.ObjectAction.ToString(), StringComparison.OrdinalIgnoreCase);
			DataSet mappings = objectAction ?
				dataService.SelectObjectMappings(username, objectUID, application, domain) :
				dataService.SelectApplicationMappings(username, application, domain);

			bool anyMapping = false;
			foreach (DataTable table in mappings.Tables)
			{
				foreach (DataRow row in table.Rows)
				{
					anyMapping = true;
					if (table.Columns.Contains("ActionName") && string.Equals(AsString(row["ActionName"]), action, StringComparison.OrdinalIgnoreCase))
						return true;
				}
			}
			return !anyMapping && isDefaultTrue;
		}

		public virtual bool Authorize(string username, string objectUID, string action, string application, string actionType, string securityProviderName)
		{
			return Authorize(username, objectUID, action, application, null, actionType, false, securityProviderName);
		}

		public virtual bool Authorize(string username, string objectUID, string action, string application, string domain, string actionType, string securityProviderName)
		{
			return Authorize(username, objectUID, action, application, domain, actionType, false, securityProviderName);
		}

		#endregion

		#region Names, claims and encryption

		public virtual FQName GetFullyQualifiedName(string label, string name)
		{
			return new FQName(label, name);
		}

		/// <summary>
		/// A name without a label gets the default security label.
		/// </summary>
		public virtual FQName GetFullyQualifiedName(string fullyQualifiedName)
		{
			FQName fqn = new FQName(fullyQualifiedName);
			if (!fqn.HasLabel)
				fqn.Label = GetDefaultSecurityLabel();
			return fqn;
		}

		public virtual Dictionary<string, string> OriginalIssuerToSecurityLabelMap() { return new Dictionary<string, string>(); }
		public virtual Dictionary<string, string> NameIdentityIssuerToSecurityLabelMap() { return new Dictionary<string, string>(); }
		public virtual Dictionary<string, string> LabelToGroupSPStsRstrMap() { return new Dictionary<string, string>(); }
		public virtual Dictionary<string, string> LabelToUserSPStsRstrMap() { return new Dictionary<string, string>(); }

		public virtual void LoadClaimsConfigFromDB()
		{
		}

		public virtual List<ClaimTypeInfo> GetClaimTypeInformation(string value, ClaimInfo claimInfo) { return new List<ClaimTypeInfo>(); }
		public virtual List<ClaimTypeInfo> GetClaimTypeInformation() { return new List<ClaimTypeInfo>(); }
		public virtual ClaimTypeInfo GetClaimTypeInformation(string value, ClaimInfo claimInfo, ClaimMappingType claimMapType) { return null; }

		public virtual ISecurityClaims GetSecurityClaimsContext(ClaimsVersion claimsVersion)
		{
			throw new NotSupportedException("Claims" + NotAvailable);
		}

		public virtual object GetOAuthExtension(string extensionName)
		{
			return m_FrameWorkContext.GetOAuthExtension(extensionName);
		}

		/// <summary>
		/// A value of the host server's [Configuration] table, such as [INSTALLDIR].
		/// </summary>
		public virtual string GetHostServerConfigurationValue(string variableToken)
		{
			return AsString(ExecuteScalar("SELECT [VariableValue] FROM [Configuration] WHERE [VariableToken] = @Token", "@Token", variableToken));
		}

		/// <summary>
		/// Writes a value of the host server's [Configuration] table, adding the row when it is not there.
		/// Host server encryption is not available here (UseHostServerEncryption), so the value is stored
		/// as given, the form GetHostServerConfigurationValue reads.
		/// </summary>
		public virtual void SetHostServerConfigurationValue(string variableToken, string variableValue, bool encrypted)
		{
			ExecuteNonQuery("UPDATE [Configuration] SET [VariableValue] = @Value WHERE [VariableToken] = @Token IF @@ROWCOUNT = 0 INSERT INTO [Configuration] ([VariableToken], [VariableValue]) VALUES (@Token, @Value)",
				"@Token", variableToken, "@Value", variableValue);
		}

		public virtual void DeleteHostServerConfigurationValue(string variableToken)
		{
			ExecuteNonQuery("DELETE FROM [Configuration] WHERE [VariableToken] = @Token", "@Token", variableToken);
		}

		public virtual IDictionary<string, string> GetProductVersionsForAutoDiscover()
		{
			Dictionary<string, string> versions = new Dictionary<string, string>();
			string version = GetHostServerConfigurationValue("[PRODUCTVERSION]");
			if (version != null)
				versions["[PRODUCTVERSION]"] = version;
			return versions;
		}

		public virtual bool UseHostServerEncryption() { return false; }
		public virtual object EncryptToSaltedItem(byte[] data, Guid encryptionContextType) { throw new NotSupportedException("Host server encryption" + NotAvailable); }
		public virtual object EncryptToSaltedItem(string data, Guid encryptionContextType) { throw new NotSupportedException("Host server encryption" + NotAvailable); }
		public virtual string DecryptToString(object saltedItem, Guid encryptionContextType) { throw new NotSupportedException("Host server encryption" + NotAvailable); }
		public virtual byte[] DecryptToByteArray(object saltedItem, Guid encryptionContextType) { throw new NotSupportedException("Host server encryption" + NotAvailable); }
		public virtual byte[] GetHMAC(Guid encryptionContextType, byte[] data, byte[] auth) { throw new NotSupportedException("Host server encryption" + NotAvailable); }
		public virtual byte[] GetHMAC(Guid encryptionContextType, byte[] data) { throw new NotSupportedException("Host server encryption" + NotAvailable); }

		#endregion

		#region Private helpers

		/// <summary>
		/// Asks the label's authentication provider; on success the session is owned by the
		/// user's credential set with an authenticated primary credential.
		/// </summary>
		private AuthResult Authenticate(string sessionCookie, string label, string userName, string password, string extraData, bool isPrimaryLogin, string authReqSource, string connectionString)
		{
			IAuthenticationProvider provider = GetAuthenticationProviderContext(label);
			if (provider == null)
				throw new AuthenticationException(GetType().ToString() + ".AuthenticateSession", "No authentication provider is hosted for the security label " + label, AuthExceptionCode.ProviderNotHosted, label);

			HostSessionData session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie) as HostSessionData;
			if (session == null)
				throw new ArgumentException("Session " + sessionCookie + " is not active.", "sessionCookie");

			if (!provider.AuthenticateUser(userName, password, extraData))
			{
				if (m_SCLogger != null)
					m_SCLogger.LogWarningMessage(GetType().ToString() + ".AuthenticateSession", "Authentication failed for " + label + ":" + userName + " from " + authReqSource);
				return AuthResult.AccessDenied;
			}

			// A secondary login adds a credential for another label to the session's owner.
			bool isPrimary = isPrimaryLogin || session.Owner == null;
			AuthenticatedCredential credential = new AuthenticatedCredential(m_FrameWorkContext.GetSessionTimeout(), isPrimary);
			credential.FullyQualifiedName = GetFullyQualifiedName(label, userName);
			credential.AuthenticationRequestSource = authReqSource;
			credential.AuthenticationTime = DateTime.Now;
			credential.ConnectionString = connectionString;
			credential.AuthData = extraData;
			if (password != null)
				credential.Password = password;
			credential.AuthState = AuthResult.Authenticated;
			if (m_SQLCon != null)
				credential.ID = GetCredentialIDInternal(sessionCookie, credential, true);
			credential.UpdateLastAccessDate();

			if (isPrimary)
				session.ChangeOwnership(CreateCredentialSetForUserInternal(sessionCookie, credential));
			else
				((CredentialSet)session.Owner).UpdateCredential(credential);
			return AuthResult.Authenticated;
		}

		private CredentialSet GetCredentialSet(string fullName)
		{
			lock (m_CredentialSets)
			{
				CredentialSet credentialSet;
				if (!m_CredentialSets.TryGetValue(fullName, out credentialSet))
					m_CredentialSets[fullName] = credentialSet = new CredentialSet();
				return credentialSet;
			}
		}

		private string Decrypt(string encrypted)
		{
			if (string.IsNullOrEmpty(encrypted))
				return encrypted;
			return Encoding.UTF8.GetString(m_RSA.Decrypt(Convert.FromBase64String(encrypted), false));
		}

		private static string AsString(object value)
		{
			return (value == null || value == DBNull.Value) ? null : value.ToString();
		}

		private SqlCommand CreateCommand(string sql, object[] parameters)
		{
			if (m_SQLCon == null)
				throw new Exception("HostServer DB not connected..");
			SqlCommand cmd = new SqlCommand(sql, m_SQLCon);
			cmd.CommandType = CommandType.Text;
			for (int i = 0; i + 1 < parameters.Length; i += 2)
				cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
			return cmd;
		}

		private object ExecuteScalar(string sql, params object[] parameters)
		{
			lock (m_SQLCon ?? (object)this)
			{
				using (SqlCommand cmd = CreateCommand(sql, parameters))
				{
					object value = cmd.ExecuteScalar();
					return (value == DBNull.Value) ? null : value;
				}
			}
		}

		private int ExecuteNonQuery(string sql, params object[] parameters)
		{
			lock (m_SQLCon ?? (object)this)
			{
				using (SqlCommand cmd = CreateCommand(sql, parameters))
				{
					return cmd.ExecuteNonQuery();
				}
			}
		}

		private void ExecuteReader(string sql, Action<SqlDataReader> read, params object[] parameters)
		{
			lock (m_SQLCon ?? (object)this)
			{
				using (SqlCommand cmd = CreateCommand(sql, parameters))
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						read(reader);
				}
			}
		}

		private List<string> ExecuteList(string sql, params object[] parameters)
		{
			List<string> list = new List<string>();
			ExecuteReader(sql, delegate(SqlDataReader reader) { list.Add(AsString(reader[0])); }, parameters);
			return list;
		}

		#endregion
	}
}
