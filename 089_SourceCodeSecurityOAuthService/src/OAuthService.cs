/*
 * Hosts an OAuth token service that forwards its token and resource calls to a delegate object and
 * runs two background loops while the host server is running. Init wires up the security manager,
 * an optional logger, the delegate (a legacy implementation unless one was injected), the data
 * layer and a server monitor. The monitor's running event subscribes to an event-bus event and
 * starts both threads. Its deallocated event, or Unload, clears the volatile running flag that
 * both loops poll. One loop looks for refresh tokens nearing expiry at a configurable interval and
 * raises an event carrying an email context, which the subscription forwards to a mail event; the
 * other loop purges expired OAuth session states hourly, and admin refresh notices from the
 * delegate take the same event path.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Configuration;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Server.Services;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.EventBus.ClientRecorder;

using Event = SourceCode.EventBus.ClientRecorder.Event;

namespace SourceCode.Security.OAuth.Service
{
    /// <summary>
    /// Registered with the host under IOAuthService; the public token and resource methods below
    /// pass straight through to _oAuthServiceDelegate, so their behaviour lives in the delegate.
    /// </summary>
    [ServiceInterfaceType(typeof(IOAuthService))]
    public class OAuthService : HostableService, IOAuthService
    {
        /// <summary>
        /// Shared by both worker loops and the monitor handlers: set true in OnServerRunning, false
        /// in Unload and OnServerDeallocated. A loop only sees the change at its next check, which
        /// can be up to a full sleep (one minute or one hour) later.
        /// </summary>
        volatile bool _isRunning = false;
        /// <summary>
        /// Used both as the publisher name for event-bus calls and as the prefix of log sources.
        /// </summary>
        internal const string TYPE = "SourceCode.Security.OAuth.Service.OAuthService";
        /// <summary>
        /// Name passed to GetHostedService to look up the event service.
        /// </summary>
        internal const string EVENT_SERVICE_TYPE = "SourceCode.Hosting.Server.Services.EventService";
        Thread _refreshTokenExpirationWorkerThread;
        Thread _oAuthSessionStateWorkerThread;
        Event _mailEvent = new Event();
        /// <summary>
        /// Hours between expiration checks, read in Init from host configuration.
        /// </summary>
        int _checkExpirationInHours;
        IDataLayer _dataLayer;
        ISecurityManager _securityManager;
        /// <summary>
        /// Resolved lazily on first use. If the identity service is not hosted, it throws
        /// InvalidOperationException and nothing is cached, so the next access checks again.
        /// </summary>
        internal IIdentityService IdentityService
        {
            get
            {
                if (_identityService == null)
                {
                    if (_serviceMarshalling.IsServiceHosted(typeof(IIdentityService).ToString()))
                    {
                        _identityService = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService));
                    }
                    else throw new System.InvalidOperationException(String.Format(Resources.ServiceNotInitialized, typeof(IIdentityService).ToString()));
                }
                return _identityService;
            }
        }
        ServerMonitor _monitor;
        ILogger _logger;
        Guid _defaultSessionPrimaryCredentialId = Guid.Empty;
        /// <summary>
        /// Cached lazily from the default server session. Guid.Empty means not yet fetched, so a
        /// lookup that returns Guid.Empty is repeated on every access. Needs _securityManager, so
        /// it only works after Init.
        /// </summary>
        internal Guid DefaultSessionPrimaryCredentialId
        {
            get
            {
                if (_defaultSessionPrimaryCredentialId == Guid.Empty)
                {
                    _defaultSessionPrimaryCredentialId = _securityManager.GetSessionPrimaryCredentials(_securityManager.GetDefaultServerSession()).ID;
                }
                return _defaultSessionPrimaryCredentialId;
            }
        }
        /// <summary>
        /// Stays empty unless Init finds a "HostServer" connection string; GetFromAddress connects
        /// with this value.
        /// </summary>
        string _hostServerConnection = string.Empty;
        IServiceMarshalling _serviceMarshalling;
        IIdentityService _identityService;
        IOAuthServiceDelegate _oAuthServiceDelegate;

        /// <summary>
        /// Only the data layer is created here; the delegate is created later in Init because it
        /// needs the security manager and logger.
        /// </summary>
        public OAuthService() => _dataLayer = new DataLayer();
        /// <summary>
        /// Lets a data layer be injected; null is rejected at construction time.
        /// </summary>
        internal OAuthService(IDataLayer dataLayer)
        {
            if (dataLayer == null)
            {
                throw new System.ArgumentNullException(nameof(dataLayer));
            }
            _dataLayer = dataLayer;
        }
        /// <summary>
        /// With an injected delegate, Init skips creating the legacy one but still subscribes to
        /// its refresh event.
        /// </summary>
        internal OAuthService(IDataLayer dataLayer, IOAuthServiceDelegate oAuthServiceDelegate) : this(dataLayer)
        {
            if (oAuthServiceDelegate == null)
            {
                throw new System.ArgumentNullException(nameof(oAuthServiceDelegate));
            }
            _oAuthServiceDelegate = oAuthServiceDelegate;
        }

        /// <summary>
        /// Order matters: the security manager must be set before the default delegate and the
        /// configuration read use it. The logger is optional, and every later use goes through ?.
        /// </summary>
        public override void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serviceMarshalling = serviceMarshalling;
            _securityManager = _serviceMarshalling.GetSecurityManagerContext();
            if (_serviceMarshalling.IsServiceHosted(typeof(ILogger).ToString()))
            {
                _logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));
            }

            if (_oAuthServiceDelegate == null)
            {
                _oAuthServiceDelegate = new OAuthServiceLegacy(_securityManager, _dataLayer, _logger);
            }
            // Admin token refresh notices raised by the delegate are turned into email events by
            // OnAdminTokenRefreshEvent.
            _oAuthServiceDelegate.OnAdminTokenRefreshEvent += OnAdminTokenRefreshEvent;

            ConnectionStringSettings css = ConfigurationManager.ConnectionStrings["HostServer"];
            if (css != null)
            {
                _hostServerConnection = css.ConnectionString;
            }

            // The data layer is initialised with the host only when it implements IHostableType.
            if (_dataLayer is IHostableType)
            {
                ((IHostableType)_dataLayer).Init(serviceMarshalling, serverMarshaling);
            }

            // A missing or non-numeric value falls back to 24 hours; a configured "12" gives a
            // 12-hour interval.
            if (!int.TryParse(_securityManager.GetHostServerConfigurationValue("[OAUTHEXPIRECHECKHOURS]"), out _checkExpirationInHours))
            {
                _checkExpirationInHours = 24;
            }

            // Created last because its running handler starts threads that use the delegate,
            // logger and settings assigned above.
            _monitor = new ServerMonitor(_serviceMarshalling, _dataLayer);
            _monitor.ThisServerRunning += new EventHandler(OnServerRunning);
            _monitor.ThisServerDeallocated += new EventHandler(OnServerDeallocated);
            _monitor.Start();

            _logger?.LogMessage($"{TYPE}.Init", 1006, TYPE);
        }

        /// <summary>
        /// Only clears the flag; the worker threads are not joined and end after their current
        /// sleep.
        /// </summary>
        public override void Unload()
        {
            _isRunning = false;
            base.Unload();
        }

        /// <summary>
        /// Get the resolver context by using the session cookie.  If the refresh is close to expiring,
        /// then return a resolver context else return null.
        /// </summary>
        /// <param name="refreshTokenData">RefreshTokenData</param>
        /// <returns>OAuthServiceResolverContext context or null</returns>
        public OAuthServiceResolverContext GetResolverContext(RefreshTokenData refreshTokenData)
        {
            //Find the days left before expiring.
            int expiresInDays = refreshTokenData.RefreshTokenUpdatedUtc.AddDays(refreshTokenData.RefreshTokenExpiration).Subtract(DateTime.UtcNow).Days;

            //RefreshToken is not close to expiring.
            if (expiresInDays < 0 || expiresInDays >= refreshTokenData.ExpirationWarningDays) return null;

            //Get the OAuthResource
            OAuthResource oAuthResource = GetOAuthResource(refreshTokenData.ResourceID);

            //Build the state for the default session's credentials.
            var state = new OAuthState(DefaultSessionPrimaryCredentialId, refreshTokenData.ResourceID, refreshTokenData.ResourceAudience);

            //Get the token issue request 
            string tokenRequest = _oAuthServiceDelegate.GetAuthorizationRequest(oAuthResource, state);

            //Set the message and data
            string emailSubject = string.Format(Resources.Email_Subject, oAuthResource.ResourceName);

            // Body layout: the token's own expiring message, a blank line, the days-left line, a
            // blank line, the URL label, then the authorization request built by the delegate for
            // the default session credentials.
            StringBuilder emailMessage = new StringBuilder(refreshTokenData.ExpiringMessage);
            emailMessage.AppendLine();
            emailMessage.AppendLine();
            // expiresInDays comes from TimeSpan.Days, which truncates toward zero. With 20 days 23
            // hours left it shows 20. A token that expired less than a day ago gives 0, passes the
            // earlier check and is still reported.
            emailMessage.AppendLine(string.Format(Resources.Expires_In, expiresInDays));
            emailMessage.AppendLine();
            emailMessage.AppendLine(Resources.Refresh_Token_Url);
            emailMessage.AppendLine(tokenRequest);

            // Sender and recipients are looked up again for every context built.
            return new OAuthServiceResolverContext(emailSubject, emailMessage.ToString(), GetFromAddress(), GetToAddress());
        }

        /// <summary>
        /// Impersonate(IntPtr.Zero) reverts to the process identity while reading the default
        /// environment's "From Address" field; the using block restores the caller's identity when
        /// it ends.
        /// </summary>
        internal string GetFromAddress()
        {
            using (System.Security.Principal.WindowsImpersonationContext wesic = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var e = new EnvironmentSettingsManager(true))
                {
                    e.ConnectToServer(_hostServerConnection);
                    return e.GetDefaultEnvironmentFieldByName("From Address");
                }
            }
        }

        /// <summary>
        /// Recipients are the users found recursively in the "OAuth Notifications" group.
        /// </summary>
        internal string GetToAddress()
        {
            List<string> to = new List<string>();
            using (System.Security.Principal.WindowsImpersonationContext wesic = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                int id = IdentityService.GetIdentityIdFromName(new FQName("OAuth Notifications"), IdentityType.Group);
                ICollection<ICachedIdentity> members = IdentityService.GetIdentityMembers(id, IdentitySearchOptions.Recursive | IdentitySearchOptions.Users);
                foreach (ICachedIdentity identity in members)
                {
                    // Members with a missing or empty Email property are skipped. Two members with
                    // addresses a and b give "a;b", and no usable members give an empty string.
                    object value = identity.Properties["Email"];
                    if (value != null && !string.IsNullOrEmpty(value.ToString()))
                    {
                        to.Add(value.ToString());
                    }
                }
            }
            return string.Join(";", to);
        }

        public Guid GetOAuthResourceID(string resourceName)
        {
            return _oAuthServiceDelegate.GetOAuthResourceID(resourceName);
        }

        public OAuthResource GetOAuthResource(Guid resourceID)
        {
            return _oAuthServiceDelegate.GetOAuthResource(resourceID);
        }

        public OAuthResource GetOAuthResource(string resourceName)
        {
            return _oAuthServiceDelegate.GetOAuthResource(resourceName);
        }

        /// <summary>
        /// The session cookie is resolved to its primary credential ID before the delegate is
        /// called.
        /// </summary>
        public OAuthToken GetOAuthTokenBySession(string sessionCookie, Guid resourceID, string resourceAudience, bool forceTokenRefresh)
        {
            return _oAuthServiceDelegate.GetOAuthToken(_securityManager.GetSessionPrimaryCredentials(sessionCookie).ID, resourceID, resourceAudience, forceTokenRefresh);
        }

        [Obsolete("Use OAuthService.GetOAuthTokenBySession instead.")]
        public OAuthToken GetOAuthTokenByFQN(string fqn, Guid resourceID, string resourceAudience, bool forceTokenRefresh)
        {
            // The FQN is mapped to a credential ID, then to a primary credential ID string; new
            // Guid throws FormatException if that string is not a GUID.
            return _oAuthServiceDelegate.GetOAuthToken(new Guid(_securityManager.GetPrimaryCredentialID(_securityManager.GetCredentialID(fqn))), resourceID, resourceAudience, forceTokenRefresh);
        }

        public OAuthToken GetOAuthAppOnlyToken(Guid resourceId, string resourceAudience, bool forceTokenRefresh)
        {
            return _oAuthServiceDelegate.GetOAuthAppOnlyToken(resourceId, resourceAudience, forceTokenRefresh);
        }

        public OAuthToken GetOAuthToken(Guid primaryCredentialID, Guid resourceID, string resourceAudience, bool forceTokenRefresh)
        {
            return _oAuthServiceDelegate.GetOAuthToken(primaryCredentialID, resourceID, resourceAudience, forceTokenRefresh);
        }

        public OAuthToken GetOAuthAppOnlyTokenFromDB(Guid resourceID, string resourceAudience)
        {
            return _oAuthServiceDelegate.GetOAuthAppOnlyTokenFromDB(resourceID, resourceAudience);
        }

        public void DoOAuthTokenExchange(string authCode, string stateSessionId)
        {
            _oAuthServiceDelegate.DoOAuthTokenExchange(authCode, stateSessionId);
        }

        public string GetTokenRequest(OAuthResource oAuthResource, string authorizationCode)
        {
            return _oAuthServiceDelegate.GetTokenRequest(oAuthResource, authorizationCode);
        }

        public WebResponse GetResponseFromWebRequest(WebRequest webRequest, byte[] data)
        {
            return _oAuthServiceDelegate.GetResponseFromWebRequest(webRequest, data);
        }

        public OAuthToken GetOAuthTokenFromWebRequest(Uri oAuthEndpoint, byte[] data, string resource, string accessToken)
        {
            return _oAuthServiceDelegate.GetOAuthTokenFromWebRequest(oAuthEndpoint, data, resource, accessToken);
        }

        /// <summary>
        /// lastUpdated is loaded from the stored LastExpirationCheckEvent notification, so the
        /// interval carries over across restarts. With no stored record it stays MinValue and the
        /// first pass checks at once. If either lookup fails, the error is logged and the loop
        /// still runs.
        /// </summary>
        void RefreshTokenExpirationWorker()
        {
            DateTime lastUpdated = DateTime.MinValue;
            IEventService eventService = null;
            try
            {
                NotificationData notification = _oAuthServiceDelegate.GetNotification(OAuthEventType.LastExpirationCheckEvent);
                if (notification != null)
                {
                    lastUpdated = notification.LastUpdatedUTC;
                }

                // The event service is resolved before the loop, and reused on every pass once
                // it has been obtained.
                eventService = (IEventService)_serviceMarshalling.GetHostedService(EVENT_SERVICE_TYPE);
            }
            catch (Exception ex)
            {
                _logger?.LogErrorMessage($"{TYPE}.RefreshTokenExpirationWorker", ex.Message);
            }

            while (_isRunning)
            {
                try
                {
                    // Retries the event-service lookup on each pass until it succeeds.
                    if (eventService == null)
                    {
                        eventService = (IEventService)_serviceMarshalling.GetHostedService(EVENT_SERVICE_TYPE);
                    }
                    // Polled every 60 seconds. With 24 hours and a last check at 08:00, the next
                    // check runs on the first pass at or after 08:00 the next day.
                    if (DateTime.Compare(DateTime.UtcNow, lastUpdated.AddHours(_checkExpirationInHours)) >= 0)
                    {
                        // The timestamp is stored before tokens are processed, so a failure while
                        // processing still waits a full interval before the next attempt.
                        lastUpdated = DateTime.UtcNow;
                        _oAuthServiceDelegate.UpdateNotification(new NotificationData(OAuthEventType.LastExpirationCheckEvent, lastUpdated, null));
                        // Only tokens of the default session credentials are scanned.
                        // GetResolverContext returns null for tokens outside the warning window,
                        // and no event is raised for them.
                        var tokens = _oAuthServiceDelegate.GetExpirationTokens(DefaultSessionPrimaryCredentialId);
                        foreach (RefreshTokenData refreshTokenData in tokens)
                        {
                            //Resolver context
                            var eventContext = GetResolverContext(refreshTokenData);
                            if (eventContext != null)
                            {
                                //Raise the event.
                                eventService.RaiseEvent(TYPE, "OnAdminTokenRefresh", eventContext);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogErrorMessage($"{TYPE}.RefreshTokenExpirationWorker", ex.Message);
                }

                //Check again every 60 seconds.
                Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Registers the event name and then subscribes RaiseTokenRefreshEvent to it, so events
        /// raised under TYPE/"OnAdminTokenRefresh" reach the mail event. If no event service is
        /// found, nothing is registered.
        /// </summary>
        internal void RegisterEvents()
        {
            //Publish and subscribe to the token refresh event.
            IEventService eventService = (IEventService)_serviceMarshalling.GetHostedService(EVENT_SERVICE_TYPE);
            if (eventService != null)
            {
                eventService.RegisterEvent(TYPE, "OnAdminTokenRefresh");
                eventService.SubscribeEvent(TYPE, "OnAdminTokenRefresh", new EventServiceDelegate(RaiseTokenRefreshEvent));
            }
        }

        internal void RaiseTokenRefreshEvent(object eventData)
        {
            // Forwards the resolver context unchanged to the mail event, using fixed event
            // identifiers.
            _mailEvent.RaiseEvent(eventData, "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee", "AdminTokenRefreshEvent", "OnAdminTokenRefresh");
        }

        internal void OnServerRunning(object sender, EventArgs e)
        {
            // Set before the threads start; otherwise both loops would read false and exit at
            // once.
            _isRunning = true;

            try
            {
                RegisterEvents();

                _refreshTokenExpirationWorkerThread = new Thread(new ThreadStart(RefreshTokenExpirationWorker));
                _refreshTokenExpirationWorkerThread.Name = "REFRESHTOKENEXPIRATIONWORKER";
                _refreshTokenExpirationWorkerThread.Start();

                _oAuthSessionStateWorkerThread = new Thread(new ThreadStart(OAuthSessionStateWorker));
                _oAuthSessionStateWorkerThread.Name = "OAUTHSESSIONSTATEWORKER";
                _oAuthSessionStateWorkerThread.Start();
            }
            catch (Exception ex)
            {
                // Registration and thread start share this catch, so a registration failure is
                // logged and neither worker is started.
                _logger?.LogErrorMessage($"{TYPE}.OnServerAllocated", ex.Message, new MessageIdentityObject("system", Dns.GetHostEntry("").AddressList[0].ToString()));
            }
        }

        void OnServerDeallocated(object sender, EventArgs e)
        {
            try
            {
                // Clearing the flag ends both loops after their current sleep; the thread
                // references are dropped without joining the threads.
                _isRunning = false;
                _refreshTokenExpirationWorkerThread = null;
                _oAuthSessionStateWorkerThread = null;
            }
            catch (Exception ex)
            {
                _logger?.LogErrorMessage($"{TYPE}.OnServerDeallocated", ex.Message, new MessageIdentityObject("system", Dns.GetHostEntry("").AddressList[0].ToString()));
            }
        }

        internal void OAuthSessionStateWorker()
        {
            while (_isRunning)
            {
                try
                {
                    // The first purge runs as soon as the thread starts. A failure is logged and
                    // the loop continues with the next hourly pass.
                    _oAuthServiceDelegate.RemoveExpiredOAuthSessionStates();
                }
                catch (Exception ex)
                {
                    _logger?.LogErrorMessage($"{TYPE}.OAuthSessionStateWorker", ex.Message);
                }

                //Run once every hour
                Thread.Sleep(60000 * 60);
            }
        }

        /// <summary>
        /// Handles the delegate's admin refresh notice. It builds the same context type as the
        /// expiration loop and raises the same event name, so the email reaches
        /// RaiseTokenRefreshEvent through the subscription. Nothing is sent if the event service is
        /// not found.
        /// </summary>
        internal void OnAdminTokenRefreshEvent(string emailSubject, string emailBody)
        {
            //Raise an email event.

            //Get the eventService
            IEventService eventService = (IEventService)_serviceMarshalling.GetHostedService(EVENT_SERVICE_TYPE);
            if (eventService != null)
            {
                //Raise the token refresh email event
                eventService.RaiseEvent(TYPE, "OnAdminTokenRefresh", new OAuthServiceResolverContext(emailSubject, emailBody.ToString(), GetFromAddress(), GetToAddress()));
            }
        }
    }
}
