using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IdentityModel.Tokens;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Claims;
using SourceCode.Security.Cryptography;
using ClaimsTokenType = SourceCode.Hosting.Server.Interfaces.ClaimsTokenType;

namespace SourceCode.Hosting.Server.Runtime
{
	/// <summary>
	/// Security labels and their providers, the authentication of sessions against the label's
	/// authentication provider or, with a claims token, through the security claims, the credentials
	/// that sessions own, and the server's key pair that clients encrypt credentials with. Labels,
	/// providers, cached credentials, the claims configuration and the keys of the host server
	/// encryption live in the host server database; the provider registry lives in the framework.
	/// </summary>
	internal class HostSecurityManager : HostBase, ISecurityManager
	{
		private const string NotAvailable = " is not available on this host server.";
		private const int SaltSize = 16;
		private const string SaltedItemHeader = "Version1";
		private const ushort ClaimsAuthType = 3;

		private SqlConnection m_SQLCon;
		private RSACryptoServiceProvider m_RSA;
		private string m_DefaultServerSession;
		private readonly Dictionary<string, CredentialSet> m_CredentialSets = new Dictionary<string, CredentialSet>(StringComparer.OrdinalIgnoreCase);

		// The claims configuration, read from the database when first needed and by LoadClaimsConfigFromDB;
		// the mappings are set last.
		private volatile List<ClaimTypeMapping> m_ClaimTypeMappings;
		private List<Issuer> m_Issuers;
		private List<ClaimTypeInfo> m_ClaimTypeInfo;
		private Dictionary<string, string> m_OriginalIssuerToLabel;
		private Dictionary<string, string> m_NameIdentityIssuerToLabel;
		private Dictionary<string, string> m_LabelToGroupSPStsRstr;
		private Dictionary<string, string> m_LabelToUserSPStsRstr;

		// The keys of the host server encryption, one for each encryption context, read once.
		private volatile Dictionary<Guid, SymmetricProtector> m_Protectors;

		// Connection security contexts and delegation tickets handed out by this server.
		private readonly Dictionary<string, KeyValuePair<DateTime, ICredentialSet>> m_SecurityContexts = new Dictionary<string, KeyValuePair<DateTime, ICredentialSet>>(StringComparer.Ordinal);
		private readonly Dictionary<string, DelegationTicket> m_DelegationTickets = new Dictionary<string, DelegationTicket>(StringComparer.Ordinal);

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
		/// initialized with the label's init data, and then its group providers.
		/// </summary>
		internal void LoadSecurityLabels()
		{
			LoadSecurityLabels(ExecuteRows("SELECT sl.[SecurityLabelName], ap.[ProviderClassName], sl.[AuthInit], rp.[ProviderClassName], sl.[RoleInit] FROM [SecurityLabels] AS sl " +
				"LEFT JOIN [SecurityProviders] AS ap ON sl.[AuthSecurityProviderID] = ap.[SecurityProviderID] " +
				"LEFT JOIN [SecurityProviders] AS rp ON sl.[RoleSecurityProviderID] = rp.[SecurityProviderID]"),
				ExecuteRows("SELECT sl.[SecurityLabelName], gp.[Name], gp.[ProviderClassName], gp.[Init] FROM [GroupProviders] AS gp " +
				"INNER JOIN [SecurityLabels] AS sl ON gp.[SecurityLabelID] = sl.[SecurityLabelID]"));
		}

		/// <summary>
		/// Takes the rows of the labels (name, authentication provider, its init data, role provider,
		/// its init data) and of their group providers (label, name, provider, init data).
		/// </summary>
		internal void LoadSecurityLabels(List<string[]> labels, List<string[]> groupProviders)
		{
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

			// As ReloadGroupProvider does: each is given its label's role provider.
			foreach (string[] provider in groupProviders)
			{
				try
				{
					if (provider[2] != null && m_FrameWorkContext.IsTypeHosted(provider[2]))
					{
						m_FrameWorkContext.EnrollGroupProvider(provider[0], provider[1], provider[2]);
						GetGroupProviderContext(provider[0], provider[1]).Init(provider[3], GetRoleProviderContext(provider[0]), provider[1]);
					}
				}
				catch (Exception ex)
				{
					if (m_SCLogger != null)
						m_SCLogger.LogErrorMessage(GetType().ToString() + ".LoadSecurityLabels", provider[0] + "\\" + provider[1] + ": " + ex.Message);
				}
			}
		}

