using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using SourceCode.Configuration.Client;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.Configuration.Client.Models;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Licensing;
using SourceCode.Logging;
using SourceCode.Serialization;

namespace SourceCode.Hosting.Server.Runtime
{
    /// <summary>
    /// <see cref="HostLoadBalancedServerManager"/> is responsible for polling the server and all the framework component to keep the local copy of the <see cref="Servers"/> upto date.
    /// </summary>
    public class HostLoadBalancedServerManager : ILoadBalancedServerManager
    {
        #region Private Member(s)

        internal IDictionary<string, ILoadBalancedServer> Servers { get; }

        internal IList<ISupportLoadBalancedEvents> Subscribers { get; }

        internal IFramework Framework { get; }

        internal ILogger Logger { get; }

        internal IServerMarshaling ServerMarshaling { get; }

        internal ILicenseManager LicenseManager { get; }

        internal ISecurityManager SecManager { get; }

        internal IK2SqlHostLoadBalancedServerManager DataService { get; }

        internal IConfigurationClient ConfigurationServiceClient { get; }

        internal string HostName { get; }

        internal string ProductVersion { get; set; }

        #endregion Private Member(s)

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="HostLoadBalancedServerManager"/> class.
        /// </summary>
        /// <param name="framework">The <see cref="IFramework" /> this server belongs to.</param>
        public HostLoadBalancedServerManager(IFramework framework)
            : this(framework, new K2SqlHostLoadBalancedServerManager(framework), ConfigurationClient.Create(GetConfigurationServiceEndpoint(framework), framework.GetEnvironmentId()))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostLoadBalancedServerManager"/> class.
        /// </summary>
        /// <param name="framework">The <see cref="IFramework" /> this server belongs to.</param>
        /// <param name="dataService">Database specific implementation of the <see cref="IK2SqlHostLoadBalancedServerManager"/>.</param>
        /// <param name="configClient">The configuration client.</param>
        internal HostLoadBalancedServerManager(IFramework framework, IK2SqlHostLoadBalancedServerManager dataService, IConfigurationClient configClient)
        {
            if (framework == null)
            {
                throw new ArgumentNullException("framework");
            }

            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }

            if (configClient == null)
            {
                throw new ArgumentNullException("configClient");
            }

            Framework = framework;
            DataService = dataService;
            ConfigurationServiceClient = configClient;
            Logger = (ILogger)Framework.GetHostedService(typeof(ILogger));
            ServerMarshaling = Framework.GetServerMarshallingContext();
            LicenseManager = Framework.GetLicenseManagerContext();
            SecManager = Framework.GetSecurityManagerContext();
            Servers = new Dictionary<string, ILoadBalancedServer>();
            Subscribers = new List<ISupportLoadBalancedEvents>();
            HostName = Dns.GetHostName();
            ProductVersion = SecManager.GetHostServerConfigurationValue("[PRODUCTVERSION]");
        }

        #endregion Constructor(s)

        #region ILoadBalancedServerManager Implementation

        /// <summary>
        /// Gets the <see cref="IHostEnvironment" /> ...
        /// </summary>
        /// <value>
        /// The environment.
        /// </value>
        public IHostEnvironment Environment { get; private set; }

        /// <summary>Name of the NLB host.</summary>
        /// <value>The name of the NLB host.</value>
        public string NLBHostName { get; private set; }

        /// <summary>Gets the current server identifier.</summary>
        /// <value>The current server identifier.</value>
        public int CurrentServerId { get; private set; }

        /// <summary>Gets a value indicating whether this instance is load balanced.</summary>
        /// <value>
        ///   <c>true</c> if this instance is load balanced; otherwise, <c>false</c>.</value>
        public bool IsLoadBalanced => Servers.Count > 1;

        /// <summary>
        /// Runs before the constructor body because the public constructor passes its result into
        /// this(...), so the null check here guards the framework argument first.
        /// </summary>
        private static Uri GetConfigurationServiceEndpoint(IFramework framework)
        {
            if (framework == null)
            {
                throw new ArgumentNullException(nameof(framework));
            }

            return framework.GetConfigurationManagerContext().ConfigurationServiceEndpoint;
        }

