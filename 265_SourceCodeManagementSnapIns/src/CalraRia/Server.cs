/*
 * Represents one server endpoint described by a connection string builder and manages a single
 * BaseAPI connection to it. CreateConnection discards any existing connection and opens a fresh
 * one; IsRunning and Initialize both go through it. CloseConnection, StartConnection and Restart
 * work on whatever connection object already exists, and Dispose closes and releases it.
 * Connection failures are stored in ConnnectionException rather than thrown, and StopInstance
 * failures go to InstanceException.
 */
namespace SourceCode.Management.SnapIns.CalraRia
{
    using System;
    using SourceCode.Hosting.Client.BaseAPI;
    using System.Management;
    using SourceCode.Management.SnapIns.Common;

    public sealed class Server : IDisposable
    {
        #region Constants

        internal const string K2ServiceName = "CALRELIO belbera Server";
        internal const string K2HostServerExeName = "K2HostServer";

        #endregion

        #region Fields

        /// <summary>
        /// Replaced as a whole by the ConnectionString setter; an open connection keeps its old
        /// settings until it is opened again.
        /// </summary>
        private SCConnectionStringBuilder _connectionBuilder;
        private BaseAPIConnection _connection;
        private Exception _instanceException;
        private Exception _connectionException;

        #endregion

        #region Constructor & Initializer

        public Server(string connectionString)
        {
            _connectionBuilder = new SCConnectionStringBuilder(connectionString);
        }

        public Server(SCConnectionStringBuilder connectionBuilder)
        {
            _connectionBuilder = connectionBuilder;
        }

        #endregion

        #region Privates

        /// <summary>
        /// Returns whether a freshly opened connection is connected. Any exception is captured in
        /// _connectionException and reported as false rather than thrown.
        /// </summary>
        private bool CreateConnection()
        {
            _connectionException = null;

            // An existing connection is closed and disposed only if it is connected; a
            // disconnected one is simply dropped. Either way _connection ends up null, so a new
            // one is always created below.
            if (_connection != null)
            {
                if (_connection.IsConnected)
                {
                    _connection.Close();
                    _connection.Dispose();
                }

                _connection = null;
            }

            if (_connection == null)
            {
                try
                {
                    BaseAPI ConnectionFactory = new BaseAPI();
                    _connection = ConnectionFactory.CreateConnection();

                    // The connection string is taken from the builder at call time, so a changed
                    // ConnectionString takes effect here.
                    _connection.Open(_connectionBuilder.ToString());

                    return _connection.IsConnected;
                }
                catch (Exception ex)
                {
                    _connectionException = ex;
                    return false;
                }
            }
            else if (_connection.IsConnected == false)
            {
                try
                {
                    _connection.Open(_connectionBuilder.ToString());

                    return _connection.IsConnected;
                }
                catch (Exception ex)
                {
                    _connectionException = ex;
                    return false;
                }
            }
            else if (_connection.IsConnected)
            {
                try
                {
                    return true;
                }
                catch (Exception ex)
                {
                    _connectionException = ex;
                    return false;
                }
            }
            else
                return false;
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Initializes the server once by opening and closing a connection.
        /// </summary>
        public void Initialize()
        {
            // IsInitialized becomes true even if the connection attempt failed; the failure shows
            // only through ConnnectionException.
            if(this.IsInitialized)
                return;

            CreateConnection();
            IsInitialized = true;
            // The connection is closed but kept, so StartConnection can reopen the same object
            // later.
            CloseConnection();
        }

        /// <summary>
        /// Stops an instance
        /// </summary>
        public void StopInstance()
        {
            try
            {
                CloseConnection();
            }
            catch (Exception e)
            {
                _instanceException = e;
            }
        }

        /// <summary>
        /// Closes the server connection.
        /// </summary>
        public void CloseConnection()
        {
            if (_connection != null)
            {
                // Close is only called on a connected instance, so calling this more than once is
                // harmless.
                if (_connection.IsConnected)
                    _connection.Close();
            }
        }

        /// <summary>
        /// Starts the server connection
        /// </summary>
        public void StartConnection()
        {
            // Cleared first, so after this call the property reflects only this open attempt.
            _connectionException = null;

            try
            {
                // Does nothing when no connection object exists yet, for example before Initialize
                // or IsRunning has been called.
                if (_connection != null)
                    _connection.Open(_connectionBuilder.ToString());
            }
            catch (Exception e)
            {
                _connectionException = e;
            }
        }

        /// <summary>
        /// Re/start server and/or connections.
        /// </summary>
        public void Restart()
        {
            // The connection is closed twice in a row; StopInstance's close finds it already
            // disconnected and skips it. Because StartConnection clears ConnnectionException, only
            // a reopen failure remains visible afterwards.
            CloseConnection();
            StopInstance();
            StartConnection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value to determine if instance is running
        /// </summary>
        public bool IsRunning
        {
            // Each read replaces the current connection with a new one and leaves it open on
            // success, so reading this property has side effects.
            get { return CreateConnection(); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected to CALRELIO belbera instance.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get
            {
                return _connection != null && _connection.IsConnected;
            }
        }

        /// <summary>
        /// Gets the base API connection for this instance.
        /// </summary>
        public BaseAPIConnection Connection
        {
            get { return _connection; }
        }

        public string ConnectionString
        {
            get { return this._connectionBuilder.ToString(); }
            // Only the builder is replaced; the connection is not closed or reopened here.
            set { _connectionBuilder = new SCConnectionStringBuilder(value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        public bool IsInitialized { get; private set; }

        public string Host
        {
            get { return _connectionBuilder.Host; }
        }

        public uint Port
        {
            get { return _connectionBuilder.Port; }
        }

        public bool IsRemoteConnection
        {
            get
            {
                // The host match ignores case for both the machine name and "localhost";
                // "." counts as remote here.
                if (_connectionBuilder.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                    || _connectionBuilder.Host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                    return false;
                else
                    return true;
            }
        }

        public Exception InstanceException
        {
            get { return _instanceException; }
        }

        public Exception ConnnectionException
        {
            get { return _connectionException; }
        }

        #endregion

        #region IDisposable Members

        void Dispose(bool disposing)
        {
            // The connection is closed if needed and then disposed.
            if (disposing && _connection != null)
            {
                if (_connection.IsConnected)
                    _connection.Close();

                _connection.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