		#region Providers

		/// <summary>
		/// The claim type mappings of the claims configuration, as the security claims resolve them.
		/// </summary>
		public virtual object ClaimTypeMappings
		{
			get
			{
				EnsureClaimsConfig();
				return m_ClaimTypeMappings;
			}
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
		/// Hands the label's provider and its init data to the hosted identity sync runtime (its
		/// security label connector); an empty provider name stands for the label's role provider,
		/// reset disables the label there. Without a connector hosted there is nothing to update.
		/// </summary>
		public virtual void UpdateSyncRuntimeConfig(string securityLabelName, string providerName, string initData, bool reset)
		{
			ISecurityLabelConnector connector = m_FrameWorkContext.GetHostedService(typeof(ISecurityLabelConnector)) as ISecurityLabelConnector;
			if (connector == null)
				return;
			string providerClassName = string.IsNullOrEmpty(providerName) ?
				GetSecProviderName(GetRoleProviderID(securityLabelName)) :
				AsString(GetGroupProviderItem(securityLabelName, providerName, "ProviderClassName"));
			connector.ApplySecurityLabelChanges(securityLabelName, providerClassName, providerName, initData, reset);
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

		/// <summary>
		/// Authenticates the session with a claims token: the security claims validate it against the
		/// trusted issuers and resolve its user through the claim type mappings.
		/// </summary>
		public virtual AuthResult AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, string connectionString, string authReqSource, ClaimsVersion claimsVersion)
		{
			return AuthenticateClaims(sessionCookie, tokenXml, tokenType, new SCConnectionStringBuilder(connectionString ?? string.Empty).IsPrimaryLogin, authReqSource, connectionString, claimsVersion);
		}

		public virtual AuthResult AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, bool isPrimaryLogin, string authReqSource, ClaimsVersion claimsVersion)
		{
			return AuthenticateClaims(sessionCookie, tokenXml, tokenType, isPrimaryLogin, authReqSource, null, claimsVersion);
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

		/// <summary>
		/// Keeps the owner of the authenticated session under the client's token, for a session
		/// timeout, so that another connection can take it on with SetConnectionSecurityContext.
		/// </summary>
		public virtual string GetConnectionSecurityContext(string sessionCookie, string credentialToken)
		{
			IHostSession session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie);
			if (session == null || !session.Authenticated)
				throw new AuthenticationException(GetType().ToString() + ".GetConnectionSecurityContext", "The session is not authenticated.", AuthExceptionCode.AuthenticationRequired, null);
			lock (m_SecurityContexts)
			{
				m_SecurityContexts[credentialToken] = new KeyValuePair<DateTime, ICredentialSet>(DateTime.UtcNow.AddMinutes(m_FrameWorkContext.GetSessionTimeout()), session.Owner);
			}
			return credentialToken;
		}

		/// <summary>
		/// The session is owned by the credentials kept under the token; false for a token that is
		/// not known or has expired.
		/// </summary>
		public virtual bool SetConnectionSecurityContext(string sessionCookie, string credentialToken)
		{
			HostSessionData session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie) as HostSessionData;
			KeyValuePair<DateTime, ICredentialSet> context;
			lock (m_SecurityContexts)
			{
				if (session == null || credentialToken == null || !m_SecurityContexts.TryGetValue(credentialToken, out context))
					return false;
				if (context.Key < DateTime.UtcNow)
				{
					m_SecurityContexts.Remove(credentialToken);
					return false;
				}
			}
			session.ChangeOwnership(context.Value);
			return session.Authenticated;
		}

		#endregion

		#region Credentials

		/// <summary>
		/// The fully qualified name of the token's user, as the security claims resolve it.
		/// </summary>
		public virtual string GetClaimsUserName(string tokenXml, ClaimsTokenType tokenType, ClaimsVersion claimsVersion)
		{
			EnsureClaimsConfig();
			return GetSecurityClaimsContext(claimsVersion).ResolveClaimsToUserFullyQualifiedName(tokenType, tokenXml, m_Issuers, m_ClaimTypeMappings);
		}

