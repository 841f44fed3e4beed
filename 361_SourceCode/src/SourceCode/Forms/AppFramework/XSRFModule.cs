using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Xml;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Utilities;
using System.IdentityModel.Services;
using System.Security.Claims;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// This module adds a cross site request forgery token to the response if the request handler has the GenerateNewAntiXSRFToken attribute.
    /// Additionally is validates the existance of the token and the corresponding cookie if the request handler has the ValidateAntiXSRFToken attribute.
    /// </summary>
    /// <remarks>
    /// Uses the Double-submitted Cookie Method. For more information on secure token handling for web applications see this OWASP article: http://www.owasp.org/index.php/Cross-Site_Request_Forgery_(CSRF)_Prevention_Cheat_Sheet#Double_Submit_Cookies
    /// </remarks>
    /// <seealso href="http://www.owasp.org/index.php/Cross-Site_Request_Forgery_(CSRF)_Prevention_Cheat_Sheet#Double_Submit_Cookies"/>
    internal class XSRFModule : IHttpModule
    {
        /// <summary>
        /// Read once when the type is first used; InitConfig can be called again to reload, which
        /// also clears the per-handler caches.
        /// </summary>
        public static bool AntiXsrfEnabled { get; private set; }
        public static string XSRFCookieName { get; private set; }
        public static string XSRFTokenName { get; private set; }
        public static bool AntiXsrfEnabledForAnonymous { get; private set; }
        private static bool TerminateSessionOnFailedTokenValidation { get; set; }
        private static bool AlwaysGenerateNewCookie { get; set; }
        private static HashSet<string> XSRFIgnoreFilePathList = new HashSet<string>();
        /// <summary>
        /// Per-handler-type results are cached so attribute reflection runs once per type; entries
        /// are never removed until InitConfig runs again.
        /// </summary>
        private static ConcurrentDictionary<Type, bool> HandlerValidateTokenCache = null;
        private static ConcurrentDictionary<Type, List<IgnoreItemCriteria>> HandlerIgnoreValidateTokenCache = null;
        private static ConcurrentDictionary<Type, Tuple<bool, bool>> HandlerGenerateNewTokenCache = null;
        
        static XSRFModule()
        {
            InitConfig();
        }
        internal static void InitConfig()
        {
            HandlerValidateTokenCache = new ConcurrentDictionary<Type, bool>();
            HandlerIgnoreValidateTokenCache = new ConcurrentDictionary<Type, List<IgnoreItemCriteria>>();
            HandlerGenerateNewTokenCache = new ConcurrentDictionary<Type, Tuple<bool, bool>>();
            // Values go through XmlConvert after lower-casing, so only "true", "false", "1" or "0"
            // are accepted in any case; any other text throws and the type fails to initialise.
            AntiXsrfEnabled = XmlConvert.ToBoolean(ConfigurationHelper.GetConfigurationString("AntiXSRF.Enabled", "true").ToLowerInvariant());
            // Cookie and token names are HTML-encoded, so configured names containing markup
            // characters are compared in their encoded form.
            XSRFCookieName = HttpUtility.HtmlEncode(ConfigurationHelper.GetConfigurationString("AntiXSRF.CookieName", "XSRFCookie"));
            XSRFTokenName = HttpUtility.HtmlEncode(ConfigurationHelper.GetConfigurationString("AntiXSRF.TokenName", "XSRFToken"));
            AntiXsrfEnabledForAnonymous = XmlConvert.ToBoolean(ConfigurationHelper.GetConfigurationString("AntiXSRF.EnabledForAnonymous", "false").ToLowerInvariant());
            TerminateSessionOnFailedTokenValidation = XmlConvert.ToBoolean(ConfigurationHelper.GetConfigurationString("AntiXSRF.TerminateSessionOnFailedTokenValidation", "true").ToLowerInvariant());
            AlwaysGenerateNewCookie = XmlConvert.ToBoolean(ConfigurationHelper.GetConfigurationString("AntiXSRF.AlwaysGenerateNewCookie", "false").ToLowerInvariant());
            // Entries are separated by ';' and matched later as case-insensitive suffixes of the
            // request file path; blank entries are skipped.
            string xsrfIgnoreFilePathList = ConfigurationHelper.GetConfigurationString("AntiXSRF.IgnoreFilePathList", null);
            if (!string.IsNullOrEmpty(xsrfIgnoreFilePathList))
            {
                string[] itemList = xsrfIgnoreFilePathList.Split(';');
                foreach (string item in itemList)
                {
                    // The untrimmed item is stored, so spaces around an entry become part of the
                    // suffix that must match.
                    if (item != null && !string.IsNullOrEmpty(item.Trim()))
                        XSRFIgnoreFilePathList.Add(item);
                }
            }
        }

        public void Dispose()
        {
        }
        public void Init(HttpApplication context)
        {
            // When disabled, no events are hooked and the module does nothing for the lifetime of
            // the application.
            if (AntiXsrfEnabled)
            {
                context.PreRequestHandlerExecute += OnPreRequestHandlerExecute;
                context.EndRequest += OnEndRequest;
            }
        }

        /// <summary>
        /// Runs at end of request so the cookie decision can see the final status code and the
        /// handler that actually ran.
        /// </summary>
        private void OnEndRequest(object sender, EventArgs e)
        {
            GenerateNewXSRFCookieAndAddToResponse((sender as HttpApplication)?.Context);
        }

        private void OnPreRequestHandlerExecute(object sender, EventArgs e)
        {
            HttpContext context = (sender as HttpApplication)?.Context;
            AntiXsrfCheckResult validTokenResult = CheckForValidXSRFToken(context);

            // Any failed check ends the request here, before the handler executes.
            if (validTokenResult != AntiXsrfCheckResult.PASSED)
            {
                // The session is torn down before the error is written, so the expiry cookies go
                // out in the same response.
                if (TerminateSessionOnFailedTokenValidation)
                    TerminateSession(context);

                string exceptionMessage = null;

                switch (validTokenResult)
                {
                    case AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED:
                        exceptionMessage = RuntimeMessages.XSRFNoCookieSupplied;
                        break;
                    case AntiXsrfCheckResult.TOKEN_NOT_SUPPLIED:
                        exceptionMessage = RuntimeMessages.XSRFNoTokenSupplied;
                        break;
                    case AntiXsrfCheckResult.COOKIE_TOKEN_MISMATCH:
                        exceptionMessage = RuntimeMessages.XSRFTokenValueIncorrect;
                        break;
                }
                UnauthorizedAccessException exception = new UnauthorizedAccessException(exceptionMessage);

                SourceCode.Forms.Utilities.Logging.Instance.LogException(exception, "XSRFModule.OnPreRequestHandlerExecute", false, true);

                // A failure to reach the host server log must not stop the error response, so it
                // is only logged locally.
                try
                {
                    ConnectionClass.GetFormsClient().LogMessageInHostServerLogs("XSRFModule.OnPreRequestHandlerExecute", exception.Message);
                }
                catch (Exception ex)
                {
                    SourceCode.Forms.Utilities.Logging.Instance.LogException(ex);
                }

                //Return exception message within http response
                HttpResponse response = context?.Response;
                if(response != null)
                {
                    // TrySkipIisCustomErrors keeps IIS from replacing this XML error body with its
                    // own error page.
                    response.StatusCode = 500;
                    response.TrySkipIisCustomErrors = true;
                    response.ContentType = "text/xml";
                    response.Cache.SetCacheability(HttpCacheability.NoCache);
                    response.Write(ExceptionHandler.BuildError(exception, null, LoggingCategoryType.Forms, false, LogType.Error));
                    // Response.End stops the pipeline, so the handler never runs for a rejected
                    // request.
                    response.End();
                }
            }
        }

        /// <summary>
        /// Generates a new XSRF token and populates the necessary cookie and form fields.
        /// </summary>
        /// <param name="requestHandler">The current request handler. Used to detect availability of the custom attribute.</param>
        /// <param name="context">The current http context.</param>
        internal static void GenerateNewXSRFCookieAndAddToResponse(HttpContext context, IHttpHandler requestHandler = null)
        {
            // Once headers are written no cookie can be added. Anonymous requests
            // (SkipAuthorization) get a cookie only when the anonymous setting is on.
            if (!AntiXsrfEnabled || context?.Response == null || context.Response.HeadersWritten || context == null || context.Request?.FilePath == null || context.SkipAuthorization && !AntiXsrfEnabledForAnonymous)
                return;

            // Only successful responses issue a cookie, so error and redirect responses keep the
            // existing one.
            if (context.Response.StatusCode != 200)
                return;

            if (RequestHandlerRequiresXSRFTokenGeneration(requestHandler ?? context.CurrentHandler, context))
            {
                // Create a new random token - we don't want this to be guessable, so we use strong encryption.
                using (var random = new RNGCryptoServiceProvider())
                {
                    // Eight random bytes become a non-negative decimal string, for example up to
                    // 19 digits such as "4611686018427387904".
                    byte[] container = new byte[8];
                    random.GetBytes(container);
                    long randomValue = BitConverter.ToInt64(container, 0);

                    // Negation keeps the token free of a leading '-'. long.MinValue has no
                    // positive form and stays negative.
                    if (randomValue < 0)
                        randomValue *= -1;

                    string newTokenValue = randomValue.ToString();

                    // Create a new cookie - we want this to expire when the browser is closed, so it's a temporary one.
                    HttpCookie cookie = new HttpCookie(XSRFCookieName, newTokenValue);
                    // HttpOnly is off so client script can read the cookie and echo it back as the
                    // token, which the double-submit check relies on.
                    cookie.HttpOnly = false;

                    // Claims treats the cookie as instanced - meaning that the path is dynamic based on the instance of the app, and adding our own cookie messes that up.
                    // This fix uses the path the instance is using, rather than the generic path we use
                    if (ConnectionClass.IsClaims)
                    {
                        // Under claims authentication the cookie path follows the session
                        // authentication module's cookie path, so both cookies are scoped to the
                        // same instance path.
                        cookie.Path = FederatedAuthentication.SessionAuthenticationModule.CookieHandler.Path;
                    }

                    // Set the cookie and token.
                    context.Response.SetCookie(cookie);
                }
            }
        }

        /// <summary>
        /// Checks if the incoming request contains the X-XSRF-TOKEN field and that the value matches the cookie.
        /// This provides cross site request forgery protection for the framework requests as per the OWASP guidance
        /// </summary>
        /// <param name="requestHandler">The HttpHandler corresponding to the incoming request.</param>
        /// <returns>true if the X-XSRF-Token matches the XSRFCookie</returns>
        /// <param name="context">The current http context.</param>
        /// <param name="cookies">The cookies part of the client HTTP Request (not the outgoing response).</param>
        internal static AntiXsrfCheckResult CheckForValidXSRFToken(HttpContext context, HttpCookieCollection cookies = null, IHttpHandler requestHandler = null)
        {
            // Passes when disabled, with no context, or for anonymous requests unless the
            // anonymous setting is on.
            if (!AntiXsrfEnabled || context == null || context.Request?.FilePath == null || context?.SkipAuthorization == true && !AntiXsrfEnabledForAnonymous)
                return AntiXsrfCheckResult.PASSED;

            if (!RequestHandlerRequiresXSRFTokenValidation(requestHandler ?? context.CurrentHandler, context.Request))
                return AntiXsrfCheckResult.PASSED;

            HttpCookie xsrfCookie = null;
            // Callers may pass the client request cookies explicitly; this keeps cookies added to
            // the outgoing response from being read as if the client had sent them.
            if (cookies != null)
            {
                xsrfCookie = cookies[XSRFCookieName];
            }
            else
            {
                xsrfCookie = context.Request.Cookies[XSRFCookieName];
            }

            // No cookie 
            if (xsrfCookie == null)
            {
                Logging.Instance.LogMessage(true, "XSRF cookie is null");
                return AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED;
            }

            string cookieValue = xsrfCookie.Value;
            if (string.IsNullOrEmpty(cookieValue))
            {
                Logging.Instance.LogMessage(true, "XSRF cookie value is null");
                return AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED;
            }

            // Check the token value is included in a header, form field or query string
            string xsrfToken = context.Request.Headers[XSRFTokenName] ?? context.Request.Form[XSRFTokenName] ?? context.Request.QueryString[XSRFTokenName];

            // No token
            if (string.IsNullOrEmpty(xsrfToken))
            {
                Logging.Instance.LogMessage(true, "XSRF token value is null");
                return AntiXsrfCheckResult.TOKEN_NOT_SUPPLIED;
            }

            // Check the value from the cookie against the value from the form to ensure it's the real value.
            if (xsrfToken != cookieValue)
            {
                Logging.Instance.LogMessage(true, "Invalid XSRF Token value.");
                return AntiXsrfCheckResult.COOKIE_TOKEN_MISMATCH;
            }

            return AntiXsrfCheckResult.PASSED;
        }

        /// <summary>
        /// Checks the http request filepath and ensures that it is not in a list of items to be ignored
        /// If not in the ignored path list then will check the custom attribute on the httphandler to see if validation should be performed. 
        /// The custom attribute approach allows for custom ajax handling class name and method parameter or for subtype calls, example client events for custom handlers, 
        /// where the SourceCode.Forms.json method parameter is appended to a Ajax.axd? request.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="request">The HTTP request.</param>
        private static bool RequestHandlerRequiresXSRFTokenValidation(IHttpHandler handler, HttpRequest request)
        {
            if (handler == null)
                return false;

            bool hasattribute = false;
            Type handlerType = handler.GetType();
            // The cached flag reflects the attribute exclusions, so those are evaluated only once
            // per handler type.
            if (!HandlerValidateTokenCache.TryGetValue(handlerType, out hasattribute))
            {
                if (handlerType.GetCustomAttributes(typeof(ClientAjaxHandlerAttribute), true).Length > 0 ||
                    handlerType.GetCustomAttributes(typeof(ValidateAntiXSRFTokenAttribute), true).Length > 0)
                {
                    hasattribute = true;
                }

                List<IgnoreItemCriteria> ignoreItemCriteriaList = new List<IgnoreItemCriteria>();
                if (hasattribute)
                {
                    object[] ignoreAttributes = handlerType.GetCustomAttributes(typeof(IgnoreAntiXSRFTokenValidationAttribute), true);
                    foreach (IgnoreAntiXSRFTokenValidationAttribute ignoreAttribute in ignoreAttributes)
                    {
                        // An ignore attribute without criteria switches validation off for the
                        // whole handler type and discards any criteria already collected.
                        if (ignoreAttribute.IgnoreItemCriteria == null)
                        {
                            hasattribute = false;
                            ignoreItemCriteriaList.Clear();
                            Logging.Instance.LogMessage(true, "Ignoring requests to handler {0} as found IgnoreAntiXSRFTokenValidation", handler.ToString());
                            break;
                        }
                        else
                        {
                            ignoreItemCriteriaList.Add(ignoreAttribute.IgnoreItemCriteria);
                            Logging.Instance.LogMessage(true, "Ignoring requests to handler {0} with query string parameter {1} = {2} and HttpMethod {3}", handler.ToString(), ignoreAttribute.IgnoreItemCriteria.QueryStringParameterName, ignoreAttribute.IgnoreItemCriteria.QueryStringParameterValue, ignoreAttribute.IgnoreItemCriteria.HttpMethod);
                        }
                    }
                }
                // TryAdd keeps whichever result was stored first when two requests race on the
                // same type.
                HandlerValidateTokenCache.TryAdd(handlerType, hasattribute);
                if (ignoreItemCriteriaList.Count > 0)
                    HandlerIgnoreValidateTokenCache.TryAdd(handlerType, ignoreItemCriteriaList);
            }

            // The ignore list is checked against the file path of each request, as one handler
            // type can serve several paths.
            foreach (string filePath in XSRFIgnoreFilePathList)
            {
                if (request.FilePath.EndsWith(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    Logging.Instance.LogMessage(true, "Ignoring requests to handler {0} as found item {1} in the IgnoreList", handler.ToString(), filePath);
                    hasattribute = false;
                    break;
                }
            }

            if (!hasattribute)
                return false;

            List<IgnoreItemCriteria> ignoreItemCriterias;
            if (HandlerIgnoreValidateTokenCache.TryGetValue(handlerType, out ignoreItemCriterias))
            {
                if (ignoreItemCriterias != null)
                {
                    foreach (IgnoreItemCriteria criteria in ignoreItemCriterias)
                    {
                        // Empty criteria fields act as wildcards; both the method and the query
                        // value compare case-insensitively.
                        if (string.IsNullOrWhiteSpace(criteria.HttpMethod) || criteria.HttpMethod.Equals(request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(criteria.QueryStringParameterName) || string.Equals(request.QueryString[criteria.QueryStringParameterName], criteria.QueryStringParameterValue, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the http request filepath and ensures that the XSRF cookie is generated only for the frameworks Form.aspx and View.aspx requests and SourceCode.Forms.Runtime.ashx  requests
        /// When the response is obtaind from the innerhandler then the handler is used to see if the cookie should be regenerated, this ensure that all
        /// innerhandler requests that generate custom responses can use the attribute even if the URL looks different
        /// without having to modify the related infrastructure
        /// </summary>
        /// <remarks>
        /// For a full Post Back of a Form / View, we do not want to reuse the existing cookie, and the .NET hidden field VWGenerator is not common over the load and error channel.
        /// For subform requests we also do not want to generate a new cookie since the parent form / view is already using
        /// the existing one.
        /// </remarks>
        /// <param name="handler">The HTTP Request Handler.</param>
        /// <param name="context">The current http context - used to access user session information - eg. Are we forms authenticated...</param>
        private static bool RequestHandlerRequiresXSRFTokenGeneration(IHttpHandler handler, HttpContext context)
        {
            // This reads the context before the null check below, so a null context throws here.
            HttpCookie XSRFCookie = context.Request.Cookies[XSRFCookieName];

            if (context != null && context.Request?.FilePath != null)
            {
                // Form.aspx and View.aspx pages get a cookie only when none exists or regeneration
                // is forced; subform requests reuse the parent's cookie.
                if (context.Request.FilePath.EndsWith("/View.aspx", StringComparison.OrdinalIgnoreCase) || context.Request.FilePath.EndsWith("/Form.aspx", StringComparison.OrdinalIgnoreCase))
                    if (handler == null || handler.GetType().Name.EndsWith("_ASPX", StringComparison.OrdinalIgnoreCase))
                        if (context.Request["_SUBFORMID"] == null)
                            if (AlwaysGenerateNewCookie || XSRFCookie == null)
                            {
                                Logging.Instance.LogMessage(true, "Generating new XSRF cookie for Form/View request");
                                return true;
                            }
                            else
                            {
                                Logging.Instance.LogMessage(true, "No XSRF cookie generated for Form/View request as will reuse cookie found in request");
                                return false;
                            }
                        else
                        {
                            Logging.Instance.LogMessage(true, "No XSRF cookie generated for subform request");
                            return false;
                        }
            }

            // If no page rule decided the outcome, only a handler carrying
            // GenerateNewAntiXSRFToken can cause a new cookie.
            if (handler == null)
                return false;

            Tuple<bool, bool> cachedValue;
            Type handlerType = handler.GetType();
            if (!HandlerGenerateNewTokenCache.TryGetValue(handlerType, out cachedValue))
            {
                object[] attributes = handlerType.GetCustomAttributes(typeof(GenerateNewAntiXSRFTokenAttribute), true);
                if (attributes.Length > 0)
                {
                    var attribute = (GenerateNewAntiXSRFTokenAttribute)attributes[0];
                    cachedValue = new Tuple<bool, bool>(true, attribute.ForSessionExtension);
                    Logging.Instance.LogMessage(true, "New XSRF cookies will be generated for handler: {0}. For session session update set to: {1}", handlerType.ToString(), cachedValue.Item2);
                }
                else
                {
                    cachedValue = new Tuple<bool, bool>(false, false);
                }

                HandlerGenerateNewTokenCache.TryAdd(handlerType, cachedValue);
            }
            // Item1 marks the attribute as present and Item2 is ForSessionExtension, which forces
            // a new cookie even when one exists.
            return cachedValue.Item1 && (AlwaysGenerateNewCookie || cachedValue.Item2 || XSRFCookie == null);
        }

        /// <summary>
        /// Termination of the session is to re-authenticate and obtain a new clean session with new cookies
        /// </summary>
        private static void TerminateSession(HttpContext context)
        {
            // Only forms and claims authentication sessions are ended; other modes keep their
            // session and just get the error.
            if (ConnectionClass.IsForms || ConnectionClass.IsClaims)
            {
                FormsAuthentication.SignOut();
                context.Session?.Abandon();

                //Ensure forms cookie destroyed
                var formsCookie = new HttpCookie(FormsAuthentication.FormsCookieName, "");
                // Each cookie is overwritten empty with a past expiry so the browser deletes it.
                formsCookie.Expires = DateTime.Now.AddYears(-1);
                context.Response.Cookies.Add(formsCookie);

                //Ensure DK connection cookie (if using) destroyed - if fails then new cookie would be generated less the XSRF cookie
                if (!string.IsNullOrEmpty(ConnectionClass.AuthenticationCookieName) && ConnectionClass.UseConnectionPooling)
                {
                    var dkCookie = new HttpCookie(ConnectionClass.AuthenticationCookieName, "");
                    dkCookie.Expires = DateTime.Now.AddYears(-1);
                    context.Response.Cookies.Add(dkCookie);
                }

                //Ensure XSRF cookie destroyed
                var xsrfCookie = new HttpCookie(XSRFCookieName, string.Empty);
                xsrfCookie.Expires = DateTime.Now.AddYears(-1);
                context.Response.Cookies.Add(xsrfCookie);

                //Ensure ASP.NET Session cookie destroyed - if fails then new cookie would be generated less the XSRF cookie
                if (context.Session != null)
                {
                    var aspnetCookie = new HttpCookie("ASP.NET_SessionId", "");
                    aspnetCookie.Expires = DateTime.Now.AddYears(-1);
                    context.Response.Cookies.Add(aspnetCookie);
                }

                //Ensure Federated Cookies Destroyed
                if (ConnectionClass.IsClaims)
                {
                    // Federated sign-out runs only when the current user actually carries a claims
                    // identity.
                    ClaimsPrincipal claimsPrincipal = context.User as ClaimsPrincipal;
                    if (claimsPrincipal != null && claimsPrincipal.Identity is ClaimsIdentity)
                    {
                        FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                        FederatedAuthentication.SessionAuthenticationModule.SignOut();
                        FederatedAuthentication.WSFederationAuthenticationModule.SignOut();
                    }
                }
            }
        }
    }
}
