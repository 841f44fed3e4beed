namespace SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Globalization;
    using System.Linq;
    using System.Security.Principal;
    using System.Text;
    using Microsoft.Exchange.WebServices.Autodiscover;
    using Microsoft.Exchange.WebServices.Data;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using System.Management.Automation;

    /// <summary>
    /// The base class for creating helpers for Exchange 
    /// </summary>
    public abstract class ShellHelperBase : MarshalByRefObject
    {
        #region Fields

        private bool _enforceImpersonation;
        private bool _isClientWindows;
        private bool _isServiceAccount;
        private string _ewsUri;
        private readonly object _remotingSync = new object();
        private int _activeRemoteCalls;

        /// <summary>
        /// Each thread gets its own context, so concurrent calls on one helper do not share it. It
        /// is set only while InvokeWithURL or Invoke&lt;T&gt; runs and is cleared in
        /// InvokeWithURL's finally.
        /// </summary>
        [ThreadStatic]
        private static ShellExecutionContext _context;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellHelperBase" /> class
        /// using the given configuration.
        /// </summary>
        /// <param name="serviceConfiguration">The service configuration.</param>
        public ShellHelperBase(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceConfiguration serviceConfiguration)
        {
            _enforceImpersonation = serviceConfiguration.ServiceAuthentication.EnforceImpersonation;
            _ewsUri = serviceConfiguration["Exchange EWS URL"] as string;
            _isServiceAccount = serviceConfiguration.ServiceAuthentication.AuthenticationMode == ServiceSDK.Types.AuthenticationMode.ServiceAccount;

            // When the setting is absent, integrated Windows delegation is assumed. Any value
            // other than "ClientWindows" turns it off, and with it the retry as the service
            // identity in InvokeWithURL.
            var delegationContext = ConfigurationManager.AppSettings["DelegationContext"];
            if (delegationContext == null)
            {
                // this is the default behavior: automatically use integrated security when available
                _isClientWindows = true;
            }
            else
            {
                _isClientWindows = delegationContext == "ClientWindows";
            }
            // Boolean.Parse throws if the setting is missing or not "true"/"false"
            // (case-insensitive), so both settings must be present for construction to succeed.
            UseAutoDiscovery = Boolean.Parse(serviceConfiguration["Use Auto Discovery"].ToString());
            IsExchangeOnline = Boolean.Parse(serviceConfiguration["Is Exchange Online"].ToString());
            // Only Exchange Online keeps explicit credentials. Invoke<T> passes them to the
            // context, and they stay null otherwise.
            if (IsExchangeOnline)
            {
                ExecutionAccount = serviceConfiguration.ServiceAuthentication.UserName;
                ExecutionPassword = serviceConfiguration.ServiceAuthentication.Password;
            }
        }

        #endregion Constructors

        #region properties

        public bool UseAutoDiscovery { get; set; }

        public bool IsExchangeOnline { get; set; }

        public string ExecutionAccount { get; set; }

        public string ExecutionPassword { get; set; }

        #endregion properties

        #region General support

        private static string GetUsername()
        {
            using (var wi = WindowsIdentity.GetCurrent())
            {
                // Anonymous or unnamed identities are rejected, because the name is used both as
                // the script user and as the key for cached credentials.
                if (wi == null || !wi.IsAuthenticated || String.IsNullOrEmpty(wi.Name))
                {
                    throw new InvalidOperationException(Properties.Resources.WindowsAccountRequired);
                }
                return wi.Name;
            }
        }

        /// <summary>
        /// Gets the execution context to use.
        /// </summary>
        protected ShellExecutionContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Gets the domain controller if one is configured.
        /// </summary>
        protected string DomainController
        {
            get { return Context.DomainController; }
        }

        /// <summary>
        /// Invokes the given delegate in a new application domain.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <typeparam name="TState">The type of state.</typeparam>
        /// <param name="func">The delegate to invoke.</param>
        /// <param name="state">An optional state to be passed to the delegate.</param>
        protected T Invoke<T, TState>(Func<ShellExecutionContext, TState, T> func, TState state)
        {
            // A configured URL that is not absolute skips this block without logging. Control then
            // falls to autodiscovery, or to the "not enabled" error below.
            try
            {
                Uri ewsUriWithFormat;
                if (Uri.TryCreate(_ewsUri, UriKind.Absolute, out ewsUriWithFormat))
                {
                    return InvokeWithURL<T, TState>(func, state, ewsUriWithFormat.AbsoluteUri);
                }
            }
            catch (Exception)
            {
                ILogger logger = GetLogger();
                logger.LogErrorMessage("Exchange Services", Properties.Resources.errorExchangeServiceFailed);
                // A failure with the configured URL is rethrown unchanged unless autodiscovery can
                // take over.
                if (UseAutoDiscovery)
                {
                    logger.LogWarningMessage("Exchange Services", Properties.Resources.warningAutodiscoverUsed);
                }
                else
                {
                    throw;
                }
            }
            if (UseAutoDiscovery)
            {
                ArrayList autoDiscoveryExceptionList = new ArrayList();
                StringBuilder buildException = new StringBuilder();
                // AD lookup with the claims created from the current user
                // it will use the Email address of the user to do the quesry in AD
                // it will find the server FQDN under different RDN if configured
                // it is the recommended method
                try
                {
                    // The discovered URL replaces the configured one in this instance, so later
                    // calls try the discovered endpoint first.
                    _ewsUri = AutodiscoverEWSUrl();
                    return InvokeWithURL<T, TState>(func, state, _ewsUri);
                }
                catch (Exception inner)
                {
                    autoDiscoveryExceptionList.Add(inner);
                    buildException.AppendLine(Properties.Resources.errorAutodiscoverFailed);
                    buildException.AppendLine(inner.ToString());
                }

                String serverName = null;
                try
                {
                    // build the EWS endPoint as
                    // https://ServerName/ews/
                    // get the ServerName from the automatically finded URL because we dont have control on the Format.
                    // Exchange will decide.
                    serverName = GetServerNameFromAutodiscoverEwsUrl();
                    // This second attempt reuses the URL from the step above, whether discovered
                    // or configured, and only overrides the server name taken from the response
                    // header.
                    return InvokeWithURL<T, TState>(func, state, _ewsUri, serverName);
                }
                catch (Exception inner)
                {
                    autoDiscoveryExceptionList.Add(inner);
                    buildException.AppendLine(Properties.Resources.errorAlternateAutodiscoverFailed);
                    buildException.AppendLine(inner.ToString());
                }

                // Both autodiscovery failures are kept, in order, so neither is lost when
                // reporting.
                throw new Exception(buildException.ToString(), new ExceptionCollection(autoDiscoveryExceptionList));
            }
            else
            {
                // Reached only when the configured URL is not absolute and autodiscovery is off.
                throw new Exception(Properties.Resources.errorAutodiscoverServiceNotEnabled);
            }
        }

        /// <summary>
        /// Invokes the given delegate in a new application domain.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <typeparam name="TState">The type of state.</typeparam>
        /// <param name="func">The delegate to invoke.</param>
        /// <param name="state">An optional state to be passed to the delegate.</param>
        /// <param name="url">URL to use for the `url` script parameter.</param>
        /// <param name="serverName">Optional server name that overrides what is used for the `serverName` script parameter.</param>
        protected T InvokeWithURL<T, TState>(Func<ShellExecutionContext, TState, T> func, TState state, String url, String serverName = null)
        {
            lock (_remotingSync)
            {
                _activeRemoteCalls++;
            }
            try
            {
                var username = (string)null;
                // A caller name is passed to the script only when impersonation is enforced and
                // the service is not running as its service account. Otherwise the context
                // receives null.
                if (_enforceImpersonation && !_isServiceAccount)
                {
                    username = GetUsername();
                }
                // Impersonate(false) returns null unless impersonation is enforced. A using block
                // on null does nothing, so the call then runs as the current thread identity.
                using (Impersonate(false))
                using (var appDomain = new DisposableAppDomain("ExchangeHelperDomain"))
                using (_context = appDomain.CreateInstanceAndUnwrap<ShellExecutionContext>())
                {
                    _context.IsExchangeOnline = IsExchangeOnline;
                    _context.UseAutoDiscovery = UseAutoDiscovery;
                    _context.Initialize(url, username, this, serverName);
                    return _context.Invoke<T, TState>(func, state);
                }
            }
            catch (Exception exc)
            {
                // A retry happens only when delegation is allowed, not enforced, and the first
                // attempt ran under the caller's identity. Enforced or service-account modes fail
                // at once.
                if (_isClientWindows && !_enforceImpersonation && !_isServiceAccount)
                {
                    // assume the administrator did not enforce delegation
                    // so, first attempt was as the current user, and now we attempt as the service instance.
                    try
                    {
                        // Here Impersonate(true) reverts to the process identity, because this
                        // branch is reached only when the service is not running as its service
                        // account.
                        using (Impersonate(true))
                        using (var appDomain = new DisposableAppDomain("ExchangeHelperDomain"))
                        using (_context = appDomain.CreateInstanceAndUnwrap<ShellExecutionContext>())
                        {
                            _context.IsExchangeOnline = IsExchangeOnline;
                            _context.UseAutoDiscovery = UseAutoDiscovery;
                            // The username is null so the retry runs as the service identity
                            // rather than as the caller.
                            _context.Initialize(url, null, this, serverName);
                            return _context.Invoke<T, TState>(func, state);
                        }
                    }
                    catch (Exception innerExc)
                    {
                        // throw both exceptions for the benefit of troubleshooting
                        // note: inner exception will be the original exception
                        var exceptionList = new ArrayList();
                        // The original exception comes first, then the retry failure. Both
                        // messages are joined in the outer message.
                        exceptionList.Add(exc);
                        exceptionList.Add(innerExc);
                        var message = new StringBuilder();
                        message.AppendLine(Properties.Resources.MultipleErrors);
                        message.AppendLine(exc.Message);
                        message.AppendLine();
                        message.AppendLine(innerExc.Message);
                        throw new Exception(message.ToString(), new ExceptionCollection(exceptionList));
                    }
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // This runs after every attempt, including the retry. It clears the thread's
                // context and, once no other call is in progress, disconnects this object, which
                // was handed to the other app domain through Initialize.
                _context = null;
                lock (_remotingSync)
                {
                    if (--_activeRemoteCalls == 0)
                    {
                        System.Runtime.Remoting.RemotingServices.Disconnect(this);
                    }
                }
            }
        }

        /// <summary>
        /// Invokes the given delegate in a new application domain.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <param name="func">The delegate to invoke.</param>
        protected T Invoke<T>(Func<ShellExecutionContext, T> func)
        {
            // This overload uses the execution account and password. It has no retry as the
            // service identity and does not disconnect this object afterwards.
            using (var appDomain = new DisposableAppDomain("ExchangeHelperDomain"))
            using (_context = appDomain.CreateInstanceAndUnwrap<ShellExecutionContext>())
            {
                _context.IsExchangeOnline = IsExchangeOnline;
                _context.UseAutoDiscovery = UseAutoDiscovery;
                _context.Initialize(_ewsUri, ExecutionAccount, ExecutionPassword);
                return _context.Invoke<T>(func);
            }
        }

        /// <summary>
        /// Reverting to the process identity happens when impersonation is enforced, or when the
        /// caller asks for it and the service is not running as its service account. Null means no
        /// change of identity.
        /// </summary>
        private IDisposable Impersonate(bool forceRevert)
        {
            if (_enforceImpersonation)
            {
                // forcing impersonation if we want to enforce constrained delegation.
                return WindowsIdentity.Impersonate(IntPtr.Zero);
            }
            else
            {
                // we are considering the impersonation optional, so forceRevert may be overriden
                if (forceRevert && !_isServiceAccount)
                {
                    // forcing user to revert
                    return WindowsIdentity.Impersonate(IntPtr.Zero);
                }
            }

            return null;
        }
        #endregion General support

        #region Escaping support methods

        /// <summary>
        /// Stringifies the specified value for use in a script.
        /// </summary>
        /// <param name="value">The string value.</param>
        protected internal static string Stringify(string value)
        {
            // Null maps to the PowerShell $null variable and the empty string maps to ''. Anything
            // else is double-quoted and escaped, for example a$b becomes "a`$b".
            if (value == null)
            {
                return "$null";
            }
            else if (value == String.Empty)
            {
                return "''";
            }
            else
            {
                return @"""" + Escape(value) + @"""";
            }
        }

        /// <summary>
        /// Escapes the specified value for PowerShell.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        protected internal static string Escape(string value)
        {
            // Null and empty values are returned as they are.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            var builder = new StringBuilder(value.Length);
            for (int ix = 0; ix < value.Length; ix++)
            {
                var ch = value[ix];
                // Backtick is PowerShell's escape character. Escaping $, quotes and the backtick
                // itself stops expansion inside a double-quoted string, so `` must stay in the
                // table with the others.
                switch (ch)
                {
                    case '\r': builder.Append("`r"); break;
                    case '\n': builder.Append("`n"); break;
                    case '\t': builder.Append("`t"); break;
                    case '\a': builder.Append("`a"); break;
                    case '\b': builder.Append("`b"); break;
                    case '\'': builder.Append("`'"); break;
                    case '\"': builder.Append("`\""); break;
                    case '`': builder.Append("``"); break;
                    case '$': builder.Append("`$"); break;
                    case '\0': builder.Append("`0"); break;
                    default: builder.Append(ch); break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Carries out extraction of values for a given list for managed properties from the request.
        /// </summary>
        /// <param name="executeCommandResult">The results to analyze.</param>
        /// <param name="returnProperties">The properties we are looking for.</param>
        /// <returns>The Name and Value of the properties</returns>
        protected static List<Dictionary<string, object>> ExtractPropertiesAndValues(ICollection<PSObject> executeCommandResult, HashSet<string> returnProperties)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            foreach (var record in executeCommandResult)
            {
                Dictionary<string, object> properties = new Dictionary<string, object>();
                // Only the requested names are copied. A record with none of them still adds an
                // empty dictionary, so the result has one entry per record.
                foreach (var property in record.Properties)
                {
                    if (returnProperties.Contains(property.Name))
                    {
                        try
                        {
                            // Script members and non-gettable properties are recorded as null
                            // rather than read, which keeps the key present without evaluating
                            // them.
                            if (property.IsGettable && property.MemberType != PSMemberTypes.ScriptMethod && property.MemberType != PSMemberTypes.ScriptProperty)
                            {
                                properties.Add(property.Name, property.Value);
                            }
                            else
                            {
                                properties.Add(property.Name, null);
                            }
                        }
                        catch (Exception inner)
                        {
                            // Any failure while reading or adding a property, such as a duplicate
                            // name, is reported with that property's name.
                            throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, Properties.Resources.errorPowerShellUnexpectedResult, property.Name), inner);
                        }
                    }
                }
                result.Add(properties);
            }
            return result;
        }

        #endregion Escaping support methods

        #region AutoDiscovery support

        /// <summary>
        /// Return the logger for this service.
        /// </summary>
        private ILogger GetLogger()
        {
            return (ILogger)((IServiceMarshalling)HostServerContext.Current.GetService(typeof(IServiceMarshalling))).GetHostedService(typeof(Logger));
        }

        /// <summary>
        /// Convenience method for the lookup of the endpoint URL.
        /// </summary>
        private string AutodiscoverEWSUrl()
        {
            var username = GetUsername();

            var identitySvc = (IIdentityService)HostServerContext.Current.GetService(typeof(IIdentityService));
            var security = (ISecurityManager)HostServerContext.Current.GetService(typeof(ISecurityManager));
            // The caller's Windows name is resolved to the host's identity record to obtain the
            // mailbox email address used for discovery.
            FQName fqname = security.GetFullyQualifiedName(username);
            ICachedIdentity identity = identitySvc.GetIdentityFromName(fqname, IdentityType.User, null);
            string userEmailAddress = string.Empty;

            if (identity != null)
            {
                userEmailAddress = identity.Properties["Email"].ToString();
            }

            if (String.IsNullOrEmpty(userEmailAddress))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.errorEmailAlternateAutodiscover, username));
            }
            // retrieve the mailbox password to connect to AD
            String mailboxPassword = null;
            // With enforced impersonation, the credential lookup and its database connection run
            // as the process identity instead of the caller.
            using (Impersonate(false))
            {
                // The username is replaced by the one stored with the cached credential, so the
                // split below uses the stored name.
                GetCredentials(ref username, out mailboxPassword);
            }

            // the credentials to access via ews doesnt support claims
            ExchangeService exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
            int firstPosition = username.LastIndexOf('\\');
            if (firstPosition > 0)
            {
                exchangeService.Credentials = new WebCredentials(username.Substring(firstPosition + 1), mailboxPassword, username.Substring(0, firstPosition));
            }
            else
            {
                exchangeService.Credentials = new WebCredentials(username, mailboxPassword);
            }
            // This is turned off so that the cached credentials, not the process identity, are
            // sent.
            exchangeService.UseDefaultCredentials = false;
            try
            {
                exchangeService.AutodiscoverUrl(userEmailAddress, RedirectionUrlValidationCallback);
            }
            catch (Exception)
            {
                // The original exception is dropped, and only the email address appears in the
                // message.
                throw new Exception(string.Format(CultureInfo.InvariantCulture,
                   Properties.Resources.errorAutodiscoverFail, userEmailAddress));
            }
            return exchangeService.Url.ToString();
        }

        private string GetServerNameFromAutodiscoverEwsUrl()
        {
            // get the username and construct 8the claim
            var username = GetUsername();

            var identitySvc = (IIdentityService)HostServerContext.Current.GetService(typeof(IIdentityService));
            var security = (ISecurityManager)HostServerContext.Current.GetService(typeof(ISecurityManager));
            FQName fqname = security.GetFullyQualifiedName(username);
            ICachedIdentity identity = identitySvc.GetIdentityFromName(fqname, IdentityType.User, null);
            string userEmailAddress = string.Empty;

            if (identity != null)
            {
                userEmailAddress = identity.Properties["Email"].ToString();
            }

            if (String.IsNullOrEmpty(userEmailAddress))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.errorEmailAlternateAutodiscover, username));
            }

            // retrieve the mailbox password to connect to AD
            String mailboxPassword = null;
            using (Impersonate(false))
            {
                GetCredentials(ref username, out mailboxPassword);
            }

            // the AutodiscoverService uses the same approach to do the lookup as the AD Auto Discovery
            // note this requires the email value of the current user.
            // This retrieves the candidateAddresses, and the FQDN of the endpoint, but does not build the SOAP XHR Format until the caller indicates.

            // creating the autodiscoveryService
            AutodiscoverService autoDiscoveryService = new AutodiscoverService();

            // important otherwise the header we need will be empty
            autoDiscoveryService.TraceEnabled = true;
            // The service connection point lookup in the directory is tried as well as the
            // DNS-based endpoints.
            autoDiscoveryService.EnableScpLookup = true;

            // providing callback to verify ssl connection
            autoDiscoveryService.RedirectionUrlValidationCallback = RedirectionUrlValidationCallback;

            // the credentials to access via ews doesnt support claims
            int firstPosition = username.LastIndexOf('\\');
            if (firstPosition > 0)
            {
                autoDiscoveryService.Credentials = new WebCredentials(username.Substring(firstPosition + 1), mailboxPassword, username.Substring(0, firstPosition));
            }
            else
            {
                autoDiscoveryService.Credentials = new WebCredentials(username, mailboxPassword);
            }
            string ewsServerName = null;
            try
            {
                // using the email + claims
                // do the lookup on SOAP XHR format Request with the UserSettingendpoint
                // this will redirects until redirection matches the criteria
                //  100% of the Request performed by the Autodiscover service
                autoDiscoveryService.GetUserSettings(userEmailAddress,
                    UserSettingName.InternalEcpUrl
                );

                // CalculatedBETarget is not avaible here. We need to look in the Response header of the most recent call
                // http://msdn.microsoft.com/en-us/library/ff601500(v=sql.100).aspx
                autoDiscoveryService.HttpResponseHeaders.TryGetValue("X-CalculatedBETarget", out ewsServerName);
            }
            catch (Exception)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture,
                   Properties.Resources.errorAutodiscoverFail, userEmailAddress));
            }
            return ewsServerName;
        }

        /// <summary>
        /// This exists just to validate the callback, we dont use the parameter to determine what URL do allow.
        /// if the URL point to an HTTPS address, its allowed
        /// </summary>
        /// <param name="redirectionUrl">The URL</param>
        /// <returns>True if connection is HTTPS; otherwise False.</returns>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            // A relative or malformed redirection URL makes the Uri constructor throw, which
            // aborts discovery.
            var redirectionUri = new Uri(redirectionUrl);
            // Any https target is accepted, and every other scheme is refused.
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        internal void GetCredentials(ref string username, out string password)
        {
            Guid guid;
            // The HostServerDB connection string must exist in the configuration, or this throws
            // before any query runs.
            using (var cn = new SqlConnection(ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString))
            {
                cn.Open();
                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "[HostServer].[DiscoverCachedCredentialID]";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Username", username);
                    // Only credentials cached by the SSPI security provider are matched.
                    cmd.Parameters.AddWithValue("@RequiredProviderClassName", "SourceCode.Hosting.SecurityProviders.SSPI");
                    using (var rd = cmd.ExecuteReader())
                    {
                        // No row and a null id are both reported as "credential not found" for the
                        // given user.
                        if (!rd.Read())
                        {
                            throw new InvalidOperationException(string.Format(Properties.Resources.CredentialNotFound, username));
                        }
                        // Only the first column of the first row is read, so if several rows
                        // match, the first one wins.
                        SqlGuid credID = rd.GetSqlGuid(0);
                        if (credID.IsNull)
                        {
                            throw new InvalidOperationException(string.Format(Properties.Resources.CredentialNotFound, username));
                        }
                        guid = credID.Value;
                    }
                }
            }
            var security = (ISecurityManager)HostServerContext.Current.GetService(typeof(ISecurityManager));
            EncryptedCredentials creds = security.GetEncryptedCredentials(guid);
            // The ref username is replaced here, so callers must use the returned name from this
            // point on.
            username = creds.EncryptedUserName;
            password = creds.EncryptedPassword;
        }

        #endregion
    }
}