		/// <summary>
		/// The claims token last cached for the credential (decrypted when the host server encrypts),
		/// with its type; null when none is cached.
		/// </summary>
		public virtual ClaimTokenXmlAndType GetClaimsTokenXml(Guid credentialID)
		{
			string tokenXml = AsString(ExecuteScalar("SELECT [ClaimsTokenXml] FROM [SecurityCredentialCache] WHERE [CredentialID] = @ID", "@ID", credentialID));
			if (string.IsNullOrEmpty(tokenXml))
				return null;
			if (UseHostServerEncryption())
				tokenXml = DecryptToString(tokenXml, EncryptionContextType.SingleSignOn);
			// Without an identity the security claims take the token given and tell its type.
			ClaimsTokenType tokenType = ClaimsTokenType.None;
			GetSecurityClaimsContext(ClaimsVersion.V2).AuthenticateIIdentity(null, ref tokenType, tokenXml);
			return new ClaimTokenXmlAndType(tokenType, tokenXml);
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

		/// <summary>
		/// A ticket for the session's credential of the label (of the named user, when one is given),
		/// which GetEncryptedCredentials redeems until the expiry (UTC) or the uses run out.
		/// </summary>
		public virtual string GetDelegationTicket(string sessionCookie, EncryptedCredentials authCredentials, DateTime expiry, int uses)
		{
			IHostSession session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie);
			if (session == null || !session.Authenticated)
				throw new AuthenticationException(GetType().ToString() + ".GetDelegationTicket", "The session is not authenticated.", AuthExceptionCode.AuthenticationRequired, authCredentials.SecurityLabelName);
			string label = string.IsNullOrEmpty(authCredentials.SecurityLabelName) ? session.Owner.PrimaryCredential.FullyQualifiedName.Label : authCredentials.SecurityLabelName;
			ICredential credential = FindCredential(session.Owner, label, authCredentials.EncryptedUserName);
			string ticket = Guid.NewGuid().ToString();
			lock (m_DelegationTickets)
			{
				m_DelegationTickets[ticket] = new DelegationTicket(credential, expiry, uses);
			}
			return ticket;
		}

		/// <summary>
		/// The cached credential's label, user and password, in clear for the server's own callers;
		/// null when it is not cached.
		/// </summary>
		public virtual EncryptedCredentials GetEncryptedCredentials(Guid CredentialUID)
		{
			EncryptedCredentials credentials = null;
			ExecuteReader("SELECT sl.[SecurityLabelName], scc.[UserName], scc.[Password] FROM [SecurityCredentialCache] AS scc INNER JOIN [SecurityLabels] AS sl ON scc.[SecurityLabelID] = sl.[SecurityLabelID] WHERE scc.[CredentialID] = @ID",
				delegate(SqlDataReader reader)
				{
					credentials = new EncryptedCredentials { SecurityLabelName = AsString(reader[0]), EncryptedUserName = AsString(reader[1]), EncryptedPassword = AsString(reader[2]) };
				},
				"@ID", CredentialUID);
			// A password of "0" marks a credential kept for OAuth only, which is not encrypted.
			if (credentials != null && !string.IsNullOrEmpty(credentials.EncryptedPassword) && credentials.EncryptedPassword != "0" && UseHostServerEncryption())
				credentials.EncryptedPassword = DecryptToString(credentials.EncryptedPassword, EncryptionContextType.SingleSignOn);
			return credentials;
		}

