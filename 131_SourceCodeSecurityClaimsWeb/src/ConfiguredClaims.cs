/*
 * Pushes one Realm's settings into the process-wide WS-Federation configuration and builds the
 * sign-in and sign-out URLs that redirect users to the issuer. Initialize runs two steps in order:
 * SetIdentityConfigSection replaces the allowed audiences, then SetWsFamSection writes issuer,
 * reply, freshness and cookie settings to both FederatedAuthentication.FederationConfiguration and
 * the WSFederationAuthenticationModule. These are static, shared objects, so the last instance to
 * initialize decides the settings for all requests. The sign-in methods then rely on that module
 * and on HttpContext.Current to resolve a return URL that must be local. GetSignOutMessage reads
 * the same configuration to build a sign-out request and always ends the local session.
 */
using System;
using System.IdentityModel.Services;
using System.IdentityModel.Services.Configuration;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using SourceCode.Security.Claims.Common;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// Provides dynamic configuration for Claims-Based Authentication
    /// </summary>
    public class ConfiguredClaims
    {
        /// <summary>
        /// Set once in the constructor; every settings and URL method reads from it.
        /// </summary>
        private readonly Realm _realm;

        /// <summary>
        /// Gets the realm
        /// </summary>
        public Realm Realm
        {
            get { return this._realm; }
        }

        /// <summary>
        /// Gets whether this instance has been initialized or not
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Creates a new instance.  Initializes the configuration.
        /// </summary>
        /// <param name="realm">Realm to which this Relying Party trusts.  Please note, the programmer likely should NOT specify the STS Realm here!</param>
        public ConfiguredClaims(Realm realm, bool initialize = true)
        {
            // The realm is stored before Initialize runs, because Initialize and its helpers
            // dereference _realm.
            this._realm = realm;

            // Passing false lets a caller build the object without touching the shared federation
            // configuration and call Initialize later.
            if (initialize)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Clears the underlying session.
        /// </summary>
        public static void ClearSession()
        {
            // Ends the federated session and removes its cookie, then also clears any forms
            // authentication ticket, so both sign-in paths are logged out.
            FederatedAuthentication.SessionAuthenticationModule.SignOut();
            FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
            FormsAuthentication.SignOut();
        }

        /// <summary>
        /// Retreives the sign-in Url.
        /// </summary>
        /// <param name="returnUrl"></param>
        /// <returns></returns>
        internal virtual string GetSignInMessage(string returnUrl = null)
        {
            // A blank return URL is replaced by the request's ReturnUrl parameter or the realm
            // reply URI, which needs a current HttpContext.
            returnUrl = String.IsNullOrWhiteSpace(returnUrl) ? CheckReturnUrl() : returnUrl;

            // The second argument travels as the request's return context, and the last argument
            // is the remember-me flag for persistent cookies.
            SignInRequestMessage message = FederatedAuthentication.WSFederationAuthenticationModule.CreateSignInRequest(
                "k2passive",
                returnUrl,
                true);

            // Keep the value of WReq in message.Reply
            if (returnUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // Only absolute URLs become the reply; a relative one like "/_trust/x" stays only
                // in the return context and the configured reply is used.
                message.Reply = returnUrl;
            }

            // Sets the home realm hint on the request.
            message.HomeRealm = _realm.HomeRealm;

            // RequestUrl is the issuer URL with all message parameters already in its query
            // string.
            return message.RequestUrl;
        }

        /// <summary>
        /// Retreives the sign-in Url.  Supports silent refresh using the WsFed "prompt=none" and "login_hint" parameter.
        /// </summary>
        public string GetSignInMessage(string upn, string returnUrl)
        {
            // The UPN is passed through SPAuth.ParseUPN before it is used as the login hint.
            string domainUser = SPAuth.ParseUPN(upn);

            // RequestUrl already contains a query string, so the extra parameters are joined with
            // "&", for example "...wa=wsignin1.0&...&login_hint=x&prompt=none".
            return
                $"{GetSignInMessage(returnUrl)}&login_hint={HttpUtility.UrlEncode(domainUser)}&prompt=none";
        }

        /// <summary>
        /// Retrieves the sign-out Url.
        /// </summary>
        /// <param name="replyUrl"></param>
        /// <param name="isSessionSignOut"></param>
        /// <returns></returns>
        public static string GetSignOutMessage(string replyUrl = null, bool isSessionSignOut = false)
        {
            // Resolves a reply URL, then returns either a full sign-out request URL, "~/" or the
            // bare reply URL.
            string returnUrl;

            try
            {
                // The reply falls back to the configured SignOutReply and then to Reply, stopping
                // at the first non-empty value.
                if (string.IsNullOrEmpty(replyUrl))
                {
                    replyUrl = FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.SignOutReply;
                }

                if (string.IsNullOrEmpty(replyUrl))
                {
                    replyUrl = FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Reply;
                }

                // Make sure all these are set, otherwise just set ~/
                if (!string.IsNullOrEmpty(replyUrl) &&
                    !string.IsNullOrEmpty(FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Realm) &&
                    !string.IsNullOrEmpty(FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Issuer) &&
                    !FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Issuer.EndsWith(@"://none", StringComparison.OrdinalIgnoreCase))
                {
                    // Reached only when the reply, realm and issuer are all set and the issuer
                    // does not end in "://none"; the issuer must parse as a URI or the catch takes
                    // over.
                    var request = new SignOutRequestMessage(
                        // ReSharper disable once PossibleNullReferenceException
                        new Uri(FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Issuer),
                        replyUrl);

                    // The realm is added to the query so the issuer knows which relying party is
                    // signing out.
                    request.SetParameter(@"wtrealm", FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Realm);

                    if (isSessionSignOut)
                    {
                        // Adds the silent sign-out flag to the query.
                        request.SetParameter(@"silent.signout", @"true");
                    }

                    returnUrl = request.WriteQueryString();
                }
                else if (string.IsNullOrEmpty(replyUrl))
                {
                    // With no reply URL from any source, the app root is returned.
                    returnUrl = @"~/";
                }
                else
                {
                    // A reply URL exists but realm or issuer is missing, or the issuer ends in
                    // "://none", so the caller goes straight to the reply.
                    returnUrl = replyUrl;
                }
            }
            catch
            {
                // Returns the reply URL as resolved so far, which is still null if the failure
                // came before any fallback found a value.
                returnUrl = replyUrl;
            }
            finally
            {
                // Runs on every path, including failures, so the local session always ends
                // whatever URL is returned.
                if (FederatedAuthentication.SessionAuthenticationModule != null)
                {
                    FederatedAuthentication.SessionAuthenticationModule.SignOut();
                }
            }

            return returnUrl;
        }

        private string CheckReturnUrl()
        {
            // An empty value or one that fails IsLocalUrl falls back to the realm reply URI, so
            // the return URL cannot point to another host.
            string returnUrl = HttpContext.Current.Request[@"ReturnUrl"];
            if (string.IsNullOrEmpty(returnUrl) || !IsLocalUrl(returnUrl))
            {
                returnUrl = _realm.ReplyUri;
            }
            else if(!returnUrl.Contains(@"?") && !returnUrl.EndsWith(@".aspx") && !returnUrl.EndsWith(@"/"))
            {
                // Bare paths get a trailing slash: "/app/page" becomes "/app/page/", while
                // "/app/a.aspx" and "/app?x=1" stay as they are.
                returnUrl = returnUrl + @"/";
            }

            return returnUrl;
        }

        private static bool IsLocalUrl(string url)
        {
            // Protocol-relative forms like "//host" and backslash variants are rejected before
            // parsing, because they would not parse as relative paths.
            if (url.StartsWith(@"//") || url.StartsWith(@"/\") || url.StartsWith(@"\"))
            {
                return false;
            }

            Uri uri;
            // Anything that does not parse as either a relative or an absolute URI is treated as
            // not local.
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }

            if (!uri.IsAbsoluteUri)
            {
                // Relative URIs such as "/home" are local by definition.
                return true;
            }

            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
                   string.Equals(uri.Host, HttpContext.Current.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the reply Url from the current request and the realm's reply Uri.
        /// </summary>
        /// <returns></returns>
        private string GetReplyUrl()
        {
            // Uses the current request's scheme and host, so it needs a live HttpContext.
            string host = $@"{HttpContext.Current.Request.Url.Scheme}://{HttpContext.Current.Request.Url.Host}";

            if (!HttpContext.Current.Request.Url.Port.Equals(443))
            {
                if (!HttpContext.Current.Request.Url.Port.Equals(80))
                {
                    host = $@"{host}:{HttpContext.Current.Request.Url.Port}";
                }
            }

            return host + _realm.ReplyUri;
        }

        /// <summary>
        /// The identity section is set before the WS-Federation settings, and IsInitialized becomes
        /// true only if both steps finish without throwing.
        /// </summary>
        internal void Initialize()
        {
            SetIdentityConfigSection();
            SetWsFamSection();
            this.IsInitialized = true;
        }

        /// <summary>
        /// Sets the identity enablement section, which is used for enabling/disabling by the sp_auth handler
        /// </summary>
        internal virtual void SetIdentityConfigSection()
        {
            // The URIs are built before the list is cleared, so a malformed audience throws
            // UriFormatException and leaves the current allowed list untouched.
            var audienceUris = _realm.Audiences.Select(x => new Uri(x.AudienceUri)).ToList();

            // Locks the shared audience list so that concurrent initializations running this
            // method cannot interleave their clear and add steps.
            lock (FederatedAuthentication.FederationConfiguration.IdentityConfiguration.AudienceRestriction.AllowedAudienceUris)
            {
                // Keeps the original token with each signed-in identity.
                FederatedAuthentication.FederationConfiguration.IdentityConfiguration.SaveBootstrapContext = true;
                // Replaces rather than merges: audiences from any earlier realm are removed.
                FederatedAuthentication.FederationConfiguration.IdentityConfiguration.AudienceRestriction.AllowedAudienceUris.Clear();
                foreach (Uri uri in audienceUris)
                {
                    FederatedAuthentication.FederationConfiguration.IdentityConfiguration.AudienceRestriction.AllowedAudienceUris.Add(uri);
                }
            }
        }

        internal virtual void SetWsFamSection()
        {
            // Computed once so that both Reply settings and the fallback SignOutReply get the same
            // value.
            string replyUrl = GetReplyUrl();

            // Only the realm's first issuer is used; First() throws InvalidOperationException when
            // the realm has no issuers.
            FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Issuer = _realm.Issuers.First().Uri;
            FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Freshness = _realm.Freshness;
            FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.PassiveRedirectEnabled = true;
            FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.PersistentCookiesOnPassiveRedirects = _realm.PersistentCookiesOnPassiveRedirects;
            FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.Reply = replyUrl;
            // A blank realm sign-out reply falls back to the computed reply URL.
            FederatedAuthentication.FederationConfiguration.WsFederationConfiguration.SignOutReply = string.IsNullOrWhiteSpace(_realm.SignOutReplyUrl) ? replyUrl : _realm.SignOutReplyUrl;

            // The same values go onto the module instance, whose CreateSignInRequest builds the
            // sign-in URLs in GetSignInMessage.
            FederatedAuthentication.WSFederationAuthenticationModule.Issuer = _realm.Issuers.First().Uri;
            FederatedAuthentication.WSFederationAuthenticationModule.Realm = _realm.RealmUri;
            FederatedAuthentication.WSFederationAuthenticationModule.Reply = replyUrl;
            FederatedAuthentication.WSFederationAuthenticationModule.Freshness = _realm.Freshness;
            FederatedAuthentication.WSFederationAuthenticationModule.PassiveRedirectEnabled = true;
            FederatedAuthentication.WSFederationAuthenticationModule.PersistentCookiesOnPassiveRedirects = _realm.PersistentCookiesOnPassiveRedirects;
        }
    }
}
