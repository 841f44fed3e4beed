/*
 * Implements an ADO.NET-style DbConnection over three server API objects: a SmartObject client, a
 * SmartObject management server and a category server. Public settings live in private fields that
 * are written into, and read back from, an SOConnectionStringBuilder through the ConnectionString
 * property. Each lazy internal accessor creates its API object on first use and reuses the base
 * connection of a sibling that is already connected. It then opens that connection with a string
 * built by translating the builder's keywords into SCConnectionStringBuilder settings. Open only
 * opens the client API, while Close drops the open API objects and the SmartObject cache; _state
 * changes only through the StateChange events they raise. A PropertyDescriptor subclass exposes
 * single builder keywords to designers by reading and writing the builder's keyword dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Security.Permissions;
using System.Transactions;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using SourceCode.Data.Common;
using SourceCode.Data.Schema;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SOClient = SourceCode.SmartObjects.Client.SmartObjectClientServer;
using SOManagement = SourceCode.SmartObjects.Management.SmartObjectManagementServer;
using SmartObject = SourceCode.SmartObjects.Client.SmartObject;
using Categories = SourceCode.Categories.Client;

#pragma warning disable 1658  // gets rid of schema-related warning messages

namespace SourceCode.Data.SmartObjectsClient
{
	/// <summary>
	/// Represents a unique connection to a Server.
	/// </summary>
	[DefaultEvent("InfoMessage")]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public sealed class SOConnection : DbConnection, ICloneable
	{
		// Fields //////////////////////
		private bool _disposed;
		/// <summary>
		/// Defaults to true, while the other flags default to false; CopyFrom copies it, and the
		/// ConnectionString getter writes it into the builder.
		/// </summary>
		private bool _directExecution = true;

		private bool _autoAlias;
		private string _password;
		private string _securityLabelName;
		/// <summary>
		/// Starts as an empty string rather than null, so DataSource and Database return "" before
		/// a server is set; Dispose later sets it to null.
		/// </summary>
		private string _server = string.Empty;
		private string _userID;
		private string _smartObjects = string.Empty;
		/// <summary>
		/// Defaults to 0 and is never range-checked here; SOConnectionString and Authenticate cast
		/// it to uint for the base connection string.
		/// </summary>
		private int _port;
		/// <summary>
		/// Only read by ServerVersion and carried across by CopyFrom.
		/// </summary>
		private string _version;

		/// <summary>
		/// Changed only in OnStateChange, so State reports the CurrentState of the last event
		/// raised by Open or Close.
		/// </summary>
		private ConnectionState _state;

		/// <summary>
		/// The fields above are authoritative: the ConnectionString getter pushes them into this
		/// builder, and the setter parses a string and pulls them back out.
		/// </summary>
		private SOConnectionStringBuilder _connectionString;

		/// <summary>
		/// Whichever of these three API objects is created first opens the BaseAPIConnection, and
		/// the others attach to it while it is connected; Close sets each one back to null.
		/// </summary>
		private Categories::CategoryServer _soCategoryServer;
		private SOClient _soClientServer;
		private SOManagement _soManagementServer;

		// Cache of all SOs fetched from server for this server connection
		private Dictionary<string, SmartObject> _soObjectCache;
		/////////////////////////////

		///////////////////////////////
		#region Constructors
		/////////////////////////////
		// Constructors
		////////////////////////
		public SOConnection()
		{
			// Every other constructor chains here through this(), so the builder is never null
			// when CopyFrom or the ConnectionString setter run.
			_connectionString = new SOConnectionStringBuilder();
		}
		////////////////////////
		public SOConnection(string server, int port)
			: this()
		{
			// A null or empty server both raise ArgumentNullException; the port is taken as given.
			if(String.IsNullOrEmpty(server))
			{
				throw new ArgumentNullException("server");
			}

			_server = server;
			_port = port;
		}
		////////////////////////
		public SOConnection(string connectionString)
			: this()
		{
			if(String.IsNullOrEmpty(connectionString))
			{
				throw new ArgumentNullException("connectionString");
			}

			// Going through the property, rather than the builder, parses the string and fills
			// every settings field, credentials included.
			ConnectionString = connectionString;
		}

		////////////////////////
		/// <summary>
		/// Copy Constructor.
		/// </summary> 
		private SOConnection(SOConnection connection)
			: this()
		{
			// Only settings are copied, not API objects, cache, state or event handlers, so a
			// clone starts closed and opens its own connection.
			CopyFrom(connection);
		}
		/////////////////////////////
		#endregion Constructors
		/////////////////////////////



		///////////////////////////////////////////////////////////////
		#region "Property Methods"
		///////////////////////////////////////////////////////////////

		////////////////////////
		internal bool IsConnected
		{
			get
			{
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// With no API objects at all the answer is false; otherwise it is true as soon as
				// any of the three underlying connections reports IsConnected, checked in client,
				// management, category order.
				if(_soClientServer == null && _soManagementServer == null && _soCategoryServer == null)
				{
					return false;
				}

				if(_soClientServer != null && _soClientServer.Connection != null && _soClientServer.Connection.IsConnected)
				{
					return true;
				}

				if(_soManagementServer != null && _soManagementServer.Connection != null && _soManagementServer.Connection.IsConnected)
				{
					return true;
				}

				if(_soCategoryServer != null && _soCategoryServer.Connection != null && _soCategoryServer.Connection.IsConnected)
				{
					return true;
				}

				return false;
			}
		}
		////////////////////////
		internal BaseAPIConnection SOBaseConnection
		{
			get
			{
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// Returns the first non-null connection object in client, management, category
				// order, whether or not it is open, or null when none exists.
				if(_soClientServer != null && _soClientServer.Connection != null)
				{
					return _soClientServer.Connection;
				}

				if(_soManagementServer != null && _soManagementServer.Connection != null)
				{
					return _soManagementServer.Connection;
				}

				if(_soCategoryServer != null && _soCategoryServer.Connection != null)
				{
					return _soCategoryServer.Connection;
				}

				return null;
			}
		}
		////////////////////////
		internal string SOConnectionString
		{
			get
			{
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// Fixup for SmartObjectClient Server's ConnectionString
				// Add in "ignore" sspi keywords to BaseAPI's ConnectionString.
				SCConnectionStringBuilder scCsb = new SCConnectionStringBuilder();

				// Both flags are set before the loop, so an "Integrated" keyword in the connection
				// string can still override Integrated through the reflection branch below.
				scCsb.IsPrimaryLogin = true;
				scCsb.Integrated = true;

				// For the recognised keywords the value comes from this object's fields, not from
				// the builder, so a property set after parsing (for example Server) wins.
				foreach(string keyword in _connectionString.Keys)
				{
					// Lower-casing makes the match case-insensitive, so "User ID", "userid" and
					// "UserID" all set UserID.
					string test = keyword.ToLower(CultureInfo.CurrentCulture);
					switch(test)
					{
						case "server":
							scCsb.Host = _server;
							break;
						case "port":
							scCsb.Port = (uint)_port;
							break;
						case "securitylabelname":
							scCsb.SecurityLabelName = SecurityLabelName;
							break;
						case "password":
							scCsb.Password = this.Password;
							break;
						case "userid":
						case "user id":
							scCsb.UserID = this.UserID;
							break;
						// These keywords only steer this provider and are deliberately left out of
						// the base connection string.
						case "smartobjects":
						case "autoalias":
						case "directexecution":
							// eat it
							break;
						default:
							// pass it through to base authentication
							PropertyInfo propInfo = scCsb.GetType().GetProperty(keyword, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Static);
							if(propInfo != null && propInfo.CanWrite)
							{
								object propValue;

								if(_connectionString.TryGetValue(keyword, out propValue) && propValue != null)
								{
									// The builder value is converted from its string form to the
									// target property's type through SOUtils before it is
									// assigned.
									propInfo.SetValue(scCsb, SOUtils.GetSmartPropertyValue(propValue.ToString(), (SODbType)SOUtils.SystemTypeToSOType(propInfo.PropertyType)), null);
								}
							}
							break;
					}
				}

				return scCsb.ConnectionString;
			}
		}
		////////////////////////
		/// <summary>
		/// Internal accessor for the SmartObjectClientServer.
		/// If the API object doesn't exist, create a new SmartObjectClientServer.
		/// Otherwise, open up a new connection on the existing connection or return the connection's SmartObjectClientServer if connected.
		/// </summary>
		internal SOClient SOClientServer
		{
			get
			{
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				if(_soClientServer == null)
				{
					// The API object is created once and kept; only the catch block below discards
					// it.
					_soClientServer = new SOClient();
				}

				try
				{
					// If a sibling API object is already connected, its BaseAPIConnection is
					// attached here so that one server session is shared instead of a second one
					// being opened.
					if(IsConnected && _soClientServer.Connection == null)
					{
						// drop this connection in for re-use
						_soClientServer.Connection = SOBaseConnection;
					}
					else if(_soClientServer.Connection == null)
					{
						_soClientServer.CreateConnection();
					}

					// hijack open call if SO connection is not open and establish connection in BaseAPI connection
					if(!_soClientServer.Connection.IsConnected)
					{
						// The connection is opened with the translated string from
						// SOConnectionString, which carries the host, port and credentials from
						// this object's fields.
						_soClientServer.Connection.Open(SOConnectionString);
					}

					return _soClientServer;
				}
				catch
				{
					// On any failure, a connection that did get opened is closed and the API
					// object is dropped, so the next access starts from scratch; the exception is
					// then rethrown unchanged.
					if(_soClientServer.Connection != null && _soClientServer.Connection.IsConnected)
					{
						_soClientServer.Connection.Close();
					}
					_soClientServer = null;
					throw;
				}
			}
		}
		////////////////////////
		/// <summary>
		/// Internal accessor for the SmartObjectManagementServer.
		/// If the API object doesn't exist, create a new SmartObjectManagementServer.
		/// Otherwise, open up a new connection on the existing connection or return the connection's SmartObjectManagementServer if connected.
		/// </summary>
		internal SOManagement SOManagementServer
		{
			get
			{
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				if(_soManagementServer == null)
				{
					_soManagementServer = new SOManagement();
				}

				try
				{
					// Same reuse-or-create sequence as SOClientServer: attach to a sibling's
					// connected BaseAPIConnection, otherwise create a fresh connection object.
					if(IsConnected && _soManagementServer.Connection == null)
					{
						// drop this connection in for re-use
						_soManagementServer.Connection = SOBaseConnection;
					}
					else if(_soManagementServer.Connection == null)
					{
						_soManagementServer.CreateConnection();
					}

					// hijack open call if SO connection is not open and establish connection in BaseAPI connection
					if(!_soManagementServer.Connection.IsConnected)
					{
						_soManagementServer.Connection.Open(SOConnectionString);
					}

					return _soManagementServer;
				}
				catch
				{
					// As in SOClientServer, a failed open closes any opened connection and clears
					// the field before the exception is rethrown.
					if(_soManagementServer.Connection != null && _soManagementServer.Connection.IsConnected)
					{
						_soManagementServer.Connection.Close();
					}
					_soManagementServer = null;
					throw;
				}
			}
		}
		////////////////////////
		/// <summary>
		/// Internal accessor for the CategoryServer.
		/// If the API object doesn't exist, create a new CategoryServer.
		/// Otherwise, open up a new connection on the existing connection or return the connection's CategoryServer if connected.
		/// </summary>
		internal Categories::CategoryServer SOCategoryServer
		{
			get
			{
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				if(_soCategoryServer == null)
				{
					_soCategoryServer = new Categories::CategoryServer();
				}

				// Unlike the other two accessors there is no catch block, so after a failed Open
				// the CategoryServer and its connection object stay in the field, and the next
				// access retries Open on them.
				if(IsConnected && _soCategoryServer.Connection == null)
				{
					// drop this connection in for re-use
					_soCategoryServer.Connection = SOBaseConnection;
				}
				else if(_soCategoryServer.Connection == null)
				{
					_soCategoryServer.CreateConnection();
				}

				// hijack open call if SO connection is not open and establish connection in BaseAPI connection
				if(!_soCategoryServer.Connection.IsConnected)
				{
					_soCategoryServer.Connection.Open(SOConnectionString);
				}

				return _soCategoryServer;
			}
		}

		////////////////////////
		public bool Authenticate(string securityLabelName, string userId, string password)
		{
			// Check for Disposed
			if(_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The security label and user ID must be non-empty, but the password only has to be
			// non-null, so an empty password is accepted.
			if(String.IsNullOrEmpty(securityLabelName))
			{
				throw new ArgumentNullException("securityLabelName");
			}

			if(String.IsNullOrEmpty(userId))
			{
				throw new ArgumentNullException("userId");
			}

			if(password == null)
			{
				throw new ArgumentNullException("password");
			}

			// Reading SOClientServer creates and opens the client connection with this object's
			// own settings before the extra credentials below are checked on that connection.
			if(this.SOClientServer != null)
			{
				SCConnectionStringBuilder csb = new SCConnectionStringBuilder();
				csb.Host = Server;
				csb.Port = (uint)Port;
				// Integrated=false and IsPrimaryLogin=false make this an explicit, non-primary
				// login, unlike the primary integrated login that SOConnectionString builds.
				csb.Integrated = false;
				csb.SecurityLabelName = securityLabelName;
				csb.UserID = userId;
				csb.Password = password;
				csb.IsPrimaryLogin = false;

				// This second read of SOClientServer returns the cached object, because its
				// connection is already open.
				return SOClientServer.Connection.Authenticate(csb.ConnectionString);
			}
			else
			{
				return false;
			}
		}
		////////////////////////
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AutoAlias
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _autoAlias;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				_autoAlias = value;
			}
		}
		////////////////////////
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool DirectExecution
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _directExecution;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				_directExecution = value;
			}
		}

		////////////////////////
		/// <summary>
		/// Gets or sets the security label name.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SecurityLabelName
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _securityLabelName;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				_securityLabelName = value;
			}
		}
		////////////////////////
		/// <summary>
		/// Gets or sets the server to use.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Server
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _server;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				_server = value;
			}
		}
		////////////////////////
		/// <summary>
		/// Gets or sets the port to use.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Port
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _port;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				_port = value;
			}
		}
		////////////////////////
		/// <summary>
		/// Gets or sets the default set of SmartObjects to load.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SmartObjects
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _smartObjects;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// Null is rejected but an empty string is allowed, and the field starts out empty.
				if(value == null)
				{
					throw new ArgumentNullException("value");
				}

				_smartObjects = value;
			}
		}
		////////////////////////
		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string UserID
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _userID;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				_userID = value;
			}
		}
		////////////////////////
		/// <summary>
		/// Gets or sets the password for the SourceCode.HostServer.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Password
		{
			get
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _password;
			}

			set
			{
				// Check for Disposed
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				_password = value;
			}
		}
		////////////////////////
		/// <summary>
		/// CopyFrom.
		/// </summary>
		private void CopyFrom(SOConnection connection)
		{
			// Copies settings and the builder's string only; the API objects, SmartObject cache,
			// _state and InfoMessage handlers stay with the source.
			_server = connection._server;
			_port = connection._port;
			_smartObjects = connection._smartObjects;
			_autoAlias = connection._autoAlias;
			_directExecution = connection._directExecution;
			_password = connection._password;
			_securityLabelName = connection._securityLabelName;
			_userID = connection._userID;
			// The builder is copied through its string form, so the two connections end up with
			// separate builders that do not affect each other.
			_connectionString.ConnectionString = connection._connectionString.ConnectionString;
			_version = connection._version;
		}

		////////////////////////
		/// <summary>
		/// Gets the object cache for this connection, creating it if necessary.
		/// </summary>
		internal Dictionary<string, SmartObject> ObjectCache
		{
			get
			{
				if(_disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				if(_soObjectCache == null)
				{
					// Keys compare case-insensitively under the current culture, so "Customer" and
					// "customer" hit the same cached SmartObject; Close discards the whole cache.
					_soObjectCache = new Dictionary<string, SmartObject>(StringComparer.CurrentCultureIgnoreCase);
				}
				return _soObjectCache;
			}
		}

		///////////////////////////////////////////////////////////////
		#endregion "Property Methods"
		///////////////////////////////////////////////////////////////



		///////////////////////////////////////////////////////////////
		#region "Methods"
		///////////////////////////////////////////////////////////////

		////////////////////////
		protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel)
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The isolation level is not used; each call returns a new SOTransaction bound to this
			// connection.
			return new SOTransaction(this);
		}
		////////////////////////
		/// <summary>
		/// ChangeDatabase.
		/// </summary>
		public override void ChangeDatabase(string databaseName)
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// Only the argument is validated; nothing is switched, because this provider has no
			// notion of a database beyond the server.
			if(String.IsNullOrEmpty(databaseName))
			{
				throw new ArgumentNullException("databaseName");
			}
		}
		////////////////////////
		/// <summary>
		/// Close.
		/// </summary>
		public override void Close()
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// Closing a closed connection is a no-op and raises no StateChange event.
			if(this._state == ConnectionState.Closed)
			{
				return;
			}

			// Each API object is closed and released only when its connection is open; one whose
			// connection is not open stays in its field.
			if(_soCategoryServer != null && _soCategoryServer.Connection.IsConnected)
			{
				_soCategoryServer.Connection.Close();
				_soCategoryServer = null;
			}

			if(_soClientServer != null && _soClientServer.Connection.IsConnected)
			{
				_soClientServer.Connection.Close();
				_soClientServer = null;
			}

			if(_soManagementServer != null && _soManagementServer.Connection.IsConnected)
			{
				_soManagementServer.Connection.Close();
				_soManagementServer = null;
			}

			// The cache is released only when it holds entries; an empty cache object is kept for
			// reuse.
			if(_soObjectCache != null && _soObjectCache.Count > 0)
			{
				_soObjectCache.Clear();
				_soObjectCache = null;
			}

			// Raising the event is what moves _state to Closed, through the OnStateChange
			// override.
			this.OnStateChange(new StateChangeEventArgs(this._state, ConnectionState.Closed));
		}
		////////////////////////
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.All)]
		[SettingsBindable(true)]
		[Editor("Microsoft.VSDesigner.Data.SQL.Design.SqlConnectionStringEditor, Microsoft.VSDesigner, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public override string ConnectionString
		{
			get
			{
				// Check for Disposed.
				if(this._disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// The builder is refreshed from the fields on every read, so changes made through
				// properties such as Server or Port appear in the returned string.
				this._connectionString.Server = _server;
				this._connectionString.Port = _port;

				this._connectionString.SmartObjects = _smartObjects;
				this._connectionString.AutoAlias = _autoAlias;
				this._connectionString.DirectExecution = _directExecution;

				// Credentials are written only when a user ID is set; otherwise the builder keeps
				// whatever credential keywords it held from the last string assigned.
				if(!String.IsNullOrEmpty(_userID))
				{
					this._connectionString.Password = _password;
					this._connectionString.SecurityLabelName = _securityLabelName;
					this._connectionString.UserID = _userID;
				}

				return _connectionString.ConnectionString;
			}
			set
			{
				// Check for Disposed.
				if(this._disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// Parsing happens first, and then every settings field, credentials included, is
				// overwritten with the value the builder now holds.
				this._connectionString.ConnectionString = value;

				this._server = this._connectionString.Server;
				this._port = this._connectionString.Port;

				this._smartObjects = this._connectionString.SmartObjects;
				this._autoAlias = this._connectionString.AutoAlias;
				this._directExecution = this._connectionString.DirectExecution;

				this._password = this._connectionString.Password;
				this._securityLabelName = this._connectionString.SecurityLabelName;
				this._userID = this._connectionString.UserID;
			}
		}
		////////////////////////
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override int ConnectionTimeout
		{
			get
			{
				// Check for Disposed.
				if(this._disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// A fixed 30 is returned; no timeout keyword is read from the connection string.
				return 30;
			}
		}
		////////////////////////
		/// <summary>
		/// Creates and returns a SOCommand object.
		/// </summary>
		protected override DbCommand CreateDbCommand()
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			return new SOCommand(this);
		}
		////////////////////////
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string DataSource
		{
			get
			{
				// Check for Disposed.
				if(this._disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				// DataSource and Database both report the server name.
				return _server;
			}
		}
		////////////////////////
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Database
		{
			get
			{
				// Check for Disposed.
				if(this._disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _server;
			}
		}
		////////////////
		/// <summary>
		/// Enlists the connection in the specified transaction.
		/// </summary>
		public override void EnlistTransaction(Transaction transaction)
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// Only the argument is checked; the connection is not actually enlisted in the
			// transaction.
			if(transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
		}
		////////////////////////
		public override DataTable GetSchema()
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// "MetaDataCollections" is the standard ADO.NET collection that lists the available
			// schema collections.
			return GetSchema("MetaDataCollections");
		}
		////////////////////////
		public override DataTable GetSchema(string collectionName)
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			if(String.IsNullOrEmpty(collectionName))
			{
				throw new ArgumentNullException("collectionName");
			}

			return GetSchema(collectionName, null);
		}
		////////////////////////
		/// <summary>
		/// GetSchema.
		/// </summary>
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			if(String.IsNullOrEmpty(collectionName))
			{
				throw new ArgumentNullException("collectionName");
			}

			// The request is passed to SOSchemaFactory with the collection name and restrictions
			// only; this connection is not passed along.
			return SOSchemaFactory.GetSchema(collectionName, restrictionValues);
		}
		////////////////////////
		/// <summary>
		/// Open.
		/// </summary>
		public override void Open()
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The Connecting event sets _state first, so if SOClientServer then throws, State
			// stays Connecting.
			this.OnStateChange(new StateChangeEventArgs(this._state, ConnectionState.Connecting));

			// Only the client API is opened here; the management and category APIs connect on
			// first use and share this connection while it is up.
			if(this.SOClientServer != null)
			{
				// _state is already Connecting, so the sequence from closed is Closed->Connecting
				// followed by Connecting->Open.
				this.OnStateChange(new StateChangeEventArgs(this._state, ConnectionState.Open));
			}
			else
			{
				Close();
			}
		}
		////////////////////////
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string ServerVersion
		{
			get
			{
				// Check for Disposed.
				if(this._disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _version;
			}
		}
		////////////////////////
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override ConnectionState State
		{
			get
			{
				// Check for Disposed.
				if(this._disposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				return _state;
			}
		}
		/////////////////////////////
		/// <summary>
		/// Creates and returns a SOCommand object associated with current instance.
		/// </summary>
		public new SOCommand CreateCommand()
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// The cast relies on CreateDbCommand always returning an SOCommand.
			return (SOCommand)CreateDbCommand();
		}

		////////////////////////
		public event EventHandler<SOInfoMessageEventArgs> InfoMessage;

		////////////////////////
		internal void OnInfoMessage(SOInfoMessageEventArgs eventArgs)
		{
			// Check for Disposed
			if(_disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// Exceptions from subscribers are swallowed unless SOUtils classifies them as severe;
			// severe ones are rethrown with their original stack.
			if(InfoMessage != null)
			{
				// Protect against exceptions thrown by event handling code
				try
				{
					InfoMessage(this, eventArgs);
				}
				catch(Exception e)
				{
					if(SOUtils.IsSevereException(e))
					{
						throw;
					}
				}
			}
		}
		////////////////////////
		protected override void OnStateChange(StateChangeEventArgs stateChange)
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// _state is updated before the base class raises StateChange, so handlers that read
			// State already see the new value.
			this._state = stateChange.CurrentState;

			base.OnStateChange(stateChange);
		}
		/////////////////////////////
		/// <summary>
		/// Creates and returns a SOConnection object that is a copy of the current instance.
		/// </summary>
		public object Clone()
		{
			// Check for Disposed.
			if(this._disposed)
			{
				throw new ObjectDisposedException(this.ToString());
			}

			// Goes through the private copy constructor, so the clone gets the settings but none
			// of the live connections.
			return new SOConnection(this);
		}
		/////////////////////////////
		/// <summary>
		/// Releases all resources used by the current instance of the SOConnection class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(this._disposed)
			{
				// A repeated Dispose only forwards to the base class and does not touch any
				// fields.
				base.Dispose(disposing);
				return;
			}

			try
			{
				// Free any other managed objects
				if(disposing)
				{
					// Close runs only if one of the underlying connections is still open.
					if(IsConnected)
					{
						Close();
					}

					if(_connectionString != null)
					{
						// The builder's keywords, password included, are cleared before the
						// reference is dropped.
						_connectionString.Clear();
					}
				}

				// Free your own state (unmanaged objects)
				// Set large fields to null
				_connectionString = null;
				// These fields are set to null whether or not disposing is true.
				_password = null;
				_securityLabelName = null;
				_userID = null;
				_server = null;
				_smartObjects = null;
				_version = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
			// The flag is set only after the try block and base.Dispose succeed; if the try block
			// throws, the object is not marked disposed.
			this._disposed = true;
		}
		///////////////////////////////////////////////////////////////
		#endregion "Methods"
		///////////////////////////////////////////////////////////////
	}

	/// <summary>
	/// Describes one connection string keyword (Name) of an SOConnectionStringBuilder for designers
	/// and property grids. Values are read, written and removed through the builder's keyword
	/// dictionary under Name, and any other component type gets null from GetValue and no effect
	/// from SetValue or ResetValue.
	/// </summary>
	internal class SOConnectionStringDescriptor : PropertyDescriptor
	{
		private bool _readOnly;
		/// <summary>
		/// When true, SetValue and ResetValue clear the builder's cached property descriptors so
		/// that they are rebuilt after the change.
		/// </summary>
		private bool _refreshOnChange;
		private Type _componentType;
		private Type _propertyType;

		internal SOConnectionStringDescriptor(string propertyName, Type componentType, Type propertyType, bool readOnly, bool refreshOnChange, Attribute[] attributes)
			: base(propertyName, attributes)
		{
			this._readOnly = readOnly;
			this._refreshOnChange = refreshOnChange;
			this._componentType = componentType;
			this._propertyType = propertyType;
		}

		public override Type ComponentType
		{
			get { return _componentType; }
		}

		public override bool IsReadOnly
		{
			get { return _readOnly; }
		}

		public override Type PropertyType
		{
			get { return _propertyType; }
		}

		internal bool RefreshOnChange
		{
			get { return _refreshOnChange; }
			set { _refreshOnChange = value; }
		}

		public override bool CanResetValue(object component)
		{
			SOConnectionStringBuilder builder = component as SOConnectionStringBuilder;
			// A value can be reset only when the builder reports that this keyword should be
			// serialized, which is the same test ShouldSerializeValue uses.
			return ((null != builder) && builder.ShouldSerialize(this.Name));
		}

		public override object GetValue(object component)
		{
			object value = null;
			SOConnectionStringBuilder builder = component as SOConnectionStringBuilder;
			if(builder != null)
			{
				// A missing keyword leaves value null, so the caller gets null rather than an
				// exception.
				builder.TryGetValue(Name, out value);
				return value;
			}
			else
			{
				return value;
			}
		}

		public override void ResetValue(object component)
		{
			SOConnectionStringBuilder builder = component as SOConnectionStringBuilder;
			if(null != builder)
			{
				// Removing the keyword takes it out of the builder's connection string altogether.
				builder.Remove(this.Name);

				if(RefreshOnChange)
				{
					builder.ClearPropertyDescriptors();
				}
			}
		}

		///////////////////////
		public override void SetValue(object component, object value)
		{
			SOConnectionStringBuilder builder = component as SOConnectionStringBuilder;
			if(null != builder)
			{
				// For string-typed keywords, "" is turned into null before assignment, and null is
				// also passed through as null.
				if(typeof(string) == PropertyType && string.IsNullOrEmpty((string)value))
				{
					// convert an empty string value to null to keep the dictionary from having
					// an empty/useless value for this keyword.
					value = null;
				}

				builder[this.Name] = value;

				if(RefreshOnChange)
				{
					builder.ClearPropertyDescriptors();
				}
			}
		}

		///////////////////////
		public override bool ShouldSerializeValue(object component)
		{
			SOConnectionStringBuilder builder = component as SOConnectionStringBuilder;
			// Serialization follows the builder's own judgement for this keyword; a component that
			// is not an SOConnectionStringBuilder is never serialized.
			return ((null != builder) && builder.ShouldSerialize(this.Name));
		}
	}
}
