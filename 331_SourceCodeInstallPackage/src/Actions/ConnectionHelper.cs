/*
 * Opens Host Server connections for install actions, either directly from a connection string or
 * through ConnectionContext, which shares one connection among nested scopes. A process-wide stack
 * records the live contexts: the first one opens and owns the connection, later ones reuse it, and
 * GetServerInstance(ConnectionContext) attaches an API object to that shared connection.
 */
using SourceCode.Install.Logging;
using SourceCode.Hosting.Client.BaseAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using static SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions
{
	public class ConnectionHelper
	{
		/// <summary>
		/// Returns an API object whose connection is already open; nothing in this method closes
		/// it, so the caller holds it.
		/// </summary>
		public static T GetServerInstance<T>(string connectionString) where T : BaseAPI, new()
		{
			// Create the object
			T server = new T();
			Log.Write($"Create '{server.GetType().Name}' instance using connection string");

			// Create a new connection
		    server.CreateConnection();

			// Open the connection to Host Server
		    server.Connection.Open(connectionString);
			
			return server;
		}

		/// <summary>
		/// Opens nothing: the object borrows the context's connection, which the outermost context
		/// disposes when it ends.
		/// </summary>
		public static T GetServerInstance<T>(ConnectionContext context) where T : BaseAPI, new()
		{
			// Create the object
			T server = new T();
			Log.Write($"Create '{server.GetType().Name}' instance using ConnectionContext");
			server.Connection = context.Connection;

			return server;
		}

		/// <summary>
		/// Any exception while connecting is swallowed and reported as false.
		/// </summary>
		[AvailableAsVariable(new string[] { "CanConnectToHostServer" })]
		public static bool CanConnect(string connectionString)
		{
			Log.Write("Start.");
			var result = false;
			try
			{
				using (var context = new ConnectionContext(connectionString))
				{
					result = context.Connection.IsConnected;
				}
			}
			catch (Exception)
			{}

			Log.Write($"Can connect to HostServer: {result}");
			return result;
		}

		public class ConnectionContext : IDisposable
		{
			static private Stack<ConnectionContext> _stack = new Stack<ConnectionContext>();
			bool _first = false;

			public BaseAPIConnection Connection { get; private set; }

			public ConnectionContext(string connectionString)
			{
				lock (_stack)
				{
					// Only the outermost context opens a connection and sets _first, so only it
					// disposes that connection; inner contexts copy the connection from the top of
					// the stack.
					if (_stack.Count == 0)
					{
						var server = GetServerInstance<BaseAPI>(connectionString);
						Connection = server.Connection;
						_first = true;
					}
					else
						Connection = _stack.First().Connection;

					_stack.Push(this);
				}
			}

			#region IDisposable Support

			private bool disposedValue = false; // To detect redundant calls

			protected virtual void Dispose(bool disposing)
			{
				if (!disposedValue)
				{
					if (disposing)
					{
						lock (_stack)
						{
							if (_first)
								Connection.Dispose();

							// Pop removes the top entry rather than this one, so contexts must be
							// disposed in reverse creation order, as nested using blocks do.
							_stack.Pop();
						}
					}

					Connection = null;

					disposedValue = true;
				}
			}

			// This code added to correctly implement the disposable pattern.
			public void Dispose()
			{
				// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
				Dispose(true);
			}

			#endregion

		}
	}

}
