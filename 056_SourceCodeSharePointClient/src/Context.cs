using System;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Authentication;
using System.Security;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Wraps the SharePoint client context
    /// </summary>
    public class Context : IDisposable
    {
        #region [ fields]
        /// <summary>
        /// Created by one of the constructors and reused by every helper class that receives this
        /// Context.
        /// </summary>
        Microsoft.SharePoint.Client.ClientContext _clientContext;        
        bool _office365;
        SecureString _password;
        /// <summary>
        /// Never set to true in the shown code, so Dispose leaves the client context open.
        /// </summary>
        bool _disposeClientContext = false;

        Authenticate auth = new Authenticate();
        

        #endregion

        #region[properties]
        /// <summary>
        /// Gets the site URL.
        /// </summary>
        /// <value>
        /// The site URL.
        /// </value>
        public string SiteUrl
        {
            get { return _siteUrl; }
        }
        
        /// <summary>
        /// Gets a value indicating whether [office365].
        /// </summary>
        /// <value>
        /// <c>true</c> if [office365]; otherwise, <c>false</c>.
        /// </value>
        public bool Office365
        {
            get { return _office365; }
        }
        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username
        {
            get { return _username; }
        }
        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public SecureString Password
        {
            get { return _password; }
        }
        /// <summary>
        /// Gets the service time out.
        /// </summary>
        /// <value>
        /// The service time out.
        /// </value>
        public int ServiceTimeOut
        {
            get { return _serviceTimeOut; }
        }
        /// <summary>
        /// Gets the client context.
        /// </summary>
        /// <value>
        /// The client context.
        /// </value>
        public ClientContext ClientContext
        {
            get { return _clientContext; }
        }
        #endregion

        #region [ private local vars]

        string _siteUrl = String.Empty;
        string _username = String.Empty;
        /// <summary>
        /// int.MinValue only until a constructor runs; every constructor overwrites it.
        /// </summary>
        int _serviceTimeOut = int.MinValue;

        #endregion

        #region [constructors]

        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="serviceTimeOut">The service time out.</param>
        public Context(string siteUrl, int serviceTimeOut)
        {
            _siteUrl = siteUrl;          
            _serviceTimeOut = serviceTimeOut;
            // No username means the authenticator's default credentials are used.
            _clientContext = auth.GetAuthenticatedContext(siteUrl);
            setBasicContextProperties(serviceTimeOut);
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="serviceTimeOut">The service time out.</param>
        public Context(string siteUrl, string username, SecureString password, int serviceTimeOut)
        {
            _siteUrl = siteUrl;
            _username = username;
            _password = password;            
            _serviceTimeOut = serviceTimeOut;
            // The office365 flag is passed as false, so this overload always authenticates as
            // on-premises.
            _clientContext = auth.GetAuthenticatedContext(siteUrl, username, password, false);
            setBasicContextProperties(serviceTimeOut);
            
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="office365">if set to <c>true</c> [office365].</param>
        /// <param name="serviceTimeOut">The service time out.</param>
        public Context(string siteUrl, string username, SecureString password, bool office365, int serviceTimeOut)
        {
            _siteUrl = siteUrl;
            _username = username;
            _password = password;
            _office365 = office365;
            _serviceTimeOut = serviceTimeOut;
            _clientContext = auth.GetAuthenticatedContext(siteUrl, username, password, office365);
            setBasicContextProperties(serviceTimeOut);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Context"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="existingContext">The existing context.</param>
        public Context(string siteUrl, Context existingContext)
        {
            _siteUrl = siteUrl;
            _office365 = existingContext.Office365;
            _username = existingContext.Username;
            _password = existingContext.Password;            
            _serviceTimeOut = existingContext.ServiceTimeOut;

            // A context built from one with no username again uses default credentials, so the new
            // site is reached the same way as the original.
            if (String.IsNullOrEmpty(_username))
            {
                _clientContext = auth.GetAuthenticatedContext(siteUrl);
            }
            else
            {
                _clientContext = auth.GetAuthenticatedContext(siteUrl, _username, _password, _office365);
            }

            // The new connection keeps the original's timeout and credentials; only the site URL
            // changes.
            setBasicContextProperties(existingContext.ServiceTimeOut);
        }
        #endregion

        #region [ private methods]



        /// <summary>
        /// Every constructor ends here, so building a Context always costs one server round trip
        /// and fails right away on a bad URL or bad credentials.
        /// </summary>
        private void setBasicContextProperties(int serviceTimeOut)
        {
            // Reads the field rather than the parameter; the constructors set both to the same
            // value first.
            _clientContext.RequestTimeout = _serviceTimeOut;            
            instantiateBasicSiteAndWeb();
        }

        private void instantiateBasicSiteAndWeb()
        {
            // Site and Web properties are loaded now so later callers can read ids, URLs and the
            // title without another query.
            _clientContext.Load(_clientContext.Site
                , s => s.Id
                , s => s.Url
                , s => s.ServerRelativeUrl);
            _clientContext.Load(_clientContext.Web
                , w => w.Description
                , w => w.Id
                , w => w.Title
                , w => w.ServerRelativeUrl);
            _clientContext.ExecuteQuery();
        }

        #endregion


        #region [ disposable]

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or 
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (_disposeClientContext)
            {
                if (_clientContext != null)
                    _clientContext.Dispose();
            }
        }
        #endregion
    }
}
