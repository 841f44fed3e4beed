/*
 * Hooks the ASP.NET application lifecycle for the forms web application. Application_Start reads
 * security and redirect settings from appSettings into static fields, and subscribes to the
 * federated-authentication module events and to the AppDomain assembly-resolve event. Requests
 * then pass through BeginRequest (Server header removal, lazy feature loading, UI culture),
 * AuthorizeRequest (designer access and allowed-container checks with a cached grant per user),
 * PostMapRequestHandler (a one-time hosting configuration check) and EndRequest (logging-scope
 * flush, per-request connection cleanup, redirect query trimming). Application_Error maps
 * exceptions to the logout, licence, not-found or generic error pages. GetVaryByCustomString
 * builds output-cache keys from browser, user version, culture and read rights. The static fields
 * are shared by every request in the app domain, so values set at start-up apply to all of them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Web.Administration;
using SourceCode.Caching;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Client;
using SourceCode.Forms.Logger;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using FederatedAuthentication = System.IdentityModel.Services.FederatedAuthentication;
using SessionAuthenticationModule = System.IdentityModel.Services.SessionAuthenticationModule;

namespace SourceCode.Forms
{
    /// <summary>
    /// ASP.NET creates a pool of application instances and reuses them across requests, so state
    /// shared by all requests lives in static fields, while _satelliteAssembliesPaths is held per
    /// instance.
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// Bit tested against each object-rights value in GetVaryByCustomString; a right counts as
        /// readable only when this bit is set, e.g. 0x81 &amp; 0x80 equals 0x80 and passes, while
        /// 0x01 &amp; 0x80 is 0 and fails.
        /// </summary>
        private const long ReadSecurityRight = 128L;

        /// <summary>
        /// Assemblies found by ResolveAssembly, keyed by the exact requested name and guarded by
        /// locking on this dictionary, since the resolve event can fire on several threads at once.
        /// Failed lookups are not stored, so they are searched again on every later request for
        /// that name.
        /// </summary>
        private static readonly Dictionary<string, Assembly> _resolvedAssemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Per-user expiry of a successful allowed-container check in Application_AuthorizeRequest;
        /// values are local times from DateTime.Now and are compared with DateTime.Now.
        /// </summary>
        private static SourceCode.Caching.Cache<string, DateTime> _allowedUsers = new SourceCode.Caching.Cache<string, DateTime>(500);

        /// <summary>
        /// Set once a Page request passes all three checks in Application_PostMapRequestHandler;
        /// after that the checks are skipped for the life of the app domain.
        /// </summary>
        private static bool _havePassedConfigurationCheck;

        /// <summary>
        /// This flag and the two below cache the pipeline, authentication and anonymous-designer
        /// probes, with null meaning not yet computed. Each is filled on the first request and
        /// never reset, so a changed IIS setting is seen only after the app domain restarts.
        /// </summary>
        private static bool? _isIntegrated;

        private static bool? _isAnonymousDesigner;

        private static bool? _isFormsAndWindowsAuthEnabled;
        
        private string[] _satelliteAssembliesPaths;
        /// <summary>
        /// Splits the SatelliteAssembliesPath appSetting on semicolons on first use and drops empty
        /// entries, e.g. "bin\Lang;;D:\Res" gives two paths. It is first read from ResolveAssembly,
        /// not at start-up.
        /// </summary>
        private string[] SatelliteAssembliesPaths
        {
            get
            {
                if (_satelliteAssembliesPaths == null)
                {
                    _satelliteAssembliesPaths = ConfigurationManager.AppSettings["SatelliteAssembliesPath"].Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                }

                return _satelliteAssembliesPaths;
            }
        }

        private static readonly Guid _spIntegrationHelperMethodsGuid = Guid.Parse("f343a8d0-c7c6-4ad1-b72d-07ed5b568c46");

        /// <summary>
        /// How long a positive allowed-container result is trusted before it is checked again; read
        /// from Forms.Security.AllowedDuration in seconds, default 300 (five minutes).
        /// </summary>
        private static TimeSpan _allowedDuration;

        /// <summary>
        /// Trimmed container names from Forms.Security.AllowedContainers; an empty array means
        /// every authenticated user passes the container check.
        /// </summary>
        private static string[] _allowedUserContainers;

        /// <summary>
        /// Absolute virtual path of the not-authorized page with ~ replaced by the application
        /// path, e.g. "~/NotAuthorised.aspx" under "/Forms" becomes "/Forms/NotAuthorised.aspx".
        /// </summary>
        private static string _notAuthorizedUrl;

        /// <summary>
        /// Compared with Request.FilePath in Application_AuthorizeRequest so that the logout page
        /// stays reachable for users who fail the designer check.
        /// </summary>
        private static string _formsLogoutUrl;

        /// <summary>
        /// When true (the default), EndRequest strips every query parameter except ReturnUrl from
        /// 302 redirects that carry one.
        /// </summary>
        private static bool _removeNonReturnUrlParametersOnRedirect;

        /// <summary>
        /// The _trust/spauthorize.aspx path under the application, exempted from the designer check
        /// in the same way as the logout page.
        /// </summary>
        private static string _spAuthUrl;

        /// <summary>
        /// Path fragments that trigger UI culture selection in BeginRequest; they are matched with
        /// Contains, so ".aspx" or ".ashx" anywhere in the path qualifies.
        /// </summary>
        private static string[] _allowedRequestTypesForTranslationList = new[] { ".ashx", ".aspx" };

        /// <summary>
        /// UTC time recorded at the start of Application_Start.
        /// </summary>
        internal static DateTime ApplicationStarted { get; private set; }

        /// <summary>
        /// Shared set filled by EnsureFeatures on the first request that finds it empty;
        /// FeatureEnabled and GetVaryByCustomString read it.
        /// </summary>
        internal static HashSet<string> EnabledFeatures => Features.EnabledFeatures;

        protected void Application_Start(object sender, EventArgs e)
        {
            ApplicationStarted = DateTime.UtcNow;
            Logging.Instance.WriteToLog(LoggingCategoryType.Main, "Global", "Application_Start", "Start", LogType.Info);

            CacheControl.Init();

            // If Forms Authentication is turned on - bind event to change session token validity
            // when the persistence flag of the Forms ticket is changed.
            if (FederatedAuthentication.WSFederationAuthenticationModule != null)
            {
                // The federation handlers are attached only when the WS-Federation module is
                // configured. The session module's token event is wired in the same block, so
                // without WS-Federation the expiry handling in
                // SessionAuthenticationModule_SessionSecurityTokenReceived never runs.
                FederatedAuthentication.WSFederationAuthenticationModule.AuthorizationFailed += WSFederationAuthenticationModule_AuthorizationFailed;
                FederatedAuthentication.SessionAuthenticationModule.SessionSecurityTokenReceived += SessionAuthenticationModule_SessionSecurityTokenReceived;
                FederatedAuthentication.WSFederationAuthenticationModule.SignInError += WSFederationAuthenticationModule_SignInError;
                FederatedAuthentication.WSFederationAuthenticationModule.RedirectingToIdentityProvider += WSFederationAuthenticationModule_RedirectingToIdentityProvider;
            }

            // Registered on the AppDomain, so ResolveAssembly handles failed loads for the whole
            // application, not only those inside a request.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            _notAuthorizedUrl = (ConfigurationManager.AppSettings["UnauthorisedAccessPath"] ?? "~/NotAuthorised.aspx").Replace("~", HttpRuntime.AppDomainAppVirtualPath);
            // Splits on commas or semicolons, trims, and drops blanks, e.g. " Admins ;
            // Designers,," gives ["Admins", "Designers"].
            _allowedUserContainers = (ConfigurationManager.AppSettings["Forms.Security.AllowedContainers"] ?? "")
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select((x) => x.Trim()).Where((x) => !string.IsNullOrWhiteSpace(x)).ToArray();
            // The value must be an integer number of seconds; int.Parse throws otherwise, which
            // ends Application_Start before the lines below run.
            _allowedDuration = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["Forms.Security.AllowedDuration"] ?? "300"));
            // Built as the application path plus the relative logout URL so that it can be
            // compared directly with Request.FilePath.
            _formsLogoutUrl = HttpRuntime.AppDomainAppVirtualPath + "/" + ConnectionClass.FormsLogoutUrl;
            _spAuthUrl = $"{HttpRuntime.AppDomainAppVirtualPath}/_trust/spauthorize.aspx";
            // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", so lowercasing lets
            // "True" work, while a value such as "yes" throws.
            _removeNonReturnUrlParametersOnRedirect = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Security.RemoveNonReturnUrlParametersOnRedirect"] ?? "true").ToLowerInvariant());

            Logging.Instance.WriteToLog(LoggingCategoryType.Main, "Global", "Application_Start", "End", LogType.Info);
        }

        /// <summary>
        /// Runs after a handler has been chosen, so Context.CurrentHandler is known here. The
        /// checks fire only for Page handlers, so other handlers keep working even when the
        /// configuration is invalid.
        /// </summary>
        protected void Application_PostMapRequestHandler(object sender, EventArgs e)
        {
            if (!_havePassedConfigurationCheck)
            {
                // Each probe is evaluated once and cached; the inner HasValue test is what limits
                // it to a single run.
                if (!_isIntegrated.HasValue || !_isIntegrated.Value)
                {
                    if (!_isIntegrated.HasValue)
                    {
                        _isIntegrated = HttpRuntime.UsingIntegratedPipeline;
                    }
                }

                if (!_isFormsAndWindowsAuthEnabled.HasValue || !_isFormsAndWindowsAuthEnabled.Value)
                {
                    if (!_isFormsAndWindowsAuthEnabled.HasValue)
                    {
                        // When GetAuthenticationSettings cannot read IIS (probe disabled, user not
                        // an administrator, or an error), both flags stay false and this check
                        // passes.
                        GetAuthenticationSettings(out bool isFormsAuthEnabled, out bool isWindowsAuthEnabled);
                        _isFormsAndWindowsAuthEnabled = isFormsAuthEnabled && isWindowsAuthEnabled;
                    }
                }

                if (!_isAnonymousDesigner.HasValue || _isAnonymousDesigner.Value)
                {
                    if (!_isAnonymousDesigner.HasValue)
                    {
                        // The designer (not runtime) connecting as the app pool counts as
                        // anonymous designer access; runtime sites never fail this check.
                        _isAnonymousDesigner = !ConnectionClass.IsRuntime && ConnectionClass.ConnectAsAppPoolSetting;
                    }
                }

                // Only a fully passing Page request sets the flag. A failing check throws on every
                // page request, and because the probe results are cached it keeps failing until
                // the app domain restarts.
                if (Context.CurrentHandler is System.Web.UI.Page)
                {
                    if (!_isIntegrated.Value)
                    {
                        // The exception reaches Application_Error, which logs it and transfers
                        // page requests to Error.aspx.
                        throw new CustomException(Resources.Default.PipelineModeRequired);
                    }

                    if (_isFormsAndWindowsAuthEnabled.Value)
                    {
                        throw new CustomException(Resources.Default.BothWindowsAndFormsAuthenticationNotAllowed);
                    }

                    if (_isAnonymousDesigner.Value)
                    {
                        throw new CustomException(Resources.Default.DesignerAnonymousAccessNotAllowed);
                    }

                    _havePassedConfigurationCheck = true;
                }
            }

            // Reached for every request that is not stopped by a failed check above.
            CacheControl.EnsurePeerRegistration(HttpContext.Current);
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
            Logging.Instance.WriteToLog(LoggingCategoryType.Info_Exclude_Roll, "Global", "Application_EndRequest", $"{Request?.HttpMethod} {Request?.RawUrl} {Response?.StatusCode} @{Context?.Timestamp}", LogType.Verbose);

            // Context.Items holds per-request state; when it is empty, the scope flush and
            // connection cleanup are skipped.
            if (Context?.Items != null && Context.Items.Count > 0)
            {
                // Scopes are popped last-in first-out, so nested scopes stop innermost first, e.g.
                // a view opened inside a form is stopped before that form.
                var scopes = Context.Items["LoggingScopeCollection"] as Stack<LoggingScope>;

                if (scopes != null)
                {
                    var logger = new SmartFormWebLogger();

                    while (scopes.Count > 0)
                    {
                        var scope = scopes.Pop();

                        // Scopes of any other type are popped and discarded without a stop call.
                        switch (scope.LoggingItemType)
                        {
                            case LoggingItemType.Form:
                                logger.RequestFormStop((FormLoggingScope)scope);
                                break;
                            case LoggingItemType.View:
                                logger.RequestViewStop((ViewLoggingScope)scope);
                                break;
                        }
                    }
                }

                // Per-request connections are released here only when a user context exists:
                // either an app-pool connection or an authenticated user.
                if (ConnectionClass.UseConnectionPerRequest)
                {
                    if (ConnectionClass.ConnectAsAppPool || (User?.Identity != null && User.Identity.IsAuthenticated))
                    {
                        // When the current user is not authenticated, it is not in the Page object's Http context.
                        // So in the case the user isn't authenticated, use the Global class's Context object to
                        // cleanup the FormsClient APIReferences. Otherwise, clean up as defined within the Page's object class.
                        ConnectionClass.Cleanup(Context);
                    }
                }
            }

            // Trims a redirect such as "/Login.aspx?ReturnUrl=%2fForms%2fx.aspx&foo=1" to
            // "/Login.aspx?ReturnUrl=%2fForms%2fx.aspx". The "?ReturnUrl=" test means ReturnUrl
            // must be the first parameter and must follow a path (index > 0), and the first '?'
            // splits path from query.
            if (Context != null && _removeNonReturnUrlParametersOnRedirect)
            {
                var redirect = Context.Response.RedirectLocation;
                if (Context.Response.StatusCode == 302 && redirect.IndexOf("?ReturnUrl=", StringComparison.Ordinal) > 0)
                {
                    var pos = redirect.IndexOf('?');
                    var newUrl = redirect.Substring(0, pos);
                    var newQueryString = HttpUtility.ParseQueryString(redirect.Substring(pos + 1));
                    // Keys are copied first because removing from the collection while enumerating
                    // its Keys would invalidate the enumerator.
                    var keys = new List<string>();
                    foreach (string key in newQueryString.Keys)
                    {
                        keys.Add(key);
                    }

                    foreach (var key in keys)
                    {
                        if (key != "ReturnUrl")
                        {
                            newQueryString.Remove(key);
                        }
                    }

                    Context.Response.RedirectLocation = newUrl + "?" + newQueryString.ToString();
                }
            }
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            var ex = Server.GetLastError();

            var httpException = ex as HttpException;
            // HttpExceptions are not logged here. Other exceptions are logged unless anonymous
            // errors are enabled and the current context is anonymous.
            if (ex != null && httpException == null)
            {                
                if (!AppFramework.ExceptionHandler.AnonymousErrorsEnabled || !AppFramework.ExceptionHandler.IsCurrentContextAnonymous)
                {
                    Logging.Instance.LogException(ex);
                }
            }

            Exception currexception = ex;
            // An AuthenticationException is unwrapped one level so that an expired-token cause
            // inside it is recognised. Other exceptions are tested as they are.
            if (currexception is AuthenticationException)
            {
                currexception = ex.InnerException;
            }

            // Both the System.IdentityModel and the Microsoft.IdentityModel expired-token types
            // lead to the logout page. A server transfer is tried first, and if it fails the
            // client is redirected instead.
            if (currexception != null && (currexception is System.IdentityModel.Tokens.SecurityTokenExpiredException || currexception is Microsoft.IdentityModel.Tokens.SecurityTokenExpiredException))
            {
                try
                {
                    Server.Transfer(ConnectionClass.FormsLogoutUrl);
                }
                catch (Exception errEx)
                {
                    Logging.Instance.LogException(errEx, "Transfer to Logout exception");
                    Response.Redirect(ConnectionClass.FormsLogoutUrl);
                }
                return;
            }

            if (ex != null)
            {
                // A licence failure is recognised on the exception itself or on its direct inner
                // exception only.
                if (ex is NotLicensedException || ex.InnerException is NotLicensedException)
                {
                    Server.Transfer("~/ExpiredLicense.aspx");
                    return;
                }
            }

            // HttpException is often thrown by .NET when something is goofy with the HTTP request. The integration runtime will also pass 404 exceptions as HTTP exceptions so handle here
            if (httpException != null && !ConnectionClass.IsRuntime)
            {
                // Only 404 gets a dedicated page, and only outside the runtime; other HTTP errors
                // fall through to the generic handling below.
                var httpCode = httpException.GetHttpCode();

                if (httpCode == (int)HttpStatusCode.NotFound)
                {
                    Server.Transfer("~/Errorpages/PageNotFound.aspx");
                    return;
                }
            }

            // Non-page handlers such as .ashx keep the default error response. Pages, and requests
            // that failed before a handler was mapped, go to Error.aspx.
            if (Context.CurrentHandler == null || Context.CurrentHandler is System.Web.UI.Page)
            {
                Server.Transfer("~/Error.aspx");
            }
        }

        protected void Application_AuthorizeRequest(object sender, EventArgs e)
        {
            // Anonymous requests pass through without any of the checks below. Authenticated
            // requests are examined only for .aspx and .ashx file paths.
            if (User.Identity.IsAuthenticated)
            {
                string url = Request.FilePath;

                if (!url.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) && !url.EndsWith(".ashx", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Outside the runtime, every page and handler except the logout and spauthorize
                // paths requires designer authorization. Server.Transfer ends processing of the
                // current request, so the container check below is not reached for denied users.
                if (!ConnectionClass.IsRuntime && !url.Equals(_formsLogoutUrl, StringComparison.OrdinalIgnoreCase) && !url.Equals(_spAuthUrl, StringComparison.OrdinalIgnoreCase) && !Cache.IsUserAuthorizedForTheDesigner(ConnectionClass.GetCurrentUser()))
                {
                    Server.Transfer("~/UnauthorizedUser.aspx");
                }

                string[] allowedContainers = _allowedUserContainers;
                if ((allowedContainers == null) || (allowedContainers.Length == 0))
                {
                    // If there is not set Forms.Security.AllowedContainers setting, user is authorized for forms
                    return;
                }

                if (_notAuthorizedUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
                {
                    // When user was not authorized, we need to bypass next test, because it would end in infinity loop
                    return;
                }

                string key = ConnectionClass.GetCurrentUser();

                // A cached expiry later than now grants access without reloading the user's
                // containers. A missing entry leaves expiry at DateTime.MinValue, which forces the
                // full check.
                DateTime expiry = default(DateTime);
                _allowedUsers.TryGetValue(ConnectionClass.GetCurrentUser(), out expiry);
                if (expiry > DateTime.Now)
                {
                    return;
                }

                bool hasAccess = false;

                var userContainers = ConnectionClass.CurrentUserContainers();
                // Access needs membership in at least one configured container, e.g. with
                // ["Admins", "Designers"] a user in "Designers" passes on the second item.
                foreach (var allowedContainer in allowedContainers)
                {
                    if (userContainers.Contains(allowedContainer))
                    {
                        hasAccess = true;
                        break;
                    }
                }

                if (hasAccess)
                {
                    // Only successes are cached, for _allowedDuration; denials are checked again
                    // on every request.
                    _allowedUsers.SetValue(key, DateTime.Now.Add(_allowedDuration));
                    return;
                }

                // Redirect with endResponse true stops the request here. The not-authorized path
                // itself is exempted above, so this redirect does not loop.
                HttpContext.Current.Response.Redirect(_notAuthorizedUrl, true);
            }
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Secure response headers in case this header is not in the Web.config
            var app = sender as HttpApplication;
            if (app?.Context?.Response?.Headers != null)
            {
                app.Context.Response.Headers.Remove("Server");
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.Info_Exclude_Roll, "Global", "Application_BeginRequest", $"{Request?.HttpMethod} {Request?.RawUrl} ({Request?.TotalBytes} bytes) @{Context?.Timestamp}", LogType.Verbose);

            // Features are loaded lazily. If loading fails or enables nothing, the set stays empty
            // and the next request tries again.
            if (EnabledFeatures.Count == 0)
            {
                EnsureFeatures();
            }

            // Matched on the app-relative path, so e.g. "~/Designer/Form.aspx" triggers culture
            // selection while "~/Styles/site.css" does not.
            foreach (var designerExtension in _allowedRequestTypesForTranslationList)
            {
                if (app.Request.AppRelativeCurrentExecutionFilePath.Contains(designerExtension))
                {
                    SetUICultureForDesignerTranslationFlag();
                }
            }
        }

        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly assembly;
            // The whole lookup runs under the lock, so concurrent resolves of any name are
            // serialised and each name is stored at most once.
            lock (_resolvedAssemblies)
            {
                if (!_resolvedAssemblies.TryGetValue(args.Name, out assembly))
                {
                    // find main assembly
                    foreach (var assembly1 in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Assemblies already loaded in the AppDomain are checked first, by full
                        // display name or by simple name, e.g. a request for "Lib" matches a
                        // loaded "Lib, Version=..., Culture=neutral".
                        if (assembly1.FullName.Equals(args.Name) || assembly1.GetName().Name.Equals(args.Name))
                        {
                            assembly = assembly1;
                            break;
                        }
                    }

                    // if main assembly not found, try to find localization assembly
                    if (assembly == null && args.Name.Contains(".resources"))
                    {
                        var assemblyName = new AssemblyName(args.Name);
                        foreach (var satelliteAssemblyPath in SatelliteAssembliesPaths)
                        {
                            string directoryPath;
                            // A fully qualified path is used as is. A rooted path such as "\Res"
                            // is expanded against the current drive. A relative path such as
                            // "bin\Lang" is combined with the application base directory.
                            if (IsPathFullyQualified(satelliteAssemblyPath))
                            {
                                directoryPath = satelliteAssemblyPath;
                            }
                            else if (Path.IsPathRooted(satelliteAssemblyPath))
                            {
                                directoryPath = Path.GetFullPath(satelliteAssemblyPath);
                            }
                            else
                            {
                                directoryPath = Path.GetFullPath(Path.Combine(applicationDirectory, satelliteAssemblyPath));
                            }

                            // SatelliteAssemblies is in [Application Directory]/[Additional Assemblies Directory Path]/[CultureName]/[Name].resources.dll
                            var fileName = new AssemblyName(args.Name).Name + ".dll";
                            // For "App.resources, Culture=de-DE" and directory D, the candidate is
                            // D\de-DE\App.resources.dll. Paths are tried in configured order, and
                            // the first file that loads wins.
                            var assemblyFilePath = Path.Combine(directoryPath, assemblyName.CultureName, fileName);
                            if (File.Exists(assemblyFilePath))
                            {
                                try
                                {
                                    // A load failure is logged and the next configured path is
                                    // tried.
                                    assembly = Assembly.LoadFrom(assemblyFilePath);
                                    break;
                                }
                                catch (Exception exception)
                                {
                                    Logging.Instance.LogException(exception);
                                }
                            }
                        }
                    }

                    // Only successful resolutions are cached; on a null result the name is
                    // searched again next time.
                    if (assembly != null)
                    {
                        _resolvedAssemblies[args.Name] = assembly;
                    }
                }
            }
            return assembly;
        }

        protected void SessionAuthenticationModule_SessionSecurityTokenReceived(object sender, System.IdentityModel.Services.SessionSecurityTokenReceivedEventArgs e)
        {
            // Validate if the session token is expired
            if (e.SessionToken.ValidTo < DateTime.UtcNow)
            {
                ((SessionAuthenticationModule)sender).DeleteSessionTokenCookie();
                // Cancelling after the cookie is deleted makes the session module ignore the
                // expired token, so the request continues without that session.
                e.Cancel = true;
                return;
            }

            // A request whose URL contains the forms login URL (compared case-insensitively) signs
            // out of both modules, so an existing session does not carry over onto the login page.
            if (Request.Url.ToString().ToUpperInvariant().Contains(System.Web.Security.FormsAuthentication.LoginUrl.ToUpperInvariant()))
            {
                FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                FederatedAuthentication.SessionAuthenticationModule.SignOut();
                FederatedAuthentication.WSFederationAuthenticationModule.SignOut();

                // Unless the request carries a non-empty _sessionUpdate value, it is then
                // redirected to the unauthorized page. Here the ~ is left for Response.Redirect to
                // resolve.
                if (string.IsNullOrEmpty(Request["_sessionUpdate"]))
                {
                    Response.Redirect(ConfigurationManager.AppSettings["UnauthorisedAccessPath"] ?? "~/NotAuthorised.aspx", true);
                }
            }
        }

        protected void WSFederationAuthenticationModule_AuthorizationFailed(object sender, System.IdentityModel.Services.AuthorizationFailedEventArgs e)
        {
            var context = HttpContext.Current;
            var request = context.Request;
            var response = context.Response;
            if (request == null || response == null)
                return;

            // just to cancel the authentication redirection
            if (e.RedirectToIdentityProvider)
            {
                // first, remove the session token, when the resource request is unauthorized
                // and don't handle logout correctly (Impersonate user for just one request).
                System.IdentityModel.Services.FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                System.IdentityModel.Services.FederatedAuthentication.SessionAuthenticationModule.SignOut();
            }

            // AJAX requests, marked by X-Requested-With: XMLHttpRequest, get 403 and no sign-in
            // redirect; other requests keep the identity provider redirect.
            if (response.StatusCode == 302 || response.StatusCode == 401)
            {
                // for AJAX requests (Workspace), the Unauthorized user shouldn't be redirected to Login page,
                // which results in neverending loop, because the resource can be unauthorized as well.
                if (request.Headers["X-Requested-With"] == "XMLHttpRequest")
                {
                    response.StatusCode = 403; // Forbidden
                    e.RedirectToIdentityProvider = false;
                }
            }
        }

        protected void WSFederationAuthenticationModule_SignInError(object sender, System.IdentityModel.Services.ErrorEventArgs e)
        {
            string exceptionMsg = e.Exception.Message;
            // Messages are matched by prefix only; any other sign-in error is left uncancelled and
            // is handled by the module as usual.
            if (exceptionMsg.StartsWith("ID4148") || exceptionMsg.StartsWith("ID4243") || exceptionMsg.StartsWith("ID4223"))
            {
                // In case of session token expired or an invalid token issues,
                // e.g. Service Provider switches token cookie persistence, remove the token and cancel,
                // which will remove the session token cookie and reinitialize the login process.
                FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                e.Cancel = true;
            }
        }

        private void WSFederationAuthenticationModule_RedirectingToIdentityProvider(object sender, System.IdentityModel.Services.RedirectingToIdentityProviderEventArgs e)
        {
            var context = HttpContext.Current;
            var request = context.Request;
            var response = context.Response;
            // Applies the same AJAX rule as AuthorizationFailed when the module is about to
            // redirect: cancelling keeps the 403 instead of sending the browser to the identity
            // provider.
            if (response.StatusCode == 302 || response.StatusCode == 401)
            {
                // for AJAX requests (Workspace), the Unauthorized user shouldn't be redirected to Login page,
                // which results in neverending loop, because the resource can be unauthorized as well.
                if (request.Headers["X-Requested-With"] == "XMLHttpRequest")
                {
                    response.StatusCode = 403; // Forbidden
                    e.Cancel = true;
                }
            }
        }

        public override string GetVaryByCustomString(HttpContext context, string custom)
        {
            // Builds the cache key by appending parts in a fixed order: browser type, user version
            // timestamp, UI culture, a not-authorized marker, then legacy jQuery markers. For
            // example, "Browser;UserCulture" for a Chrome user in fr-FR gives "Chromefr-FR" plus
            // any marker.
            var newCustom = new StringBuilder();

            if (custom.IndexOf("Browser", StringComparison.OrdinalIgnoreCase) != -1)
            {
                newCustom.Append(context.Request.Browser.Type);
            }

            var user = ConnectionClass.GetCurrentUser();
            // When no user is current, the app-pool identity is used instead, so anonymous
            // requests still get a version-based key. That substitution also makes the read-rights
            // check below run for the app-pool identity. ToString("o") gives a round-trip
            // timestamp.
            if (custom.IndexOf("UserVersion", StringComparison.OrdinalIgnoreCase) != -1)
            {
                if (string.IsNullOrEmpty(user))
                    user = ConnectionClass.GetAppPoolUser();

                newCustom.Append(UserVersionCache.GetVersion(user).ToString("o"));
            }

            if (custom.IndexOf("UserCulture", StringComparison.OrdinalIgnoreCase) != -1)
            {
                newCustom.Append(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            }

            // The item type comes from dataType, or else from "/form" or "/view" in the lowercased
            // raw URL, tested in that order, e.g. "/Runtime/Form.aspx?_ID=..." gives form.
            var dataType = context.Request["dataType"];

            if (string.IsNullOrEmpty(dataType))
            {
                if (context.Request.RawUrl.ToLowerInvariant().Contains("/form"))
                {
                    dataType = "form";
                }
                else if (context.Request.RawUrl.ToLowerInvariant().Contains("/view"))
                {
                    dataType = "view";
                }
            }

            // The id is resolved from _name when present, otherwise parsed from _ID. If it stays
            // Guid.Empty (no name, an unknown type, or an unparsed _ID), the rights check is
            // skipped.
            var id = Guid.Empty;
            var name = context.Request["_name"];
            if (!string.IsNullOrEmpty(name))
            {
                if (string.Equals(dataType, "form", StringComparison.OrdinalIgnoreCase))
                {
                    id = ConnectionClass.GetFormsHelper(EnabledFeatures).ResolveNameToGuid(name, ItemType.Form);
                }
                else if (string.Equals(dataType, "view", StringComparison.OrdinalIgnoreCase))
                {
                    id = ConnectionClass.GetFormsHelper(EnabledFeatures).ResolveNameToGuid(name, ItemType.View);
                }
            }
            else
            {
                AppFramework.GuidHelper.TryParse(context.Request["_ID"], out id);
            }

            if (!id.Equals(Guid.Empty) && !string.IsNullOrEmpty(user))
            {
                var read = true;

                if (string.Equals(dataType, "form", StringComparison.OrdinalIgnoreCase))
                {
                    // A form is readable only if every rights entry returned for the form and its
                    // views carries the read bit; the first entry without it stops the loop.
                    var ids = ConnectionClass.GetFormsManager().GetViewIdsForForm(id);
                    ids.Add(id);

                    foreach (var r in ConnectionClass.GetAuthorizationClient().GetObjectsRights(user, IdentityType.User, Guid.Empty, Guid.Empty, ids))
                    {
                        if ((r.Value & ReadSecurityRight) != ReadSecurityRight)
                        {
                            read = false;
                            break;
                        }
                    }
                }
                else if (string.Equals(dataType, "view", StringComparison.OrdinalIgnoreCase))
                {
                    read = ConnectionClass.GetAuthorizationClient().IsAuthorizedForObject(user, IdentityType.User, id, ReadSecurityRight);
                }

                // Unreadable items get their own cache key, so output cached for an authorized
                // user is not served to this one.
                if (!read)
                    newCustom.Append("not-authorized");
            }

            // Legacy markers apply only when custom asks for jq-legacy and the browser reports IE
            // with a major version below 9. A fixed version below 8 also adds BelowIE8, e.g.
            // version 7 yields "jq-legacyBelowIE8".
            if (custom.IndexOf("jq-legacy", StringComparison.OrdinalIgnoreCase) != -1 && context.Request != null && context.Request.Browser != null && context.Request.Browser.MajorVersion < 9 && context.Request.Browser.Browser != null)
            {
                if (context.Request.Browser.Browser.Equals("IE", StringComparison.OrdinalIgnoreCase) || context.Request.Browser.Browser.Equals("INTERNETEXPLORER", StringComparison.OrdinalIgnoreCase))
                {
                    var version = BasePage.FixIEBrowserVersion(context.Request.Browser.MajorVersion);

                    newCustom.Append("jq-legacy");

                    if (version < 8)
                    {
                        newCustom.Append("BelowIE8");
                    }
                }
            }

            // When no part was added, the base implementation handles the value; it answers only
            // "browser".
            if (newCustom.Length > 0)
            {
                return newCustom.ToString();
            }

            return base.GetVaryByCustomString(context, custom);
        }

        private static void GetAuthenticationSettings(out bool isFormsAuthEnabled, out bool isWindowsAuthEnabled)
        {
            isFormsAuthEnabled = false;
            isWindowsAuthEnabled = false;
            
            // Only an explicit "false" disables the probe; a missing or unparseable setting lets
            // it run.
            if (bool.TryParse(ConfigurationManager.AppSettings["Microsoft.Web.Administration.IsEnabled"], out bool isEnabled) && isEnabled == false)
            {
                // If the Microsoft.Web.Administration package is disabled, then skip next steps.
                return;
            }

            try
            {
                // If the current user isn't administrator, then SourceCode.Forms.Web.dll (Global.asax)
                // is not allowed to manipulate with ServerManager,
                // and it throws an exception in LoadApplicationHost method (ServerManager.cs),
                // so we should check, if user is Administrator
                if (HttpContext.Current.User.IsInRole("Administrators"))
                {
                    using (var serverManager = new ServerManager())
                    {
                        // The root application is addressed by an empty path and nested ones by
                        // their virtual path, e.g. "/Forms".
                        var appPath = HttpRuntime.AppDomainAppVirtualPath == "/" ? "" : HttpRuntime.AppDomainAppVirtualPath;
                        var config = serverManager.GetWebConfiguration(System.Web.Hosting.HostingEnvironment.SiteName, appPath);

                        var windowsAuthSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication");
                        if (windowsAuthSection != null && windowsAuthSection.Attributes["enabled"] != null && windowsAuthSection.Attributes["enabled"].Value != null)
                        {
                            isWindowsAuthEnabled = (bool)windowsAuthSection.Attributes["enabled"].Value;
                        }

                        var formsAuthSection = config.GetSection("system.web/authentication");
                        if (formsAuthSection != null && formsAuthSection.Attributes["mode"] != null && formsAuthSection.Attributes["mode"].Value != null)
                        {
                            // The mode attribute holds an enum value that is cast to
                            // AuthenticationMode; only Forms counts as enabled.
                            var formsAuthMode = (System.Web.Configuration.AuthenticationMode)formsAuthSection.Attributes["mode"].Value;
                            isFormsAuthEnabled = formsAuthMode == System.Web.Configuration.AuthenticationMode.Forms;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and both flags keep their false values, which lets the
                // start-up check pass.
                Logging.Instance.LogException(ex);
            }
        }

        private static bool IsPathFullyQualified(string path)
        {
            try
            {
                // A path counts as fully qualified when GetFullPath returns it unchanged (ignoring
                // case), e.g. "C:\Res" is, while "\Res" and "Res" are not. A path GetFullPath
                // rejects returns false.
                return string.Equals(Path.GetFullPath(path), path, StringComparison.OrdinalIgnoreCase);
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        private void EnsureFeatures()
        {
            // preserve user state
            var appPool = ConnectionClass.ConnectAsAppPool;
            // The current principal and the app-pool flag are saved and restored in the outer
            // finally, so the request continues as its own user even if loading throws.
            var currentUser = Thread.CurrentPrincipal;

            try
            {
                // Features are always read with the app-pool identity, whoever the requesting user
                // is.
                ConnectionClass.ConnectAsAppPool = true;

                FormsClient client = ConnectionClass.GetFormsClient();

                try
                {
                    Features.EnsureFeatures(client);
                    ManagementFeatures.EnsureFeatures(EnabledFeatures);
                }
                catch (Exception ex)
                {
                    // A failure is logged as a warning and leaves the feature set empty, so a
                    // later request retries.
                    Logging.Instance.WriteToLog(LoggingCategoryType.Web_Form_Render, $"SP Integration Helper Methods SmO - GetSettings execute error: {ex.Message}", LogType.Warn);
                }
                finally
                {
                    // The client is released in the inner finally, before the identity is
                    // restored.
                    ConnectionClass.Cleanup(client);
                    client = null;
                }
            }
            finally
            {
                Thread.CurrentPrincipal = currentUser;
                ConnectionClass.ConnectAsAppPool = appPool;
            }
        }

        private void SetUICultureForDesignerTranslationFlag()
        {
            // With designer translations disabled, the UI is forced to en-US, and a neutral
            // formatting culture is replaced by its specific form, e.g. "fr" becomes "fr-FR".
            if (!Features.DesignerTranslationsEnabled())
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfoEx.CreateWithSpecificCulture("en-US");
                if (Thread.CurrentThread.CurrentCulture.IsNeutralCulture)
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentCulture.Name);
                }
            }
            else
            {
                // get culture from cookie
                HttpCookie cookie = Request.Cookies["PreferredCulture"];

                // save the preferred languages the current user prefers.
                if (Request.UserLanguages != null && Request.UserLanguages.Length > 0)
                {
                    // The first Accept-Language entry is kept, e.g. "de-DE,de;q=0.9" gives
                    // "de-DE". It is stored in a static property shared by all requests.
                    RequestUserlanguage = Request.UserLanguages[0];
                }

                // check to see if there's a cookie
                if (cookie != null && cookie.Value != null)
                {
                    // set the culture from the cookie
                    var selectedCultureName = cookie.Value;
                    // A cookie value sets both cultures and takes precedence over both the
                    // neutral-culture repair and the browser language.
                    Thread.CurrentThread.CurrentUICulture = CultureInfoEx.Create(selectedCultureName);
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(selectedCultureName);
                }
                // check to see set culture doesn't match the user's list of preferrerd languages. 
                // It is possible for a user's preferred language settings to be bad.
                else if (Thread.CurrentThread.CurrentCulture.IsNeutralCulture)
                {
                    // Without a cookie, a neutral formatting culture is made specific. Otherwise
                    // the UI culture follows the browser language when that string does not
                    // contain the current UI culture name, e.g. "de-DE" replaces en-US, while
                    // "en-US" leaves it.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentCulture.Name);
                }
                else if (!string.IsNullOrEmpty(RequestUserlanguage) && !RequestUserlanguage.Contains(Thread.CurrentThread.CurrentUICulture.Name))
                {
                    // user is setting their preferred languages faster than the designer can save them. Subsquent requests will catch up.
                    Thread.CurrentThread.CurrentUICulture = CultureInfoEx.Create(RequestUserlanguage);
                }
            }
        }
        /// <summary>
        /// Returns false for every name until EnsureFeatures has filled the shared set.
        /// </summary>
        internal static bool FeatureEnabled(string featureName)
        {
            return EnabledFeatures.Contains(featureName);
        }

        private static string RequestUserlanguage { get; set; }

        /// <summary>
        /// Base directory of the AppDomain, used in ResolveAssembly to anchor relative satellite
        /// paths.
        /// </summary>
        private static string applicationDirectory = AppDomain.CurrentDomain.BaseDirectory;
    }
}
