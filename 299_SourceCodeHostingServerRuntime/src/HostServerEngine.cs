/*
 * Acts as the central registry and shared context for a hosting server. It keeps lookup tables of
 * hosted types, services, singleton servers, OAuth extensions and security providers. Each table
 * is a Hashtable or Dictionary locked with Monitor on the table object itself, and list methods
 * return array snapshots taken under that lock. Settings come from the loaded configuration, with
 * a fallback default for every timeout. Database work goes through one shared SqlConnection that
 * callers lock on, and a background loop wakes on a static AutoResetEvent to reopen that
 * connection and poll the load-balanced server manager. Host name and address are cached in
 * statics until a network address change clears them.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.Claims;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Resources;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using System.Runtime.InteropServices;
using Microsoft.Win32;

using SourceCode.Hosting;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Hosting.Server.Runtime
{
    public partial class HostServerEngine : HostMarshalByRefObject, IFramework
    {
        #region Constructors,Destructor,Dispose
        /// <summary>
        /// Marks the engine as not running as a service until StartHostServerAsService says
        /// otherwise. The success flag pattern means that if anything in the try block throws, the
        /// finally disposes the base object before the exception leaves the constructor.
        /// </summary>
        public HostServerEngine()
            : base()
        {
            bool success = false;
            try
            {
                runningAsService = false;

                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern. On the explicit path, afk runs first and base.Dispose(true)
        /// still runs if afk throws. On the finalizer path (disposing false), afk is skipped and
        /// false is passed to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    afk();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #endregion Constructors,Destructor,Dispose


        #region Private Methods

        /// <summary>
        /// Has no body. Dispose(true) calls it before releasing the base object.
        /// </summary>
        private void afk() { }
        #endregion


        #region Public Methods

        /// <summary>
        /// The flag is set before StartHostServer runs, so IsRunningAsService already reports true
        /// during startup.
        /// </summary>
        public virtual void StartHostServerAsService()
        {
            this.runningAsService = true;
            this.StartHostServer();
        }

        /// <summary>
        /// Holds the table's own monitor for the lookup. Hashtable.ContainsKey throws
        /// ArgumentNullException for a null name.
        /// </summary>
        public virtual bool IsTypeHosted(string HostedTypeName)
        {
            bool retValue = false;
            Monitor.Enter(m_HostedTypeList);
            try
            {
                retValue = m_HostedTypeList.ContainsKey(HostedTypeName);
            }
            finally
            {
                Monitor.Exit(m_HostedTypeList);
            }
            return retValue;
        }

        /// <summary>
        /// The Hashtable indexer yields null for an unknown name, so this returns null rather than
        /// throwing. The cast throws InvalidCastException if the stored value is not a Type.
        /// </summary>
        public virtual Type GetHostedType(string HostedTypeName)
        {
            Type retValue = null;
            Monitor.Enter(m_HostedTypeList);
            try 
            {
                retValue = (Type)m_HostedTypeList[HostedTypeName];
            }
            finally
            {
                Monitor.Exit(m_HostedTypeList);
            }
            return retValue;
        }

        public virtual string[] ListHostedTypes()
        {
            // Passes null to the one-argument overload.
            return this.ListHostedTypes(null);
        }

        /// <summary>
        /// The indexer adds a new entry or overwrites the existing status for that name. A null
        /// name throws ArgumentNullException from Dictionary.
        /// </summary>
        public void SetHostedTypeStatus(string HostedTypeName, HostedTypeStatus hostedTypeStatus)
        {
            Monitor.Enter(m_HostedTypeStatusList);
            try
            {
                m_HostedTypeStatusList[HostedTypeName] = hostedTypeStatus;
            }
            finally
            {
                Monitor.Exit(m_HostedTypeStatusList);
            }
        }

        /// <summary>
        /// Each call appends a new dependency record, so registering the same server type twice
        /// leaves two entries. A null dependsOn makes AddRange throw ArgumentNullException.
        /// </summary>
        public virtual void AddHostedServerDependency(string hostedServerTypeName, List<string> dependsOn)
        {
            HostedServerDependency dependency = new HostedServerDependency();

            dependency.HostedServerTypeName = hostedServerTypeName;
            dependency.DependsOn.AddRange(dependsOn);

            this.m_hostedServerDependencies.Add(dependency);
        }

        
        /// <summary>
        /// Each of these context getters hands back the broker or manager field as it stands, which
        /// is null until it has been assigned.
        /// </summary>
        public virtual IServiceMarshalling GetServiceMarshallingContext()
        {
            return m_SCServiceBroker;
        }

        public virtual IServerMarshaling GetServerMarshallingContext()
        {
            return m_SCServerBroker;
        }

        public virtual ISessionManager GetSessionManagerContext()
        {
            return m_SCSessionManager;
        }

        public virtual ILoadBalancedServerManager GetLoadBalancedServerManagerContext()
        {
            return this.m_SCLoadBalancedServerManager;
        }

        /// <summary>
        /// Lookup is by exact type-name key. An unregistered name returns null.
        /// </summary>
        public virtual object GetHostedService(string HostedServiceTypeName)
        {
            object retValue = null;
            Monitor.Enter(m_HostedServiceList);
            try 
            {
                retValue = m_HostedServiceList[HostedServiceTypeName];
            }
            finally
            {
                Monitor.Exit(m_HostedServiceList);
            }
            return retValue;
        }

        /// <summary>
        /// Returns an instance of the hosted service based on type
        /// </summary>
        /// <param name="type">The Type of the hosted service in this framework instance</param>
        /// <returns></returns>
        public virtual object GetHostedService(Type type)
        {
            // The null check comes before FullName is read. The lookup then uses the
            // namespace-qualified full name, so services must be registered under that same form.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            return GetHostedService(type.FullName);
        }

        public virtual bool IsServiceHosted(string HostedServiceTypeName)
        {
            bool retValue = false;
            Monitor.Enter(m_HostedServiceList);
            try
            {
                retValue = m_HostedServiceList.ContainsKey(HostedServiceTypeName);
            }
            finally
            {
                Monitor.Exit(m_HostedServiceList);
            }
            return retValue;
        }

        /// <summary>
        /// Copies the keys into a new array while the lock is held, so callers can enumerate the
        /// result without holding it. Order follows the Hashtable and is not defined. An empty
        /// table gives an empty array, not null.
        /// </summary>
        public virtual string[] ListHostedServices()
        {
            string[] retValue = null;
            Monitor.Enter(m_HostedServiceList);
            try
            {
                retValue = new string[m_HostedServiceList.Keys.Count];
                m_HostedServiceList.Keys.CopyTo(retValue, 0);
            }
            finally
            {
                Monitor.Exit(m_HostedServiceList);
            }
            return retValue;
        }

        /// <summary>
        /// Returns null when no singleton is registered under the name.
        /// </summary>
        public virtual object GetHostedSingletonServer(string HostedServerTypeName)
        {
            object retValue = null;
            Monitor.Enter(m_HostedServersSingletonList);
            try
            {
                retValue = m_HostedServersSingletonList[HostedServerTypeName];
            }
            finally
            {
                Monitor.Exit(m_HostedServersSingletonList);
            }
            return retValue;
        }

        public virtual bool IsSingletonServerHosted(string HostedServerTypeName)
        {
            bool retValue = false;
            Monitor.Enter(m_HostedServersSingletonList);
            try
            {
                retValue = m_HostedServersSingletonList.ContainsKey(HostedServerTypeName);
            }
            finally
            {
                Monitor.Exit(m_HostedServersSingletonList);
            }
            return retValue;
        }
        
        /// <summary>
        /// Same snapshot approach as ListHostedServices: a fresh array filled under the table lock.
        /// </summary>
        public virtual string[] ListHostedSingletonServers()
        {
            string[] retValue = null;
            Monitor.Enter(m_HostedServersSingletonList);
            try
            {
                retValue = new string[m_HostedServersSingletonList.Keys.Count];
                m_HostedServersSingletonList.Keys.CopyTo(retValue, 0);
            }
            finally
            {
                Monitor.Exit(m_HostedServersSingletonList);
            }
            return retValue;
        }

        /// <summary>
        /// Returns null when no extension is registered under the name.
        /// </summary>
        public virtual object GetOAuthExtension(string OAuthExtensionName)
        {
            object retValue = null;
            Monitor.Enter(m_OAuthExtensionList);
            try
            {
                retValue = m_OAuthExtensionList[OAuthExtensionName];
            }
            finally
            {
                Monitor.Exit(m_OAuthExtensionList);
            }
            return retValue;
        }

        public virtual bool IsOAuthExtensionHosted(string OAuthExtensionName)
        {
            bool retValue = false;
            Monitor.Enter(m_OAuthExtensionList);
            try
            {
                retValue = m_OAuthExtensionList.ContainsKey(OAuthExtensionName);
            }
            finally
            {
                Monitor.Exit(m_OAuthExtensionList);
            }
            return retValue;
        }

        /// <summary>
        /// Snapshot of extension names taken under the table lock; empty table gives an empty
        /// array.
        /// </summary>
        public virtual string[] ListOAuthExtensions()
        {
            string[] retValue = null;
            Monitor.Enter(m_OAuthExtensionList);
            try
            {
                retValue = new string[m_OAuthExtensionList.Keys.Count];
                m_OAuthExtensionList.Keys.CopyTo(retValue, 0);
            }
            finally
            {
                Monitor.Exit(m_OAuthExtensionList);
            }
            return retValue;
        }
        
        /// <summary>
        /// Checks whether the server type name has an entry in the external marshal table.
        /// </summary>
        public virtual bool IsTypeHostedExternal(string HostedServerTypeName)
        {
            bool retValue = false;
            Monitor.Enter(m_ExternalMarshalList);
            try
            {
                retValue = m_ExternalMarshalList.ContainsKey(HostedServerTypeName);
            }
            finally
            {
                Monitor.Exit(m_ExternalMarshalList);
            }
            return retValue;
        }

        public virtual ILicenseManager GetLicenseManagerContext()
        {
            return this.m_SCLicenseManager;
        }

        public virtual ISecurityManager GetSecurityManagerContext()
        {
            return this.m_SCSecurityManager;
        }

        /// <summary>
        /// Returns the registered security provider type names as a snapshot array.
        /// </summary>
        public virtual string[] ListAllSecurityProviders()
        {
            string[] retValue = null;
            Monitor.Enter(m_HostedSecurityProviders);
            try
            {
                retValue = new string[m_HostedSecurityProviders.Keys.Count];
                m_HostedSecurityProviders.Keys.CopyTo(retValue, 0);
            }
            finally
            {
                Monitor.Exit(m_HostedSecurityProviders);
            }
            return retValue;
        }

        /// <summary>
        /// Returns the labels of registered authentication providers, copied under the table lock.
        /// </summary>
        public virtual string[] ListAllAuthenticationProviderLabels()
        {
            string[] retValue = null;
            Monitor.Enter(m_AuthenticationProviders);
            try
            {
                retValue = new string[m_AuthenticationProviders.Keys.Count];
                m_AuthenticationProviders.Keys.CopyTo(retValue, 0);
            }
            finally
            {
                Monitor.Exit(m_AuthenticationProviders);
            }
            return retValue;
        }

        /// <summary>
        /// Returns the labels of registered role providers, copied under the table lock.
        /// </summary>
        public virtual string[] ListAllRoleProviderLabels()
        {
            string[] retValue = null;
            Monitor.Enter(m_RoleProviders);
            try
            {
                retValue = new string[m_RoleProviders.Keys.Count];
                m_RoleProviders.Keys.CopyTo(retValue, 0);
            }
            finally
            {
                Monitor.Exit(m_RoleProviders);
            }
            return retValue;
        }

        /// <summary>
        /// Hashtable.Contains is the same test as ContainsKey.
        /// </summary>
        public virtual bool IsProviderHosted(string SecurityProviderTypeName)
        {
            bool retValue = false;
            Monitor.Enter(m_HostedSecurityProviders);
            try
            {
                retValue = m_HostedSecurityProviders.Contains(SecurityProviderTypeName);
            }
            finally
            {
                Monitor.Exit(m_HostedSecurityProviders);
            }
            return retValue;
        }

        public virtual bool IsAuthProviderHosted(string securityLabelName)
        {
            bool retValue = false;
            Monitor.Enter(m_AuthenticationProviders);
            try
            {
                retValue = m_AuthenticationProviders.Contains(securityLabelName);
            }
            finally
            {
                Monitor.Exit(m_AuthenticationProviders);
            }
            return retValue;
        }

        public virtual bool IsRoleProviderHosted(string securityLabelName)
        {
            bool retValue = false;
            Monitor.Enter(m_RoleProviders);
            try
            {
                retValue = m_RoleProviders.Contains(securityLabelName);
            }
            finally
            {
                Monitor.Exit(m_RoleProviders);
            }
            return retValue;
        }

        /// <summary>
        /// A new GroupProviderKey is built on every call. A match therefore depends on
        /// GroupProviderKey's Equals and GetHashCode treating keys built from the same two names as
        /// equal.
        /// </summary>
        public virtual bool IsGroupProviderHosted(string securityLabelName, string providerName)
        {
            bool retValue = false;
            Monitor.Enter(m_GroupProviders);
            try
            {
                retValue = m_GroupProviders.Contains(new GroupProviderKey(securityLabelName, providerName));
            }
            finally
            {
                Monitor.Exit(m_GroupProviders);
            }
            return retValue;
        }

        /// <summary>
        /// Returns null for an unregistered name instead of throwing. The cast throws
        /// InvalidCastException if the stored object does not implement IHostableSecurityProvider.
        /// </summary>
        public virtual IHostableSecurityProvider GetSecurityProviderContext(string ProviderTypeName)
        {
            IHostableSecurityProvider retValue = null;
            if (IsProviderHosted(ProviderTypeName))
            {
                retValue = (IHostableSecurityProvider)m_HostedSecurityProviders[ProviderTypeName];
            }
            return retValue;
        }

        /// <summary>
        /// Same pattern as GetSecurityProviderContext: null for an unknown label, cast to
        /// IAuthenticationProvider otherwise.
        /// </summary>
        public virtual IAuthenticationProvider GetAuthenticationProviderContext(string securityLabelName)
        {
            IAuthenticationProvider retValue = null;
            if (IsAuthProviderHosted(securityLabelName))
            {
                retValue = (IAuthenticationProvider)m_AuthenticationProviders[securityLabelName];
            }
            return retValue;
        }

        /// <summary>
        /// Null for an unknown label; otherwise the stored object cast to IRoleProvider.
        /// </summary>
        public virtual IRoleProvider GetRoleProviderContext(string securityLabelName)
        {
            IRoleProvider retValue = null;
            if (IsRoleProviderHosted(securityLabelName))
            {
                retValue = (IRoleProvider)m_RoleProviders[securityLabelName];
            }
            return retValue;
        }

        /// <summary>
        /// Builds the composite key twice, once for the hosted check and once for the read, and
        /// returns null when the pair is not registered.
        /// </summary>
        public virtual IGroupProvider GetGroupProviderContext(string securityLabelName, string providerName)
        {
            IGroupProvider retValue = null;
            if (IsGroupProviderHosted(securityLabelName, providerName))
            {
                retValue = (IGroupProvider)m_GroupProviders[new GroupProviderKey(securityLabelName, providerName)];
            }
            return retValue;
        }

        /// <summary>
        /// A null or empty label, or a null instance, is ignored without error. A new label is
        /// added. An existing label is replaced, and the replaced instance is disposed if it
        /// implements IDisposable. For example, registering A then B under one label stores B and
        /// disposes A.
        /// </summary>
        public virtual void AddAuthenticationProvider(string authProvider, object authInstance)
        {
            Monitor.Enter(m_AuthenticationProviders);
            try
            {
                if (!string.IsNullOrEmpty(authProvider) && authInstance != null)
                {
                    if (!m_AuthenticationProviders.ContainsKey(authProvider))
                    {
                        m_AuthenticationProviders.Add(authProvider, authInstance);
                    }
                    else
                    {
                        object oldInstance = m_AuthenticationProviders[authProvider];
                        m_AuthenticationProviders[authProvider] = authInstance;
                        // The reference check stops a re-registration of the same object from
                        // disposing the instance that is now stored.
                        if ((oldInstance != null) && (!object.ReferenceEquals(oldInstance, authInstance)))
                        {
                            IDisposable disposableInstance;

                            disposableInstance = oldInstance as IDisposable;
                            if (disposableInstance != null)
                            {
                                disposableInstance.Dispose();
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_AuthenticationProviders);
            }
        }

        /// <summary>
        /// Same add-or-replace rules as AddAuthenticationProvider: empty label or null instance is
        /// ignored, and a replaced, different, disposable instance is disposed.
        /// </summary>
        public virtual void AddRoleProvider(string roleProvider, object roleInstance)
        {
            Monitor.Enter(m_RoleProviders);
            try
            {
                if (!string.IsNullOrEmpty(roleProvider) && roleInstance != null)
                {
                    if (!m_RoleProviders.ContainsKey(roleProvider))
                    {
                        m_RoleProviders.Add(roleProvider, roleInstance);
                    }
                    else
                    {
                        object oldInstance = m_RoleProviders[roleProvider];
                        m_RoleProviders[roleProvider] = roleInstance;
                        if ((oldInstance != null) && (!object.ReferenceEquals(oldInstance, roleInstance)))
                        {
                            IDisposable disposableInstance;

                            disposableInstance = oldInstance as IDisposable;
                            if (disposableInstance != null)
                            {
                                disposableInstance.Dispose();
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_RoleProviders);
            }
        }

        /// <summary>
        /// Both names must be non-empty and the instance non-null, otherwise nothing happens. The
        /// two names together form the key, so one label can hold several group providers under
        /// different provider names.
        /// </summary>
        public virtual void AddGroupProvider(string securityLabelName, string providerName, object groupInstance)
        {
            Monitor.Enter(m_GroupProviders);
            try
            {
                if (!string.IsNullOrEmpty(securityLabelName) && 
                    !string.IsNullOrEmpty(providerName))
                {
                    if (null != groupInstance)
                    {
                        object oldInstance;
                        GroupProviderKey key = new GroupProviderKey(securityLabelName, providerName);

                        if (!m_GroupProviders.ContainsKey(key))
                        {
                            m_GroupProviders.Add(key, groupInstance);
                        }
                        else
                        {
                            oldInstance = m_GroupProviders[key];
                            m_GroupProviders[key] = groupInstance;
                            // Skips disposal when the same object is registered again under the
                            // same key.
                            if ((oldInstance != null) && (!object.ReferenceEquals(oldInstance, groupInstance)))
                            {
                                IDisposable disposableInstance;

                                disposableInstance = oldInstance as IDisposable;
                                if (disposableInstance != null)
                                {
                                    disposableInstance.Dispose();
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_GroupProviders);
            }
        }

        /// <summary>
        /// Removal does not dispose the removed instance. Hashtable.Remove does nothing for an
        /// unknown key and throws ArgumentNullException for a null one.
        /// </summary>
        public virtual void RemoveAuthenticationProvider(string authProvider)
        {
            Monitor.Enter(m_AuthenticationProviders);
            try
            {
                m_AuthenticationProviders.Remove(authProvider);
            }
            finally
            {
                Monitor.Exit(m_AuthenticationProviders);
            }
        }

        /// <summary>
        /// Removes the role provider entry without disposing it; an unknown label is a no-op.
        /// </summary>
        public virtual void RemoveRoleProvider(string roleProvider)
        {
            Monitor.Enter(m_RoleProviders);
            try
            {
                m_RoleProviders.Remove(roleProvider);
            }
            finally
            {
                Monitor.Exit(m_RoleProviders);
            }
        }

        /// <summary>
        /// Removes by a freshly built composite key, so it relies on the same key equality as the
        /// lookups; the instance is not disposed.
        /// </summary>
        public virtual void RemoveGroupProvider(string securityLabelName, string providerName)
        {
            Monitor.Enter(m_GroupProviders);
            try
            {
                m_GroupProviders.Remove(new GroupProviderKey(securityLabelName, providerName));
            }
            finally
            {
                Monitor.Exit(m_GroupProviders);
            }
        }

        public virtual IConfigurationManager GetConfigurationManagerContext()
        {
            return this.m_SCConfigManager;
        }

        /// <summary>
        /// Returns the stored execution path field as is.
        /// </summary>
        public virtual string GetAssemblyExecutionPath()
        {
            return this.m_AssemblyExecutionPath;
        }


        public virtual bool IsRunningAsService()
        {
            return this.runningAsService;
        }

        /// <summary>
        /// Reads the sessiontimeout app setting. TryParse leaves the value at 0 when parsing fails,
        /// so missing, non-numeric, zero or negative values all fall back to 20. For example, "45"
        /// returns 45, while "abc" or "-3" return 20.
        /// </summary>
        public virtual Int32 GetSessionTimeout()
        {
            Int32 sessionTimeout = 0;
            string tmpStr = GetConfigItem("sessiontimeout");

            if (!string.IsNullOrEmpty(tmpStr))
            {
                Int32.TryParse(tmpStr, out sessionTimeout);
            }
            if(sessionTimeout > 0)
            {
                return sessionTimeout;
            }
            return 20;
        }

        /// <summary>
        /// Same parse-and-fallback rule as GetSessionTimeout. The default is 8 * 60 = 480, in
        /// minutes per the inline comment, used whenever the setting is absent, invalid or not
        /// positive.
        /// </summary>
        public virtual Int32 GetSessionDisconnectTimeout()
        {
            Int32 sessionDisconnectTimeout = 0;
            string tmpStr = GetConfigItem("sessionDisconnectTimeout");
            if (!string.IsNullOrEmpty(tmpStr))
            {
                Int32.TryParse(tmpStr, out sessionDisconnectTimeout);
            }
            if (sessionDisconnectTimeout > 0)
            {
                return sessionDisconnectTimeout;
            }
            return 8 * 60; //8 Hours
        }

        /// <summary>
        /// Same rule again, with a default of 5 minutes for a missing, invalid or non-positive
        /// minutesServerDownTimeout.
        /// </summary>
        public virtual Int32 GetServerDownTimeout()
        {
            Int32 serverDownTimeout = 0;
            string tmpStr = GetConfigItem("minutesServerDownTimeout");
            if (!string.IsNullOrEmpty(tmpStr))
            {
                Int32.TryParse(tmpStr, out serverDownTimeout);
            }
            if (serverDownTimeout > 0)
            {
                return serverDownTimeout;
            }
            return 5; // 5 Minutes
        }


        /// <summary>
        /// Returns an empty string, not null, when no configuration is loaded or it has no
        /// connection string named HostServer.
        /// </summary>
        public virtual string GetHostServerConnectionString()
        {
            string hostServerConnectionString = string.Empty;

            if (this.m_Cfg != null)
            {
                ConnectionStringsSection connStringsSect = this.m_Cfg.ConnectionStrings;
                if (connStringsSect != null && connStringsSect.ConnectionStrings["HostServer"] != null)
                {
                    hostServerConnectionString = connStringsSect.ConnectionStrings["HostServer"].ConnectionString;
                }
            }
            return hostServerConnectionString;
        }

        /// <summary>
        /// Queries the AssemblyRegistration table for a list of Public Key tokens that are assocaited with the assembly.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly being queried, i.e. SourceCode.SmartObjects.Services</param>
        /// <param name="enabledOnly">True - Select only the enabled Public Key Tokens for the assembly name specified.</param>
        /// <returns>A collection of string Public Key Tokens asscoiated with the assembly name.</returns>
        public virtual List<string> GetAssemblyRegistrationPublicKeyToken(string assemblyName, bool enabledOnly)
        {
            // Collects the token column of every AssemblyRegistration row whose name matches. The
            // shared connection is locked for the whole command, so only one caller uses it at a
            // time.
            string query;

            SqlCommand cmd = null;
            SqlDataReader dr = null;

            List<string> list = new List<String>();

            if (this.m_SQLCon != null)
            {
                lock (this.m_SQLCon)
                {
                    try
                    {
                        // prepare the query
                        query = "SELECT ";
                        query += "[PublicKeyToken] ";
                        query += "FROM ";
                        query += "[AssemblyRegistration] ";
                        query += "WHERE ";
                        query += "[AssemblyName] = @AssemblyName";
                        // With enabledOnly true, the filter gains AND [Enabled] = 1. For example,
                        // an assembly with two enabled rows and one disabled row yields two tokens
                        // instead of three.
                        if (enabledOnly)
                        {
                            query += " AND [Enabled] = 1";
                        }

                        
                        using (cmd = new SqlCommand())
                        {
                            // set the command's properties
                            cmd.Connection = this.m_SQLCon;
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = query;

                            cmd.Parameters.Clear();
                            // add the parameters
                            cmd.Parameters.AddWithValue("@AssemblyName", assemblyName);

                            // execute the query
                            dr = cmd.ExecuteReader();
                            while (dr.Read())
                            {
                                // Each value goes through ToString, so a database NULL becomes an
                                // empty string in the list.
                                list.Add(dr["PublicKeyToken"].ToString());
                            }

                            if (dr != null && !dr.IsClosed)
                            {
                                // Cancel is issued before Close so that closing the reader does
                                // not wait to drain any further results from the server.
                                cmd.Cancel();
                                dr.Close();
                            }
                        }
                    }
                    finally
                    {
                        // If reading throws, the reader is still closed here, before the lock on
                        // the connection is released, so the next caller can use the connection.
                        if (dr != null && !dr.IsClosed)
                        {
                            dr.Close();
                        }
                    }
                }
                // An assembly with no rows gives an empty list.
                return list;


            }
            else
            {
                // Only a null connection is tested here. A connection that exists but is closed
                // fails inside ExecuteReader instead.
                throw new Exception("HostServer DB not connected..");
            }
        }


        /// <summary>
        /// Static, so it is shared by every engine and starts unsignalled. Each Set releases one
        /// waiting worker and then resets itself.
        /// </summary>
        private static AutoResetEvent connectToDBEvent = new AutoResetEvent(false);
        /// <summary>
        /// Wakes the database worker at once instead of leaving it to wait out its one-minute
        /// timeout.
        /// </summary>
        public virtual void ReconnectDB()
        {
            connectToDBEvent.Set();
        }

        /// <summary>
        /// Background loop body. Each pass waits up to 60000 ms (one minute) or until the event is
        /// signalled. It then reopens a closed or broken connection using dbConnectionRetries, and
        /// polls the load-balanced server manager. Polling therefore happens about once a minute,
        /// and sooner whenever the event is set.
        /// </summary>
        private void DBConnectionWorker()
        {
            // This if governs the whole do-while, so a worker started while already Stopping
            // returns without waiting at all.
            if (runningState != RunningState.Stopping)
            do
            {
                connectToDBEvent.WaitOne(60000);
                // Checked right after waking, so a stop does not trigger a reconnect. Setting
                // Stopping and then signalling connectToDBEvent ends the loop without waiting out
                // the minute.
                if (runningState == RunningState.Stopping)
                {
                    break;
                }
                if (m_SQLCon.State == ConnectionState.Closed || m_SQLCon.State == ConnectionState.Broken)
                {
                    this.ReopenConnection(dbConnectionRetries);
                }
                // Runs on every pass, after any reopen attempt, whether or not the connection
                // needed reopening.
                m_SCLoadBalancedServerManager.Poll();
            } while (runningState != RunningState.Stopping);
        }

        /// <summary>
        /// Passed in SQL Connection to au hosteable type context - calling SetDBConnection in HWTC classes
        /// </summary>
        /// <param name="HostableTypeInstance"></param>
        public virtual void SetHostableTypeDBConnection(object HostableTypeInstance)
        {
            // Finds a public method named SetDBConnection whose single parameter is exactly the
            // connection's runtime type, and calls it with the shared connection. Types without
            // that method are skipped silently. A null instance or a null connection throws
            // NullReferenceException here.
            Type htiType = HostableTypeInstance.GetType();
            MethodBase methodInfo = htiType.GetMethod("SetDBConnection", new Type[] { this.m_SQLCon.GetType() });
            if (null != methodInfo)
            {
                object[] Params;
                Params = new object[] { m_SQLCon };
                methodInfo.Invoke(HostableTypeInstance, Params);
            }
        }

        private void SubscribeHostableTypeEvents()
        {
            int i;
            // Works over a snapshot of names, so the singleton table lock is not held while each
            // server's SubscribeEvents runs.
            string[] hostedServerList = this.ListHostedSingletonServers();
            for (i = 0; i < hostedServerList.Length; i++)
            {
                string HostedServerTypeName = hostedServerList[i];
                this.SubscribeHostableTypeEvents(this.GetHostedSingletonServer(HostedServerTypeName));
            }
        }

        /// <summary>
        /// Subscribe to HWTC events
        /// </summary>
        /// <param name="HostableTypeInstance"></param>
        public virtual void SubscribeHostableTypeEvents(object HostableTypeInstance)
        {
            // The lookup is by name only, so an overloaded SubscribeEvents makes GetMethod throw
            // AmbiguousMatchException. The call passes no arguments, which fits a parameterless
            // method.
            Type htiType = HostableTypeInstance.GetType();
            MethodBase methodInfo = htiType.GetMethod("SubscribeEvents");
            if (null != methodInfo)
            {
                methodInfo.Invoke(HostableTypeInstance, null);
            }
    
        }

        /// <summary>
        /// Static lock and caches are shared by all engines; the lock is created once with the
        /// type, so the static GetHostAddress or GetHostName can be called before any engine is
        /// built.
        /// </summary>
        private static object _getHostLock = new object();
        /// <summary>
        /// Null means the value has not been resolved yet, or has been cleared by
        /// OnHostAddressChanged.
        /// </summary>
        internal static string m_hostName;
        internal static string m_hostAddress;

        /// <summary>
        /// Resolves the local machine's addresses on first use and caches the string. The loop does
        /// not break, so the last IPv4 or IPv6 entry wins. For example, a list with one IPv4 and
        /// then one IPv6 entry returns the IPv6 one. If neither family is present, the first entry
        /// of any family is used, and an empty list leaves the cache null.
        /// </summary>
        public static string GetHostAddress()
        {
            Monitor.Enter(_getHostLock);
            try
            {
                if (m_hostAddress == null)
                {
                    var ipHostInfo = Dns.GetHostAddresses("");
                    foreach (IPAddress ipEntry in ipHostInfo)
                    {
                        if ((ipEntry.AddressFamily == AddressFamily.InterNetwork) || (ipEntry.AddressFamily == AddressFamily.InterNetworkV6))
                        {
                            m_hostAddress = ipEntry.ToString();
                        }
                    }

                    if (m_hostAddress == null && ipHostInfo.Length > 0)
                    {
                        m_hostAddress = ipHostInfo[0].ToString();
                    }
                }
            }
            finally
            {
                Monitor.Exit(_getHostLock);
            }
            return m_hostAddress;
        }

        /// <summary>
        /// Resolves the machine name once under the shared lock and serves the cached value until
        /// it is cleared.
        /// </summary>
        public static string GetHostName()
        {
            Monitor.Enter(_getHostLock);
            try
            {
                if (m_hostName == null)
                {
                    m_hostName = Dns.GetHostName();
                }
            }
            finally
            {
                Monitor.Exit(_getHostLock);
            }
            return m_hostName;
        }

        /// <summary>
        /// Returns null when the key is absent from appSettings. The timeout getters treat null and
        /// empty alike. A null m_Cfg throws NullReferenceException.
        /// </summary>
        private string GetConfigItem(string key)
        {
            KeyValueConfigurationElement element = this.m_Cfg.AppSettings.Settings[key];
            if (element == null)
            {
                return null;
            }
            return element.Value;
        }

        /// <summary>
        /// Opens an IPv4 TCP socket to the host. A literal address string is used directly.
        /// Otherwise DNS is queried and the first IPv4 address is taken. If DNS returns no IPv4
        /// address, ipAddr stays null and Connect throws ArgumentNullException. On success, the
        /// connected socket passes to the caller to close.
        /// </summary>
        private Socket CreateExternalConnection(string hostServer, int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork,
                                       SocketType.Stream,
                                       ProtocolType.Tcp);
            IPAddress ipAddr = null;

            if (!IPAddress.TryParse(hostServer, out ipAddr))
            {
                IPAddress[] addrList = Dns.GetHostAddresses(hostServer);
                for (int i = 0; i < addrList.Length; i++)
                {
                    if (addrList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddr = addrList[i];
                        break;
                    }
                }
            }

            socket.Connect(ipAddr, port);

            return socket;
        }

        /// <summary>
        /// Inserts a new SecurityProviders row under a freshly generated GUID and returns that GUID
        /// as a string. Every call adds a row, even for a class name already present.
        /// </summary>
        private string RegisterSecurityProvider(string providerClassName)
        {
            SqlCommand cmd = null;
            string insert;
            string securityProviderID;

            string retValue = "";

            if (this.m_SQLCon != null)
            {
                lock (this.m_SQLCon)
                {
                    // prepare the insert
                    insert = "INSERT INTO ";
                    insert += "[SecurityProviders] ";
                    // With no column list, the two values must match the table's column order:
                    // identifier first, class name second.
                    insert += "VALUES (@SecurityProviderID, @ProviderClassName)";

                    using (cmd = new SqlCommand())
                    {
                        // set the command's properties
                        cmd.Connection = this.m_SQLCon;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = insert;

                        securityProviderID = System.Guid.NewGuid().ToString();

                        cmd.Parameters.Clear();
                        // add the parameters
                        cmd.Parameters.AddWithValue("@SecurityProviderID", securityProviderID);
                        cmd.Parameters.AddWithValue("@ProviderClassName", providerClassName);

                        // execute the insert
                        cmd.ExecuteNonQuery();

                        retValue = securityProviderID;
                    }
                }
                return retValue;
            }
            else
            {
                throw new Exception("HostServer DB not connected..");
            }
        }

        /// <summary>
        /// Subscribes to HWTC events
        /// </summary>
        /// <param name="HostableTypeInstance"></param>
        private void RegisterHostableTypeEvents(object HostableTypeInstance)
        {
            // Calls a public method named RegisterEvents on the instance if one exists, with no
            // arguments. Types without it are skipped.
            Type htiType = HostableTypeInstance.GetType();
            MethodBase methodInfo = htiType.GetMethod("RegisterEvents");
            if(null != methodInfo)
            {
                methodInfo.Invoke(HostableTypeInstance, null);
            }
        }

        /// <summary>
        /// Clears both cached values under the shared lock, then logs the freshly resolved name and
        /// address. GetHostName and GetHostAddress take the same Monitor again on this thread.
        /// Monitor is reentrant, so this does not block, and those calls refill the caches. Nothing
        /// is logged when no logger is set.
        /// </summary>
        private void OnHostAddressChanged(object sender, EventArgs e)
        {
            Monitor.Enter(_getHostLock);
            try
            {
                m_hostAddress = null;
                m_hostName = null;
                if (m_SCLogger != null)
                {
                    m_SCLogger.LogMessage(this.GetType().ToString() + ".OnHostAddressChanged", 1060L, new string[] { GetHostName(), GetHostAddress() });
                }
            }
            finally
            {
                Monitor.Exit(_getHostLock);
            }
        }

        /// <summary>
        /// Static, so it can be attached to a connection's StateChange without an engine instance.
        /// A Closed or Broken state signals the worker to reconnect without waiting out its
        /// timeout.
        /// </summary>
        private static void OnConnectionStateChange(object sender, StateChangeEventArgs args)
        {
            if (args.CurrentState == ConnectionState.Closed || args.CurrentState == ConnectionState.Broken)
            {
                connectToDBEvent.Set();
            }
        }

        #endregion Public Methods

        #region Private Members

        /// <summary>
        /// Lifecycle stages. DBConnectionWorker acts only on Stopping.
        /// </summary>
        private enum RunningState
        {
            Unknown,
            Starting,
            Running,
            Stopping
        }

        private RunningState runningState;

        /// <summary>
        /// One connection shared by all database calls; each caller locks on this object for the
        /// duration of its command.
        /// </summary>
        private SqlConnection m_SQLCon;
        private Logger m_SCLogger = null;
        private HostTypeLoader m_SCTypeLoader = null;
        private HostServerBroker m_SCServerBroker = null;
        private HostServiceBroker m_SCServiceBroker = null;
        private HostSessionManager m_SCSessionManager = null;
        private HostSecurityManager m_SCSecurityManager = null;
        private HostLicenseManager m_SCLicenseManager = null;
        private HostConfigurationManager m_SCConfigManager = null;
        private HostLoadBalancedServerManager m_SCLoadBalancedServerManager = null;

        private string m_AssemblyExecutionPath;

        internal static string m_ConnString;
        private System.Configuration.Configuration m_Cfg = null;

        /// <summary>
        /// Each registry table also serves as its own lock object for Monitor.Enter and
        /// Monitor.Exit.
        /// </summary>
        private Hashtable m_HostedTypeList = null;
        private Hashtable m_HostedSecurityProviders = null;
        private Hashtable m_AuthenticationProviders = null;
        private Hashtable m_RoleProviders = null;
        /// <summary>
        /// Keyed by GroupProviderKey, combining a security label and a provider name.
        /// </summary>
        private Hashtable m_GroupProviders = null;
        private Hashtable m_HostedServersSingletonList = null;
        private Hashtable m_OAuthExtensionList = null;
        private Hashtable m_HostedServiceList = null;
        private Hashtable m_ExternalMarshalList = null;
        private Hashtable m_ExternalServerList = null;
        /// <summary>
        /// Maps a hosted type name to its status; SetHostedTypeStatus locks on this dictionary.
        /// </summary>
        private Dictionary<string, HostedTypeStatus> m_HostedTypeStatusList;

        /// <summary>
        /// Append-only list of per-server dependency records filled by AddHostedServerDependency.
        /// </summary>
        private List<HostedServerDependency> m_hostedServerDependencies;


        /// <summary>
        /// Passed to ReopenConnection on each reconnect attempt made by DBConnectionWorker.
        /// </summary>
        private int dbConnectionRetries;
        private int dbConnectionRetryDelay;
        private Thread dbConnectionThread;
        /// <summary>
        /// Set to false in the constructor and true by StartHostServerAsService; IsRunningAsService
        /// reports it.
        /// </summary>
        private bool runningAsService; 

        private NetworkAddressChangedEventHandler m_networkChangedHandler;

        #endregion
    }
}
