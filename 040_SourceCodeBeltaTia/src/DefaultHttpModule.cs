using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Services;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Xml;
using SourceCode.WebDesigner.ServerProvider;
using cfg = System.Configuration.ConfigurationManager;

namespace SourceCode.BeltaTia
{
    /// <summary>
    /// HTTP module that enforces the anti-XSRF cookie and token checks.
    /// </summary>
    public class DefaultHttpModule : IHttpModule
    {
        /// <summary>
        /// Static and shared by every module instance, so each new instance adds to the same set;
        /// duplicates collapse because it is a set.
        /// </summary>
        private static HashSet<string> XSRFIgnoreFilePathList = new HashSet<string>();

        /// <summary>
        /// Gets a value indicating whether the anti-XSRF checks are enabled.
        /// </summary>
        public static bool AntiXsrfEnabled { get; private set; }

        /// <summary>
        /// Gets the default name of the "XSRF-Cookie" token sent by the client.
        /// </summary>
        public static string XSRFCookieName { get; private set; }

        /// <summary>
        /// Gets the default name of the "XSRF-Token" token sent by the client.
        /// </summary>
        public static string XSRFTokenName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the session should be terminated when the token fails to verify.
        /// It is possible that some applications will break when the session is terminated.
        /// </summary>
        private static bool TerminateSessionOnFailedTokenValidation { get; set; }

        /// <summary>
        /// Gets a value indicating whether the cookie should always be generated on every request (false means it will be generated on every page load).
        /// </summary>
        private static bool AlwaysGenerateNewCookie { get; set; }

        /// <summary>
        /// Initializes a new instance of the DefaultHttpModule class.
        /// </summary>
        public DefaultHttpModule()
        {
            // These caches are static but reassigned in every constructor, and ASP.NET creates one
            // module per pooled application instance, so cached handler decisions can be discarded
            // when a new instance starts.
            HandlerValidateTokenCache = new ConcurrentDictionary<Type, bool>();
            HandlerIgnoreValidateTokenCache = new ConcurrentDictionary<Type, List<KeyValuePair<string, string>>>();
            HandlerGenerateNewTokenCache = new ConcurrentDictionary<Type, Tuple<bool, bool>>();

            // Read the enabled condition from the web config. Case insensitive.
            AntiXsrfEnabled = XmlConvert.ToBoolean((cfg.AppSettings["AntiXSRF.Enabled"] ?? "true").ToLowerInvariant());

            // Read the cookie name from the web config. Case sensitive.
            XSRFCookieName = cfg.AppSettings["AntiXSRF.CookieName"] ?? "XSRFCookie";

            // Read the token name from the web config. Case sensitive.
            XSRFTokenName = cfg.AppSettings["AntiXSRF.TokenName"] ?? "XSRFToken";

            // Read whether or not the session should be terminated when the token validation fails. Case insensitive.
            TerminateSessionOnFailedTokenValidation = XmlConvert.ToBoolean((cfg.AppSettings["AntiXSRF.TerminateSessionOnFailedTokenValidation"] ?? "true").ToLowerInvariant());

            // Read whether or not the cookie should be regenerated on page loads only. Case insensitive.
            AlwaysGenerateNewCookie = XmlConvert.ToBoolean((cfg.AppSettings["AntiXSRF.AlwaysGenerateNewCookie"] ?? "false").ToLowerInvariant());

            // Read the file paths that should be ignored. Case insensitive.
            string filePaths = cfg.AppSettings["AntiXSRF.IgnoreFilePathList"];
            // Empty or missing setting leaves the ignore list empty, so no path is exempted by
            // configuration.
            if (!string.IsNullOrEmpty(filePaths))
            {
                string[] filePathList = filePaths.Split(';');
                foreach (string path in filePathList)
                {
                    // Entries are matched untrimmed, so "a.ashx; b.ashx" stores " b.ashx" with its
                    // leading space.
                    if (path != null && !string.IsNullOrEmpty(path.Trim()))
                    {
                        XSRFIgnoreFilePathList.Add(path);
                    }
                }
            }
        }

