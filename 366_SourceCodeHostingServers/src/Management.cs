using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Configuration;
using SourceCode.Data;
using SourceCode.Data.Sql;

namespace SourceCode.Hosting.Servers
{
    public class Management : SourceCode.Hosting.Server.Interfaces.IHostableServer
    {
        private SourceCode.Logging.ILogger _logger;
        private SourceCode.Hosting.Server.Interfaces.ILoadBalancedServerManager _loadBalancedServerManager;
        private SourceCode.Hosting.Server.Interfaces.IConfigurationManager _cfgMgr;
        private SourceCode.Hosting.Server.Interfaces.IServerMarshaling _serverBroker;
        private IK2DataService _dataService;

        /// <summary>
        /// Provided by interface <see cref="SourceCode.Hosting.Server.Interfaces.IHostableServer"/>
        /// </summary>
        public void Init(SourceCode.Hosting.Server.Interfaces.IServiceMarshalling serviceMarshalling, SourceCode.Hosting.Server.Interfaces.IServerMarshaling serverMarshaling)
        {
            _serverBroker = serverMarshaling;

            // The logger is optional: when no logger service is hosted, _logger stays null and the
            // log-setting methods return false.
            if (serviceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.ILogger).ToString()))
            {
                _logger = (SourceCode.Logging.ILogger)serviceMarshalling.GetHostedService(typeof(SourceCode.Logging.ILogger));
            }
            if (_logger != null)
            {
                // The identity uses the first address the local host name resolves to; Init fails
                // if that lookup yields no addresses.
                _logger.LogMessage(this.GetType().ToString() + ".Init", 1006, new string[] { this.GetType().ToString() }, new SourceCode.Logging.MessageIdentityObject("system", System.Net.Dns.GetHostEntry("").AddressList[0].ToString()));
            }