        /// <summary>
        /// Gets all the known load balanced servers.
        /// </summary>
        /// <returns>The collection of all the known load balanced servers.</returns>
        public virtual ICollection<ILoadBalancedServer> GetLoadBalancedServers()
        {
            // Servers is assigned once in the constructor, so this branch cannot be reached after
            // construction.
            if (Servers == null)
            {
                return null;
            }

            lock (Servers)
            {
                // A copy is returned so callers can enumerate it while Poll keeps changing the
                // dictionary under the lock.
                return new List<ILoadBalancedServer>(Servers.Values);
            }
        }

        /// <summary>
        /// Gets the load balanced server by name.
        /// </summary>
        /// <param name="name">The Name.</param>
        /// <param name="port">The Port.</param>
        /// <returns>Returns the specified Load Balanced Server.</returns>
        public virtual ILoadBalancedServer GetLoadBalancedServerByName(string name, ushort port)
        {
            if (Servers == null)
            {
                return null;
            }

            // Lookup is by host name only; the port argument is not used, so two servers on one
            // host with different ports share one entry.
            lock (Servers)
            {
                return Servers.ContainsKey(name) ? Servers[name] : null;
            }
        }

        /// <summary>
        /// Gets the load balanced server id.
        /// </summary>
        /// <param name="id">The id of the load balanced server.</param>
        /// <returns>The specific instance of the load balanced server.</returns>
        public virtual ILoadBalancedServer GetLoadBalancedServerById(int id)
        {
            if (Servers == null)
            {
                return null;
            }

            lock (Servers)
            {
                // Linear scan because the dictionary is keyed by host name, not id; returns the
                // first match.
                foreach (var server in Servers.Values)
                {
                    if (server.ServerId == id)
                    {
                        return server;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Registers for load balanced events.
        /// </summary>
        /// <param name="item">The <see cref="ISupportLoadBalancedEvents"/> object.</param>
        /// <returns>The cookie associated with the registration, used when <see cref="IFramework"/> tries to unregister.</returns>
        public virtual uint RegisterForLoadBalancedEvents(ISupportLoadBalancedEvents item)
        {
            // Freed slots are reused so a cookie is the list index; for example, after
            // unregistering cookie 1 of three, the next registration gets 1 again while the list
            // stays at three.
            lock (Subscribers)
            {
                for (int i = 0; i < Subscribers.Count; i++)
                {
                    if (Subscribers[i] == null)
                    {
                        Subscribers[i] = item;
                        return (uint)i;
                    }
                }

                Subscribers.Add(item);
                return (uint)(Subscribers.Count - 1);
            }
        }

        /// <summary>
        /// Unregisters from load balanced events.
        /// </summary>
        /// <param name="cookie">The cookie associated with the <see cref="ISupportLoadBalancedEvents"/> registration.</param>
        public virtual void UnregisterFromLoadBalancedEvents(uint cookie)
        {
            // Unregistering leaves a null in the slot rather than removing it, so the indexes of
            // other cookies stay valid; an out-of-range cookie is ignored. This runs under the
            // Subscribers lock.
            lock (Subscribers)
            {
                if ((uint)Subscribers.Count > cookie)
                {
                    Subscribers[(int)cookie] = null;
                }
            }
        }

        /// <summary>
        /// Broadcasts the message.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="paramTypes">The param types.</param>
        /// <param name="effectiveDate">The effective date.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="persisted">if set to <c>true</c> [persisted].</param>
        public virtual void BroadcastMessage(string typeName, string methodName, object[] parameters, Type[] paramTypes, DateTime effectiveDate, int priority, bool persisted) => BroadcastMessage(typeName, methodName, parameters, paramTypes, effectiveDate, priority, persisted, false);

        /// <summary>
        /// Broadcasts the message.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="paramTypes">The param types.</param>
        /// <param name="effectiveDate">The effective date.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="persisted">if set to <c>true</c> [persisted].</param>
        /// <param name="encrypt">if set to <c>true</c> [encrypt].</param>
        public virtual void BroadcastMessage(string typeName, string methodName, object[] parameters, Type[] paramTypes, DateTime effectiveDate, int priority, bool persisted, bool encrypt)
        {
            // When no types are given they are inferred from the values, with typeof(object) for
            // null values; explicit types must match the parameter count one for one.
            int parameterCount = parameters != null ? parameters.Length : 0;
            if (paramTypes == null)
            {
                paramTypes = new Type[parameterCount];
                for (int i = 0; i < parameterCount; i++)
                {
                    paramTypes[i] = parameters[i] != null ? parameters[i].GetType() : typeof(object);
                }
            }

            if (paramTypes.Length != parameterCount)
            {
                throw new ArgumentException("paramTypes count does not match parameter count");
            }

            // Setup the serialization archive that we will ship across the network
            ArchiveX ax = new ArchiveX();
            // The field order here (type, method, count, type array, then each value) must match
            // the read order in ProcessServerMessage.
            ax.AddString(typeName);
            ax.AddString(methodName);
            ax.AddInt32(parameterCount);

            if (parameterCount > 0)
            {
                ax.AddObject(paramTypes);
                for (int i = 0; i < parameterCount; i++)
                {
                    ax.AddTypeOf(paramTypes[i], parameters[i]);
                }
            }

            ax.Update();

            // The lock keeps the server set stable while messages are written; the current server
            // is always skipped, and stopped servers only get persisted messages, which they read
            // when they next poll.
            lock (Servers)
            {
                byte[] message = ax.GetBytes();
                foreach (var server in Servers.Values)
                {
                    // Only send messages to running servers
                    // Unless we are storing messages.
                    // Servers that were down will get the message when they start again
                    if (server.ServerId != CurrentServerId && (server.IsRunning || persisted))
                    {
                        WriteMessage(server.ServerId, effectiveDate, message, priority, persisted, encrypt);
                    }
                }
            }
        }

        /// <summary>
        /// Polls this instance for load balanced events.
        /// </summary>
        public void Poll()
        {
            // Collects servers whose running state changed during this poll, and messages waiting
            // for this server keyed by message id.
            List<HostLoadBalancedServer> servers = new List<HostLoadBalancedServer>();
            Dictionary<int, byte[]> messages = new Dictionary<int, byte[]>();

            try
            {
                // True only on the first successful poll, when the server id is resolved; it tells
                // the database call to report startup and send the environment guid.
                bool isStartup = false;

                // The constructor reads the version from the security manager; if that gave null,
                // the configuration service value is used.
                if (ProductVersion == null)
                {
                    ProductVersion = ConfigurationServiceClient.GetVariable("[PRODUCTVERSION]").VariableValue;
                }

                IEnumerable<Service> webServices = ConfigurationServiceClient.GetServices("7edad177-ae8b-4bb5-9f41-bb48089149f8");

                // Is this the first time we have polled, get our id by matching
                // our host name and port with the database
                if (CurrentServerId == 0)
                {
                    try
                    {
                        // FirstOrDefault returns null when no service matches this host and port,
                        // so .Id throws and the catch turns it into a message naming the host and
                        // port. CurrentServerId stays 0 and the next poll tries again.
                        CurrentServerId = webServices.FirstOrDefault(service => service.Node.Equals(HostName, StringComparison.InvariantCultureIgnoreCase) && service.Port == Framework.GetPort())
                            .Id;

                        isStartup = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"The server '{HostName}:{Framework.GetPort()}' does not exist. Please reconfigure or contact support.", ex);
                    }
                }

                // mark the server as alive
                ConfigurationServiceClient.UpdateServiceStatus("7edad177-ae8b-4bb5-9f41-bb48089149f8", CurrentServerId, ServiceState.Started);

                // First loop at the servers and get their status
                foreach (Service webService in webServices)
                {
                    // Servers is keyed by node name, so services on the same node overwrite one
                    // entry and the last one read wins.
                    string hostName = webService.Node;

                    lock (Servers)
                    {
                        if (!Servers.ContainsKey(hostName))
                        {
                            Servers[hostName] = new HostLoadBalancedServer();
                        }
                    }

                    // This read is outside the lock; it relies on the entry added just above never
                    // being removed.
                    HostLoadBalancedServer hostServer = (HostLoadBalancedServer)Servers[hostName];

                    bool running = webService.IsRunning;
                    // Compared before the update below; a new entry starts as not running, so a
                    // newly seen running server counts as a change and a newly seen stopped one
                    // does not.
                    bool isChanged = running != hostServer.IsRunning;

                    hostServer.ServerId = webService.Id;
                    hostServer.ServerName = hostName;
                    hostServer.Port = (ushort)webService.Port;
                    // DateTime.Parse uses the current culture and throws on an unreadable date,
                    // which ends the whole poll through the outer catch.
                    hostServer.LastUpdate = DateTime.Parse(webService.LastUpdateDate);
                    hostServer.IsRunning = running;

                    if (isChanged)
                    {
                        servers.Add(hostServer);
                    }
                }

                // Now loop at the servers that were down and
                // gather any pending messages sent to this server

                // but create list of services that are down first.

                var servicesDownIds =
                    webServices.Where(svc => svc.ServiceType.Id == "7edad177-ae8b-4bb5-9f41-bb48089149f8" && !svc.IsRunning)
                               .Select(svc => svc.Id);

                // Result sets are read in order: pending messages (id, bytes, encrypted flag),
                // then the NLB host name, then the environment row; a missing later set leaves the
                // earlier value unchanged.
                using (IDataReader reader = DataService.Poll(CurrentServerId, HostName, Framework.GetEnvironmentId(), isStartup, servicesDownIds))
                {
                    while (reader.Read())
                    {
                        bool encrypted = reader.GetBoolean(2);
                        byte[] b = (byte[])reader.GetValue(1);
                        // Add throws if the same message id comes back twice, which ends the poll
                        // through the outer catch.
                        messages.Add(reader.GetInt32(0), b);
                    }

                    // In case we are running in a NLB setup
                    // we will need to know the name of the
                    // load balanced host we are apart of.
                    if (reader.NextResult() && reader.Read())
                    {
                        NLBHostName = reader.GetString(0);
                    }

                    // Then get information about our Environment
                    if (reader.NextResult() && reader.Read())
                    {
                        // The environment is rebuilt on each poll that returns this row; a null
                        // license falls back to product -1.
                        int environment = reader.GetInt32(0);
                        string serverName = reader.GetString(1);
                        Guid guid = reader.GetGuid(2);

                        Environment = new HostEnvironment(
                            environment,
                            serverName,
                            guid,
                            LicenseManager.MachineLicense?.LicensedProduct ?? (LicenseProduct)(-1),
                            ProductVersion);
                    }
                }

                // Let's see if we have updates on any of the other load balanced servers
                if (servers.Any())
                {
                    // Listeners are called inside the Subscribers lock, so a listener that
                    // registers or unregisters from another thread during the callback waits until
                    // this loop ends.
                    lock (Subscribers)
                    {
                        foreach (ISupportLoadBalancedEvents item in Subscribers)
                        {
                            // Pump the event to each of our servers
                            if (item != null)
                            {
                                foreach (HostLoadBalancedServer server in servers)
                                {
                                    // Is this server running, then invoke
                                    // the OnServerStarted event.
                                    if (server.IsRunning)
                                    {
                                        item.OnServerStarted(server);
                                    }

                                    // otherwise it must just be shutting down
                                    // so Invoke the OnServerShutdown event.
                                    else
                                    {
                                        item.OnServerShutdown(server);
                                    }
                                }
                            }
                        }
                    }

                    // clear our result set
                    servers.Clear();
                }

                // Do we have servers that were down that sent messages?
                if (messages.Any())
                {
                    // Loop through the result set processing each message
                    // when we are done with one message we delete it
                    foreach (KeyValuePair<int, byte[]> message in messages)
                    {
                        // Each message is handled on its own; a failed one stays in the database
                        // and is read again on the next poll.
                        ArchiveX ax = new ArchiveX(message.Value);

                        // Only delete if the message was successfully processed
                        if (ProcessServerMessage(ax))
                        {
                            DeleteMessage(message.Key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in a poll is logged and swallowed so the caller's polling keeps
                // going; changes already applied to Servers stay.
                Logger.LogErrorMessage($"{GetType().ToString()}.Poll", ex.ToString(), new MessageIdentityObject("system", IPAddress.Loopback.ToString()));
            }
        }

        /// <summary>
        /// Running processing.
        /// </summary>
        public void Running()
        {
            // Nothing is raised until a poll has resolved this server's id and added it to
            // Servers.
            ILoadBalancedServer lbs = this.GetLoadBalancedServerById(this.CurrentServerId);
            if (lbs == null)
            {
                return;
            }

            lock (this.Subscribers)
            {
                foreach (ISupportLoadBalancedEvents item in this.Subscribers)
                {
                    if (item != null)
                    {
                        item.OnServerRunning(lbs);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the message.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="effectiveDate">The effective date.</param>
        /// <param name="message">The message.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="persisted">if set to <c>true</c> [persisted].</param>
        /// <param name="encrypted">if set to <c>true</c> [encrypted].</param>
        internal void WriteMessage(int serverId, DateTime effectiveDate, byte[] message, int priority, bool persisted, bool encrypted) => DataService.WriteMessage(serverId, effectiveDate, message, priority, persisted, encrypted);

        /// <summary>
        /// Marks the current <see cref="HostLoadBalancedServerManager"/> as stopping.
        /// </summary>
        public void Stop() => DataService.Stop();

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Init() => Poll();

        /// <summary>
        /// Processes the server message.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX"/>.</param>
        /// <returns>Denotes whether the server message was processed.</returns>
        internal bool ProcessServerMessage(ArchiveX ax)
        {
            string typeName = null;
            string methodName = null;
            int paramCnt = 0;
            object[] parameters = null;
            try
            {
                typeName = ax.GetString();
                methodName = ax.GetString();
                paramCnt = ax.GetInt32();

                // If we have parameters get the types and the parameters
                if (paramCnt > 0)
                {
                    Type[] types = (Type[])ax.GetObject();
                    parameters = new object[paramCnt];
                    // Loops over the stored type array length, which is assumed to equal paramCnt;
                    // a shorter array leaves trailing nulls and a longer one throws inside the
                    // try.
                    for (int i = 0; i < types.Length; i++)
                    {
                        parameters[i] = ax.GetTypeOf(types[i]);
                    }
                }

                // Marshal the call to invoke the desired callback object.
                this.ServerMarshaling.SingletonMarshal(typeName, methodName, parameters, null, this.Framework.GetSecurityManagerContext().GetDefaultServerSession());
                // Returns true only when the marshalled call did not throw; any failure, including
                // a bad archive, is logged with code 2025 and returns false so the message is
                // kept.
                return true;
            }
            catch (Exception ex)
            {
                this.Logger.LogMessage($"{this.GetType().ToString()}.ProcessServerMessage", 2025L, new string[] { typeName, methodName, ex.Message }, new MessageIdentityObject("system", IPAddress.Loopback.ToString()));
            }

            return false;
        }

        /// <summary>
        /// Deletes the message.
        /// </summary>
        /// <param name="messageId">The message id.</param>
        internal void DeleteMessage(int messageId) => this.DataService.DeleteMessage(messageId);

        #endregion ILoadBalancedServerManager Implementation
    }
}
