/*
 * Wraps one server API object of type TBaseApi and opens its connection as soon as an instance is
 * constructed. The connection comes either from a host and port with credentials taken from the
 * current request, or from a ready connection string. Subclasses supply the NullServer message and
 * reach the API through Svr. During the open, the request's Windows identity is impersonated when
 * the request uses Windows authentication and impersonation is enabled. Dispose disposes and
 * deletes the connection and clears Svr, after which subclass calls find Svr null.
 */
using System;
using System.Security.Principal;
using System.Web;

using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Workflow.TaskList
{
    public abstract class BaseClientWrapper<TBaseApi> : IDisposable
        where TBaseApi : BaseAPI, new()
    {
        #region Members

        private TBaseApi _baseApiSvr;
        private string _serverName;
        private uint _serverPort;
        private bool _impersonate;

        #endregion Members

        #region Properties

        protected abstract string NullServer
        {
            get;
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Both port-only overloads enable impersonation by passing true to the full constructor.
        /// </summary>
        public BaseClientWrapper(string serverName, int serverPort)
            : this(serverName, (uint)serverPort, true)
        { }

        public BaseClientWrapper(string serverName, uint serverPort)
            : this(serverName, serverPort, true)
        { }

        public BaseClientWrapper(string serverName, uint serverPort, bool impersonate)
        {
            _serverName = serverName;
            _serverPort = serverPort;
            _impersonate = impersonate;

            // In a constructor the field is still null, so a new TBaseApi is always created before
            // the connection is opened.
            if (_baseApiSvr == null)
                _baseApiSvr = new TBaseApi();

            // Passing no connection string makes OpenClientConnection build one from the stored
            // host, the port and the request credentials.
            OpenClientConnection();
        }

        public BaseClientWrapper(string connectionString)
            : this(connectionString, true)
        {
        }

        public BaseClientWrapper(string connectionString, bool impersonate)
        {
            _impersonate = impersonate;

            if (_baseApiSvr == null)
                _baseApiSvr = new TBaseApi();

            OpenClientConnection(connectionString);
        }

        #endregion Constructor

        #region Public Properties

        public TBaseApi Svr
        {
            get { return _baseApiSvr; }
        }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// True only when the API object and its connection both exist and the connection reports
        /// that it is connected.
        /// </summary>
        protected bool IsOpen
        {
            get
            {
                if (_baseApiSvr != null)
                {
                    if (_baseApiSvr.Connection == null)
                        return false;
                    else if (!_baseApiSvr.Connection.IsConnected)
                        return false;

                    return true; //it has been set up
                }
                else
                    return false;
            }
        }

        #endregion Protected Properties

        #region Protected Methods
        /// <summary>
        /// Casts the request identity to WindowsIdentity; it is only called after
        /// IsWindowsAuthentication has confirmed that type. Being virtual, a subclass can return
        /// its own context.
        /// </summary>
        protected virtual WindowsImpersonationContext Impersonate()
        {
            return ((WindowsIdentity)HttpContext.Current.User.Identity).Impersonate();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// With UseIntegrated false and a profile present, the user ID, password and security label
        /// come from the CurrentUser, Access and SecurityLabel profile properties, each of which
        /// must hold a value or ToString throws. With no profile, or with UseIntegrated true, the
        /// string asks for integrated login.
        /// </summary>
        private string GetConnectionString(bool UseIntegrated)
        {
            SCConnectionStringBuilder strBuilder = null;

            strBuilder = new SCConnectionStringBuilder();
            strBuilder.Host = _serverName;
            strBuilder.Port = _serverPort;

            if (object.Equals(UseIntegrated, false))
            {
                if (HttpContext.Current.Profile != null)
                {
                    strBuilder.UserID = HttpContext.Current.Profile["CurrentUser"].ToString();
                    strBuilder.Password = HttpContext.Current.Profile["Access"].ToString();
                    strBuilder.SecurityLabelName = HttpContext.Current.Profile["SecurityLabel"].ToString();
                    strBuilder.AuthData = "";
                    strBuilder.Integrated = false;
                }
                else
                {
                    //something is wrong with the profile or the client is trying to spoof the login
                    strBuilder.Integrated = true;
                }
            }
            else
                strBuilder.Integrated = true;

            strBuilder.IsPrimaryLogin = true;

            return strBuilder.ConnectionString;
        }

        private void OpenClientConnection()
        {
            OpenClientConnection(null);
        }
        private void OpenClientConnection(string connectionString)
        {
            WindowsImpersonationContext ctx = null;

            try
            {
                bool useIntegrated = Utils.IsWindowsAuthentication();

                // CreateConnection must run first because Connection is read on the next line;
                // Open is only attempted when that connection is not already connected.
                _baseApiSvr.CreateConnection();

                if (!_baseApiSvr.Connection.IsConnected)
                {
                    // Impersonation covers just the Open call and is undone in the finally block
                    // even when Open throws; the rule is the same for the connection-string path.
                    if (useIntegrated && _impersonate)
                        ctx = Impersonate();

                    if (connectionString == null)
                        _baseApiSvr.Connection.Open(GetConnectionString(useIntegrated));
                    else
                        _baseApiSvr.Connection.Open(connectionString);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (ctx != null)
                    ctx.Undo();
            }
        }
        #endregion Private Methods

        #region IDisposable Members

        /// <summary>
        /// A second call finds the field already null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_baseApiSvr != null)
            {
                if (_baseApiSvr.Connection != null)
                    _baseApiSvr.Connection.Dispose();
                _baseApiSvr.DeleteConnection();
                _baseApiSvr = null;
            }
        }

        #endregion IDisposable Members
    }
}
