/*
 * Keeps a table of the servers in a load-balanced cluster, lets hosted services subscribe to
 * cluster events, and sends method-call messages to the other servers. The constructor gets the
 * logger, marshalling and security contexts from the framework. Init must be called next with a
 * SQL connection; it stores the connection and a data service and then calls Poll.
 * BroadcastMessage turns a type name, a method name and the arguments into one byte array and
 * passes it to WriteMessage once for each other server. Running tells subscribers that this server
 * is up, and Dispose drops the table so the lookup methods return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;
using System.Collections;

namespace SourceCode.Hosting.Server.Runtime
{
	internal partial class HostLoadBalancedServerManager : HostBase, ILoadBalancedServerManager
    {
        /// <summary>
        /// Id of this server; it starts at 0, and BroadcastMessage never sends to it.
        /// </summary>
        private int m_CurrentServerId;
        private bool m_LoadBalanced;
        private string m_NLBHostName;
        /// <summary>
        /// Servers keyed by name; the dictionary is also the lock for every lookup and for
        /// broadcasting, and Clear sets it to null.
        /// </summary>
        private Dictionary<string, ILoadBalancedServer> m_Servers;
        private IFramework m_Framework;
        /// <summary>
        /// Set by Init; BroadcastMessage locks on it before m_Servers and sends nothing while it is
        /// null.
        /// </summary>
        private SqlConnection m_SQLCon;
        /// <summary>
        /// Each index is the cookie handed out at registration; unregistering nulls the slot
        /// instead of removing it, so every other cookie keeps its index.
        /// </summary>
        private List<ISupportLoadBalancedEvents> m_Subscribers;
        private ILogger m_Logger;
        private IServerMarshaling m_ServerMarshaling;
        private ISecurityManager m_SecManager;
        private IK2DataService m_SqlDataService;
        private IHostEnvironment m_HostEnvironment;
        private Guid m_EnvironmentID;

		public HostLoadBalancedServerManager(IFramework Framework)
			: base(Framework)
		{
			// Same pattern as the other hosts: if any lookup below throws, the finally block
			// disposes the base.
			bool success = false;
			try
			{
				m_Framework = Framework;
				this.m_Logger = (ILogger)m_Framework.GetHostedService(typeof(ILogger));
				this.m_ServerMarshaling = m_Framework.GetServerMarshallingContext();
				m_Servers = new Dictionary<string, ILoadBalancedServer>();
				m_LoadBalanced = false;
				m_CurrentServerId = 0;
				this.m_Subscribers = new List<ISupportLoadBalancedEvents>();
				this.m_SecManager = m_Framework.GetSecurityManagerContext();
				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

        public virtual IHostEnvironment Environment
        {
            get { return this.m_HostEnvironment; }
        }

        public virtual string NLBHostName
        {
            get { return this.m_NLBHostName; }
        }

        public virtual int CurrentServerId
        {
            get { return this.m_CurrentServerId; }
        }

        public virtual bool IsLoadBalanced
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_LoadBalanced; }
        }

        public virtual ICollection<ILoadBalancedServer> GetLoadBalancedServers()
        {
            // After Dispose the table is null, so callers get null, not an empty collection.
            if (this.m_Servers == null)
                return null;

            lock (this.m_Servers)
            {
                // Returns a copy, so callers can enumerate it without holding the lock while the
                // table changes.
                return new List<ILoadBalancedServer>(m_Servers.Values);
            }
        }

        public virtual ILoadBalancedServer GetLoadBalancedServerByName(string name, ushort port)
        {
            if (this.m_Servers == null)
                return null;

            lock (this.m_Servers)
            {
                // Matching is by name alone, using the dictionary's default case-sensitive
                // comparer; the port argument is not used.
                if (this.m_Servers.ContainsKey(name))
                    return (ILoadBalancedServer)this.m_Servers[name];
                else
                    return null;
            }
        }

        public virtual ILoadBalancedServer GetLoadBalancedServerById(int id)
        {
            if (this.m_Servers == null)
                return null;

            lock (this.m_Servers)
            {
                // Linear scan; the first server with a matching ServerId is returned.
                foreach (ILoadBalancedServer lbserver in this.m_Servers.Values)
                {
                    if (lbserver.ServerId == id)
                        return lbserver;
                }
                return null;
            }
        }

        public virtual uint RegisterForLoadBalancedEvents(ISupportLoadBalancedEvents item)
        {
            lock (this.m_Subscribers)
            {
                // Reuses the lowest freed slot first; for example, with cookies 0, 1 and 2 handed
                // out and 1 unregistered, the next registration gets 1 back instead of 3.
                for (int i = 0; i < this.m_Subscribers.Count; ++i)
                {
                    if (m_Subscribers[i] == null)
                    {
                        m_Subscribers[i] = item;
                        return (uint)i;
                    }
                }

                this.m_Subscribers.Add(item);
                return (uint)(this.m_Subscribers.Count - 1);
            }
        }

        public virtual void UnregisterFromLoadBalancedEvents(uint cookie)
        {
            lock (this.m_Subscribers)
            {
                // A cookie beyond the end of the list is ignored.
                if (this.m_Subscribers.Count > cookie)
                    m_Subscribers[(int)cookie] = null;
            }
        }

        public virtual void BroadcastMessage(string typeName, string methodName, object[] parameters, Type[] paramTypes, DateTime effectiveDate, int priority, [MarshalAs(UnmanagedType.U1)] bool persisted, [MarshalAs(UnmanagedType.U1)] bool encrypted)
        {
            // A null argument array counts as zero arguments.
            int parameterCount = (parameters != null) ? parameters.Length : 0;

            // Missing types are taken from each argument's runtime type, with object for a null
            // argument; for example {5, null} gives {Int32, Object}.
            if (paramTypes == null && parameters != null)
            {
                paramTypes = new Type[parameterCount];

                for (int i = 0; i < parameterCount; i++)
                    paramTypes[i] = (parameters[i] != null) ? parameters[i].GetType() : typeof(object);
            }

            // The counts must match: 2 arguments with 3 types throws, and so do non-empty types
            // given with null parameters.
            if (((paramTypes != null) ? paramTypes.Length : 0) != parameterCount)
                throw new ArgumentException("paramTypes count does not match parameter count");

            // Message layout: type name, method name and count, then, only when the count is above
            // zero, the type array followed by each argument written as its given type.
            ArchiveX archive = new ArchiveX();
            archive.AddString(typeName);
            archive.AddString(methodName);
            archive.AddInt32(parameterCount);

            if (parameterCount > 0)
            {
                archive.AddObject(paramTypes);

                for (int i = 0; i < parameterCount; i++)
                    archive.AddTypeOf(paramTypes[i], parameters[i]);
            }

            archive.Update();

            // A local copy makes the null check and the lock use the same object even if Dispose
            // clears the field in the meantime; with no connection the call returns quietly.
            SqlConnection lockCon = this.m_SQLCon;
			if (lockCon != null)
			{
				lock (lockCon)
				{
					// Locks are taken in this order: connection first, then the server table.
					lock (m_Servers)
					{
						// The message is serialised once, and the same bytes go to every target.
						byte[] msgData = archive.GetBytes();
						foreach (ILoadBalancedServer server in m_Servers.Values)
						{
							if (server.ServerId != this.m_CurrentServerId)
							{
								// A server that is not running gets only persisted messages.
								if (server.IsRunning || persisted)
								{
									WriteMessage(server.ServerId, effectiveDate, msgData, priority, persisted, encrypted);
								}
							}
						}

						// The cast through object lets this compile whether or not ArchiveX
						// implements IDisposable; it is disposed only if it does.
						IDisposable disposableArchive = (object)archive as IDisposable;
						if (disposableArchive != null)
							disposableArchive.Dispose();
					}
				}
			}
        }

        public virtual void BroadcastMessage(string typeName, string methodName, object[] parameters, Type[] paramTypes, DateTime effectiveDate, int priority, [MarshalAs(UnmanagedType.U1)] bool persisted)
        {
            // This overload always sends unencrypted.
            BroadcastMessage(typeName, methodName, parameters, paramTypes, effectiveDate, priority, persisted, false);
        }

        internal void Running()
        {
            // Nothing is raised while the current id matches no server in the table.
            ILoadBalancedServer server = this.GetLoadBalancedServerById(m_CurrentServerId);
            if (server != null)
            {
                // Slots left null by unregistering are skipped.
                lock (m_Subscribers)
                {
                    foreach (ISupportLoadBalancedEvents evt in this.m_Subscribers)
                    {
                        if (evt != null)
                            evt.OnServerRunning(server);
                    }
                }
            }
        }

        internal void Init(SqlConnection sqlCon, IK2DataService dataService)
        {
            this.m_SQLCon = sqlCon;
            // A data service passed in by the caller replaces the default one built on the same
            // connection.
            if (dataService == null)
                this.m_SqlDataService = new K2SqlDataService(sqlCon, m_FrameWorkContext);
            else
                this.m_SqlDataService = dataService;

            // Poll runs only after both the connection and the data service are stored.
            this.Poll();
        }

        internal void Init(SqlConnection sqlCon)
        {
            // Init(sqlCon) and Init(sqlCon, null) end the same way, since each builds the default
            // service.
            this.Init(sqlCon, new K2SqlDataService(sqlCon, m_FrameWorkContext));
        }

        #region IDisposable Members
        private void Clear()
        {
            if (this.m_Servers != null)
                this.m_Servers.Clear();
            // Nulling the table after clearing it makes every lookup method return null from then
            // on.
            this.m_Servers = null;
            this.m_Framework = null;
            this.m_SQLCon = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally block makes sure base disposal still runs if Clear throws.
                try
                {
                    this.Clear();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// Holds one cluster member's data; the fields are internal so this assembly can set them,
    /// while the interface exposes only getters.
    /// </summary>
    internal class HostLoadBalancedServer : ILoadBalancedServer
    {
        internal int m_ServerId;
        internal string m_ServerName;
        internal DateTime m_LastUpdate;
        internal bool m_IsRunning;
		internal ushort m_Port;

        public HostLoadBalancedServer()
        {
        }

        public virtual int ServerId
        {
            get { return this.m_ServerId; }
        }

        public virtual string ServerName
        {
            get { return this.m_ServerName; }
        }

        public virtual ushort Port
        {
            get { return this.m_Port; }
        }

        public virtual DateTime LastUpdate
        {
            get { return this.m_LastUpdate; }
        }

        public virtual bool IsRunning
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_IsRunning; }
        }
    }
}
