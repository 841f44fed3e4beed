/*
 * Client-side proxy for a remote security management service covering security labels and their
 * providers, cached credentials, role and user mappings, and authorization checks. Each public
 * method packs its arguments into an object array in declared order and forwards it through the
 * inherited RemoteSessionCall. It uses the fixed service name
 * "SourceCode.Hosting.Servers.SecurityManagement" and an operation name equal to the C# method
 * name, then casts whatever comes back. Only two kinds of local logic exist: argument
 * normalization in AddSecurityLabel and item-name checks against the enums in Enums.cs. Those
 * checks take their error text from one static resource manager shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.Resources;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Hosting.Client
{
	/// <summary>
	/// Holds no instance state of its own, so calls on one instance are independent of each other.
	/// Each method's behavior beyond building the positional array is whatever RemoteSessionCall
	/// and the server do with it.
	/// </summary>
	public class SecurityManagementAPI : BaseAPI.BaseAPI
	{
        #region Constructors/Destructor
        #endregion
        #region Methods
        #region Get
        /// <summary>
        /// Parameterless operations pass null rather than an argument array. A returned object that
        /// is not a string array makes this cast throw InvalidCastException.
        /// </summary>
        public string[] GetSecurityProviderList()
		{
			return ((string[])(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetSecurityProviderList",null)));
		}
        public string GetPrimarySecurityProvider()
        {
            return ((string)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetPrimarySecurityProvider", null)));
        }
		/// <summary>
		/// The MarshalAs U1 attribute only affects interop callers, who see a one-byte boolean.
		/// Casting to bool unboxes the server result, so a null result throws
		/// NullReferenceException instead of yielding false.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool CheckSecurityEntry(string SecurityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = SecurityLabelName;
			return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","CheckSecurityEntry",@params)));
		}
		
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool GetSecurityPasswordCaching(string SecurityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = SecurityLabelName;
			return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetSecurityPasswordCaching",@params)));
		}
        /// <summary>
        /// The labels sequence is placed in the array as given and is not enumerated or copied on
        /// this side. The server receives exactly two positional values, fqn then labels.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool RemoveCredentialPassword(FQName fqn, IEnumerable<string> labels)
        {
            var parameters = new object[] {fqn, labels};
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "RemoveCredentialPassword", parameters)));
        }
        public string GetSecurityUserName(string SecurityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = SecurityLabelName;
			return ((string)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetSecurityUserName",@params)));
		}
		public string GetSecurityExtraData(string SecurityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = SecurityLabelName;
			return ((string)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetSecurityExtraData",@params)));
		}

		/// <summary>
		/// The provider is looked up by its class name, and the ID comes back as a string, whereas
		/// AddSecurityLabel takes provider IDs as Guid values.
		/// </summary>
		public string GetSecProviderID(string providerClassName)
		{
			object[] @params = new object[1];
			@params[0] = providerClassName;
			return ((string)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetSecProviderID",@params)));
		}

		public string GetDefaultSecurityLabel()
		{
			return ((string)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetDefaultSecurityLabel", null)));
		}
		
		/// <summary>
		/// The only public method that checks and normalizes arguments before the remote call. The
		/// Guid result is unboxed, so a null reply throws rather than returning Guid.Empty.
		/// </summary>
		public Guid AddSecurityLabel(string securityLabelName, System.Guid authSecurityProviderID, string authInit, System.Guid roleSecurityProviderID, string roleInit)
		{
			// Both null and empty names are rejected, and both raise ArgumentNullException. For
			// example, "" throws with parameter name securityLabelName before the server is
			// contacted.
			if (string.IsNullOrEmpty(securityLabelName))
			{
				throw new System.ArgumentNullException("securityLabelName");
			}
			else
			{
				// Null init strings become empty so positions 2 and 4 always hold a string. For
				// example, ("L", a, null, b, "x") is sent as ["L", a, "", b, "x"].
				if (authInit == null)
				{
					authInit = string.Empty;
				}
				if (roleInit == null)
				{
					roleInit = string.Empty;
				}
				// Positions are fixed as name, auth provider ID, auth init, role provider ID, role
				// init. Reordering these lines changes what the server receives, with no
				// compile-time error.
				object[] @params = new object[5];
				@params[0] = securityLabelName;
				@params[1] = authSecurityProviderID;
				@params[2] = authInit;
				@params[3] = roleSecurityProviderID;
				@params[4] = roleInit;
				return ((System.Guid)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","AddSecurityLabel",@params)));
			}
		}
		/// <summary>
		/// The second argument is always the constant true, so callers cannot send false. The same
		/// fixed trailing flag appears in ReloadRoleProvider, ReloadGroupProvider, RemoveCredential
		/// and both RemoveCredentialByName overloads.
		/// </summary>
		public void ReloadAuthenticationProvider(string securityLabelName)
		{
			object[] @params = new object[2];
			@params[0] = securityLabelName;
			@params[1] = true;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","ReloadAuthenticationProvider",@params);
		}
		public void ReloadRoleProvider(string securityLabelName)
		{
			object[] @params = new object[2];
			@params[0] = securityLabelName;
            @params[1] = true;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","ReloadRoleProvider",@params);
		}

        /// <summary>
        /// The provider name is sent ahead of the fixed true flag, making three values in the order
        /// label, provider, flag.
        /// </summary>
        public void ReloadGroupProvider(string securityLabelName, string providerName)
        {
            object[] @params = new object[3];
            @params[0] = securityLabelName;
            @params[1] = providerName;
            @params[2] = true;
            this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "ReloadGroupProvider", @params);
        }

		/// <summary>
		/// The item name is checked locally first, so an unknown name throws ArgumentException
		/// without a remote call. itemValue is forwarded unconverted, whatever its type.
		/// </summary>
		public void SetSecurityLabelItem(string securityLabelName, string itemName, object itemValue)
		{
			ValidateSecurityLabelItem(itemName);
			object[] @params = new object[3];
			@params[0] = securityLabelName;
			@params[1] = itemName;
			@params[2] = itemValue;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","SetSecurityLabelItem",@params);
		}
		/// <summary>
		/// The reply is returned as a raw object, leaving any cast to the caller.
		/// </summary>
		public object GetSecurityLabelItem(string securityLabelName, string itemName)
		{
			object[] @params = new object[2];
			@params[0] = securityLabelName;
			@params[1] = itemName;
			return this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetSecurityLabelItem",@params);
		}

		/// <summary>
		/// Casting to List&lt;string&gt; keeps a null reply as null, while any other type throws
		/// InvalidCastException.
		/// </summary>
		public List<string> GetLabelGroupProviders(string securityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = securityLabelName;
			return (System.Collections.Generic.List<string>)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetLabelGroupProviders",@params));
		}

		public List<string> GetAvailableGroupProviders()
		{
			return (System.Collections.Generic.List<string>)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetAvailableGroupProviders",null));
		}

        /// <summary>
        /// Returns the init data of one named group provider within the given label. The label
        /// comes first and the provider name second.
        /// </summary>
        public string GetGroupProviderInit(string securityLabelName, string providerName)
        {
            object[] @params = new object[2];
            @params[0] = securityLabelName;
            @params[1] = providerName;
            return (String)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetGroupProviderInit", @params));
        }

		/// <summary>
		/// All four values are forwarded unchanged. Unlike AddSecurityLabel, a null initData is not
		/// replaced with an empty string here.
		/// </summary>
		public void AddLabelSecurityProvider(string securityLabelName, string providerName, string securityProviderTypeName, string initData)
		{
			object[] @params = new object[4];
			@params[0] = securityLabelName;
			@params[1] = providerName;
			@params[2] = securityProviderTypeName;
			@params[3] = initData;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","AddLabelSecurityProvider",@params);
		}
		/// <summary>
		/// Sends no type name, only the label, the provider name and the new init data.
		/// </summary>
		public void UpdateLabelSecurityProvider(string securityLabelName, string providerName, string initData)
		{
			object[] @params = new object[3];
			@params[0] = securityLabelName;
			@params[1] = providerName;
			@params[2] = initData;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","UpdateLabelSecurityProvider",@params);
		}
		/// <summary>
		/// Identifies the provider by label and provider name, in that order.
		/// </summary>
		public void RemoveLabelSecurityProvider(string securityLabelName, string providerName)
		{
			object[] @params = new object[2];
			@params[0] = securityLabelName;
			@params[1] = providerName;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","RemoveLabelSecurityProvider",@params);
		}

		public void RemoveSecurityLabel(string securityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = securityLabelName;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","RemoveSecurityLabel",@params);
		}
		/// <summary>
		/// The label is sent as the single argument.
		/// </summary>
		public void SetDefaultSecurityLabel(string securityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = securityLabelName;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","SetDefaultSecurityLabel",@params);
		}

		/// <summary>
		/// The order is data first, label second, which is the reverse of the getters. Both are
		/// strings, so swapped arguments compile and the label is sent as extra data.
		/// </summary>
		public void SetSecurityExtraData(string ExtraData, string SecurityLabelName)
		{
			object[] @params = new object[2];
			@params[0] = ExtraData;
			@params[1] = SecurityLabelName;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","SetSecurityExtraData",@params);
		}
		/// <summary>
		/// The flag comes first and the label second. The parameter's MarshalAs U1 matters only to
		/// interop callers.
		/// </summary>
		public void SetSecurityPasswordCaching([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool AllowCaching, string SecurityLabelName)
		{
			object[] @params = new object[2];
			@params[0] = AllowCaching;
			@params[1] = SecurityLabelName;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","SetSecurityPasswordCaching",@params);
		}

		/// <summary>
		/// Takes the label as its only argument.
		/// </summary>
		public void ClearSecurityPasswordCache(string SecurityLabelName)
		{
			object[] @params = new object[1];
			@params[0] = SecurityLabelName;
			this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","ClearSecurityPasswordCache",@params);
		}

		/// <summary>
		/// The table's shape is whatever the server returns. This side only casts, so a null reply
		/// stays null.
		/// </summary>
		public DataTable GetSecurityCredentialCache()
        {
            return (DataTable)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetSecurityCredentialCache", null));
        }

        public DataTable GetClearedSecurityCredentialCache()
        {
            return (DataTable)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetClearedSecurityCredentialCache", null));
        }

		/// <summary>
		/// Sends the credential ID plus the fixed true flag and returns the server's string list.
		/// </summary>
		public List<string> RemoveCredential(string credentialID)
		{
			object[] @params = new object[2];
			@params[0] = credentialID;
			@params[1] = true;
			return (List<string>)this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "RemoveCredential", @params);
		}

        /// <summary>
        /// This overload sends three values (name, label, fixed flag) and discards any reply. The
        /// string overload below sends two and returns a list, and both use the same operation
        /// name.
        /// </summary>
        public void RemoveCredentialByName(FQName fqName, string label)
        {
            var parameters = new object[3];
            parameters[0] = fqName;
            parameters[1] = label;
            parameters[2] = true;
            this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "RemoveCredentialByName", parameters);
        }

        public List<string> RemoveCredentialByName(string fqUserName)
        {
            object[] @params = new object[2];
            @params[0] = fqUserName;
            @params[1] = true;
            return (List<string>)this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "RemoveCredentialByName", @params);
        }

		/// <summary>
		/// This overload and the parameterless one share an operation name. One sends a one-element
		/// array, the other sends null.
		/// </summary>
		public List<string> GetLabelsForCredential(string credentialID)
		{
			object[] @params = new object[1];
			@params[0] = credentialID;
            return (List<string>)this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetLabelsForCredential", @params);
		}
		public List<string> GetLabelsForCredential()
		{
			return (List<string>)this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetLabelsForCredential", null);
		}

		public string[] GetAvailableAuthenticationLabels()
		{
			return ((string[])(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement","GetAvailableAuthenticationLabels",null)));
		}

        /// <summary>
        /// Three overloads share the operation name GetClaimTypeInformation and send 2, 0 and 3
        /// arguments. The three-argument form returns a single ClaimTypeInfo instead of a list.
        /// </summary>
        public List<ClaimTypeInfo> GetClaimTypeInformation(string value, ClaimInfo claimInfo)
        {
            object[] @params = new object[2];
            @params[0] = value;
            @params[1] = claimInfo;
            return (List<ClaimTypeInfo>)this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetClaimTypeInformation", @params);
        }
        public List<ClaimTypeInfo> GetClaimTypeInformation()
        {
            // A zero-length array is sent here rather than the null used by the other
            // parameterless calls in this class.
            object[] @params = new object[0];
            return (List<ClaimTypeInfo>)this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetClaimTypeInformation", @params);
        }
        public ClaimTypeInfo GetClaimTypeInformation(string value, ClaimInfo claimInfo, ClaimMappingType claimMapType)
        {
            object[] @params = new object[3];
            @params[0] = value;
            @params[1] = claimInfo;
            @params[2] = claimMapType;
            return (ClaimTypeInfo)this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetClaimTypeInformation", @params);
        }
#endregion
	    #region Mapping Methods
        /// <summary>
        /// MapRole, MapUser, DeleteRole and DeleteUser each send six values in the same order. Only
        /// slot 1 differs, holding either a role or a user name.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool MapRole(string objectUID, string role, string action, string application, string domain, string actionType)
        {
            object[] @params = new object[6];
            @params[0] = objectUID;
            @params[1] = role;
            @params[2] = action;
            @params[3] = application;
            @params[4] = domain;
            @params[5] = actionType;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "MapRole", @params)));
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool MapUser(string objectUID, string user, string action, string application, string domain, string actionType)
        {
            object[] @params = new object[6];
            @params[0] = objectUID;
            @params[1] = user;
            @params[2] = action;
            @params[3] = application;
            @params[4] = domain;
            @params[5] = actionType;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "MapUser", @params)));
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool DeleteRole(string objectUID, string role, string action, string application, string domain, string actionType)
        {
            object[] @params = new object[6];
            @params[0] = objectUID;
            @params[1] = role;
            @params[2] = action;
            @params[3] = application;
            @params[4] = domain;
            @params[5] = actionType;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "DeleteRole", @params)));
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool DeleteUser(string objectUID, string user, string action, string application, string domain, string actionType)
        {
            object[] @params = new object[6];
            @params[0] = objectUID;
            @params[1] = user;
            @params[2] = action;
            @params[3] = application;
            @params[4] = domain;
            @params[5] = actionType;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "DeleteUser", @params)));
        }
        /// <summary>
        /// The caller's table travels as the first argument alongside the filter values. The
        /// returned table is a cast of the server's reply.
        /// </summary>
        public DataTable GetObjectRoleMappings(DataTable table, string objectUID, string application, string domain)
        {
            object[] @params = new object[4];
            @params[0] = table;
            @params[1] = objectUID;
            @params[2] = application;
            @params[3] = domain;
            return (DataTable)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetObjectRoleMappings", @params));
        }
        public DataTable GetObjectUserMappings(DataTable table, string objectUID, string application, string domain)
        {
            object[] @params = new object[4];
            @params[0] = table;
            @params[1] = objectUID;
            @params[2] = application;
            @params[3] = domain;
            return (DataTable)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetObjectUserMappings", @params));
        }
        public DataTable GetApplicationRoleMappings(DataTable table, string application, string domain)
        {
            object[] @params = new object[3];
            @params[0] = table;
            @params[1] = application;
            @params[2] = domain;
            return (DataTable)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetApplicationRoleMappings", @params));
        }
        public DataTable GetApplicationUserMappings(DataTable table, string application, string domain)
        {
            object[] @params = new object[3];
            @params[0] = table;
            @params[1] = application;
            @params[2] = domain;
            return (DataTable)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetApplicationUserMappings", @params));
        }
        /// <summary>
        /// Sends the table followed by the object and application scope, and unboxes the server's
        /// bool reply.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool SaveObjectRoleMappings(DataTable table, string objectUID, string application, string domain)
        {
            object[] @params = new object[4];
            @params[0] = table;
            @params[1] = objectUID;
            @params[2] = application;
            @params[3] = domain;
            return (bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "SaveObjectRoleMappings", @params));
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool SaveObjectUserMappings(DataTable table, string objectUID, string application, string domain)
        {
            object[] @params = new object[4];
            @params[0] = table;
            @params[1] = objectUID;
            @params[2] = application;
            @params[3] = domain;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "SaveObjectUserMappings", @params)));
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool SaveApplicationRoleMappings(DataTable table, string objectUID, string application, string domain)
        {
            object[] @params = new object[3];
            @params[0] = table;
            @params[1] = application;
            @params[2] = domain;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "SaveApplicationRoleMappings", @params)));
        }
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool SaveApplicationUserMappings(DataTable table, string application, string domain)
        {
            object[] @params = new object[3];
            @params[0] = table;
            @params[1] = application;
            @params[2] = domain;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "SaveApplicationUserMappings", @params)));
        }
        /// <summary>
        /// The five-argument overload includes domain at index 3.
        /// </summary>
        public List<string> GetUserObjectActions(string username, string objectUID, string application, string domain, string actionType)
        {
            object[] @params = new object[5];
            @params[0] = username;
            @params[1] = objectUID;
            @params[2] = application;
            @params[3] = domain;
            @params[4] = actionType;
            return (List<string>)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetUserObjectActions", @params));
        }
        /// <summary>
        /// Without domain, actionType moves from index 4 to index 3. The array has four entries,
        /// which sets this call apart from the overload above.
        /// </summary>
        public List<string> GetUserObjectActions(string username, string objectUID, string application, string actionType)
        {
            object[] @params = new object[4];
            @params[0] = username;
            @params[1] = objectUID;
            @params[2] = application;
            @params[3] = actionType;
            return (List<string>)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetUserObjectActions", @params));
        }
        /// <summary>
        /// The username comes first, followed by application, domain and action type.
        /// </summary>
        public DataTable GetObjectMappingsForUser(string username, string application, string domain, string actionType)
        {
            object[] @params = new object[4];
            @params[0]=username;
            @params[1] = application;
            @params[2] = domain;
            @params[3] = actionType;
            return ((DataTable)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "GetObjectMappingsForUser", @params)));
        }
        #endregion
	    #region Authorize Methods
        /// <summary>
        /// Four Authorize overloads send 6, 7, 7 or 8 values under one operation name. Of the two
        /// seven-value forms, this one holds the bool at index 5, while the domain form holds
        /// actionType there.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Authorize(string username, string objectUID, string action, string application, string actionType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isDefaultTrue, string securityProviderName)
        {
            object[] @params = new object[7];
            @params[0] = username;
            @params[1] = objectUID;
            @params[2] = action;
            @params[3] = application;
            @params[4] = actionType;
            @params[5] = isDefaultTrue;
            @params[6] = securityProviderName;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "Authorize", @params)));
        }
        /// <summary>
        /// Domain is inserted at index 4, shifting actionType to index 5 and the flag to index 6.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Authorize(string username, string objectUID, string action, string application, string domain, string actionType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isDefaultTrue, string securityProviderName)
        {
            object[] @params = new object[8];
            @params[0] = username;
            @params[1] = objectUID;
            @params[2] = action;
            @params[3] = application;
            @params[4] = domain;
            @params[5] = actionType;
            @params[6] = isDefaultTrue;
            @params[7] = securityProviderName;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "Authorize", @params)));
        }
        /// <summary>
        /// Sends no default flag, so six values end with the provider name.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Authorize(string username, string objectUID, string action, string application, string actionType, string securityProviderName)
        {
            object[] @params = new object[6];
            @params[0] = username;
            @params[1] = objectUID;
            @params[2] = action;
            @params[3] = application;
            @params[4] = actionType;
            @params[5] = securityProviderName;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "Authorize", @params)));
        }
        /// <summary>
        /// Adds domain at index 4 and still sends no default flag, so seven values end with the
        /// provider name.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool Authorize(string username, string objectUID, string action, string application, string domain, string actionType, string securityProviderName)
        {
            object[] @params = new object[7];
            @params[0] = username;
            @params[1] = objectUID;
            @params[2] = action;
            @params[3] = application;
            @params[4] = domain;
            @params[5] = actionType;
            @params[6] = securityProviderName;
            return ((bool)(this.RemoteSessionCall("SourceCode.Hosting.Servers.SecurityManagement", "Authorize", @params)));
        }

#endregion
        #endregion

        #region Private/Internal Methods

        /// <summary>
        /// Accepts only names defined in SecurityLabelColumn, and turns any parse failure into an
        /// ArgumentException.
        /// </summary>
        internal static void ValidateSecurityLabelItem(string itemName)
        {
            try
            {
                // Enum.Parse is called with ignoreCase true, so "authinit" passes. It also accepts
                // numeric strings such as "7" and comma-separated names such as "AuthInit,
                // RoleInit".
                Enum.Parse(typeof(SecurityLabelColumn), itemName, true);
            }
            catch (Exception ex)
            {
                // Every parse failure is wrapped the same way: null, empty or unknown names all
                // become ArgumentException with the original exception as inner. The message is
                // the resource string formatted with itemName.
                throw new ArgumentException(string.Format(m_ResMgr.GetString("InvalidSecurityLabelItem"), itemName), ex);
            }
        }
        /// <summary>
        /// Applies the same rules against SecurityCredentialCacheColumn, whose names are ExtraData
        /// and AllowCaching.
        /// </summary>
        internal static void ValidateSecurityCredentialItem(string itemName)
        {
            try
            {
                Enum.Parse(typeof(SecurityCredentialCacheColumn), itemName, true);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format(m_ResMgr.GetString("InvalidSecurityCredentialItem"), itemName), ex);
            }
        }

        #endregion
		#region Variables

        /// <summary>
        /// Created once, when the type is initialized, and shared by both validators. It reads
        /// resources with this base name from the assembly that defines SecurityLabelColumn. If
        /// those resources are absent, GetString throws MissingManifestResourceException inside the
        /// catch, and that replaces the intended ArgumentException.
        /// </summary>
        private static System.Resources.ResourceManager m_ResMgr = new System.Resources.ResourceManager("SecurityManagementAPI.SecurityManagementAPI", Assembly.GetAssembly(typeof(SecurityLabelColumn)));
        #endregion

	}
}