		/// <summary>
		/// The session's credential of the label (the security provider's label), encrypted for the
		/// hosted server whose registered key pair has this hash.
		/// </summary>
		public virtual EncryptedCredentials GetEncryptedCredentials(string sessionCookie, string securityProvider, string RSAKeyHash)
		{
			IHostSession session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie);
			if (session == null || session.Owner == null)
				throw new AuthenticationException(GetType().ToString() + ".GetEncryptedCredentials", "The session is not authenticated.", AuthExceptionCode.AuthenticationRequired, securityProvider);
			using (RSACryptoServiceProvider rsa = GetRegisteredKey(RSAKeyHash))
			{
				return GetEncryptedSecondaryCredential(session.Owner, securityProvider, rsa);
			}
		}

		/// <summary>
		/// Redeems a delegation ticket: its credential, encrypted for the hosted server whose
		/// registered key pair has this hash.
		/// </summary>
		public virtual EncryptedCredentials GetEncryptedCredentials(string delegationTicket, string RSAKeyHash)
		{
			DelegationTicket ticket;
			lock (m_DelegationTickets)
			{
				if (delegationTicket == null || !m_DelegationTickets.TryGetValue(delegationTicket, out ticket) || ticket.Expiry < DateTime.UtcNow || ticket.Uses < 1)
				{
					if (delegationTicket != null)
						m_DelegationTickets.Remove(delegationTicket);
					throw new AuthenticationException(GetType().ToString() + ".GetEncryptedCredentials", "The delegation ticket is not valid.", AuthExceptionCode.AccessDenied, null);
				}
				if (--ticket.Uses < 1)
					m_DelegationTickets.Remove(delegationTicket);
			}
			using (RSACryptoServiceProvider rsa = GetRegisteredKey(RSAKeyHash))
			{
				return EncryptCredential(ticket.Credential, rsa);
			}
		}

		/// <summary>
		/// The owner's credential of the label, its user name and password encrypted with the given
		/// key (PKCS #1 v1.5, base64), as the hosted servers decrypt them.
		/// </summary>
		public virtual EncryptedCredentials GetEncryptedSecondaryCredential(ICredentialSet sessionOwner, string securityLabelName, RSACryptoServiceProvider cryptoProvider)
		{
			return EncryptCredential(FindCredential(sessionOwner, securityLabelName, null), cryptoProvider);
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
			GetCredentialSet(credential.FullyQualifiedName.FQN).UpdateCredential(credential);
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
			CredentialSet credentialSet = GetCredentialSet(credential.FullyQualifiedName.FQN);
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

		/// <summary>
		/// The original issuer of each mapping's identity claim, to the mapping's label; null when no
		/// claim type mapping is configured (no token service signs users in).
		/// </summary>
		public virtual Dictionary<string, string> OriginalIssuerToSecurityLabelMap()
		{
			EnsureClaimsConfig();
			return m_ClaimTypeMappings.Count == 0 ? null : m_OriginalIssuerToLabel;
		}

		public virtual Dictionary<string, string> NameIdentityIssuerToSecurityLabelMap() { EnsureClaimsConfig(); return m_NameIdentityIssuerToLabel; }
		public virtual Dictionary<string, string> LabelToGroupSPStsRstrMap() { EnsureClaimsConfig(); return m_LabelToGroupSPStsRstr; }
		public virtual Dictionary<string, string> LabelToUserSPStsRstrMap() { EnsureClaimsConfig(); return m_LabelToUserSPStsRstr; }

		/// <summary>
		/// Reads the claim type mappings, their issuers and claim maps from the database.
		/// </summary>
		public virtual void LoadClaimsConfigFromDB()
		{
			ExecuteProcedure("[Identity].[GetClaimTypeMappings]", LoadClaimsConfig);
		}

		/// <summary>
		/// The claim types of the mappings that give claim type information, for a security label, an
		/// original issuer, or (All) either.
		/// </summary>
		public virtual List<ClaimTypeInfo> GetClaimTypeInformation(string value, ClaimInfo claimInfo)
		{
			return GetClaimTypeInformation().FindAll(delegate(ClaimTypeInfo info)
			{
				return (claimInfo != ClaimInfo.OriginalIssuer && string.Equals(info.SecurityLabel, value, StringComparison.OrdinalIgnoreCase))
					|| (claimInfo != ClaimInfo.SecurityLabel && string.Equals(info.OriginalIssuer, value, StringComparison.OrdinalIgnoreCase));
			});
		}

		public virtual List<ClaimTypeInfo> GetClaimTypeInformation()
		{
			EnsureClaimsConfig();
			return new List<ClaimTypeInfo>(m_ClaimTypeInfo);
		}

		/// <summary>
		/// The first claim type of the value that maps to the mapping type (Both: either way; Reverse:
		/// from the claim to the identity); null when there is none.
		/// </summary>
		public virtual ClaimTypeInfo GetClaimTypeInformation(string value, ClaimInfo claimInfo, ClaimMappingType claimMapType)
		{
			ClaimMappingType mapType = claimMapType == ClaimMappingType.Reverse ? ClaimMappingType.IdentityClaim : claimMapType;
			return GetClaimTypeInformation(value, claimInfo).Find(delegate(ClaimTypeInfo info) { return mapType == ClaimMappingType.Both || info.ClaimTypeMap == mapType; });
		}

		/// <summary>
		/// The security claims of System.Security.Claims (those of Windows Identity Foundation, V1,
		/// are not part of this build): both versions get them.
		/// </summary>
		public virtual ISecurityClaims GetSecurityClaimsContext(ClaimsVersion claimsVersion)
		{
			return new SecurityClaims();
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
		/// The value is stored as given, the form GetHostServerConfigurationValue reads.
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

		/// <summary>
		/// True when the database holds the keys of the host server encryption.
		/// </summary>
		public virtual bool UseHostServerEncryption()
		{
			return GetProtectors().Count > 0;
		}

		/// <summary>
		/// The data encrypted with the context's key (AES, then HMAC) under a new random salt, as the
		/// installer encrypts the database's values.
		/// </summary>
		public virtual object EncryptToSaltedItem(byte[] data, Guid encryptionContextType)
		{
			byte[] salt = CryptoRandom.Default.NextBytes(SaltSize);
			return new SaltedItem(SaltedItemHeader, GetProtector(encryptionContextType).EncryptThenMac(data, salt), salt);
		}

		public virtual object EncryptToSaltedItem(string data, Guid encryptionContextType)
		{
			return EncryptToSaltedItem(CryptoFactory.SerializeToRaw(data), encryptionContextType);
		}

		/// <summary>
		/// Takes a SaltedItem, or its base64 form as the database holds it; null when the item does not
		/// verify under the context's key.
		/// </summary>
		public virtual string DecryptToString(object saltedItem, Guid encryptionContextType)
		{
			char[] chars = CryptoFactory.DeserializeCharsFromRaw(DecryptToByteArray(saltedItem, encryptionContextType));
			return (chars == null) ? null : new string(chars);
		}

		public virtual byte[] DecryptToByteArray(object saltedItem, Guid encryptionContextType)
		{
			SaltedItem item = (saltedItem as SaltedItem) ?? SaltedItem.FromBase64((string)saltedItem);
			return GetProtector(encryptionContextType).DecryptThenMac(item.Data, item.Salt);
		}

		/// <summary>
		/// The 512-bit HMAC of the data with the context's key; with auth, keyed by the HMAC of auth.
		/// </summary>
		public virtual byte[] GetHMAC(Guid encryptionContextType, byte[] data, byte[] auth)
		{
			return GetProtector(encryptionContextType).GetHMAC(data, auth);
		}

		public virtual byte[] GetHMAC(Guid encryptionContextType, byte[] data)
		{
			return GetProtector(encryptionContextType).GetHMAC(data);
		}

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

			HostSessionData session = GetSessionData(sessionCookie);

			if (!provider.AuthenticateUser(userName, password, extraData))
			{
				if (m_SCLogger != null)
					m_SCLogger.LogWarningMessage(GetType().ToString() + ".AuthenticateSession", "Authentication failed for " + label + ":" + userName + " from " + authReqSource);
				return AuthResult.AccessDenied;
			}

			// A secondary login adds a credential for another label to the session's owner.
			AuthenticatedCredential credential = NewCredential(session, GetFullyQualifiedName(label, userName), isPrimaryLogin, authReqSource, connectionString);
			credential.AuthData = extraData;
			if (password != null)
				credential.Password = password;
			if (m_SQLCon != null)
				credential.ID = GetCredentialIDInternal(sessionCookie, credential, true);
			return SignIn(sessionCookie, session, credential);
		}

		/// <summary>
		/// The security claims validate the token against the trusted issuers and resolve its user;
		/// the credential keeps the token until it expires, and the database caches it for the user.
		/// </summary>
		private AuthResult AuthenticateClaims(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, bool isPrimaryLogin, string authReqSource, string connectionString, ClaimsVersion claimsVersion)
		{
			HostSessionData session = GetSessionData(sessionCookie);
			ISecurityClaims securityClaims = GetSecurityClaimsContext(claimsVersion);
			EnsureClaimsConfig();
			IList<ClaimsIdentity> identities = (IList<ClaimsIdentity>)securityClaims.ValidateSamlToken(tokenType, tokenXml, m_Issuers);
			string fqn = securityClaims.ResolveClaimsToUserFullyQualifiedName(tokenType, tokenXml, m_Issuers, m_ClaimTypeMappings);

			AuthenticatedCredential credential = NewCredential(session, GetFullyQualifiedName(fqn), isPrimaryLogin, authReqSource, connectionString);
			credential.AuthType = ClaimsAuthType;
			credential.TokenXml = tokenXml;
			credential.TokenType = tokenType;
			credential.TokenExpiration = ((BootstrapContext)identities[0].BootstrapContext).SecurityToken.ValidTo;
			credential.m_ClaimsVersion = claimsVersion;
			credential.ID = GetCredentialIDInternal(sessionCookie, credential, true);
			ExecuteNonQuery("UPDATE [SecurityCredentialCache] SET [ClaimsTokenXml] = @Token WHERE [CredentialID] = @ID",
				"@Token", UseHostServerEncryption() ? ((SaltedItem)EncryptToSaltedItem(tokenXml, EncryptionContextType.SingleSignOn)).ToBase64() : tokenXml, "@ID", credential.ID);
			return SignIn(sessionCookie, session, credential);
		}

		private HostSessionData GetSessionData(string sessionCookie)
		{
			HostSessionData session = m_FrameWorkContext.GetSessionManagerContext().GetActiveSession(sessionCookie) as HostSessionData;
			if (session == null)
				throw new ArgumentException("Session " + sessionCookie + " is not active.", "sessionCookie");
			return session;
		}

		/// <summary>
		/// An authenticated credential of the user; primary when asked for or when the session has no owner yet.
		/// </summary>
		private AuthenticatedCredential NewCredential(HostSessionData session, FQName fqn, bool isPrimaryLogin, string authReqSource, string connectionString)
		{
			AuthenticatedCredential credential = new AuthenticatedCredential(m_FrameWorkContext.GetSessionTimeout(), isPrimaryLogin || session.Owner == null);
			credential.FullyQualifiedName = fqn;
			credential.AuthenticationRequestSource = authReqSource;
			credential.AuthenticationTime = DateTime.Now;
			credential.ConnectionString = connectionString;
			credential.AuthState = AuthResult.Authenticated;
			return credential;
		}

		/// <summary>
		/// A primary credential makes its user's credential set the session's owner; another one joins the owner's set.
		/// </summary>
		private AuthResult SignIn(string sessionCookie, HostSessionData session, AuthenticatedCredential credential)
		{
			credential.UpdateLastAccessDate();
			if (credential.IsPrimary)
				session.ChangeOwnership(CreateCredentialSetForUserInternal(sessionCookie, credential));
			else
				((CredentialSet)session.Owner).UpdateCredential(credential);
			return AuthResult.Authenticated;
		}

		/// <summary>
		/// The credential of the label in the set, of the named user when a name is given.
		/// </summary>
		private ICredential FindCredential(ICredentialSet credentialSet, string securityLabelName, string userName)
		{
			foreach (ICredential credential in credentialSet.GetCredentials(securityLabelName))
			{
				if (string.IsNullOrEmpty(userName) || string.Equals(credential.FullyQualifiedName.Name, userName, StringComparison.OrdinalIgnoreCase))
					return credential;
			}
			throw new AuthenticationException(GetType().ToString() + ".FindCredential", "The session holds no credential of the security label " + securityLabelName + ".", AuthExceptionCode.SSOCredentialsNotFound, securityLabelName);
		}

		private static EncryptedCredentials EncryptCredential(ICredential credential, RSACryptoServiceProvider rsa)
		{
			return new EncryptedCredentials
			{
				SecurityLabelName = credential.FullyQualifiedName.Label,
				EncryptedUserName = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(credential.FullyQualifiedName.Name), false)),
				EncryptedPassword = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(credential.Password ?? string.Empty), false)),
			};
		}

		/// <summary>
		/// The public key of the hosted server registered with this key hash (HostableServerRegistration).
		/// </summary>
		private RSACryptoServiceProvider GetRegisteredKey(string rsaKeyHash)
		{
			string publicKey = AsString(ExecuteScalar("SELECT [RSAPublicKey] FROM [HostableServerRegistration] WHERE [RSAKeyHash] = @Hash", "@Hash", rsaKeyHash));
			if (publicKey == null)
				throw new ArgumentException("No hosted server is registered with the key " + rsaKeyHash + ".", "RSAKeyHash");
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(publicKey);
			return rsa;
		}

		private void EnsureClaimsConfig()
		{
			if (m_ClaimTypeMappings == null)
				LoadClaimsConfigFromDB();
		}

		/// <summary>
		/// Takes the rows of [Identity].[GetClaimTypeMappings]: one a claim map (or a mapping without
		/// maps), with its mapping and the mapping's issuer.
		/// </summary>
		internal void LoadClaimsConfig(IDataReader reader)
		{
			Dictionary<int, Issuer> issuers = new Dictionary<int, Issuer>();
			Dictionary<int, ClaimTypeMapping> mappingsByID = new Dictionary<int, ClaimTypeMapping>();
			List<ClaimTypeMapping> mappings = new List<ClaimTypeMapping>();
			while (reader.Read())
			{
				if (reader["ClaimTypeMappingID"] == DBNull.Value)
					continue;
				Issuer issuer;
				int issuerID = Convert.ToInt32(reader["IssuerID"]);
				if (!issuers.TryGetValue(issuerID, out issuer))
					issuers[issuerID] = issuer = new Issuer { ID = issuerID, Name = AsString(reader["Name"]), IssuerName = AsString(reader["Issuer"]), Thumbprint = AsString(reader["Thumbprint"]) };
				ClaimTypeMapping mapping;
				int mappingID = Convert.ToInt32(reader["ClaimTypeMappingID"]);
				if (!mappingsByID.TryGetValue(mappingID, out mapping))
				{
					mapping = new ClaimTypeMapping(mappingID, AsString(reader["SecurityLabel"]), Convert.ToBoolean(reader["ClaimTypeInfo"]), issuer);
					mapping.NameIdentityIssuer = AsString(reader["NameIdentityIssuer"]);
					mapping.GroupSPStsRstr = AsString(reader["GroupSPSTSRSTR"]);
					mapping.UserSPStsRstr = AsString(reader["UserSPSTSRSTR"]);
					mappingsByID[mappingID] = mapping;
					mappings.Add(mapping);
					issuer.ClaimTypeMappings.Add(mapping);
				}
				if (reader["ClaimTypeMapID"] != DBNull.Value)
				{
					ClaimTypeMap map = new ClaimTypeMap(mapping, AsString(reader["OriginalIssuer"]), AsString(reader["ClaimType"]), AsString(reader["ClaimValue"]));
					map.ID = Convert.ToInt32(reader["ClaimTypeMapID"]);
					map.ClaimMappingType = AsString(reader["ClaimMappingType"]) ?? string.Empty;
					mapping.AddOrUpdateClaimTypeMap(map);
				}
			}

			Dictionary<string, string> originalIssuers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			Dictionary<string, string> nameIdentityIssuers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			Dictionary<string, string> groupSPStsRstr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			Dictionary<string, string> userSPStsRstr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			List<ClaimTypeInfo> claimTypeInfo = new List<ClaimTypeInfo>();
			foreach (ClaimTypeMapping mapping in mappings)
			{
				ClaimTypeMap identityClaim = mapping.GetClaimTypeMap(ClaimTypeMapping.IDENTITY_CLAIM);
				AddFirst(originalIssuers, identityClaim == null ? null : identityClaim.OriginalIssuer, mapping.SecurityLabel);
				AddFirst(nameIdentityIssuers, mapping.NameIdentityIssuer, mapping.SecurityLabel);
				AddFirst(groupSPStsRstr, mapping.SecurityLabel, mapping.GroupSPStsRstr);
				AddFirst(userSPStsRstr, mapping.SecurityLabel, mapping.UserSPStsRstr);
				if (!mapping.ClaimTypeInfo)
					continue;
				foreach (ClaimTypeMap map in mapping.ClaimTypeMaps)
				{
					ClaimMappingType mappingType;
					if (Enum.TryParse(map.ClaimMappingType, true, out mappingType) && Enum.IsDefined(typeof(ClaimMappingType), mappingType))
						claimTypeInfo.Add(new ClaimTypeInfo { ClaimType = map.ClaimType, ClaimTypeMap = mappingType, OriginalIssuer = map.OriginalIssuer, SecurityLabel = mapping.SecurityLabel });
				}
			}

			m_Issuers = new List<Issuer>(issuers.Values);
			m_ClaimTypeInfo = claimTypeInfo;
			m_OriginalIssuerToLabel = originalIssuers;
			m_NameIdentityIssuerToLabel = nameIdentityIssuers;
			m_LabelToGroupSPStsRstr = groupSPStsRstr;
			m_LabelToUserSPStsRstr = userSPStsRstr;
			m_ClaimTypeMappings = mappings;
		}

		private static void AddFirst(Dictionary<string, string> map, string key, string value)
		{
			if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value) && !map.ContainsKey(key))
				map.Add(key, value);
		}

		private Dictionary<Guid, SymmetricProtector> GetProtectors()
		{
			if (m_Protectors == null)
				ExecuteProcedure("[HostServer].[GetEncryptionInfo]", LoadEncryptionInfo);
			return m_Protectors;
		}

		private SymmetricProtector GetProtector(Guid encryptionContextType)
		{
			SymmetricProtector protector;
			if (!GetProtectors().TryGetValue(encryptionContextType, out protector))
				throw new CryptographicException("The host server database holds no encryption key for the context " + encryptionContextType + ".");
			return protector;
		}

		/// <summary>
		/// Takes the two results of [HostServer].[GetEncryptionInfo]: the thumbprint of the machine's
		/// certificate with the master key (IKM) encrypted for it, then each context with its salt.
		/// Each context's key is derived from the master key, the context and its salt.
		/// </summary>
		internal void LoadEncryptionInfo(IDataReader reader)
		{
			Dictionary<Guid, SymmetricProtector> protectors = new Dictionary<Guid, SymmetricProtector>();
			if (reader.Read() && reader["Thumbprint"] != DBNull.Value && reader["IKM"] != DBNull.Value)
			{
				string thumbprint = (string)reader["Thumbprint"];
				byte[] ikm = (byte[])reader["IKM"];
				if (reader.NextResult())
				{
					using (IAsymmetricDecryptor decryptor = AsymmetricProtector.CreateDecryptor(thumbprint, StoreName.My, StoreLocation.LocalMachine))
					{
						while (reader.Read())
						{
							if (reader["Context"] != DBNull.Value && reader["Salt"] != DBNull.Value)
							{
								Guid context = (Guid)reader["Context"];
								protectors[context] = SymmetricProtector.Derive(ikm, decryptor, context.ToByteArray(), (byte[])reader["Salt"]);
							}
						}
					}
				}
			}
			m_Protectors = protectors;
		}

		private CredentialSet GetCredentialSet(string fqn)
		{
			lock (m_CredentialSets)
			{
				CredentialSet credentialSet;
				if (!m_CredentialSets.TryGetValue(fqn, out credentialSet))
					m_CredentialSets[fqn] = credentialSet = new CredentialSet();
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

		private void ExecuteProcedure(string procedure, Action<IDataReader> read)
		{
			lock (m_SQLCon ?? (object)this)
			{
				using (SqlCommand cmd = CreateCommand(procedure, new object[0]))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					using (SqlDataReader reader = cmd.ExecuteReader())
						read(reader);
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

		private List<string[]> ExecuteRows(string sql)
		{
			List<string[]> rows = new List<string[]>();
			ExecuteReader(sql, delegate(SqlDataReader reader)
			{
				string[] row = new string[reader.FieldCount];
				for (int i = 0; i < row.Length; i++)
					row[i] = AsString(reader[i]);
				rows.Add(row);
			});
			return rows;
		}

		#endregion

		/// <summary>
		/// A delegated credential, redeemable until its expiry (UTC) while uses remain.
		/// </summary>
		private sealed class DelegationTicket
		{
			internal readonly ICredential Credential;
			internal readonly DateTime Expiry;
			internal int Uses;

			internal DelegationTicket(ICredential credential, DateTime expiry, int uses)
			{
				Credential = credential;
				Expiry = expiry;
				Uses = uses;
			}
		}
	}
}
