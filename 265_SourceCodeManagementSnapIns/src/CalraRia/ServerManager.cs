namespace SourceCode.Management.SnapIns.CalraRia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Xml.Linq;
    using Microsoft.ManagementConsole;
    using SourceCode.Management.Controls.Framework;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Management.SnapIns.Common;

    /// <summary>
    /// Manages access to CALRELIO belbera farms.
    /// </summary>
    public sealed class ServerManager
    {
        private SnapIn _snapIn;
        private IEventLogger _eventLogger;
        private List<Server> _farm;
        private List<string> _foundServers;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerManager"/> class.
        /// </summary>
        /// <param name="snapIn">The SnapIn.</param>
        public ServerManager(SnapIn snapIn)
        {
            this._snapIn = snapIn;
            // The initial capacity of three is only a hint; the farm can grow to any size.
            this._farm = new List<Server>(3);
            this._foundServers = new List<string>(3);
            this._eventLogger = (this._snapIn as IServiceProvider).GetService<IEventLogger>();
        }

		#region Interfaces

		public void FindLocalServer()
		{
			TryResolveLocal();
		}

        /// <summary>
        /// Removes the specified server from the farm.
        /// </summary>
        /// <param name="server">The server.</param>
		public void RemoveServer( Server server )
		{
			// The server is disposed before removal, so the caller must not use it afterwards.
			server.Dispose();
			_farm.Remove( server );
		}

        /// <summary>
        /// Closes the connection of the specified server and sets its new connection string.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="connectionString">The new connection string.</param>
		public void EditServerConnection( Server server, string connectionString )
		{
			// The connection is closed before the string changes, so the next open uses the new
			// settings.
			server.CloseConnection();
			server.ConnectionString = connectionString;
		}

		/// <summary>
		/// Adds the specified server to the farm.
		/// </summary>
		/// <param name="server">The server.</param>
		public void SetServer( Server server )
		{
			_farm.Add( server );
		}

        public void Restart()
        {
            Exception exception = null;

            // Each server is restarted in turn, and a failure is reported for that server without
            // stopping the loop.
            foreach (Server server in _farm)
            {
                exception = null;

                server.Restart();
                exception = server.ConnnectionException;

				if (exception != null)
				{
					((IServiceProvider)_snapIn).GetRequiredService<IUIFrameworkService>()
						.ShowError(exception, string.Format( Resources.ConnectionFailedMessageFormat, server.Host, server.Port.ToString(), exception.Message ) );
				}
            }
        }

		#endregion

		#region Privates

		private void TryResolveLocal()
		{
            string hostConfigPath = Helper.GetHostServerConfigPath();

            // Falls back to the alternate config path when the default file does not exist.
            if (!File.Exists(hostConfigPath))
                hostConfigPath = Helper.GetHostServerConfigPath(true);

            if (!String.IsNullOrEmpty(hostConfigPath))
			{
				try
				{
					XDocument hostConfig = null;

					using (StreamReader reader = new StreamReader(hostConfigPath))
					{
						try
						{
							// An unreadable or malformed file leaves hostConfig null, so no server
							// is added.
							hostConfig = XDocument.Parse(reader.ReadToEnd());
						}
						catch{}
					}

					if (hostConfig != null)
					{
                        SCConnectionStringBuilder connectionBuilder = new SCConnectionStringBuilder();

						var appSettings = hostConfig.Root.Elements().FirstOrDefault(x => { return x.Name == "appSettings"; });

						if (appSettings != null)
						{
							foreach (var el in appSettings.Elements())
							{
								// A setting without a key or value attribute throws, and the outer
								// catch then skips adding the server.
								if (el.Attribute("key").Value == "port")
								{
									// Only the first "port" entry is used; without one, the
									// builder's default port stays in place.
									connectionBuilder.Port = Convert.ToUInt32(el.Attribute("value").Value);
									break;
								}
							}
						}

                        try
						{
                            connectionBuilder.Host = Environment.MachineName;
						}
						catch
						{
							connectionBuilder.Host = "localhost";
						}

                        // The local server is reached with integrated authentication as the
                        // primary login.
                        connectionBuilder.Authenticate = true;
                        connectionBuilder.IsPrimaryLogin = true;
                        connectionBuilder.Integrated = true;

						Server server = new Server(connectionBuilder);
                        _farm.Add(server);
					}
				}
				catch { }
			}
		} 
		#endregion

		#region Properties

		/// <summary>
		/// Gets the first server in the farm.
		/// </summary>
		public Server First
		{
			// Throws when the farm is empty, for example when no local server was found.
			get { return _farm[0]; }
		}

		/// <summary>
		/// Gets all servers in the farm.
		/// </summary>
		public List<Server> Servers
		{
			get { return _farm; }
		}

		#endregion
	}
}
