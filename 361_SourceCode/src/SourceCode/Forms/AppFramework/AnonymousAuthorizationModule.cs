using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Xml;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Utilities.Resources;
using Expression = SourceCode.Forms.Management.Filters.Expression;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Allow users to continue using the site as normal even if they are not authenticated.
    /// </summary>
    public class AnonymousAuthorizationModule : IHttpModule
    {
        /// <summary>
        /// Purpose strings for MachineKey.Protect and Unprotect. Changing this type's full name
        /// makes every token already issued fail to unprotect.
        /// </summary>
        private static readonly string[] _purposes;

        private static string _formRuntimeUrl;
        private static string _viewRuntimeUrl;
        private static string _warmupPageUrl;
        private static HashSet<string> _anonymousResourcesUrls;
        private static string _ajaxRuntimeUrl;
        private static string _fileHanderUrl;
        private static string _fileLoadUrl;
        private static string _imageLoadUrl;
        private static TimeSpan _tokenDuration;

        private static bool _allowNonAnonymous;
        private static bool _allowAnonymousFileAccess;
        private static bool _allowAnonymousImageAccess;
        private static List<string> _anonymousTokenServerVariables;

        /// <summary>
        /// Gets the token header name expected when it is used
        /// </summary>
        internal static string TokenHeaderName { get; private set; }

        internal static ConcurrentDictionary<string, HashSet<Guid>> AnonymousSMOs { get; private set; }

        private static ConcurrentDictionary<string, bool> _controlHandlerUrlCache;

        /// <summary>
        /// Static initializer for the module.
        /// </summary>
        static AnonymousAuthorizationModule()
        {
            // A root application reports "/" or nothing. Using that as the prefix would turn
            // "~/Runtime/Form.aspx" into "//Runtime/Form.aspx", so the root case uses an empty
            // prefix.
            string appVirtualPath = HttpRuntime.AppDomainAppVirtualPath;

            string virtualPathPrefix = string.Empty;
            if (string.IsNullOrEmpty(appVirtualPath) || appVirtualPath.Equals("/"))
            {
                virtualPathPrefix = string.Empty;
            }
            else
            {
                virtualPathPrefix = appVirtualPath;
            }

            var providerInstance = new ConfigurationManagerProvider();

            // URLs are resolved once per AppDomain. They are compared with request.FilePath, so
            // they must stay application-absolute paths.
            _formRuntimeUrl = ConfigurationHelper.GetConfigurationString("FormRuntimeUrl", "~/Runtime/Form.aspx").Replace("~", virtualPathPrefix);
            _viewRuntimeUrl = ConfigurationHelper.GetConfigurationString("ViewRuntimeUrl", "~/Runtime/View.aspx").Replace("~", virtualPathPrefix);
            _warmupPageUrl = ConfigurationHelper.GetConfigurationString("WarmupPageUrl", "~/Warmup.aspx").Replace("~", virtualPathPrefix);

            // This is a semicolon-separated list. Each entry is trimmed and matched
            // case-insensitively against FilePath.
            string anonymousResourcesUrls = ConfigurationHelper.GetConfigurationString("AnonymousResourcesUrl", "~/Runtime/AnonymousResources.ashx;~/CombinedResource.ashx").Replace("~", virtualPathPrefix);
            _anonymousResourcesUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!String.IsNullOrEmpty(anonymousResourcesUrls))
            {
                foreach (string anonymousResourcesUrl in anonymousResourcesUrls.Split(';'))
                {
                    _anonymousResourcesUrls.Add(anonymousResourcesUrl.Trim());
                }
            }

            // These handler paths are fixed and cannot be changed in configuration.
            _ajaxRuntimeUrl = "~/Runtime/AJAXCall.ashx".Replace("~", virtualPathPrefix);
            _fileHanderUrl = "~/Utilities/FileHandler.ashx".Replace("~", virtualPathPrefix);
            _imageLoadUrl = "~/Image.ashx".Replace("~", virtualPathPrefix);
            _fileLoadUrl = "~/Runtime/File.ashx".Replace("~", virtualPathPrefix);

            // TimeSpan.Parse reads "20:00" as hours and minutes, so the default lifetime is 20
            // hours, not 20 minutes. A value that does not parse throws here and leaves the type
            // unusable.
            _tokenDuration = TimeSpan.Parse(ConfigurationHelper.GetConfigurationString("Forms.AnonymousAuthorizationModule.TokenDuration", "20:00"));
            // Tokens are read from this header first and then from a query-string key of the same
            // name.
            TokenHeaderName = ConfigurationHelper.GetConfigurationString("Forms.AnonymousAuthorizationModule.TokenHeaderName", "X-CALRELIO-Token");

            _purposes = new[] { typeof(AnonymousAuthorizationModule).FullName };

            AnonymousSMOs = new ConcurrentDictionary<string, HashSet<Guid>>();

            // Non-signed-in users can use forms that are not marked anonymous only when the
            // app-pool connection setting is on. The string is lowercased because
            // XmlConvert.ToBoolean accepts only lowercase "true"/"false" or "1"/"0".
            _allowNonAnonymous = ConnectionClass.ConnectAsAppPoolSetting && XmlConvert.ToBoolean((ConfigurationManager.AppSettings["ConnectAsAppPool.AllowNonAnonymous"] ?? "true").ToLowerInvariant());
            // bool.Parse throws on anything other than true or false, and the failure surfaces as
            // a type-initializer error.
            _allowAnonymousFileAccess = bool.Parse(ConfigurationManager.AppSettings["Forms.Controls.File.AllowAnonymousAccess"] ?? "false");
            _allowAnonymousImageAccess = bool.Parse(ConfigurationManager.AppSettings["Forms.Controls.Image.AllowAnonymousAccess"] ?? "true");

            // "NONE" in any case turns off binding tokens to the request. The list then stays
            // null, and both GenerateToken and CheckToken add nothing.
            var configVar = ConfigurationHelper.GetConfigurationString("Forms.AnonymousAuthorizationModule.TokenServerVariables", "REMOTE_ADDR").ToUpperInvariant();
            if (!"NONE".Equals(configVar))
            {
                _anonymousTokenServerVariables = new List<string>();
                // Commas and semicolons both separate entries. Order matters, because the values
                // are joined in this order when a token is created and when it is checked.
                foreach (string serverVariable in configVar.Split(new[] { ',', ';' }))
                {
                    _anonymousTokenServerVariables.Add(serverVariable.Trim());
                }
            }

            _controlHandlerUrlCache = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Initializes a module.
        /// </summary>
        /// <param name="context">An <see cref="HttpApplication"/> that provides access to the methods, properties, and events common to all application objects within an ASP.NET application.</param>
        public void Init(HttpApplication context)
        {
            // Runs at AuthenticateRequest so that the principal and SkipAuthorization are set
            // before the authorization stage.
            context.AuthenticateRequest += OnAuthenticateRequest;
        }

        /// <summary>
        /// Disposes of the resources used by this module.
        /// </summary>
        public void Dispose()
        {
            // Nothing to dispose.
        }

        /// <summary>
        /// Handles setting the anonymous user information on the request.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Additional event data.</param>
        private void OnAuthenticateRequest(object sender, EventArgs e)
        {
            try
            {
                var application = sender as HttpApplication;
                if (application != null)
                {
                    HttpContext context = application.Context;
                    if (context != null)
                    {
                        HttpRequest request = context.Request;
                        if (request != null)
                        {
                            // Check for anonymous request
                            if (IsAnonymousAllowed(request))
                            {
                                // The request is let through with an empty-named identity,
                                // authorization is skipped, and data calls use the
                                // application-pool connection.
                                Logging.Instance.LogMessage(true, "ANON: {0}", request.RawUrl);

                                // Set anonymous data for this request
                                context.User = new GenericPrincipal(new GenericIdentity(string.Empty), null);

                                // Indicate that authorization checking should be skipped
                                context.SkipAuthorization = true;

                                // Indicate that app pool connection should be used
                                ConnectionClass.ConnectAsAppPool = true;
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Token failures derive from UnauthorizedAccessException and land here. Only data,
                // file and file-load handler calls get an XML error body; page requests rethrow.
                Logging.Instance.LogException(ex, "AnonymousAuthorizationModule.OnAuthenticateRequest");

                HttpContext context = HttpContext.Current;

                if (context.Request.FilePath.Equals(_ajaxRuntimeUrl, StringComparison.OrdinalIgnoreCase) ||
                    context.Request.FilePath.Equals(_fileHanderUrl, StringComparison.OrdinalIgnoreCase) ||
                    context.Request.FilePath.Equals(_fileLoadUrl, StringComparison.OrdinalIgnoreCase))
                {
                    // return error for AJAX requests
                    HttpResponse thisResponse = context.Response;
                    // A 500 with an XML body, with IIS custom errors suppressed, lets the client
                    // script read the error instead of an HTML error page.
                    thisResponse.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;

                    thisResponse.TrySkipIisCustomErrors = true;
                    thisResponse.ContentType = "text/xml";
                    thisResponse.Cache.SetCacheability(HttpCacheability.NoCache);
                    thisResponse.Write(ExceptionHandler.BuildError(ex, null, LoggingCategoryType.Form));
                    // Response.End stops the pipeline so that nothing later overwrites this error.
                    thisResponse.End();
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex, "AnonymousAuthorizationModule.OnAuthenticateRequest");
                // Every other failure is logged and rethrown unchanged.
                throw;
            }
        }

        /// <summary>
        /// Generate an anonymous access token for specific form. These tokens expire after <see cref="_tokenDuration"/> by default
        /// </summary>
        /// <param name="value"></param>
        /// <param name="tokenType"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        internal static string GenerateToken(string value, AnonymousAccessTokenType tokenType, string state)
        {
            // Needs a live HttpContext, so tokens can only be created during a request.
            NameValueCollection serverVariables = HttpContext.Current.Request.ServerVariables;
            string variableValues = string.Empty;
            if (_anonymousTokenServerVariables != null)
            {
                foreach (string serverVar in _anonymousTokenServerVariables)
                {
                    switch (serverVar)
                    {
                        //combine the HTTP_X_FORWARDED_FOR entry added by the nearest proxy with REMOTE_ADDR if looking at REMOTE_ADDR
                        case "REMOTE_ADDR" when !string.IsNullOrEmpty(serverVariables["HTTP_X_FORWARDED_FOR"]):
                            variableValues += "_" + GetForwardedClientAddress(serverVariables);
                            break;
                        default:
                            // A missing variable is written as "(null)", so generation and
                            // checking stay comparable.
                            variableValues += "_" + (serverVariables[serverVar] ?? "(null)");
                            break;
                    }
                }
            }

            // Field order is part of the token format. CheckToken reads [1] expiry, [2] value, [3]
            // bound variables, [4] type and [5] state. Reordering these breaks every token in
            // circulation.
            string[] input = {
                                 Guid.NewGuid().ToString(),
                                 (DateTime.UtcNow.Add(_tokenDuration)).Ticks.ToString(),
                                 value ?? "(null)",
                                 variableValues,
                                 tokenType.ToString(),
                                 state
                             };

            // Fields are joined with '\0'. A field that itself contains '\0' would shift the
            // positions CheckToken reads. Encoding.Unicode must match the decoding in CheckToken.
            string token = Convert.ToBase64String(MachineKey.Protect(Encoding.Unicode.GetBytes(string.Join("\0", input)), _purposes));

            Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(GenerateToken), $"return '{token}'", LogType.Redact);

            return token;
        }

        /// <summary>
        /// Check an anonymous token
        /// If the token is valid the item guid and the name of the form or view (if saved) will be returned
        /// If the token is not valid or has expired an exception will be thrown
        /// </summary>
        /// <param name="token"></param>
        /// <param name="value">The token's value (Form or View name or ID Guid).</param>
        /// <param name="tokenType">Item Type for the Token.</param>
        /// <param name="state">session state stored within the token</param>
        internal static void CheckToken(string token, out string value, out AnonymousAccessTokenType tokenType, out string state)
        {
            // A missing token is treated as invalid, never as expired.
            if (string.IsNullOrEmpty(token))
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(CheckToken), "token is null!", LogType.Error);
                throw new InvalidAnonymousTokenException();
            }

            // The out values are set before the try, so every exit path has them assigned.
            value = null;
            tokenType = AnonymousAccessTokenType.Unspecified;
            state = string.Empty;
            try
            {
                // Bad Base64, a tampered token, a foreign machine key or a different purpose all
                // throw here and become InvalidAnonymousTokenException below.
                byte[] unprotected = MachineKey.Unprotect(Convert.FromBase64String(token), _purposes);

                string[] output = Encoding.Unicode.GetString(unprotected).Split('\0');

                // The request values must be built exactly as in GenerateToken, or no token will
                // ever match.
                NameValueCollection serverVariables = HttpContext.Current.Request.ServerVariables;
                string variableValues = string.Empty;
                if (_anonymousTokenServerVariables != null)
                {
                    foreach (string serverVar in _anonymousTokenServerVariables)
                    {
                        switch (serverVar)
                        {
                            //combine the HTTP_X_FORWARDED_FOR entry added by the nearest proxy with REMOTE_ADDR if looking at REMOTE_ADDR
                            case "REMOTE_ADDR" when !string.IsNullOrEmpty(serverVariables["HTTP_X_FORWARDED_FOR"]):
                                variableValues += "_" + GetForwardedClientAddress(serverVariables);
                                break;
                            default:
                                variableValues += "_" + (serverVariables[serverVar] ?? "(null)");
                                break;
                        }
                    }
                }

                // compare the server variables of the token against the received ones
                if (!output[3].Equals(variableValues, StringComparison.InvariantCultureIgnoreCase))
                {
                    Logging.Instance.LogMessage(
                        $"Anonymous token: server variables stored in token:'{output[3]}' do not match received values '{variableValues}'");
                    throw new InvalidAnonymousTokenException();
                }

                // Both sides are UTC ticks. A token is still accepted at exactly its expiry tick.
                if (DateTime.UtcNow.Ticks > long.Parse(output[1]))
                {
                    Logging.Instance.LogMessage(string.Format("Anonymous token: '{0}' has expired. Expiry for token is: '{1}'", token, new DateTime(long.Parse(output[1])).ToString("dd/MM/yyyy HH:mm:ss")));
                    throw new AnonymousTokenExpiredException();
                }

                value = output[2];
                // Parsing ignores case. An unknown type name throws and is reported as an invalid
                // token.
                tokenType = EnumParser<AnonymousAccessTokenType>.Parse(output[4], true);
                state = output[5];
            }
            catch (AnonymousTokenExpiredException)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(CheckToken), "Exception AnonymousTokenExpiredException", LogType.Redact);
                //pass on the AnonymousTokenExpiredException to the controls to display correctly...
                throw;
            }
            catch (Exception e)
            {
                Logging.Instance.LogException(e, "AnonymousAuthorizationModule.CheckToken");
                throw new InvalidAnonymousTokenException();
            }
        }

        private static string GetForwardedClientAddress(NameValueCollection serverVariables)
        {
            // Uses the last X-Forwarded-For entry, the one added by the nearest proxy, and
            // combines it with REMOTE_ADDR.
            string[] entries = (serverVariables["HTTP_X_FORWARDED_FOR"] ?? string.Empty).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            string lastForwardedFor = entries.Length > 0 ? entries[entries.Length - 1].Trim() : null;
            return (CheckXForwardedForAddressForPorts(lastForwardedFor) ?? "(null)") + "_" + (serverVariables["REMOTE_ADDR"] ?? "(null)");
        }

        internal static string CheckXForwardedForAddressForPorts(string xForwardedFor)
        {
            if (string.IsNullOrEmpty(xForwardedFor)) return null;
            // Only the first comma-separated entry is used.
            var firstForwardedFor = xForwardedFor.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)[0];

            //check for ipv6 with port
            var indexOfSplitCharacter = firstForwardedFor.IndexOf("]:");
            // The "]:" index is taken before the leading '[' is dropped, so the end position is
            // shifted back by one. For "[::1]:443" the index is 4 and Remove(3) leaves "::1".
            if (indexOfSplitCharacter > -1) return firstForwardedFor.Remove(0, 1).Remove(indexOfSplitCharacter - 1);

            //check for ipv4 with port
            if (firstForwardedFor.Count(x => x.Equals(':')) == 1) return firstForwardedFor.Remove(firstForwardedFor.IndexOf(':'));

            //no port remove
            return firstForwardedFor;
        }

        /// <summary>
        /// Checks if the current request is for a form or view that allows anonymous access.
        /// </summary>
        /// <param name="request">context of request being processed.</param>
        /// <returns>Returns TRUE if anonymous access is allowed.</returns>
        internal static bool IsAnonymousAllowed(HttpRequest request)
        {
            // An empty FilePath falls through to false, so the request is handled as normal
            // authentication.
            ThrowHelper.CheckNull(nameof(request), request);

            // Check if we are processing a known anonymous request
            string filePath = request.FilePath;
            if (!string.IsNullOrEmpty(filePath))
            {
                // Check if we are for the image loading
                if (filePath.Equals(_imageLoadUrl, StringComparison.OrdinalIgnoreCase) && _allowAnonymousImageAccess)
                {
                    return true;
                }

                // Check if the resource allows anonymous access
                if (filePath.Equals(_warmupPageUrl, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // Listed resource handlers are allowed without a token.
                if (_anonymousResourcesUrls.Contains(filePath))
                {
                    return true;
                }

                // Check if we are processing a form
                bool isForm = filePath.Equals(_formRuntimeUrl, StringComparison.OrdinalIgnoreCase);

                // Check if we are processing a view
                bool isView = !isForm && filePath.Equals(_viewRuntimeUrl, StringComparison.OrdinalIgnoreCase);

                // We are processing a Form or View
                if (isForm || isView)
                {
                    // A form or view page is decided only from _Name or _ID. Tokens are not
                    // consulted for these pages.
                    bool isAnonymous = false;

                    // _Name takes priority. _ID is read only when _Name is missing or empty, and
                    // an _ID that is not a GUID leaves the page non-anonymous.
                    string nameOrID = request.QueryString["_Name"];
                    if (!string.IsNullOrEmpty(nameOrID))
                    {
                        // The form/view is being referenced by name
                        isAnonymous = isForm ? IsAnonymousForm(nameOrID) : IsAnonymousView(nameOrID);
                    }
                    else
                    {
                        // The form/view (process) is being referenced by ID
                        nameOrID = request.QueryString["_ID"];
                        if (!string.IsNullOrEmpty(nameOrID))
                        {
                            Guid guidID;
                            if (Guid.TryParse(nameOrID, out guidID))
                            {
                                isAnonymous = isForm ? IsAnonymousForm(guidID) : IsAnonymousView(guidID);
                            }
                        }
                    }

                    // When signed-in use is not allowed under the app-pool setting, a page that is
                    // not anonymous redirects with endResponse true, which ends the request here.
                    if (!isAnonymous && !_allowNonAnonymous && ConnectionClass.ConnectAsAppPoolSetting)
                    {
                        // Redirect to the unauthorised access page
                        HttpContext.Current.Response.Redirect(ConfigurationManager.AppSettings["UnauthorisedAccessPath"] ?? "~/NotAuthorised.aspx", true);
                    }
                    else
                    {
                        Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(IsAnonymousAllowed), $"Finished-isAnonymous or {isAnonymous}", LogType.Redact);
                        return isAnonymous;
                    }
                }

                // The header takes precedence over the query string.
                string tokenCollection = request.Headers[TokenHeaderName];
                if (string.IsNullOrEmpty(tokenCollection))
                {
                    tokenCollection = request.QueryString[TokenHeaderName];
                }

                if (string.IsNullOrEmpty(tokenCollection))
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(IsAnonymousAllowed), "No token supplied this is not an anonymous request", LogType.Redact);
                    // No token supplied, this is not an anonymous request
                    return false;
                }

                string name;
                AnonymousAccessTokenType tokenType;
                string state;
                // Throws on a bad or expired token. The exception reaches OnAuthenticateRequest
                // and is not turned into false.
                CheckToken(tokenCollection, out name, out tokenType, out state);

                // some of the ajax calls aren't being handled by the loop below that is a form or view handler.
                if (filePath.Equals(_ajaxRuntimeUrl, StringComparison.OrdinalIgnoreCase) ||
                    ((_allowAnonymousFileAccess) &&
                    (filePath.Equals(_fileHanderUrl, StringComparison.OrdinalIgnoreCase) ||
                    (filePath.Equals(_fileLoadUrl, StringComparison.OrdinalIgnoreCase)))))
                {
                    // The token value must be a GUID here. A name-based value throws
                    // FormatException, which OnAuthenticateRequest rethrows as is.
                    Guid itemToken = new Guid(name);
                    // Cache entries are keyed "guid_state". View entries are written under "guid_"
                    // only, so a lookup finds them only when state is empty.
                    var keyOfCacheEntry = name + "_" + state;
                    // The cache is filled only on first sight of a key. Later changes to the item
                    // are not picked up through this path.
                    if (!AnonymousSMOs.ContainsKey(keyOfCacheEntry))
                    {
                        UpdateAnonymousSMOsFromFormOrView(itemToken, tokenType, state);
                    }

                    // Check if there are smartobject IDs in the list
                    if (AnonymousSMOs[keyOfCacheEntry] == null)
                    {
                        Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(IsAnonymousAllowed), "Runtime AJAX handler false", LogType.Redact);
                        return false;
                    }

                    Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(IsAnonymousAllowed), "Runtime AJAX handler true", LogType.Redact);
                    return true;
                }

                // Check if we are performing an operation for a control
                var controlHandler = IsControlHandler(request);
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(IsAnonymousAllowed), $"isControlHandler={controlHandler}", LogType.Redact);
                return controlHandler;
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(IsAnonymousAllowed), "Not anonymous by default. Returning False", LogType.Redact);

            // Treat all requests as normal
            return false;
        }

        /// <summary>
        /// Check if the request is for a control handler.
        /// </summary>
        /// <param name="request">current page request object</param>
        /// <returns>is the request a Control Handler</returns>
        internal static bool IsControlHandler(HttpRequest request)
        {
            // The URL is rebuilt from RawUrl so that regex matching sees the path as the client
            // sent it.
            Uri reconstructed = new Uri(request.Url.Scheme.ToString() + "://" + request.Url.Host + request.RawUrl);
            bool value;
            var url = reconstructed.AbsolutePath.TrimEnd('/');
            // Results are cached per trimmed path, ignoring case.
            if (!_controlHandlerUrlCache.TryGetValue(url, out value))
            {
                value = false;
                // If the handlers have been initialized check if there is a match for this url
                if (ControlsAjaxModule.IsInitialized)
                {
                    foreach (KeyValuePair<System.Text.RegularExpressions.Regex, IHttpHandler> item in ControlsAjaxModule.ReusableHandlers)
                    {
                        if (item.Key.IsMatch(url))
                        {
                            // This is a control handler call
                            value = true;
                            break;
                        }
                    }

                    if (!value)
                    {
                        foreach (KeyValuePair<System.Text.RegularExpressions.Regex, Type> item in ControlsAjaxModule.NonReusableHandlers)
                        {
                            if (item.Key.IsMatch(url))
                            {
                                // This is a control handler call
                                value = true;
                                break;
                            }
                        }
                    }

                    _controlHandlerUrlCache[url] = value;
                }

                // The calendar handler is always allowed, whatever the handler tables contain, and
                // this result is cached.
                if (!value && url.EndsWith("Runtime/CalendarAJAXCall.ashx", StringComparison.OrdinalIgnoreCase))
                {
                    // This is weird, sometimes the handlers are cleaned up, and the handler isn't visible above.  Explicitly excluding this one...
                    value = true;
                    _controlHandlerUrlCache[url] = value;
                }
            }

            return value;
        }

        /// <summary>
        /// Lookups run under the app-pool connection. The finally block resets it to false, not to
        /// its earlier value.
        /// </summary>
        private static bool IsAnonymousForm(string name)
        {
            try
            {
                ConnectionClass.ConnectAsAppPool = true;
                // Keying the cache on the app-pool user's version makes a version change force a
                // rebuild.
                DateTime userVersion = UserVersionCache.GetVersion(ConnectionClass.GetAppPoolUser());

                // Concurrent misses may each build and store a lookup; the last one stored wins.
                var nameLookup = Caching.Cache.GetAnonymousForms(userVersion) as AnonymousLookup;
                if (nameLookup == null)
                {
                    nameLookup = BuildAnonymousFormsLookup();
                    Caching.Cache.SetAnonymousForms(userVersion, nameLookup);
                }

                return nameLookup.Names.Contains(name);
            }
            finally
            {
                ConnectionClass.ConnectAsAppPool = false;
            }
        }

        private static bool IsAnonymousForm(Guid guid)
        {
            try
            {
                ConnectionClass.ConnectAsAppPool = true;
                DateTime userVersion = UserVersionCache.GetVersion(ConnectionClass.GetAppPoolUser());

                var nameLookup = Caching.Cache.GetAnonymousForms(userVersion) as AnonymousLookup;
                if (nameLookup == null)
                {
                    nameLookup = BuildAnonymousFormsLookup();
                    Caching.Cache.SetAnonymousForms(userVersion, nameLookup);
                }

                return nameLookup.Guids.Contains(guid);
            }
            finally
            {
                ConnectionClass.ConnectAsAppPool = false;
            }
        }

        private static AnonymousLookup BuildAnonymousFormsLookup()
        {
            var output = new AnonymousLookup();

            // Use app pool credentials
            ValueExpression valueExpression = new ValueExpression(true);
            // The filter requests only forms marked anonymous.
            Equals filter = new Equals(new PropertyExpression(FilterProperty.FormIsAnonymous), valueExpression);

            // With signed-in use allowed, the filter is dropped and every form is listed.
            if (_allowNonAnonymous)
            {
                filter = null;
            }

            var criteria = new Criteria(0, 0, filter);
            FormExplorer formExplorer = ConnectionClass.GetFormsManager().GetForms(criteria);

            if (formExplorer != null)
            {
                foreach (var info in formExplorer.Forms)
                {
                    output.Names.Add(info.Name);
                    output.Guids.Add(info.Guid);
                }
            }

            return output;
        }

        private static bool IsAnonymousView(string name)
        {
            try
            {
                ConnectionClass.ConnectAsAppPool = true;
                DateTime userVersion = UserVersionCache.GetVersion(ConnectionClass.GetAppPoolUser());

                var nameLookup = Caching.Cache.GetAnonymousViews(userVersion) as AnonymousLookup;
                if (nameLookup == null)
                {
                    nameLookup = BuildAnonymousViewsLookup();
                    Caching.Cache.SetAnonymousViews(userVersion, nameLookup);
                }

                return nameLookup.Names.Contains(name);
            }
            finally
            {
                ConnectionClass.ConnectAsAppPool = false;
            }
        }

        private static bool IsAnonymousView(Guid guid)
        {
            try
            {
                ConnectionClass.ConnectAsAppPool = true;
                DateTime userVersion = UserVersionCache.GetVersion(ConnectionClass.GetAppPoolUser());

                var nameLookup = Caching.Cache.GetAnonymousViews(userVersion) as AnonymousLookup;
                if (nameLookup == null)
                {
                    nameLookup = BuildAnonymousViewsLookup();
                    Caching.Cache.SetAnonymousViews(userVersion, nameLookup);
                }

                return nameLookup.Guids.Contains(guid);
            }
            finally
            {
                ConnectionClass.ConnectAsAppPool = false;
            }
        }

        private static AnonymousLookup BuildAnonymousViewsLookup()
        {
            var output = new AnonymousLookup();

            // Use app pool credentials
            ValueExpression valueExpression = new ValueExpression(true);
            Equals filter = new Equals(new PropertyExpression(FilterProperty.ViewIsAnonymous), valueExpression);

            if (_allowNonAnonymous)
            {
                filter = null;
            }

            var criteria = new Criteria(0, 0, filter);
            ViewExplorer viewExplorer = ConnectionClass.GetFormsManager().GetViews(criteria);

            if (viewExplorer != null)
            {
                foreach (var info in viewExplorer.Views)
                {
                    output.Names.Add(info.Name);
                    output.Guids.Add(info.Guid);
                }
            }

            return output;
        }

        /// <summary>
        /// Lookup of views and forms used for anonymous checking.
        /// </summary>
        private class AnonymousLookup
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AnonymousLookup"/> class.
            /// </summary>
            internal AnonymousLookup()
            {
                // Name matching ignores case.
                Names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                Guids = new HashSet<Guid>();
            }

            /// <summary>
            /// Gets the names of the forms and views.
            /// </summary>
            internal HashSet<string> Names { get; private set; }

            /// <summary>
            /// Gets the unique identifiers of the forms and views.
            /// </summary>
            internal HashSet<Guid> Guids { get; private set; }
        }

        /// <summary>
        /// create cache of all the SMO GUIDs for a form or view
        /// </summary>
        private static void UpdateAnonymousSMOGuidsCache(Form form, string state)
        {
            ThrowHelper.CheckNull(nameof(form), form);
            HashSet<Guid> smartObjectGuids = null;

            if (form.IsAnonymous || _allowNonAnonymous)
            {
                smartObjectGuids = GetSmartObjectGuids(form);
            }

            // Form entries are keyed by GUID plus the token state.
            var key = form.Guid.ToString() + "_" + state;
            // ContainsKey followed by separate writes is not atomic. A concurrent writer can
            // replace the set between the check and the update.
            if (!AnonymousSMOs.ContainsKey(key))
            {
                AnonymousSMOs.TryAdd(key, smartObjectGuids);
            }
            else if (AnonymousSMOs[key] == null)
            {
                if (smartObjectGuids != null)
                {
                    AnonymousSMOs[key] = smartObjectGuids;
                }
            }
            else
            {
                if (smartObjectGuids == null)
                {
                    // An existing set is emptied in place rather than set to null, so the key
                    // stays non-null.
                    AnonymousSMOs[key].Clear();
                }
                else if (!AnonymousSMOs[key].SetEquals(smartObjectGuids))
                {
                    // The set is replaced only when its contents differ, so an unchanged set keeps
                    // the same instance.
                    AnonymousSMOs[key] = smartObjectGuids;
                }
            }
        }

        private static void UpdateAnonymousSMOGuidsCache(SourceCode.Forms.Client.View view)
        {
            ThrowHelper.CheckNull(nameof(view), view);
            HashSet<Guid> smartObjectGuids = null;

            if (view.IsAnonymous || _allowNonAnonymous)
            {
                smartObjectGuids = GetSmartObjectGuids(view);
            }

            // View entries carry no state, so the key is always "guid_".
            var key = view.Guid.ToString() + "_" ?? "";
            if (!AnonymousSMOs.ContainsKey(key))
            {
                AnonymousSMOs.TryAdd(key, smartObjectGuids);
            }
            else if (AnonymousSMOs[key] == null)
            {
                if (smartObjectGuids != null)
                {
                    AnonymousSMOs[key] = smartObjectGuids;
                }
            }
            else
            {
                if (smartObjectGuids == null)
                {
                    AnonymousSMOs[key].Clear();
                }
                else if (!AnonymousSMOs[key].SetEquals(smartObjectGuids))
                {
                    AnonymousSMOs[key] = smartObjectGuids;
                }
            }
        }

        /// <summary>
        /// Get the smartObject Guids from views and event actions in a form
        /// </summary>
        /// <param name="form">the form containing the views</param>
        /// <returns>all the smartObject guids in a HashSet</returns>
        private static HashSet<Guid> GetSmartObjectGuids(Form form)
        {
            ThrowHelper.CheckNull(nameof(form), form);

            var views = new List<SourceCode.Forms.Client.View>();
            foreach (var viewInstance in form.ViewInstances)
            {
                // Only the views placed on the form contribute sources. Their own events are not
                // read here.
                views.Add(viewInstance.View);
            }
            var smartObjectGuids = GetSmartObjectGuids(views);
            // Form-level event actions are added on top of the view sources.
            return GetSmartObjectGuids(smartObjectGuids, form.Events);
        }

        /// <summary>
        /// Get the smartObject Guids from the view and its event actions
        /// </summary>
        /// <param name="view">the view to parse</param>
        /// <returns>all the smartObject guids in a HashSet</returns>
        private static HashSet<Guid> GetSmartObjectGuids(SourceCode.Forms.Client.View view)
        {
            ThrowHelper.CheckNull(nameof(view), view);

            var smartObjectGuids = new HashSet<Guid> { };
            smartObjectGuids = GetSmartObjectGuids(GetSmartObjectGuids(new List<SourceCode.Forms.Client.View> { view }), view.Events);

            return smartObjectGuids;
        }

        /// <summary>
        /// Get the smartObject Guids from the list of views and their event actions
        /// </summary>
        /// <param name="views">a list of views to parse</param>
        /// <returns>a hashset with the smartObject guids</returns>
        private static HashSet<Guid> GetSmartObjectGuids(List<SourceCode.Forms.Client.View> views)
        {
            var smartObjectGuids = new HashSet<Guid>();
            if (null != views)
            {
                foreach (var view in views)
                {
                    foreach (var source in view.Sources)
                    {
                        // Every SourceID must be a GUID string, or this throws.
                        smartObjectGuids.Add(new Guid(source.SourceID));
                    }
                }
            }

            return smartObjectGuids;
        }

        /// <summary>
        /// Get the smartObject Guids from the event actions collection
        /// </summary>
        /// <param name="smartObjectGuids">a hashset of SMO guids</param>
        /// <param name="events">all events for a form/view</param>
        /// <returns>a combined hashset</returns>
        private static HashSet<Guid> GetSmartObjectGuids(HashSet<Guid> smartObjectGuids, EventCollection events)
        {
            if (null != events)
            {
                foreach (var eventAction in events)
                {
                    if (null != eventAction.Handlers)
                    {
                        foreach (var handler in eventAction.Handlers)
                        {
                            smartObjectGuids = GetSmartObjectGuids(smartObjectGuids, handler);
                        }
                    }
                }
            }

            return smartObjectGuids;
        }

        /// <summary>
        /// Get the smartObject Guids from the an event handler's actions
        /// </summary>
        /// <param name="smartObjectGuids">a hashset of SMO guids</param>
        /// <param name="handler">all events for a form/view</param>
        /// <returns>a combined hashset</returns>
        private static HashSet<Guid> GetSmartObjectGuids(HashSet<Guid> smartObjectGuids, Handler handler)
        {
            if (null != handler)
            {
                foreach (var handlerAction in handler.Actions)
                {
                    // Only declarative actions that carry an ObjectID add a GUID.
                    if (handlerAction.ActionType.Equals(ActionType.Declarative) &&
                        !smartObjectGuids.Contains(handlerAction.Guid) &&
                        handlerAction.Properties["ObjectID"] != null)
                    {
                        // ObjectID must be a GUID string, or this throws.
                        smartObjectGuids.Add(new Guid(handlerAction.Properties["ObjectID"]));
                    }
                }
            }

            return smartObjectGuids;
        }

        private static void UpdateAnonymousSMOsFromFormOrView(Guid itemToken, AnonymousAccessTokenType tokenType, string state = "")
        {
            // The connection flag and thread principal are saved so that the finally block puts
            // both back exactly as they were.
            var orig = ConnectionClass.ConnectAsAppPool;
            var originalPrincipal = System.Threading.Thread.CurrentPrincipal;
            try
            {
                ConnectionClass.ConnectAsAppPool = true; // need access to get the form
                FormsClient client = ConnectionClass.GetFormsClient();
                // Impersonate(IntPtr.Zero) reverts to the process identity for the fetch.
                // Disposing restores the previous impersonation.
                using (WindowsIdentity.Impersonate(IntPtr.Zero)) // drop impersonation temporarily
                {
                    using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) // create an identity with zilch security privileges
                    {
                        // The thread principal is temporarily the process identity, for the form
                        // or view fetch.
                        System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(identity);

                        switch (tokenType)
                        {
                            case AnonymousAccessTokenType.Form:
                                UpdateAnonymousSMOGuidsCache(client.GetForm(itemToken, state), state);
                                break;
                            case AnonymousAccessTokenType.View:
                                UpdateAnonymousSMOGuidsCache(client.GetView(itemToken));
                                break;
                            default:
                                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, nameof(AnonymousAuthorizationModule), nameof(UpdateAnonymousSMOsFromFormOrView), "tokenType was not a Form or View!", LogType.Error);
                                // Only Form and View tokens can populate the cache. Any other type
                                // throws here.
                                throw new ArgumentOutOfRangeException(nameof(tokenType));
                        }
                    }
                }
            }
            finally
            {
                // Restored even when the fetch throws.
                System.Threading.Thread.CurrentPrincipal = originalPrincipal;
                ConnectionClass.ConnectAsAppPool = orig;
            }
        }
    }
}