        /// <summary>
        /// Destructor for ASP.NET garbage collector.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// You will need to configure this module in the web.config file of your
        /// web and register it with IIS before being able to use it.
        /// For more information see:
        /// http://go.microsoft.com/?linkid=8101007
        /// </summary>
        /// <param name="context">The context.</param>
        public void Init(HttpApplication context)
        {
            // These two handlers are attached even when anti-XSRF is disabled; only the three
            // below depend on the setting.
            context.BeginRequest += this.Context_BeginRequest;
            context.AcquireRequestState += this.Context_AcquireRequestState;
            if (AntiXsrfEnabled)
            {
                // Handler-level validation runs here because attributes can only be read once the
                // handler is known.
                context.PreRequestHandlerExecute += this.Xsfr_PreRequestHandlerExecute;

                // context.BeginRequest requires IIS Integrated Mode to be ON in the IIS Application Pool settings
                context.BeginRequest += this.Xsfr_BeginRequest;

                // context.EndRequest requires IIS Integrated Mode to be ON in the IIS Application Pool settings
                context.EndRequest += this.Xsfr_EndRequest;
            }
        }

        // This static cache persists Request Handler types and determines whether
        // they require XSRF token validation
        private static ConcurrentDictionary<Type, bool> HandlerValidateTokenCache = null;

        // This static cache persists Request Handler types and the query string
        // conditions under which XSRF token validation is ignored
        private static ConcurrentDictionary<Type, List<KeyValuePair<string, string>>> HandlerIgnoreValidateTokenCache = null;

        // This static cache persists Request Handler types and determines whether
        // they require XSRF token generation
        private static ConcurrentDictionary<Type, Tuple<bool, bool>> HandlerGenerateNewTokenCache = null;

        /// <summary>
        /// Validate the request.
        /// </summary>
        /// <param name="sender">Indicates the http application initiating the event.</param>
        /// <param name="e">Defines and event suplimentary information.</param>
        private void Context_AcquireRequestState(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Validate the request.
        /// </summary>
        /// <param name="sender">Indicates the http application initiating the event.</param>
        /// <param name="e">Defines and event suplimentary information.</param>
        private void Context_BeginRequest(object sender, EventArgs e)
        {
            var context = (HttpApplication)sender;
            // Redirects the bare application root, e.g. "/app" to "/app/", so relative URLs on the
            // default page resolve under the application folder.
            if (string.Compare(context.Request.Path, context.Request.ApplicationPath, StringComparison.InvariantCultureIgnoreCase) == 0 && !context.Request.Path.EndsWith("/"))
            {
                context.Response.Redirect(context.Request.Path + "/");
                return;
            }
        }

        /// <summary>
        /// Validate the request for XSRF requirements.
        /// </summary>
        /// <param name="sender">Indicates the http application initiating the event.</param>
        /// <param name="e">Defines and event suplimentary information.</param>
        private void Xsfr_BeginRequest(object sender, EventArgs e)
        {
            // Null sender would leave context null and the next line would throw; the pipeline
            // always passes the application.
            var context = (sender as HttpApplication)?.Context;

            // context.CurrentHandler == null when IIS Integrated Mode is disabled (we should enable IIS Integrated Mode to be able to use XSRF)
            if (context.CurrentHandler == null && context.Request.AppRelativeCurrentExecutionFilePath.ToLowerInvariant().StartsWith("~/api/"))
            {
                // Every "~/api/" request without a mapped handler is checked unconditionally,
                // because no handler attributes exist yet to exempt it.
                var result = CheckForValidXSRFToken(context);
                if (result != AntiXsrfCheckResult.PASSED)
                {
                    // if the session cannot be terminated here then it breaks the app (e.g, omit X-CSRF token when using fetch API)
                    if (TerminateSessionOnFailedTokenValidation)
                    {
                        // Session termination happens before the throw so the cleared cookies are
                        // already on the response when the error is reported.
                        TerminateSession(context);
                    }

                    string debugMessage = null;
                    // Any other result leaves the message null.
                    switch (result)
                    {
                        case AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED:
                            debugMessage = Resources.Resources.XSRFNoCookieSupplied;
                            break;

                        case AntiXsrfCheckResult.TOKEN_NOT_SUPPLIED:
                            debugMessage = Resources.Resources.XSRFNoTokenSupplied;
                            break;

                        case AntiXsrfCheckResult.COOKIE_TOKEN_MISMATCH:
                            debugMessage = Resources.Resources.XSRFTokenValueIncorrect;
                            break;
                    }

                    // Throw the exception - KTJ code will pass this through to the output
                    // by setting the client status code to indicate unauthorized access
                    throw new UnauthorizedAccessException(debugMessage);
                }
            }
        }

        /// <summary>
        /// Validate the request for XSRF requirements.
        /// </summary>
        /// <param name="sender">Indicates the http application initiating the event.</param>
        /// <param name="e">Defines and event suplimentary information.</param>
        private void Xsfr_EndRequest(object sender, EventArgs e)
        {
            var context = (sender as HttpApplication)?.Context;
            // Runs for every request, but the method returns early unless status is 200, headers
            // are unsent and the handler qualifies.
            GenerateNewXSRFCookieAndAddToResponse(context);
        }

        /// <summary>
        /// Validate the request for XSRF requirements.
        /// </summary>
        /// <param name="sender">Indicates the http application initiating the event.</param>
        /// <param name="e">Defines and event suplimentary information.</param>
        private void Xsfr_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            var context = (sender as HttpApplication)?.Context;

            // Only handlers marked with ValidateAntiXSRFTokenAttribute reach the token comparison;
            // unmarked handlers pass.
            var validateRequestResult = ValidateRequestHandler(context);
            if (validateRequestResult != AntiXsrfCheckResult.PASSED)
            {
                // if the session cannot be terminated here then it breaks the app (e.g, omit X-CSRF token when using fetch API)
                if (TerminateSessionOnFailedTokenValidation)
                {
                    TerminateSession(context);
                }

                string debugMessage = null;
                switch (validateRequestResult)
                {
                    case AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED:
                        debugMessage = Resources.Resources.XSRFNoCookieSupplied;
                        break;

                    case AntiXsrfCheckResult.TOKEN_NOT_SUPPLIED:
                        debugMessage = Resources.Resources.XSRFNoTokenSupplied;
                        break;

                    case AntiXsrfCheckResult.COOKIE_TOKEN_MISMATCH:
                        debugMessage = Resources.Resources.XSRFTokenValueIncorrect;
                        break;
                }

                // Throw the exception - KTJ code will pass this through to the output
                // by setting the client status code to indicate unauthorized access
                throw new UnauthorizedAccessException(debugMessage);
            }
        }

