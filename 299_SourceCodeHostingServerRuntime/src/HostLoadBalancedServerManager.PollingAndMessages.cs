using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Licensing;
using SourceCode.Logging;
using SourceCode.Serialization;

namespace SourceCode.Hosting.Server.Runtime
{
	internal partial class HostLoadBalancedServerManager
    {
        /// <summary>
        /// Database side of the server table and the message queue; created on the first poll
        /// after Init has handed over the connection.
        /// </summary>
        private IK2SqlHostLoadBalancedServerManager m_ServerDataService;

        /// <summary>
        /// The [PRODUCTVERSION] of the host server's configuration, read on the first poll.
        /// </summary>
        private string m_ProductVersion;

        /// <summary>
        /// Updates this server's row and reads the server table, the messages waiting for this
        /// server, the NLB host name and the environment. Subscribers hear of servers that started
        /// or shut down; processed messages are deleted. Nothing is polled before Init.
        /// </summary>
        public virtual void Poll()
        {
            if (this.m_SQLCon == null)
                return;
            if (this.m_ServerDataService == null)
                this.m_ServerDataService = new K2SqlHostLoadBalancedServerManager(m_FrameWorkContext);

            List<HostLoadBalancedServer> changed = new List<HostLoadBalancedServer>();
            Dictionary<int, byte[]> messages = new Dictionary<int, byte[]>();
            string hostName = HostServerEngine.GetHostName();
            int port = m_FrameWorkContext.GetPort();

            try
            {
                bool isStartup = this.m_CurrentServerId == 0;
                List<int> serversDown = new List<int>();
                lock (this.m_Servers)
                {
                    foreach (ILoadBalancedServer server in this.m_Servers.Values)
                    {
                        if (!server.IsRunning)
                            serversDown.Add(server.ServerId);
                    }
                }

                // Read before the poll's reader opens on the shared connection.
                if (this.m_ProductVersion == null)
                    this.m_ProductVersion = this.m_SecManager.GetHostServerConfigurationValue("[PRODUCTVERSION]");

                Guid environmentGuid = (this.m_HostEnvironment != null) ? this.m_HostEnvironment.Guid : Guid.Empty;
                using (IDataReader reader = this.m_ServerDataService.Poll(this.m_CurrentServerId, hostName, environmentGuid, isStartup, serversDown))
                {
                    // The server table: ID, HostName, HostPort, LastUpdate, Running.
                    while (reader.Read())
                    {
                        string serverName = reader.GetString(1);
                        bool running = reader.GetBoolean(4);
                        HostLoadBalancedServer server;
                        lock (this.m_Servers)
                        {
                            ILoadBalancedServer known;
                            if (this.m_Servers.TryGetValue(serverName, out known))
                                server = (HostLoadBalancedServer)known;
                            else
                                this.m_Servers[serverName] = server = new HostLoadBalancedServer();
                        }
                        bool isChanged = running != server.m_IsRunning;
                        server.m_ServerId = reader.GetInt32(0);
                        server.m_ServerName = serverName;
                        server.m_Port = (ushort)reader.GetInt32(2);
                        server.m_LastUpdate = reader.GetDateTime(3);
                        server.m_IsRunning = running;
                        if (string.Equals(serverName, hostName, StringComparison.OrdinalIgnoreCase) && server.m_Port == port)
                            this.m_CurrentServerId = server.m_ServerId;
                        else if (isChanged)
                            changed.Add(server);
                    }
                    this.m_LoadBalanced = this.m_Servers.Count > 1;

                    // Messages for this server: ID, Message, Encrypted.
                    if (reader.NextResult())
                    {
                        while (reader.Read())
                            messages.Add(reader.GetInt32(0), (byte[])reader.GetValue(1));
                    }

                    if (reader.NextResult() && reader.Read())
                        this.m_NLBHostName = reader.GetString(0);

                    if (reader.NextResult() && reader.Read())
                        this.m_HostEnvironment = new HostEnvironment(reader.GetInt32(0), reader.GetString(1), reader.GetGuid(2),
                            GetMachineLicensedProduct(), this.m_ProductVersion);
                }

                if (changed.Count > 0)
                {
                    lock (this.m_Subscribers)
                    {
                        foreach (ISupportLoadBalancedEvents item in this.m_Subscribers)
                        {
                            if (item == null)
                                continue;
                            foreach (HostLoadBalancedServer server in changed)
                            {
                                if (server.IsRunning)
                                    item.OnServerStarted(server);
                                else
                                    item.OnServerShutdown(server);
                            }
                        }
                    }
                }

                foreach (KeyValuePair<int, byte[]> message in messages)
                {
                    if (ProcessServerMessage(new ArchiveX(message.Value)))
                        DeleteMessage(message.Key);
                }
            }
            catch (Exception ex)
            {
                if (this.m_Logger != null)
                    this.m_Logger.LogErrorMessage(GetType().ToString() + ".Poll", ex.ToString(), new MessageIdentityObject("system", IPAddress.Loopback.ToString()));
            }
        }

        /// <summary>
        /// The product of the first licence validated for this machine, or -1 when it holds none.
        /// </summary>
        private LicenseProduct GetMachineLicensedProduct()
        {
            Dictionary<string, K2License> licenses = m_Framework.GetLicenseManagerContext().GetLicenses();
            if (licenses != null)
            {
                foreach (K2License license in licenses.Values)
                    return license.LicensedProduct;
            }
            return (LicenseProduct)(-1);
        }

        /// <summary>
        /// Marks this server as stopped in the server table.
        /// </summary>
        internal void Stop()
        {
            if (this.m_ServerDataService != null)
                this.m_ServerDataService.Stop();
        }

        internal void WriteMessage(int serverId, DateTime effectiveDate, byte[] message, int priority, bool persisted, bool encrypted)
        {
            if (this.m_ServerDataService == null)
                this.m_ServerDataService = new K2SqlHostLoadBalancedServerManager(m_FrameWorkContext);
            this.m_ServerDataService.WriteMessage(serverId, effectiveDate, message, priority, persisted, encrypted);
        }

        internal void DeleteMessage(int messageId)
        {
            this.m_ServerDataService.DeleteMessage(messageId);
        }

        /// <summary>
        /// Reads a message written by BroadcastMessage and makes the call it holds on this server,
        /// in the server's own session. False when the message could not be processed.
        /// </summary>
        internal bool ProcessServerMessage(ArchiveX ax)
        {
            string typeName = null;
            string methodName = null;
            try
            {
                typeName = ax.GetString();
                methodName = ax.GetString();
                int paramCnt = ax.GetInt32();
                object[] parameters = null;
                if (paramCnt > 0)
                {
                    Type[] types = (Type[])ax.GetObject();
                    parameters = new object[paramCnt];
                    for (int i = 0; i < types.Length; i++)
                        parameters[i] = ax.GetTypeOf(types[i]);
                }

                this.m_ServerMarshaling.SingletonMarshal(typeName, methodName, parameters, null, this.m_SecManager.GetDefaultServerSession());
                return true;
            }
            catch (Exception ex)
            {
                if (this.m_Logger != null)
                    this.m_Logger.LogMessage(GetType().ToString() + ".ProcessServerMessage", 2025L, new string[] { typeName, methodName, ex.Message }, new MessageIdentityObject("system", IPAddress.Loopback.ToString()));
            }
            return false;
        }
    }
}
