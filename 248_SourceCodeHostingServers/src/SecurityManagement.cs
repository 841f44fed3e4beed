/*
 * Exposes security-label, credential-cache, claim and authorization operations to the hosting
 * server by forwarding most calls to the host's security manager and writing persistent changes
 * through a data service. Init must run first because it supplies the security manager, the server
 * broker and the load-balanced server manager that nearly every method uses. RegisterSession then
 * stores the cookie that identifies whose primary credential the per-user cache methods act on.
 * Label changes are written to the store and then mirrored into the security manager's runtime
 * providers. Reload and removal methods can rebroadcast themselves to other servers with broadcast
 * set to false, so each receiving node applies the change only locally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;
using SourceCode.Hosting.Client;

namespace SourceCode.Hosting.Servers
{
	/// <summary>
	/// This is the server side component of the Security Management SMO.
	/// </summary>
	internal class SecurityManagement : SourceCode.Hosting.Server.Interfaces.IHostableServer
	{
		#region Properties
		private SourceCode.Logging.Logger m_Logger = null;
		private IConfigurationManager m_CfgMgr = null;
		/// <summary>
		/// Set only in Init; almost every method dereferences it, so calling them before Init
		/// throws a NullReferenceException.
		/// </summary>
		private ISecurityManager m_SecMgr = null;
		/// <summary>
		/// Used only to run the administrator check in RemoveCredentialPassword through another
		/// hosted server.
		/// </summary>
		private IServerMarshaling m_ServerMarshalling = null;
		/// <summary>
		/// Set in Init and used to send reload and removal messages to the other servers in the
		/// stack.
		/// </summary>
		private ILoadBalancedServerManager m_LoadBalanceServer = null;

		/// <summary>
		/// Persistent store for labels, cached credentials and object actions; assigned once by a
		/// constructor and never replaced.
		/// </summary>
		private IK2DataService m_DataService = null;
		/// <summary>
		/// Null until RegisterSession runs; every lookup of the caller's primary credentials passes
		/// this cookie, so a second RegisterSession switches all later calls to the new session.
		/// </summary>
		private string m_SessionCookie = null;
		private bool m_RunningInSession = false;
		private string m_ApplicationDomainName = null;

		#endregion Properties

        #region Constructors

        /// <summary>
        /// Lets the caller inject the store; null is rejected here so later calls never reach a
        /// null data service.
        /// </summary>
        public SecurityManagement(IK2DataService dataService)
		{
			if (dataService == null)
			{
				throw new ArgumentNullException("dataService");
			}
			m_DataService = dataService;
		}

		public SecurityManagement()
		{
			// Without an injected store, a DataAccessLayer instance is created and used for the
			// object's lifetime.
			m_DataService = new DataAccessLayer();
		}
		#endregion Constructors

		#region IHostableAPI Methods

		/// <summary>
		/// This method is called once when the server is hosted, to hand it the host's managers
		/// </summary>
		/// <param name="serviceMarshalling">the host's services</param>
		/// <param name="serverMarshaling">the host's server broker</param>
		public virtual void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
		{
			// Both manager contexts are fetched once and kept, so later calls reuse the same
			// instances rather than asking the host again.
			m_ServerMarshalling = serverMarshaling;
			m_SecMgr = serviceMarshalling.GetSecurityManagerContext();
			m_LoadBalanceServer = serviceMarshalling.GetLoadBalancedServerManagerContext();
		}

		/// <summary>
		/// This method is called to unload the assembly
		/// </summary>
		public virtual void Unload()
		{
		}

		/// <summary>
		/// This method is called to register a session
		/// </summary>
		/// <param name="sessionCookie">the cookie of the session</param>
		public virtual void RegisterSession(string sessionCookie)
		{
            m_SessionCookie = sessionCookie;
			m_RunningInSession = true;
		}

		/// <summary>
		/// This method is called to register a RSA key pair
		/// </summary>
        /// <param name="xmlKeyPair">private/public key pair as an xml string</param>
        /// <param name="keySize">the size of the key</param>
		public virtual void RegisterRSAKeyPair(string xmlKeyPair, int keySize)
		{
            // no need to do anything for SecurityManagement
		}

		/// <summary>
		/// This method is called to check it the server requires authentication
		/// </summary>
		public virtual bool RequiresAuthenticaton()
		{
			// Always true, whatever the state of the object.
			return true;
		}
		#endregion IHostableAPI Methods

		#region Server Methods

		#region ISecurityManager Interface

		#region SMO APIs

		public string[] GetSecurityProviderList()
		{
			return m_SecMgr.ListAllSecurityProviders();
		}

		public string GetPrimarySecurityLabelName()
		{
			// Reads the label part of the fully qualified name on the session's primary
			// credential.
			return m_SecMgr.GetSessionPrimaryCredentials(m_SessionCookie).FullyQualifiedName.Label;
		}


		public bool CheckSecurityEntry(String securityLabelName)
		{
			// An entry counts as present when the store returns a credential ID for the caller and
			// label; a null result means no entry.
			return GetSecurityItem("CredentialID", securityLabelName) != null;
		}

		public bool GetSecurityPasswordCaching(String securityLabelName)
		{
			// The unboxing cast needs a stored bool; when no entry exists the lookup returns null
			// and the cast throws, which CheckSecurityEntry can guard against.
			return (bool)GetSecurityItem("AllowCaching", securityLabelName);
		}

		public bool RemoveCredentialPassword(FQName fqn, IEnumerable<string> labels)
		{
			// Callers may always clear their own cached passwords; only a different target name
			// requires the administrator check below.
			if (!m_SecMgr.GetSessionPrimaryCredentials(m_SessionCookie).FullyQualifiedName.Equals(fqn))
			{
				// The target's FQN string is the single argument passed to the VerifyAdminUser
				// call.
				object[] varObj = new object[] { fqn.FQN };
				// Access to the method is denied. Only Administrators can perform this operation.
				// an Admin can remove cached credentials for any user.
				if (m_ServerMarshalling.SingletonMarshal("K2Server", "VerifyAdminUser", varObj, m_SessionCookie) == null)
				{
					// A null result from the broker is treated as denial, so nothing is removed
					// and false is returned.
					return false;
				}
			}
			return m_SecMgr.RemoveCredentialPassword(fqn, labels);
		}

		public String GetSecurityUserName(String securityLabelName)
		{
			// ToString is called on the looked-up item directly, so this assumes an entry exists
			// for the caller and label.
			return GetSecurityItem("UserName", securityLabelName).ToString();
		}

		public String GetSecurityExtraData(String securityLabelName)
		{
			return GetSecurityItem("ExtraData", securityLabelName).ToString();
		}

		public string GetSecProviderID(String providerClassName)
		{
			return m_SecMgr.GetSecProviderID(providerClassName);
		}

		public string GetDefaultSecurityLabel()
		{
			return m_SecMgr.GetDefaultSecurityLabel();
		}

		public Guid AddSecurityLabel(String securityLabelName, Guid authSecurityProviderID, String authInit, Guid roleSecurityProviderID, String roleInit)
		{

			// The label row is written first to obtain its new ID; runtime providers are attached
			// only afterwards.
			Guid newID = m_DataService.AddSecurityLabel(securityLabelName, authSecurityProviderID, authInit, roleSecurityProviderID, roleInit);

			// Guid.Empty means no authentication provider, so nothing is attached; for example,
			// passing an empty auth ID and a real role ID attaches only a role provider.
			if (!authSecurityProviderID.Equals(Guid.Empty))
			{
				// The provider GUID is resolved to a provider name, that name to a provider
				// context, and the context is bound to the label.
				m_SecMgr.AddAuthenticationProvider(securityLabelName,
												   m_SecMgr.GetSecurityProviderContext(
													   m_SecMgr.GetSecProviderName(authSecurityProviderID.ToString())));
			}

			if (!roleSecurityProviderID.Equals(Guid.Empty))
			{
				m_SecMgr.AddRoleProvider(securityLabelName,
										m_SecMgr.GetSecurityProviderContext(
											m_SecMgr.GetSecProviderName(roleSecurityProviderID.ToString())));
				// Only when a role provider is set is roleInit pushed into the sync runtime
				// configuration, with reset false.
				m_SecMgr.UpdateSyncRuntimeConfig(securityLabelName, string.Empty, roleInit, false);
			}

			return newID;
		}

		public void SetSecurityLabelItem(String securityLabelName, String itemName, object itemValue)
		{
			// The item name is checked before anything is read or written.
			SecurityManagementAPI.ValidateSecurityLabelItem(itemName);

			string roleInitOld = string.Empty;
			if (itemName.Equals("RoleInit", StringComparison.OrdinalIgnoreCase))
			{
				// The current RoleInit is captured before the store write so it is still available
				// if the new value turns out to be blank.
				roleInitOld = (string)m_SecMgr.GetSecurityLabelItem(itemName, securityLabelName);
			}

			m_DataService.SetSecurityLabelItem(securityLabelName, itemName, itemValue);

			if (itemName.Equals("RoleInit", StringComparison.OrdinalIgnoreCase))
			{
				bool reset = false;
				var roleInit = (string)itemValue;
				// A blank new RoleInit resets the sync configuration using the old value; for
				// example, old value R and new value empty gives UpdateSyncRuntimeConfig(label,
				// empty, R, true).
				if (string.IsNullOrWhiteSpace((string)itemValue))
				{
					reset = true;
					roleInit = roleInitOld;
				}
				m_SecMgr.UpdateSyncRuntimeConfig(securityLabelName, string.Empty, roleInit, reset);
			}
		}

		public object GetSecurityLabelItem(String securityLabelName, String itemName)
		{
			// The security manager takes the item name first and the label second, the reverse of
			// this method's parameters.
			return m_SecMgr.GetSecurityLabelItem(itemName, securityLabelName);
		}

        public List<string> GetLabelGroupProviders(string securityLabelName)
        {
            return m_SecMgr.GetLabelGroupProviders(securityLabelName);
        }

        public List<string> GetAvailableGroupProviders()
        {
            return m_SecMgr.GetAvailableGroupProviders();
        }

        public string GetGroupProviderInit(string securityLabelName, string providerName)
        {
            return m_SecMgr.GetGroupProviderInit(securityLabelName, providerName);
        }

		public void AddLabelSecurityProvider(string securityLabelName, string providerName, String securityProviderTypeName, String initData)
		{
			m_SecMgr.AddLabelSecurityProvider(securityLabelName, providerName, securityProviderTypeName, initData);
			// The new group provider is loaded locally right away and the reload is broadcast so
			// the other servers load it too.
			ReloadGroupProvider(securityLabelName, providerName, true);
		}

		public void UpdateLabelSecurityProvider(string securityLabelName, string providerName, String initData)
		{
			// Unlike AddLabelSecurityProvider, no reload or broadcast follows the update.
			m_SecMgr.UpdateLabelSecurityProvider(securityLabelName, providerName, initData);
		}

		public void RemoveLabelSecurityProvider(string securityLabelName, string providerName)
		{
			m_SecMgr.RemoveLabelSecurityProvider(securityLabelName, providerName);
		}

		public void RemoveSecurityLabel(String securityLabelName)
		{

			// RoleInit is read before the label is deleted; once the row is gone it can no longer
			// be read for the reset.
			var roleInitOld = (string)m_SecMgr.GetSecurityLabelItem("RoleInit", securityLabelName);
			if (!string.IsNullOrWhiteSpace(roleInitOld))
			{
				// The sync configuration is reset only when the label had a non-blank RoleInit.
				m_SecMgr.UpdateSyncRuntimeConfig(securityLabelName, string.Empty, roleInitOld, true);
			}

			// The stored label is removed first, then its authentication, role and group providers
			// are dropped from the runtime.
			m_DataService.RemoveSecurityLabel(securityLabelName);

			m_SecMgr.RemoveAuthenticationProvider(securityLabelName);
			m_SecMgr.RemoveRoleProvider(securityLabelName);
			m_SecMgr.RemoveGroupProviders(securityLabelName);
		}


		public void ReloadAuthenticationProvider(string securityLabelName, bool broadcast)
		{
			//
			// Reload the provider locally
			//
			m_SecMgr.ReloadAuthenticationProvider(securityLabelName);

			//
			// Optionally, Broadcast this message to other machines in the stack
			//
			if (broadcast)
			{
				// The forwarded broadcast flag is false so each receiving server reloads only
				// locally and does not broadcast again.
				var newArgs = new object[] { securityLabelName, (bool)false };
				// The types array lists this method's parameter types in order, matching the
				// values in newArgs.
				var types = new[] { typeof(string), typeof(bool) };
				DateTime messageTime = DateTime.Now;
				// The message names this class and method so receivers invoke the same operation;
				// the timestamp is local time and the trailing 0 and false are passed unchanged on
				// every broadcast.
				m_LoadBalanceServer.BroadcastMessage(typeof(SecurityManagement).FullName, "ReloadAuthenticationProvider", newArgs, types, messageTime, 0, false);
			}
		}

		public void ReloadRoleProvider(string securityLabelName, bool broadcast)
		{
			//
			// Reload the provider locally
			//
			m_SecMgr.ReloadRoleProvider(securityLabelName);

			//
			// Optionally, Broadcast this message to other machines in the stack
			//
			if (broadcast)
			{
				var newArgs = new object[] { securityLabelName, (bool)false };
				var types = new[] { typeof(string), typeof(bool) };
				DateTime messageTime = DateTime.Now;
				// Same pattern as the authentication reload: local reload first, then an optional
				// broadcast with the flag forced to false.
				m_LoadBalanceServer.BroadcastMessage(typeof(SecurityManagement).FullName, "ReloadRoleProvider", newArgs, types, messageTime, 0, false);
			}
		}

		public void ReloadGroupProvider(string securityLabelName, string providerName, bool broadcast)
		{
			//
			// Reload the provider locally
			//
			m_SecMgr.ReloadGroupProvider(securityLabelName, providerName);

			//
			// Optionally, Broadcast this message to other machines in the stack
			//
			if (broadcast)
			{
				// Group providers are keyed by label and provider name, so both travel with the
				// message ahead of the false flag.
				var newArgs = new object[] { securityLabelName, providerName, (bool)false };
				var types = new[] { typeof(string), typeof(string), typeof(bool) };
				DateTime messageTime = DateTime.Now;
				m_LoadBalanceServer.BroadcastMessage(typeof(SecurityManagement).FullName, "ReloadGroupProvider", newArgs, types, messageTime, 0, false);
			}
		}


		#endregion SMO APIs

		#region Cache APIs

		public void RegisterCredential(byte[] credential)
		{
			// A new credential object is created, filled from the serialized bytes through
			// ArchiveX, and only then registered with the security manager.
			ICredential cred = m_SecMgr.CreateCredential(false);
			ArchiveX archive = new ArchiveX(credential);
			cred.Load(archive);
			m_SecMgr.RegisterCredential(cred);
		}

		public void SetDefaultSecurityLabel(String securityLabelName)
		{
			// Only the store is updated; no runtime provider call is made.
			m_DataService.SetDefaultSecurityLabel(securityLabelName);
		}

		public void SetSecurityExtraData(String extraData, String securityLabelName)
		{
			// Goes through SetSecurityItem, which validates the item name and needs an existing
			// entry for the caller and label.
			SetSecurityItem("ExtraData", extraData, securityLabelName);
		}

		public void SetSecurityPasswordCaching(bool allowCaching, String securityLabelName)
		{
			SetSecurityItem("AllowCaching", allowCaching, securityLabelName);
		}

		/// <summary>
		/// With the error flag set, any call to this method fails at compile time.
		/// </summary>
		[Obsolete("This method has not been implemented.", true)]
		public void ClearSecurityPasswordCache(String securityLabelName)
		{
		}

		[Obsolete("This method has been deprecated. Please use GetSecurityCredentialCache() instead", true)]
		public DataTable GetSecurityCredentialCache(int rangeStart, int rangeEnd, String filter, String orderBy)
		{
			throw new NotImplementedException();
		}

		public DataTable GetSecurityCredentialCache()
		{
			// The store flag false selects the current cache; GetClearedSecurityCredentialCache
			// passes true for cleared entries.
			return m_DataService.GetSecurityCredentialCache(false);
		}


		[Obsolete("This method has been deprecated. Please use GetClearedSecurityCredentialCache() instead", true)]
		public DataTable GetClearedSecurityCredentialCache(int rangeStart, int rangeEnd, String filter, String orderBy)
		{
			throw new NotImplementedException();
		}

		public DataTable GetClearedSecurityCredentialCache()
		{
			return m_DataService.GetSecurityCredentialCache(true);
		}



		public List<string> RemoveCredential(string credentialID, bool broadcast)
		{
			// The local removal runs first and its result is the only one returned; results on
			// other servers are not collected.
			var retval = m_SecMgr.RemoveCredential(credentialID);

			//
			// Optionally, Broadcast this message to other machines in the stack
			//
			if (broadcast)
			{
				var newArgs = new object[] { credentialID, (bool)false };
				var types = new[] { typeof(string), typeof(bool) };
				DateTime messageTime = DateTime.Now;
				m_LoadBalanceServer.BroadcastMessage(typeof(SecurityManagement).FullName, "RemoveCredential", newArgs, types, messageTime, 0, false);
			}

			return retval;
		}

		public void RemoveCredentialByName(FQName fqName, string label, bool broadcast)
		{
			m_SecMgr.RemoveCredentialByName(fqName, label);

			//
			// Optionally, Broadcast this message to other machines in the stack
			//
			if (broadcast)
			{
				// This overload and the string overload share the method name, so the types array
				// (FQName, string, bool) is what separates them.
				var newArgs = new object[] { fqName, label, (bool)false };
				var types = new[] { typeof(FQName), typeof(string), typeof(bool) };
				DateTime messageTime = DateTime.Now;
				m_LoadBalanceServer.BroadcastMessage(typeof(SecurityManagement).FullName, "RemoveCredentialByName", newArgs, types, messageTime, 0, false);
			}
		}

		public List<string> RemoveCredentialByName(string fqUserName, bool broadcast)
		{
			var retval = m_SecMgr.RemoveCredentialByName(fqUserName);

			//
			// Optionally, Broadcast this message to other machines in the stack
			//
			if (broadcast)
			{
				// Here the types are (string, bool), which matches the single-string overload
				// rather than the FQName one.
				var newArgs = new object[] { fqUserName, (bool)false };
				var types = new[] { typeof(string), typeof(bool) };
				DateTime messageTime = DateTime.Now;
				m_LoadBalanceServer.BroadcastMessage(typeof(SecurityManagement).FullName, "RemoveCredentialByName", newArgs, types, messageTime, 0, false);
			}

			return retval;
		}



		public List<string> GetLabelsForCredential(String credentialID)
		{
			return m_DataService.GetLabelsForCredential(credentialID);
		}

		public List<string> GetLabelsForCredential()
		{
			// The "D" format renders the GUID as 32 hex digits separated by hyphens before it is
			// passed to the store.
			string CredentialID = m_SecMgr.GetSessionPrimaryCredentials(m_SessionCookie).ID.ToString("D");
			return m_DataService.GetLabelsForCredential(CredentialID);
		}


		public string[] GetAvailableAuthenticationLabels()
		{
			return m_SecMgr.ListAllAuthenticationProviderLabels();
		}
		#endregion Cache APIs

		#region ClaimInformation APIs

		/// <summary>
		/// Gets the claim type information.
		/// </summary>
		/// <param name="value">The value to search.</param>
		/// <param name="claimInfo">The claim information value which lets the service determine which algorithm to use to find the type.</param>
		/// <returns>Returns a list containing the ClaimTypeInformation</returns>
		public List<ClaimTypeInfo> GetClaimTypeInformation(String value, ClaimInfo claimInfo)
		{
			return m_SecMgr.GetClaimTypeInformation(value, claimInfo);
		}

		/// <summary>
		/// Gets the claim type information.
		/// </summary>
		/// <returns>An array of claim types.</returns>
		public List<ClaimTypeInfo> GetClaimTypeInformation()
		{
			return m_SecMgr.GetClaimTypeInformation();
		}

		/// <summary>
		/// Gets the claim type information.
		/// </summary>
		/// <param name="value">The claim value.</param>
		/// <param name="claimInfo">The claim info (belongs to which identity).</param>
		/// <param name="claimMapType">Type of the claim mapping.</param>
		/// <returns>A single claim type.</returns>
		public ClaimTypeInfo GetClaimTypeInformation(String value, ClaimInfo claimInfo, ClaimMappingType claimMapType)
		{
			return m_SecMgr.GetClaimTypeInformation(value, claimInfo, claimMapType);
		}

		#endregion ClaimInformation APIs

		#region Authorization APIs

		public List<string> GetUserObjectActions(String username, String objectUID, String application, String domain, String actionType)
		{
			List<string> actions = new List<string>();
			// Rows come from the store; a null DataSet or one with no tables yields an empty list
			// instead of an error.
			DataSet d = m_DataService.SelectAllObjectActionsForUser(username, objectUID, application, domain);
			if (d != null && d.Tables.Count > 0)
			{
				foreach (DataRow dataRow in d.Tables[0].Rows)
				{
					// Only the first column of each row in the first table is kept, as a string.
					actions.Add(dataRow[0].ToString());
				}
			}
			return actions;
		}

		public List<string> GetUserObjectActions(String username, String objectUID, String application, String actionType)
		{
			List<string> actions = new List<string>();
			// This overload passes the class's application-domain field in place of a domain
			// argument.
			DataSet d = m_DataService.SelectAllObjectActionsForUser(username, objectUID, application, m_ApplicationDomainName);
			if (d != null && d.Tables.Count > 0)
			{
				foreach (DataRow dataRow in d.Tables[0].Rows)
				{
					actions.Add(dataRow[0].ToString());
				}
			}
			return actions;
		}

		public bool Authorize(String username, String objectUID, String action, String application, String actionType, bool isDefaultTrue, String securityProviderName)
		{
			// All Authorize overloads forward their arguments unchanged; these two pass
			// isDefaultTrue and the others omit it.
			return m_SecMgr.Authorize(username, objectUID, action, application, actionType, isDefaultTrue, securityProviderName);
		}

		public bool Authorize(String username, String objectUID, String action, String application, String domain, String actionType, bool isDefaultTrue, String securityProviderName)
		{
			return m_SecMgr.Authorize(username, objectUID, action, application, domain, actionType, isDefaultTrue, securityProviderName);
		}

		public bool Authorize(String username, String objectUID, String action, String application, String actionType, String securityProviderName)
		{
			return m_SecMgr.Authorize(username, objectUID, action, application, actionType, securityProviderName);
		}
		public bool Authorize(String username, String objectUID, String action, String application, String domain, String actionType, String securityProviderName)
		{
			return m_SecMgr.Authorize(username, objectUID, action, application, domain, actionType, securityProviderName);
		}
		#endregion Authorization APIs

		#endregion ISecurityManager Interface

		#region Internal Methods

		internal object GetSecurityItem(String itemName, String securityLabelName)
		{
			// Cached items are stored against a primary credential, so a non-primary session
			// credential is mapped to its parent's ID below.
			ICredential secCred = m_SecMgr.GetSessionPrimaryCredentials(m_SessionCookie);
			Guid primaryID;

			if (secCred.IsPrimary)
			{
				primaryID = secCred.ID;
			}
			else
			{
				primaryID = secCred.Parent.ID;
			}

			// The store returns null when the caller has no entry for this label and item.
			return m_DataService.GetSecurityItem(itemName, securityLabelName, primaryID);
		}


		internal void SetSecurityItem(String itemName, object itemValue, String securityLabelName)
		{
			// The item name is checked before the entry lookup and write.
			SecurityManagementAPI.ValidateSecurityCredentialItem(itemName);

			// The caller's credential ID for the label locates the row to update; the item is
			// written against that ID as a string.
			Object staleValue = GetSecurityItem("CredentialID", securityLabelName);
			if (staleValue != null)
			{
				m_DataService.SetSecurityItem(itemName, itemValue, staleValue.ToString());
			}
			else
			{
				// With no entry for the caller and label nothing is written, and a plain Exception
				// is thrown to the caller.
				throw new Exception("Security Entry Not Found!");
			}
		}

		#endregion Internal Methods
		#endregion Server Methods
	}
}