        /// <summary>
        /// Generates a new cookie with cryptographically random value and adds it to context.Response
        /// when the request handler requires it.
        /// </summary>
        /// <param name="context">HTTP context.</param>
        /// <param name="requestHandler"> The request handler on which the XSRF check is to be performed. </param>
        internal static void GenerateNewXSRFCookieAndAddToResponse(HttpContext context, IHttpHandler requestHandler = null)
        {
            // return if XSRF setting is disabled
            if (!AntiXsrfEnabled || context?.Response == null || context.Response.HeadersWritten || context == null || context.Request?.FilePath == null)
            {
                // The context null test comes after context.Response is read, but the
                // null-conditional on Response already short-circuits a null context.
                return;
            }

            // do not add XSRF cookie to the response if request was abort
            // Example: On early completion of ASP.NET pipeline by GET Logon.aspx when user has already logged in
            if (context.Response.StatusCode != 200)
            {
                // Redirects and errors get no new cookie, so an early-completed request does not
                // replace the client's current value.
                return;
            }

            // Falls back to the pipeline's handler when the caller passes none.
            var requestHandlerEffective = requestHandler ?? context.CurrentHandler;

            if (!RequestHandlerRequiresXSRFTokenGeneration(requestHandlerEffective, context))
            {
                return;
            }

            // we need the rng to generate a secure token
            using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
            {
                var randomBytes = new byte[8];
                rng.GetBytes(randomBytes);
                // Eight random bytes give a signed 64-bit value; negatives are flipped so the
                // string has no leading minus.
                var randomizedValue = BitConverter.ToInt64(randomBytes, 0);
                if (randomizedValue < 0)
                {
                    // long.MinValue stays negative after negation, since its positive counterpart
                    // overflows.
                    randomizedValue *= -1;
                }

                // add our cookie to the response
                string cookieValue = randomizedValue.ToString();
                var cookie = new HttpCookie(XSRFCookieName, cookieValue);
                // Readable from script because the client must copy the cookie value into the
                // token header, form field or query string.
                cookie.HttpOnly = false;
                //Setting claims path when using claims
                if (ConnectionClass.IsClaims)
                {
                    // In claims mode the cookie path follows the session authentication cookie so
                    // both are sent on the same requests.
                    cookie.Path = FederatedAuthentication.SessionAuthenticationModule.CookieHandler.Path;
                }

                context.Response.SetCookie(cookie);
            }
        }

