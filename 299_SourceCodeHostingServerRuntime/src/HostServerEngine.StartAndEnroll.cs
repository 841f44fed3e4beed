/*
 * Starts and stops the host server engine and keeps the tables of hosted types, instances,
 * services and providers that other components read through it. Start builds every table and
 * manager, enrolls the configured types, makes one database attempt and starts a background
 * reconnect thread; the first successful open runs InitDBContexts, which hosts instances in
 * dependency order. Each table is guarded by locking the table object itself. Stop unloads
 * instances in reverse dependency order, then closes the connection under the same lock used to
 * open it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Hosting.Server.Runtime
{
    /// <summary>
    /// The start and stop of the engine and the IFramework members that enroll hostable types.
    /// The host server database is opened first, so the security, session, licence and load
    /// balanced contexts are set before the hosted services, security providers and licensed hosted
    /// servers read them; without it the services start all the same (the port opens), and what
    /// could not start follows once the connection opens.
    /// </summary>
    public partial class HostServerEngine
    {
        /// <summary>
        /// Name of the configuration section that lists the hosted types: the key is the type
        /// name, the value the assembly that holds it.
        /// </summary>
        private const string HostedTypesSection = "hostedTypes";

        /// <summary>
        /// Set true once InitDBContexts has given the connection to the managers. It is set before
        /// any type is hosted, so it stays true even if a later step there throws, and
        /// InitDBContexts is not run again.
        /// </summary>
        private bool m_DBContextsReady;

        public virtual void StartHostServer()
        {
            runningState = RunningState.Starting;

            // The directory of the executing assembly, taken from its CodeBase URI turned into a
            // local path.
            m_AssemblyExecutionPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            m_Cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            m_ConnString = GetHostServerConnectionString();
            // Missing, non-numeric or negative values fall back to three retries and a ten-second
            // delay; the delay is in seconds, because ReopenConnection multiplies it by 1000.
            dbConnectionRetries = GetConfigInt("dbConnectionRetries", 3);
            dbConnectionRetryDelay = GetConfigInt("dbConnectionRetryDelay", 10);

            // Every table is created here, before anything enrolls, so each can serve as its own
            // lock object from now on.
            m_HostedTypeList = new Hashtable();
            m_HostedSecurityProviders = new Hashtable();
            m_AuthenticationProviders = new Hashtable();
            m_RoleProviders = new Hashtable();
            m_GroupProviders = new Hashtable();
            m_HostedServersSingletonList = new Hashtable();
            m_OAuthExtensionList = new Hashtable();
            m_HostedServiceList = new Hashtable();
            m_ExternalMarshalList = new Hashtable();
            m_ExternalServerList = new Hashtable();
            m_HostedTypeStatusList = new Dictionary<string, HostedTypeStatus>();
            m_hostedServerDependencies = new List<HostedServerDependency>();

            m_SCLogger = new Logger();
            m_SCLogger.StartLogger();
            // The logger is stored under both its class name and the ILogger name, so either
            // lookup finds the same instance.
            this.AddHostedService(typeof(Logger), m_SCLogger);
            this.AddHostedService(typeof(ILogger), m_SCLogger);
            // GetPort gives 0 when the port setting is missing or not a number.
            m_SCLogger.LogInfoMessage(this.GetType().ToString() + ".StartHostServer", "Starting host server " + GetHostName() + " on port " + GetPort());

            m_SCConfigManager = new HostConfigurationManager(this);
            m_SCTypeLoader = new HostTypeLoader(this);
            m_SCServerBroker = new HostServerBroker(this);
            m_SCServiceBroker = new HostServiceBroker(this);
            m_SCSecurityManager = new HostSecurityManager(this);
            m_SCSessionManager = new HostSessionManager(this);
            m_SCLicenseManager = new HostLicenseManager(this);
            m_SCLoadBalancedServerManager = new HostLoadBalancedServerManager(this);

            // The delegate is kept in a field so StopHostServer can remove the same handler.
            m_networkChangedHandler = new NetworkAddressChangedEventHandler(OnHostAddressChanged);
            NetworkChange.NetworkAddressChanged += m_networkChangedHandler;

            // Only records the configured types and marks them not hosted; no instance exists yet.
            this.LoadHostedTypes();

            // One try before the services start: once open, InitDBContexts sets the contexts and
            // hosts them. The worker keeps reopening the connection.
            m_SQLCon = new SqlConnection(m_ConnString);
            // Subscribed before the first Open, so the first change to Open also reaches
            // OnConnectionStateChange.
            m_SQLCon.StateChange += new StateChangeEventHandler(OnConnectionStateChange);
            // With zero retries this is exactly one attempt with no wait; a failure just leaves
            // the contexts not ready.
            this.ReopenConnection(0);
            // Only when the database did not open: the services and OAuth extensions start now,
            // without waiting for the worker.
            if (!m_DBContextsReady)
            {
                m_SCTypeLoader.InitAndEnrollHostableTypes(typeof(IHostableService).FullName);
                m_SCTypeLoader.InitAndEnrollHostableTypes(typeof(IOAuthExtension).FullName);
            }
            dbConnectionThread = new Thread(new ThreadStart(DBConnectionWorker));
            // A background thread does not keep the process alive at exit.
            dbConnectionThread.IsBackground = true;
            dbConnectionThread.Name = "HostServer DB connection";
            dbConnectionThread.Start();
            this.ReconnectDB();

            // Running is set only after the first attempt and the worker start, whether or not the
            // database opened.
            runningState = RunningState.Running;
            m_SCLogger.LogInfoMessage(this.GetType().ToString() + ".StartHostServer", "Host server started on port " + GetPort());
        }

        public virtual void StopHostServer()
        {
            // A second call while stopping, or a call when the state is Unknown, returns at once.
            if (runningState == RunningState.Stopping || runningState == RunningState.Unknown)
            {
                return;
            }
            runningState = RunningState.Stopping;
            // Wakes any retry wait in ReopenConnection, so it sees Stopping and returns instead of
            // sleeping out the delay.
            connectToDBEvent.Set();
            m_SCLogger.LogInfoMessage(this.GetType().ToString() + ".StopHostServer", "Stopping host server");

            if (m_networkChangedHandler != null)
            {
                NetworkChange.NetworkAddressChanged -= m_networkChangedHandler;
                m_networkChangedHandler = null;
            }

            // Servers are unloaded before the services they depend on, each list in reverse
            // dependency order.
            UnloadHostableTypes(m_HostedServersSingletonList);
            UnloadHostableTypes(m_HostedSecurityProviders);
            UnloadHostableTypes(m_OAuthExtensionList);
            UnloadHostableTypes(m_HostedServiceList);

            // The load balanced manager is stopped only when InitDBContexts gave it the
            // connection.
            if (m_DBContextsReady)
            {
                m_SCLoadBalancedServerManager.Stop();
            }
            m_SCSessionManager.Dispose();

            if (dbConnectionThread != null)
            {
                // Waits at most five seconds for the worker; if it has not ended by then, the
                // reference is dropped anyway.
                dbConnectionThread.Join(5000);
                dbConnectionThread = null;
            }
            if (m_SQLCon != null)
            {
                // A new delegate instance removes the earlier one, because delegates compare equal
                // by target and method.
                m_SQLCon.StateChange -= new StateChangeEventHandler(OnConnectionStateChange);
                // Same lock as ReopenConnection, so closing never overlaps an open attempt.
                lock (m_SQLCon)
                {
                    m_SQLCon.Close();
                }
            }

            m_SCLogger.LogInfoMessage(this.GetType().ToString() + ".StopHostServer", "Host server stopped");
            m_SCLogger.StopLogger();
        }

        public virtual void EnrollHostableType(Type hostableType)
        {
            Monitor.Enter(m_HostedTypeList);
            try
            {
                // A duplicate full name returns before its dependencies or status are touched, so
                // a type that is already hosted is not reset to not hosted.
                if (m_HostedTypeList.ContainsKey(hostableType.FullName))
                {
                    return;
                }
                m_HostedTypeList[hostableType.FullName] = hostableType;
            }
            finally
            {
                Monitor.Exit(m_HostedTypeList);
            }
            // Recorded after the lock is released, and only for a type not enrolled before.
            this.AddHostedServerDependency(hostableType.FullName, HostedServerDependencyAttribute.GetDependencies(hostableType));
            this.SetHostedTypeStatus(hostableType.FullName, HostedTypeStatus.TypeNotHosted);
        }

        /// <summary>
        /// Names of the hosted types that implement the interface (all of them when it is null),
        /// each after the hosted types it depends on.
        /// </summary>
        public virtual string[] ListHostedTypes(string interfaceName)
        {
            List<string> retValue = new List<string>();
            // The sort runs on the dependency entries, outside the hosted type lock; each entry
            // index maps to one hosted server name.
            int[] order = HostedServerDependencySorter.GetTopologicalSortOrder(m_hostedServerDependencies);
            Monitor.Enter(m_HostedTypeList);
            try
            {
                foreach (int index in order)
                {
                    string typeName = m_hostedServerDependencies[index].HostedServerTypeName;
                    // An entry naming a type that was never enrolled gives null and is skipped.
                    Type hostedType = (Type)m_HostedTypeList[typeName];
                    // The Contains check keeps only the first position of a name that appears in
                    // several entries; the interface is matched by name through GetInterface.
                    if (hostedType != null && !retValue.Contains(typeName) &&
                        (interfaceName == null || hostedType.GetInterface(interfaceName) != null))
                    {
                        retValue.Add(typeName);
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_HostedTypeList);
            }
            return retValue.ToArray();
        }

        public virtual void EnrollHostableTypeInstance(IHostableType hostableTypeInstance)
        {
            string typeName = hostableTypeInstance.GetType().FullName;

            // The branches are tried in order, so a type that is both a service and a security
            // provider is treated only as a service.
            if (hostableTypeInstance is IHostableService)
            {
                // Stored under its concrete type name and, through AddHostedService, under any
                // declared service interface name.
                this.AddHostedService(hostableTypeInstance.GetType(), hostableTypeInstance);
                ((IHostableService)hostableTypeInstance).SetSessionManager(m_SCSessionManager);
            }
            else if (hostableTypeInstance is IHostableSecurityProvider)
            {
                Monitor.Enter(m_HostedSecurityProviders);
                try
                {
                    m_HostedSecurityProviders[typeName] = hostableTypeInstance;
                }
                finally
                {
                    Monitor.Exit(m_HostedSecurityProviders);
                }
                // The provider is registered with the security manager only when the manager has
                // no provider ID for this type name yet.
                if (string.IsNullOrEmpty(m_SCSecurityManager.GetSecProviderID(typeName)))
                {
                    this.RegisterSecurityProvider(typeName);
                }
            }
            else if (hostableTypeInstance is IOAuthExtension)
            {
                // Found by the OAuth service under the type name that an OAuth resource names as
                // its extension.
                Monitor.Enter(m_OAuthExtensionList);
                try
                {
                    m_OAuthExtensionList[typeName] = hostableTypeInstance;
                }
                finally
                {
                    Monitor.Exit(m_OAuthExtensionList);
                }
            }
            else
            {
                // Anything that is not a service, security provider or OAuth extension is a
                // singleton hosted server, which is given the database connection and its events.
                Monitor.Enter(m_HostedServersSingletonList);
                try
                {
                    m_HostedServersSingletonList[typeName] = hostableTypeInstance;
                }
                finally
                {
                    Monitor.Exit(m_HostedServersSingletonList);
                }
                this.SetHostableTypeDBConnection(hostableTypeInstance);
                this.RegisterHostableTypeEvents(hostableTypeInstance);
            }

            // Every branch ends with the type marked hosted, replacing any earlier status such as
            // not hosted.
            this.SetHostedTypeStatus(typeName, HostedTypeStatus.TypeHosted);
            m_SCLogger.LogInfoMessage(this.GetType().ToString() + ".EnrollHostableTypeInstance", typeName + " hosted");
        }

        public virtual void EnrollAuthenticationProvider(string authenticationProvider, string hostedTypeInstanceName)
        {
            // Each enrollment creates its own provider instance, so two labels using the same
            // provider type do not share one.
            this.AddAuthenticationProvider(authenticationProvider, this.CreateProviderInstance(hostedTypeInstanceName));
        }

        public virtual void EnrollRoleProvider(string roleProvider, string hostedTypeInstanceName)
        {
            this.AddRoleProvider(roleProvider, this.CreateProviderInstance(hostedTypeInstanceName));
        }

        public virtual void EnrollGroupProvider(string securityLabelName, string providerName, string hostedTypeInstanceName)
        {
            this.AddGroupProvider(securityLabelName, providerName, this.CreateProviderInstance(hostedTypeInstanceName));
        }

        public virtual void RemoveGroupProviders(string securityLabelName)
        {
            Monitor.Enter(m_GroupProviders);
            try
            {
                // Matching keys are gathered first because removing from a Hashtable while
                // enumerating its keys throws; labels match ignoring case.
                List<GroupProviderKey> keys = new List<GroupProviderKey>();
                foreach (GroupProviderKey key in m_GroupProviders.Keys)
                {
                    if (string.Equals(key.SecurityLabelName, securityLabelName, StringComparison.OrdinalIgnoreCase))
                    {
                        keys.Add(key);
                    }
                }
                foreach (GroupProviderKey key in keys)
                {
                    m_GroupProviders.Remove(key);
                }
            }
            finally
            {
                Monitor.Exit(m_GroupProviders);
            }
        }

        /// <summary>
        /// Services are found by their type name and, when the type carries a
        /// ServiceInterfaceTypeAttribute, by the name of that interface too.
        /// </summary>
        public virtual void AddHostedService(Type type, object instance)
        {
            Monitor.Enter(m_HostedServiceList);
            try
            {
                // A later add under the same name replaces the earlier instance.
                m_HostedServiceList[type.FullName] = instance;
                // Inherited attributes are not looked at, and only the first one is used.
                ServiceInterfaceTypeAttribute[] attributes = (ServiceInterfaceTypeAttribute[])type.GetCustomAttributes(typeof(ServiceInterfaceTypeAttribute), false);
                if (attributes.Length > 0)
                {
                    m_HostedServiceList[attributes[0].InterfaceType.FullName] = instance;
                }
            }
            finally
            {
                Monitor.Exit(m_HostedServiceList);
            }
        }

        public virtual HostedTypeStatus GetHostedTypeStatus(string hostedTypeName)
        {
            HostedTypeStatus status;
            Monitor.Enter(m_HostedTypeStatusList);
            try
            {
                // A name that was never enrolled gives TypeNotFound, the same status
                // LoadHostedTypes records for a type it could not load.
                if (!m_HostedTypeStatusList.TryGetValue(hostedTypeName, out status))
                {
                    status = HostedTypeStatus.TypeNotFound;
                }
            }
            finally
            {
                Monitor.Exit(m_HostedTypeStatusList);
            }
            return status;
        }

        public virtual string GetExternalMarshalHostServer(string hostedServerTypeName)
        {
            Monitor.Enter(m_ExternalMarshalList);
            try
            {
                // Null when the type has no external host entry, since a Hashtable gives null for
                // a missing key.
                return (string)m_ExternalMarshalList[hostedServerTypeName];
            }
            finally
            {
                Monitor.Exit(m_ExternalMarshalList);
            }
        }

        public virtual int GetExternalMarshalPort(string hostedServerTypeName)
        {
            Monitor.Enter(m_ExternalServerList);
            try
            {
                // The port comes from a separate table; a missing entry gives 0, and a stored
                // value must be a boxed int to unbox.
                object port = m_ExternalServerList[hostedServerTypeName];
                return port == null ? 0 : (int)port;
            }
            finally
            {
                Monitor.Exit(m_ExternalServerList);
            }
        }

        /// <summary>
        /// The provider is chosen by security label first, then by security provider type name.
        /// </summary>
        public virtual bool AuthenticateUser(string providerType, string userName, string password, string extraData)
        {
            // A name matching a security label's authentication provider wins; the hosted security
            // provider of that type name is the fallback.
            IAuthenticationProvider provider = this.GetAuthenticationProviderContext(providerType);
            if (provider == null)
            {
                provider = this.GetSecurityProviderContext(providerType);
            }
            if (provider == null)
            {
                throw new ArgumentException("No authentication provider is hosted for " + providerType, "providerType");
            }
            return provider.AuthenticateUser(userName, password, extraData);
        }

        public virtual int GetPort()
        {
            int port = 0;
            string tmpStr = GetConfigItem("port");
            if (!string.IsNullOrEmpty(tmpStr))
            {
                // A failed parse sets port to 0; unlike GetConfigInt, a negative number is
                // returned as it is.
                Int32.TryParse(tmpStr, out port);
            }
            return port;
        }

        /// <summary>
        /// True when the machine's FIPS algorithm policy is enabled.
        /// </summary>
        public virtual bool GetFips()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Lsa\FIPSAlgorithmPolicy"))
            {
                // A missing key or value counts as disabled.
                object enabled = (key == null) ? null : key.GetValue("Enabled");
                // Convert.ToInt32 accepts the registry DWORD, and any nonzero value means enabled.
                return enabled != null && Convert.ToInt32(enabled) != 0;
            }
        }

        public virtual string GetApplicationDomain()
        {
            return AppDomain.CurrentDomain.FriendlyName;
        }

        public virtual bool UseAssemblyRegistration()
        {
            bool useAssemblyRegistration = false;
            string tmpStr = GetConfigItem("useAssemblyRegistration");
            if (!string.IsNullOrEmpty(tmpStr))
            {
                // Boolean.TryParse takes only true or false, ignoring case; any other text leaves
                // false.
                Boolean.TryParse(tmpStr, out useAssemblyRegistration);
            }
            return useAssemblyRegistration;
        }

        /// <summary>
        /// Opens the shared connection, trying again after the configured delay up to the given
        /// number of times; once it is open the first time, the contexts that need the database
        /// are initialized.
        /// </summary>
        private void ReopenConnection(int retries)
        {
            // Example: retries 3 and delay 10 make up to four attempts with ten-second waits
            // between them, at most thirty seconds of waiting.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    lock (m_SQLCon)
                    {
                        // A Broken connection must be closed before Open can be called again.
                        if (m_SQLCon.State == ConnectionState.Broken)
                        {
                            m_SQLCon.Close();
                        }
                        // An Open or Connecting connection is left alone, since Open on it would
                        // throw; that still counts as success.
                        if (m_SQLCon.State == ConnectionState.Closed)
                        {
                            m_SQLCon.Open();
                        }
                    }
                    m_SCLogger.LogInfoMessage(this.GetType().ToString() + ".ReopenConnection", "Connected to the host server database");
                    break;
                }
                catch (Exception ex)
                {
                    m_SCLogger.LogErrorMessage(this.GetType().ToString() + ".ReopenConnection", "Could not connect to the host server database: " + ex.Message);
                    // Gives up once the attempts are used or the engine is stopping; returning
                    // here skips InitDBContexts.
                    if (attempt >= retries || runningState == RunningState.Stopping)
                    {
                        return;
                    }
                    // Returns early when StopHostServer sets the event.
                    connectToDBEvent.WaitOne(dbConnectionRetryDelay * 1000);
                }
            }

            // Runs only after the first successful open, and never while stopping.
            if (!m_DBContextsReady && runningState != RunningState.Stopping)
            {
                this.InitDBContexts();
            }
        }

        /// <summary>
        /// Runs once the database is open: the managers take the connection, the licences are
        /// loaded and checked, then the services and OAuth extensions not hosted yet, the security
        /// providers and the licensed hosted servers are hosted and this server is announced as
        /// running.
        /// </summary>
        private void InitDBContexts()
        {
            try
            {
                // All four managers share the one connection opened by ReopenConnection.
                m_SCSecurityManager.Init(m_SQLCon);
                m_SCSessionManager.Init(m_SQLCon);
                m_SCLicenseManager.Init(m_SQLCon);
                m_SCLoadBalancedServerManager.Init(m_SQLCon);
                m_DBContextsReady = true;

                m_SCTypeLoader.InitAndEnrollHostableTypes(typeof(IHostableService).FullName);
                // The OAuth extensions follow the services: they look up the OAuth service as they start.
                m_SCTypeLoader.InitAndEnrollHostableTypes(typeof(IOAuthExtension).FullName);
                m_SCTypeLoader.InitAndEnrollHostableTypes(typeof(IHostableSecurityProvider).FullName);
                // Security labels are loaded only after the security providers are hosted.
                m_SCSecurityManager.LoadSecurityLabels();

                string serverInterface = typeof(IHostableServerBase).FullName;
                // Servers come in dependency order, so each is hosted after the servers it depends
                // on.
                foreach (string typeName in this.ListHostedTypes(serverInterface))
                {
                    if (!m_SCLicenseManager.IsComponentLicensed(typeName))
                    {
                        // An unlicensed server is marked not licensed rather than left not hosted,
                        // and is skipped.
                        this.SetHostedTypeStatus(typeName, HostedTypeStatus.TypeNotLicensed);
                        m_SCLogger.LogWarningMessage(this.GetType().ToString() + ".InitDBContexts", typeName + " is not licensed and is not hosted");
                        continue;
                    }
                    // A server that fails to host is logged and does not stop the rest;
                    // GetBaseException gives the innermost cause, such as the exception inside a
                    // reflection wrapper.
                    try
                    {
                        m_SCTypeLoader.InitAndEnrollHostableType(typeName, serverInterface);
                    }
                    catch (Exception ex)
                    {
                        m_SCLogger.LogErrorMessage(this.GetType().ToString() + ".InitDBContexts", typeName + " could not be hosted: " + ex.GetBaseException().Message);
                    }
                }

                // Events are subscribed, and this server is announced as running, only after every
                // server has been tried.
                this.SubscribeHostableTypeEvents();
                m_SCLoadBalancedServerManager.Running();
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is only logged, and the steps after it are left
                // undone.
                m_SCLogger.LogErrorMessage(this.GetType().ToString() + ".InitDBContexts", ex.ToString());
            }
        }

        /// <summary>
        /// Enrolls the types that the hostedTypes section of the configuration file names.
        /// </summary>
        private void LoadHostedTypes()
        {
            // A missing section, or one not read as a NameValueCollection, gives null, and nothing
            // is enrolled.
            NameValueCollection hostedTypes = ConfigurationManager.GetSection(HostedTypesSection) as NameValueCollection;
            if (hostedTypes == null)
            {
                return;
            }
            foreach (string typeName in hostedTypes.AllKeys)
            {
                // Builds an assembly-qualified name: for example, key X.Y.Server with value X.Y
                // gives "X.Y.Server, X.Y". The false argument makes an unloadable type return null
                // instead of throwing.
                Type hostableType = Type.GetType(typeName + ", " + hostedTypes[typeName], false);
                if (hostableType == null)
                {
                    this.SetHostedTypeStatus(typeName, HostedTypeStatus.TypeNotFound);
                    m_SCLogger.LogErrorMessage(this.GetType().ToString() + ".LoadHostedTypes", typeName + " could not be loaded from " + hostedTypes[typeName]);
                    continue;
                }
                this.EnrollHostableType(hostableType);
            }
        }

        /// <summary>
        /// A new instance of a hosted security provider type, for one security label.
        /// </summary>
        private object CreateProviderInstance(string hostedTypeInstanceName)
        {
            Type providerType = this.GetHostedType(hostedTypeInstanceName);
            if (providerType == null)
            {
                throw new ArgumentException(hostedTypeInstanceName + " is not a hosted type.", "hostedTypeInstanceName");
            }
            // A fresh instance on every call, initialized with the service and server marshalling
            // contexts.
            IHostableType instance = (IHostableType)Activator.CreateInstance(providerType);
            instance.Init(this.GetServiceMarshallingContext(), this.GetServerMarshallingContext());
            return instance;
        }

        private void UnloadHostableTypes(Hashtable list)
        {
            List<IHostableType> instances = new List<IHostableType>();
            Monitor.Enter(list);
            try
            {
                // ListHostedTypes takes the hosted type lock while this list's lock is held.
                string[] order = this.ListHostedTypes(null);
                // Walking backwards unloads each instance before the ones it depends on; names
                // that ListHostedTypes does not return are cleared without Unload.
                for (int i = order.Length - 1; i >= 0; i--)
                {
                    IHostableType instance = list[order[i]] as IHostableType;
                    // An instance stored under several names, such as a service's type and
                    // interface names, is unloaded once.
                    if (instance != null && !instances.Contains(instance))
                    {
                        instances.Add(instance);
                    }
                }
                list.Clear();
            }
            finally
            {
                Monitor.Exit(list);
            }
            // Unload runs after the list lock is released; one failure is logged and the rest
            // still unload.
            foreach (IHostableType instance in instances)
            {
                try
                {
                    instance.Unload();
                }
                catch (Exception ex)
                {
                    m_SCLogger.LogErrorMessage(this.GetType().ToString() + ".StopHostServer", instance.GetType().FullName + ": " + ex.Message);
                }
            }
        }

        private int GetConfigInt(string key, int defaultValue)
        {
            int value;
            string tmpStr = GetConfigItem(key);
            // Example: "0" returns 0, while "-5" or "ten" returns the default.
            if (!string.IsNullOrEmpty(tmpStr) && Int32.TryParse(tmpStr, out value) && value >= 0)
            {
                return value;
            }
            return defaultValue;
        }
    }
}
