using System;
using System.Diagnostics;
using System.IdentityModel.Services;
using System.Web;
using SourceCode.Security.Claims.Web.AppFramework;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// Provides integration with SharePoint and CALRELIO during the authentication process.
    /// This is required to enable the authentication process with SharePoint and CALRELIO.
    /// This is within the application's authentication pipeline and therefore must be registered before the AuthenticateRequest phase.
    /// </summary>
    public class SPAuthModule
        : IHttpModule
    {
        private const string UrlFilter = "_spmod";
        private HttpContext _context;

        /// <summary>
        /// Method is called just before the session and authentication list events are raised
        /// </summary>
        public void OnBeginRequest(object sender, EventArgs eventArgs)
        {
            // Runs at BeginRequest, ahead of authentication, so redirects here happen before any
            // sign-in checks.
            try
            {
                var request = SetHttpContext(sender)?.Request;
                if (request == null)
                {
                    return;
                }

                // A non-numeric _spmod throws FormatException, which is logged and rethrown below.
                int spMod = string.IsNullOrWhiteSpace(request.QueryString[UrlFilter]) ? 0 : int.Parse(request.QueryString[UrlFilter]);
                // The authorize page itself and requests without _spmod only get the
                // duplicate-path fix.
                if (request.RawUrl.Contains("spauthorize.aspx") || spMod.Equals(0))
                {
                    HandleDuplicatesInUrl(request);
                    return;
                }
                else
                {
                    if (request.QueryString.Count > 0)
                    {

                        // A missing Session value means start the hand-off. A malformed one
                        // throws.
                        var sessionState = string.IsNullOrWhiteSpace(request["Session"]) ? Guid.Empty : Guid.Parse(request["Session"]);
                        // The reply is the current URL with _spmod swapped for _spint=0, so
                        // returning here does not start the flow again.
                        var replyUrl = cleanReturnUrlOfSPMod(request.Url.OriginalString);
                        if (sessionState.Equals(Guid.Empty))
                        {
                            var upn = request["upn"];
                            var trust = request["Trust"];
                            var referer = request.UrlReferrer?.AbsoluteUri;

                            // A session cookie that already exists is cleared first, so sign-in
                            // runs for the requested trust and user.
                            if (FederatedAuthentication.SessionAuthenticationModule.ContainsSessionTokenCookie(request.Cookies))
                            {
                                //the case of a valid session token, but shouldn't be one
                                if (SPAuth.ClearSessionToken(trust, upn))
                                {
                                    SPAuth.SignOut(referer ?? replyUrl);
                                }
                                else
                                {
                                    _context.Response.Redirect(replyUrl);
                                }
                            }

                            //do SPAuth...
                            DoAuthRedirect(trust, upn, replyUrl, spMod);
                        }

                        // Reached only when a Session value is present, because DoAuthRedirect
                        // ends the response through Redirect(url, true).
                        _context.Response.Redirect(replyUrl);
                    }
                    else
                    {
                        throw new ArgumentException(Resources.ErrorQueryStringParametersInvalid);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                //expected - we call a response.end
            }
            catch (Exception ex)
            {
                Trace.TraceError(@"Exception: {0}{1}Stack trace:{2}", ex.Message, Environment.NewLine, ex.StackTrace);
                throw;
            }
        }

        private HttpContext SetHttpContext(object sender)
        {
            // Only HttpApplication senders are handled; anything else skips the module.
            var app = sender as HttpApplication;
            if (app == null)
            {
                return null;
            }

            // The context is held in an instance field, which assumes one request at a time per
            // module instance, as ASP.NET gives each pooled application its own modules.
            this._context = app.Context;
            return this._context;
        }

        /// <summary>
        /// Check for duplicate trust parameter
        /// </summary>
        /// <param name="request"></param>
        private void HandleDuplicatesInUrl(HttpRequest request)
        {
            // Collapses a doubled "/_trust/_trust" path. The whole URL is lowercased, so query
            // values lose their case.
            if (request.RawUrl.ToLowerInvariant().Contains(@"/_trust/_trust"))
            {
                string newUrl = request.Url.AbsoluteUri.ToLowerInvariant().Replace(@"/_trust/_trust", @"/_trust");
                _context.Response.Redirect(newUrl);
            }
        }

        /// <summary>
        /// Handles the SafeForm authentication and redirection 
        /// </summary>
        private void DoAuthRedirect(string trust, string upn, string replyUrl, int spMod)
        {
            if (string.IsNullOrWhiteSpace(trust))
            {
                _context.Response.Write(Resources.ErrorNoTrustSpecified);
                return;
            }

            // The result decides the path: 1 or less goes to the provider directly, higher goes
            // through the local reply first.
            int sp_int = SPAuth.GetSPIntFromSPMod(trust, spMod, _context.Request.Browser.IsIFrameCookieFriendly());
            var sessionId = SPAuth.SetSessionState(_context, replyUrl, true, null);
            ConfiguredClaims configuredClaims = SPAuth.GetConfiguredClaims(trust, upn);
            
            string authorizeUrl;
            //Add UPN if configured
            string redirectUrl = $@"_trust/spauthorize.aspx?session={sessionId}&trust={HttpUtility.UrlEncode(trust)}&upn={HttpUtility.UrlEncode(upn)}&_spInt={sp_int.ToString()}";
            if (sp_int <= 1)
            {
                //do a prompt=none redirect if upn is specified; we won't be prompted to acknowledge we trust IDP since the spauthorize and federationmetadata has already happened
                authorizeUrl = configuredClaims.GetSignInMessage(upn, redirectUrl);
                _context.Response.Redirect(authorizeUrl, true);
            }
            else
            {
                redirectUrl = FederatedAuthentication.WSFederationAuthenticationModule.Reply + redirectUrl;
                _context.Response.Redirect(redirectUrl, true);
            }
        }

        /// <summary>
        /// ParseQueryString is given only the query part of the URL, so _spmod is found in any
        /// position.
        /// </summary>
        internal static string cleanReturnUrlOfSPMod(string returnUrl)
        {
            //capture _SPMOD 'SharePoint Modification' parameter, then replace with _SPINT 'SharePoint Initialization' parameter
            var col = HttpUtility.ParseQueryString(returnUrl.Substring(returnUrl.IndexOf('?') + 1));
            var sp_mod = col[SPAuthModule.UrlFilter];
            if (!string.IsNullOrWhiteSpace(sp_mod))
            {
                // Example: "...&_spmod=2" becomes "...&_spint=0".
                returnUrl = returnUrl.Replace(@"_spmod=" + sp_mod, @"_spint=0");
            }

            return returnUrl;
        }

        #region IHttpModule members

        /// <summary>
        /// Subscribes to BeginRequest after initialization.
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += this.OnBeginRequest;
        }

        /// <summary>
        /// Performs any clean-up.
        /// </summary>
        public void Dispose()
        {
            this._context = null;
        }

        #endregion
    }
}