        /// <summary>
        /// Attempt to find the anti-forgery tokens in the cookie and header. Make sure they match.
        /// </summary>
        /// <param name="context">HTTP context.</param>
        /// <param name="cookies">Ccollection of cookies.</param>
        /// <param name="requestHandler">The request handler on which the XSRF check is to be performed.</param>
        /// <returns>If the anti-XSRF tokens match or not (enum type).</returns>
        internal static AntiXsrfCheckResult CheckForValidXSRFToken(HttpContext context, HttpCookieCollection cookies = null, IHttpHandler requestHandler = null)
        {
            // return if XSRF setting is disabled
            if (!AntiXsrfEnabled || context == null || context.Request?.FilePath == null)
            {
                return AntiXsrfCheckResult.PASSED;
            }

            // do nothing if anti-XSRF cookie not exists
            HttpCookie antiXsrfCookie = null;
            if (cookies != null)
            {
                // An explicit collection lets callers validate against cookies other than those on
                // the current request.
                antiXsrfCookie = cookies[XSRFCookieName];
            }
            else
            {
                antiXsrfCookie = context.Request.Cookies[XSRFCookieName];
            }

            if (antiXsrfCookie == null)
            {
                // A missing cookie and an empty one are reported the same way.
                return AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED;
            }

            var antiXsrfCookieValue = antiXsrfCookie.Value;
            if (string.IsNullOrEmpty(antiXsrfCookieValue))
            {
                return AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED;
            }

            // if anti-XSRF cookie exists then XSRF token in the header or in the form/request body have to exist
            var antiXsrfTokenValue = context.Request.Headers[XSRFTokenName] ?? context.Request.Form[XSRFTokenName] ?? context.Request.QueryString[XSRFTokenName];
            if (string.IsNullOrEmpty(antiXsrfTokenValue))
            {
                return AntiXsrfCheckResult.TOKEN_NOT_SUPPLIED;
            }

            // Ordinal, case-sensitive comparison of the two strings.
            if (antiXsrfTokenValue != antiXsrfCookieValue)
            {
                return AntiXsrfCheckResult.COOKIE_TOKEN_MISMATCH;
            }

            // this validation pass only apply corresponding token from cookie exists and has same value
            return AntiXsrfCheckResult.PASSED;
        }

        /// <summary>
        /// Attempt to find the anti-forgery tokens in the cookie and header. Make sure they match.
        /// </summary>
        /// <param name="context">HTTP context.</param>
        /// <param name="cookies">Collection of cookies.</param>
        /// <param name="requestHandler">The request handler on which the XSRF check is to be performed.</param>
        /// <returns>If the anti-XSRF tokens match or not (enum type).</returns>
        internal static AntiXsrfCheckResult ValidateRequestHandler(HttpContext context, HttpCookieCollection cookies = null, IHttpHandler requestHandler = null)
        {
            // return if XSRF setting is disabled
            if (!AntiXsrfEnabled || context == null || context.Request?.FilePath == null)
            {
                return AntiXsrfCheckResult.PASSED;
            }

            // Handler-level validation goes through attribute checks first, unlike the "~/api/"
            // path which calls the comparison directly.
            if (!RequestHandlerRequiresXSRFTokenValidation(requestHandler ?? context.CurrentHandler, context.Request))
            {
                return AntiXsrfCheckResult.PASSED;
            }

            return CheckForValidXSRFToken(context, cookies, requestHandler);
        }