            // Init must run before the logging, listing and service-state methods, which use these
            // fields without null checks.
            _loadBalancedServerManager = serviceMarshalling.GetLoadBalancedServerManagerContext();
            _cfgMgr = serverMarshaling.GetConfigurationManagerContext();
        }

        /// <summary>
        /// The parameterless constructor uses the default SQL provider; the other overload lets a
        /// different IK2DataService stand in for the database.
        /// </summary>
        public Management()
            : this(new ManagementDataService()) { }

        public Management(IK2DataService dataService)
        {
            // The data service is required up front so the registration methods never meet a null
            // field.
            if (dataService == null) { throw new ArgumentNullException("dataService"); }

            _dataService = dataService;
        }

        public void Unload()
        {
        }

        public void RegisterSession(string SessionCookie)
        {
        }

        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
        }

        public bool RequiresAuthenticaton()
        {
            // Callers must authenticate before any of these management methods are reached.
            return true;
        }

        public string[] ListHostedServers()
        {
            return _serverBroker.ListHostedServers();
        }

        public string AddAssemblyRegistration(string assemblyName, string publicKeyToken, bool enabled)
        {
            // The new registration ID is returned as a string because the edit and remove calls
            // take the ID in string form.
            return _dataService.AddAssemblyRegistration(assemblyName, publicKeyToken, enabled).ToString();
        }

        public void SetAssemblyRegistrationItem(string assemblyID, string itemName, object itemValue)
        {
            _dataService.SetAssemblyRegistrationItem(assemblyID, itemName, itemValue);
        }

        public void RemoveAssemblyRegistration(string assemblyID)
        {
            _dataService.RemoveAssemblyRegistration(assemblyID);
        }
        public bool IsRunningAsService()
        {
            return _cfgMgr.IsRunningAsService();
        }

        /// <summary>
        /// <para><i>Permissions:</i> No CALRELIO permissions required.</para>
        /// </summary>
        /// <returns>A boolean indicator. True when successful; otherwise false.</returns>
        /// <param name="scope">The name of the scope of the logging implementation. This is defined in configuration.</param>
        /// <param name="name">The name of the logger within the scope of the logging implementation.</param>
        /// <param name="active">An indicator to specify whether the logger is active.</param>
        /// <param name="broadcast">An indicator to specify whether the logger should broadcast its activity state to all nodes.</param>
        public bool SetLogLocationActive(string scope,
                                          string name,
                                          bool active,
                                          bool broadcast)
        {
            // Without a hosted logger nothing is changed locally or on other nodes, and the caller
            // gets false.
            if (_logger == null) { return false; }

            // The local change is made first, so this node is already updated even if the
            // broadcast that follows fails.
            _logger.SetLogLocationActive(scope, name, active);
            if (broadcast)
            {
                // The argument types must match this method's parameter order exactly, or the
                // receiving node cannot resolve the call by name.
                _loadBalancedServerManager.BroadcastMessage(typeof(Management).FullName,
                                                "SetLogLocationActive",
                                                new object[] { scope, name, active, false }, // set broadcast to false to prevent infinite recursive calls
                                                new Type[] { typeof(string), typeof(string), typeof(bool), typeof(bool) },
                                                DateTime.Now,
                                                0,
                                                false);
            }
            return true;
        }

        /// <summary>
        /// <para><i>Permissions:</i> No CALRELIO permissions required.</para>
        /// </summary>
        /// <returns>A boolean indicator. True when successful; otherwise false.</returns>
        /// <param name="scope">The name of the scope of the logging implementation. This is defined in configuration.</param>
        /// <param name="name">The name of the logger within the scope of the logging implementation.</param>
        /// <param name="logLevel">The severity level to be logged at this logger.</param>
        /// <param name="broadcast">An indicator to specify whether the logger should broadcast its log level state to all nodes.</param>
        public bool SetLogLocationLogLevel(string scope,
                                           string name,
                                           int logLevel,
                                           bool broadcast)
        {
            // A level that is not a defined Severity value returns false before any change, so
            // neither this node nor the others are touched; the int is checked before the cast
            // because a cast alone would accept any number.
            if (_logger == null || !Enum.IsDefined(typeof(SourceCode.Logging.Severity), logLevel)) { return false; }
            _logger.SetLogLocationLogLevel(scope, name, (SourceCode.Logging.Severity)logLevel);
            if (broadcast)
            {
                // The level travels as the raw int, matching typeof(int) in the signature array,
                // and the receiving node repeats the same Severity check.
                _loadBalancedServerManager.BroadcastMessage(typeof(Management).FullName,
                                                "SetLogLocationLogLevel",
                                                new object[] { scope, name, logLevel, false }, // set broadcast to false to prevent infinite recursive calls
                                                new Type[] { typeof(string), typeof(string), typeof(int), typeof(bool) },
                                                DateTime.Now,
                                                0,
                                                false);
            }
            return true;
        }

        /// <summary>
        /// <para><i>Permissions:</i> No CALRELIO permissions required.</para>
        /// </summary>
        /// <returns>The version of the runtime the server runs on.</returns>
        public Version GetServerFrameworkVersion()
        {
            // Environment.Version gives the CLR version, not the product version of the .NET
            // Framework installed.
            return Environment.Version;
        }

        /// <summary>
        /// Method that tells all the listeners and handlers for ConfigEventing to reload config.
        /// </summary>
        public void RefreshConfig(List<string> configList)
        {
            // Every subscriber to ConfigEventing is notified in this process; the list passed in
            // is handed on unchanged.
            ConfigEventing.OnConfigChanged(configList);
        }
    }

    internal class ManagementDataService : IK2DataService
    {
        private const string HostServerDB = "HostServerDB";
        private IDataAccessProvider _provider;

        /// <summary>
        /// Each operation opens its own Dac against the HostServerDB connection entry and disposes
        /// it at the end of the using block.
        /// </summary>
        private Dac CreateDac()
        {
            return new Dac(_provider, HostServerDB);
        }

        internal ManagementDataService(IDataAccessProvider provider)
        {
            if (provider == null) { throw new ArgumentNullException("provider"); }
            _provider = provider;
        }

        /// <summary>
        /// SqlDataAccessProvider.Default is used when no provider is given; an explicit null
        /// provider throws.
        /// </summary>
        internal ManagementDataService() : this(SqlDataAccessProvider.Default) {  }

        public Guid AddAssemblyRegistration(string assemblyName, string publicKeyToken, bool enabled)
        {
            // The ID is created here rather than by the database, so the caller receives the same
            // Guid that was stored.
            Guid assemblyID = Guid.NewGuid();
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[HostServer].[AddAssemblyRegistration]",
                    "AssemblyID", assemblyID,
                    "AssemblyName", assemblyName,
                    "PublicKeyToken", publicKeyToken,
                    "Enabled", enabled);
            }
            return assemblyID;
        }

        public void SetAssemblyRegistrationItem(string assemblyID, string itemName, object itemValue)
        {
            // Any item name outside AssemblyName, PublicKeyToken and Enabled is rejected before a
            // query is built, so an empty or unknown name throws NotSupportedException and no
            // update runs.
            if (!new List<string>() { "AssemblyName", "PublicKeyToken", "Enabled" }.Contains(itemName, StringComparer.InvariantCultureIgnoreCase))
            {
                throw new NotSupportedException(string.Format("The supplied itemName '{0}' is not supported.", itemName));
            }
            // The column name is formatted into the SQL text because a column cannot be a
            // parameter; only the three names accepted above reach this line, matched ignoring
            // case, so the value and key still travel as parameters.
            string query = string.Format("UPDATE [HostServer].[AssemblyRegistration] SET [{0}] = @ItemValue WHERE [AssemblyID] = @AssemblyID", itemName);
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(CommandType.Text,
                    query,
                    "ItemName", itemName,
                    "ItemValue", itemValue,
                    "AssemblyID", assemblyID);
            }
        }

        public void RemoveAssemblyRegistration(string assemblyID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[HostServer].[DeleteAssemblyRegistration]",
                    "AssemblyID", assemblyID);
            }
        }
    }

    /// <summary>
    /// Wrapper interface so we can mock the DB here
    /// </summary>
    public interface IK2DataService
    {
        Guid AddAssemblyRegistration(String assemblyName, String publicKeyToken, bool enabled);
        void SetAssemblyRegistrationItem(String assemblyID, String itemName, object itemValue);
        void RemoveAssemblyRegistration(String assemblyID);
    }
}