        /// <summary>
        /// Check if the request - handler requires XSRF token validation.
        /// Returns true if request handler should be checked for XSRF token, false otherwise.
        /// </summary>
        /// <param name="handler">The handler to check.</param>
        /// <param name="request">The request.</param>
        /// <returns>If the XSRF token validation is enabled for the handler or not.</returns>
        private static bool RequestHandlerRequiresXSRFTokenValidation(IHttpHandler handler, HttpRequest request)
        {
            if (handler == null)
            {
                return false;
            }

            bool requiresValidation = false;
            Type handlerType = handler.GetType();
            // Type decisions are computed once and cached; the file-path part of the decision is
            // taken from each request.
            if (!HandlerValidateTokenCache.TryGetValue(handlerType, out requiresValidation))
            {
                // Determine if this handler type requires XSRF validation
                if (handlerType.GetCustomAttributes(typeof(ValidateAntiXSRFTokenAttribute), true).Length > 0)
                {
                    requiresValidation = true;
                }

                List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();

                // If validation is required, then look for any ignore attributes too
                if (requiresValidation)
                {
                    // See if the handler has ignore attributes
                    var ignoreAttributes = handlerType.GetCustomAttributes(typeof(IgnoreAntiXSRFTokenValidationAttribute), true);
                    foreach (var ignore in ignoreAttributes)
                    {
                        var ignoreXsrfAttribute = (IgnoreAntiXSRFTokenValidationAttribute)ignore;
                        // A parameterless ignore attribute exempts the handler outright and
                        // discards any conditional pairs already collected.
                        if (ignoreXsrfAttribute.QueryStringKey == null || ignoreXsrfAttribute.QueryStringValue == null)
                        {
                            requiresValidation = false;
                            conditions.Clear();
                            break;
                        }

                        conditions.Add(new KeyValuePair<string, string>(ignoreXsrfAttribute.QueryStringKey, ignoreXsrfAttribute.QueryStringValue));
                    }
                }

                // TryAdd keeps the first stored result when concurrent requests compute the same
                // type at once.
                HandlerValidateTokenCache.TryAdd(handlerType, requiresValidation);

                if (conditions.Count > 0)
                {
                    HandlerIgnoreValidateTokenCache.TryAdd(handlerType, conditions);
                }
            }

            // Checking whether current request's path should be ignored, for each request, as one
            // handler type can serve several paths
            foreach (string ignorefilePath in XSRFIgnoreFilePathList)
            {
                // Suffix match, so an entry "Foo.ashx" also exempts "/x/MyFoo.ashx".
                if (request.FilePath.EndsWith(ignorefilePath, StringComparison.OrdinalIgnoreCase))
                {
                    requiresValidation = false;
                    break;
                }
            }

            // XSRF validation is required, and there are no attributes to ignore
            // Check whether the specified query string key value is passed in
            bool ignoreValidation = false;
            List<KeyValuePair<string, string>> ignoreConditions;
            // Conditional ignores are evaluated per request because they depend on the query
            // string.
            if (HandlerIgnoreValidateTokenCache.TryGetValue(handlerType, out ignoreConditions) && ignoreConditions != null)
            {
                foreach (KeyValuePair<string, string> condition in ignoreConditions)
                {
                    // A missing query key yields null, which matches only a null condition value,
                    // and those never reach this list.
                    if (string.Equals(request.QueryString[condition.Key], condition.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        ignoreValidation = true;
                        break;
                    }
                }
            }

            return requiresValidation && !ignoreValidation;
        }

        /// <summary>
        /// Check if the request - handler requires XSRF token generation.
        /// Returns true if request handler should be checked for XSRF token, false otherwise.
        /// </summary>
        /// <param name="handler">The handler to check.</param>
        /// <param name="context">The HTTP context.</param>
        /// <returns> A flag indicating whether the new token is to be generated. </returns>
        private static bool RequestHandlerRequiresXSRFTokenGeneration(IHttpHandler handler, HttpContext context)
        {
            // Read before the null check on context below, so a null context would throw here.
            HttpCookie xsrfCookie = context.Request.Cookies[XSRFCookieName];

            /*
                In case of GET request for an ASPX page (.../Logon.aspx?wa=wsignin1.0), the handler type for the request is "ASP.Logon_aspx"
                The Logon.aspx page inherits from WebDesigner2009.ScriptTemplate page, and the RedirectToURL property is wired to the formAction attribute on the form element.
                The form element of the page has its action attribute set to Logon.aspx?wa=wsignin1.0. This suggests that typically the XSRF Cookie will be created for these ASPX pages only.
            */
            if ((context != null && context.Request?.FilePath != null) && (handler == null || handler.GetType().Name.EndsWith("_ASPX", StringComparison.OrdinalIgnoreCase)))
            {
                if (AlwaysGenerateNewCookie)
                {
                    return true;
                }

                // new XSRF cookie is required only for initial GET requests asking for an page e.g. http://<host>/<app>/default.aspx, dont generate the cookie for any 'resource' request e.g /Index.html
                if (xsrfCookie != null)
                {
                    return false;
                }
            }

            // A null handler without an existing cookie still falls through to here and gets no
            // cookie.
            if (handler == null)
            {
                return false;
            }

            Tuple<bool, bool> requiresGeneration;

            Type handlerType = handler.GetType();
            if (!HandlerGenerateNewTokenCache.TryGetValue(handlerType, out requiresGeneration))
            {
                // Determine if this handler type requires XSRF generation
                var attributes = handlerType.GetCustomAttributes(typeof(GenerateNewAntiXSRFTokenAttribute), true);
                if (attributes.Length > 0)
                {
                    var newTokenAttribute = (GenerateNewAntiXSRFTokenAttribute)attributes[0];
                    // Item1 means the handler asked for generation, Item2 means it does so on
                    // every call for session extension.
                    requiresGeneration = new Tuple<bool, bool>(true, newTokenAttribute.ForSessionExtension);
                }
                else
                {
                    requiresGeneration = new Tuple<bool, bool>(false, false);
                }

                HandlerGenerateNewTokenCache.TryAdd(handlerType, requiresGeneration);
            }

            // Otherwise a marked handler only issues a cookie when the request had none.
            return requiresGeneration.Item1 && (AlwaysGenerateNewCookie || requiresGeneration.Item2 ||
                                        xsrfCookie == null);
        }

        /// <summary>
        /// Clears the security cookies on the context.
        /// </summary>
        /// <param name="context">The context.</param>
        private static void TerminateSession(HttpContext context)
        {
            // Only forms and claims authentication sessions are ended; other modes are left
            // untouched.
            if (ConnectionClass.IsForms || ConnectionClass.IsClaims)
            {
                FormsAuthentication.SignOut();
                if (context.Session != null)
                {
                    context.Session.Abandon();
                }

                HttpCookie clearAuthenticationCookie = new HttpCookie(FormsAuthentication.FormsCookieName, "");
                // A past expiry makes the browser delete the cookie.
                clearAuthenticationCookie.Expires = DateTime.Now.AddYears(-1);
                context.Response.Cookies.Add(clearAuthenticationCookie);

                if (!string.IsNullOrEmpty(ConnectionClass.AuthenticationCookieName) && ConnectionClass.UseConnectionPooling)
                {
                    HttpCookie clearSecurityLabelCookie = new HttpCookie(ConnectionClass.AuthenticationCookieName, "");
                    clearSecurityLabelCookie.Expires = DateTime.Now.AddYears(-1);
                    context.Response.Cookies.Add(clearSecurityLabelCookie);
                }

                // Also expires the anti-XSRF cookie, so the client must obtain a new one before
                // its next state-changing call.
                var XSRFTokenCookie = new HttpCookie(XSRFCookieName, string.Empty);
                XSRFTokenCookie.Expires = DateTime.Now.AddYears(-1);
                context.Response.Cookies.Add(XSRFTokenCookie);

                if (context.Session != null)
                {
                    // Clear ASP.NET_SessionId cookie
                    HttpCookie clearSessionCookie = new HttpCookie("ASP.NET_SessionId", "");
                    clearSessionCookie.Expires = DateTime.Now.AddYears(-1);
                    context.Response.Cookies.Add(clearSessionCookie);
                }

                if (ConnectionClass.IsClaims)
                {
                    ClaimsPrincipal principal = context.User as ClaimsPrincipal;
                    if (principal != null)
                    {
                        ClaimsIdentity identity = principal.Identity as ClaimsIdentity;
                        if (identity != null)
                        {
                            // The federated session cookie and both sign-outs are only done when
                            // the user carries a claims identity.
                            FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                            FederatedAuthentication.SessionAuthenticationModule.SignOut();
                            FederatedAuthentication.WSFederationAuthenticationModule.SignOut();
                        }
                    }
                }
            }
        }
    }
}
