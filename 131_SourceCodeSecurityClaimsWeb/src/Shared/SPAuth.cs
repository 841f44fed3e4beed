/*
 * Supports the claims sign-in flow: deciding whether an existing federated session cookie should
 * be dropped, recording where the browser returns after authentication, and checking that return
 * target later. ClearSessionToken reads the session token and clears it when it is close to
 * expiry. Otherwise it compares identity, by UPN for the Microsoft Online trust or by the original
 * issuer of a mapped claim taken from a cached list of claim type mappings. SetSessionState stores
 * the return and outer-frame URLs in an OAuth session record and maintains the ValidReplyDomains
 * cookie. GetReturnUrlFromSession later checks hosts against that cookie, so SetSessionState must
 * run first in the same browser. The remaining helpers adjust the auth mode, normalize guest-style
 * UPNs and build configured claims.
 */
#region Using Directives

using SourceCode.Security.Claims.Web.AppFramework;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Services;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.OAuth;
using System.Web.Security;
#endregion

namespace SourceCode.Security.Claims.Web.Shared
{
    /// 
    /// Auth Helper
    /// 
    public static class SPAuth
    {
        /// 
        /// Gets or sets the configured claim provider
        /// 
        internal static IConfiguredClaimProvider ConfiguredClaimProvider
        {
            get
            {
                // Creates a ConfiguredClaimProvider on first read unless one was assigned;
                // assigning null makes the next read create a fresh default.
                if (_configuredClaimProvider == null)
                {
                    _configuredClaimProvider = new ConfiguredClaimProvider();
                }

                return _configuredClaimProvider;
            }
            set
            {
                _configuredClaimProvider = value;
            }
        }

        /// 
        /// Clears the session token.
        /// 
        /// The trust federation property.
        /// Name of the user.
        /// 
        /// true if the session token cookie was valid, the federation trust ran successfully and the SharePoint user's UPN matches that of the result; otherwise false.
        ///             
        public static bool ClearSessionToken(string trust, string upn)
        {
            SessionSecurityToken sessionToken;
            // Stays false when no session token can be read from the cookie, so a missing or
            // unreadable cookie never causes a clear here.
            bool clearSession = false;

            // Read the existing session token... if it is bad or missing clear session is recommended.
            if (FederatedAuthentication.SessionAuthenticationModule.TryReadSessionTokenFromCookie(out sessionToken))
            {          
                // Seconds of remaining token lifetime required before the session is kept; 1800 is
                // used when TokenExpiry is absent, empty or not an integer.
                int sessionTimeout = 1800;
                var timeoutAppSetting = ConfigurationManager.AppSettings["TokenExpiry"];
                if (!string.IsNullOrEmpty(timeoutAppSetting))
                {
                    // TryParse writes 0 to sessionTimeout on failure, so the ternary puts 1800
                    // back; for example "600" gives 600 and "abc" gives 1800.
                    sessionTimeout = int.TryParse(timeoutAppSetting, out sessionTimeout) ? sessionTimeout : 1800; 
                }

                // Example with a 1800-second timeout: a token valid for 40 more minutes (2400 s)
                // goes on to the identity checks, while one with 20 minutes left (1200 s) is
                // cleared at once.
                if (sessionToken.ValidTo.Subtract(DateTime.UtcNow).TotalSeconds >= sessionTimeout)
                {
                    // Let the tokens expire. Otherwise you will run into a redirect loop.

                    if (trust.Equals(MicrosoftOnlineFederationURN))
                    {
                        // The Azure TrustProvider does not map any incomming claims.
                        // So there is no claim to base the SessionCheck on. Client certificate
                        // authenticated access can be used as a work-around or required.
                        // We use the UPN with -- the Azure proxy is case sensitive --

                        // Unless this is a valid anonymous session...                        
                        if (!string.IsNullOrWhiteSpace(upn))                        
                        {
                            // Verify that the current user matches the UPN passed in, if not clear the session.
                            // Note when signing in with the O365 Admin user to access an Azure site (i.e. http://sp.contoso.com) 'O365Admin_randomtenantid.onmicrosoft.com' will
                            // be the name in the principal.
                            string sessionNameIdentity = sessionToken.ClaimsPrincipal.Identity.Name;

                            // The UPN is normalized by ParseUpn before comparing, and that
                            // normalized value is what MustClearSessionBasedOnIdentity receives.
                            upn = SourceCode.Azure.ActiveDirectory.Common.ParseUpn(upn);

                            // A case-insensitive match keeps the session; only a mismatch defers
                            // to the guest-aware comparison.
                            if (!sessionNameIdentity.Equals(upn, StringComparison.OrdinalIgnoreCase))
                            {
                                // If the application is running as a SharePoint anonymous user, then the API impersonates this but requires the form digest cookie to be sent to accomplish this.
                                // This cookie is initially sent on a regular GET request, but the PostValidateFormDigestOperation typically kicks off after the BeginRequest event of the SessionAuthenticationModule, so the logged in user is still a Federated user.
                                // Because of this we might believe that we are authenticated via OAuth against the API, but the in SPRequestModule, the check _requiresValidationOperation in SPHttpRuntime._global.RequestEndBeginning(this) causes the PostValidateFormDigestOperation() to fail when the incoming 
                                // cookie value is different to the anonymous user associated with the current web. The HistoryList on SPSite contains the SPHttpRuntime._global value and the cookie associated with the Form digest.
                                // The login name of the user configured against the CALRELIO-O365 integration, the datetime variable in the digest passes the test but the anonymous user in the digest for the web fails.
                                // The user can authenticate against another instance of the WFE, who has not encountered their cookie before, effectively re-authenticating the web with that user.
                                // However the cache will not contain an entry for the login name and no cache dependency to tell the WFE that the web was re-authenticated. This would have restored the web at the right anonymous user. This can lead to the notorious stack overflow where each
                                // WFE redirects to MicrosoftOnlineFederationURN over and over and over.
                                clearSession = MustClearSessionBasedOnIdentity(upn, sessionNameIdentity);
                            }
                        }
                    }
                    else
                    {
                        // Is the token from the right naming issuer?
                        clearSession = CheckClaimTypeMappingToClearSession(sessionToken, trust);
                    }
                }
                else
                {
                    // Default to clearing out the session
                    clearSession = true;
                }
            }

            return clearSession;
        }

        /// 
        /// Signs the user out
        /// 
        /// Uri to redirect
        public static void SignOut(string replyUrl)
        {
            // Response.Redirect ends the current response, so nothing after this call runs for the
            // request.
            HttpContext.Current.Response.Redirect(ConfiguredClaims.GetSignOutMessage(replyUrl, true));
        }

        /// 
        /// Sets the session state
        /// 
        /// Current context
        /// Reply URL
        /// Whether to set the Referrer URL
        /// String to append to referrer URL before saving in cookie
        /// Session Id
        public static Guid SetSessionState(HttpContext context, string replyUrl, bool setReferrerUrl, string referrerSuffix = null)
        {
            string outerFrameUrl = null;
            Uri referrerUrlEnsureNotNull = context.Request.UrlReferrer;

            if (setReferrerUrl)
            {
                // With no referrer this stays null, and appending a suffix to null in C# yields
                // just the suffix, e.g. a null referrer with suffix "#x" stores "#x".
                outerFrameUrl = referrerUrlEnsureNotNull?.AbsoluteUri;

                if (!string.IsNullOrWhiteSpace(referrerSuffix))
                {
                    outerFrameUrl += referrerSuffix;
                }
            }

            // All reply-host checks and the cookie update happen only when this setting is on;
            // otherwise any replyUrl is stored as given.
            if (BasePage.ValidateClaimsReplyUrlWithReferrer)
            {
                string spWebUrl = null;
                // The warm-up cookie is consulted only when the referrer shares the request's host
                // and a reply URL was given.
                if (!string.IsNullOrWhiteSpace(replyUrl) && referrerUrlEnsureNotNull != null && string.Equals(referrerUrlEnsureNotNull.Host, context.Request.Url.Host, StringComparison.OrdinalIgnoreCase))
                {
                    string supplamentalWarmupCookieValue = context.Request.Cookies["WarmupReferrerDomains"]?.Value ?? string.Empty;
                    supplamentalWarmupCookieValue = HttpUtility.UrlDecode(supplamentalWarmupCookieValue);
                    // A relative replyUrl resolves against the request URL, so it takes the
                    // request's own host.
                    Uri replyUri = new Uri(context.Request.Url, replyUrl);

                    // check if the supplemental warmupcookie can validate the reply url
                    if (!string.IsNullOrWhiteSpace(supplamentalWarmupCookieValue))
                    {
                        // The cookie holds hosts separated by semicolons, e.g. "hostA;hostB"; the
                        // first entry equal to the reply host, ignoring case, is kept as spWebUrl.
                        foreach (string host in supplamentalWarmupCookieValue.Split(';'))
                        {
                            if (string.Equals(replyUri.Host, host, StringComparison.OrdinalIgnoreCase))
                            {
                                spWebUrl = host;
                                break;
                            }
                        }
                    }
                }

                // The reply URL is rejected only if no warm-up entry matched and
                // Utilities.CompareUrlHosts finds its host differs from both the request and the
                // referrer; an empty or whitespace replyUrl is never rejected.
                if (spWebUrl == null
                    && !string.IsNullOrWhiteSpace(replyUrl)
                    && !Utilities.CompareUrlHosts(context.Request.Url, replyUrl)
                    && (referrerUrlEnsureNotNull == null || !Utilities.CompareUrlHosts(referrerUrlEnsureNotNull, replyUrl)))
                {
                    throw new InvalidRequestException(string.Format(Resources.ErrorInvalidRedirectUrl, replyUrl));
                }

                // Current list of accepted reply hosts, later read back by
                // GetReturnUrlFromSession.
                string cookieValue = context.Request.Cookies[ValidReplyDomainCookieName]?.Value ?? string.Empty;
                cookieValue = HttpUtility.UrlDecode(cookieValue);
                // Splitting an empty value gives one empty entry; it becomes a leading separator
                // that the Trim below removes, e.g. [""] plus "host" joins to ";host" and trims to
                // "host".
                List<string> domains = cookieValue.Split(';').ToList();

                // Check if the STS we are handling is an Azure SP site that has come via App proxy, we want to save the URL hostname in the referrer cookie
                string referrerHostname = referrerUrlEnsureNotNull?.Host?.ToLowerInvariant();
                // Referrer hosts are lowercased before storing because GetReturnUrlFromSession
                // compares them, with exact matching, against a lowercased reply host; the
                // request's own host is never added.
                if (!string.IsNullOrWhiteSpace(referrerHostname)
                    && !string.Equals(context.Request.Url.Host, referrerHostname, StringComparison.OrdinalIgnoreCase)
                    && !domains.Contains(referrerHostname))
                {
                    domains.Add(referrerHostname);
                }

                // Check if the STS we are handling is hosted in O365, we want to save this url in the cookie
                if (!string.IsNullOrWhiteSpace(spWebUrl)
                    && !string.Equals(context.Request.Url.Host, spWebUrl, StringComparison.OrdinalIgnoreCase)
                    && !domains.Contains(spWebUrl))
                {
                    // This entry is added exactly as it appeared in the warm-up cookie, without
                    // lowercasing.
                    domains.Add(spWebUrl);
                }

                // The cookie is rewritten only when at least one host remains, e.g. not when the
                // referrer equals the request host and no earlier cookie exists.
                cookieValue = HttpUtility.UrlEncode(string.Join(";", domains).Trim(';'));
                if (!string.IsNullOrWhiteSpace(cookieValue))
                {
                    // Written fresh on every call, so its expiry moves forward by
                    // ClaimsValidateReplyUrlCookieExpiry minutes each time; HttpOnly keeps page
                    // script from reading it.
                    HttpCookie returnUrlCookie = new HttpCookie(ValidReplyDomainCookieName)
                    {
                        Value = cookieValue,
                        Secure = context.Request.IsSecureConnection,
                        HttpOnly = true,
                        Expires = DateTime.Now.AddMinutes(ClaimsValidateReplyUrlCookieExpiry)
                    };

                    context.Response.SetCookie(returnUrlCookie);
                }
            }

            // Save the target url in a session
            var session = new OAuthSessionState();

            // ReturnUrl is stored only when not null, whereas OuterFrameUrl is stored whenever
            // requested, even as null.
            if (replyUrl != null)
            {
                session.OAuthState.CustomValues["ReturnUrl"] = replyUrl;
            }

            if (setReferrerUrl)
            {
                session.OAuthState.CustomValues["OuterFrameUrl"] = outerFrameUrl;
            }

            // Add the session
            return ConnectionClass.GetOAuthManagement(true).AddOAuthSessionState(session);
        }

        /// 
        /// Gets the ReturnUrl from Session given a session Id
        /// 
        /// Current request
        /// Session Id
        /// Whether to use the referrer URL
        /// Session url or null
        public static string GetReturnUrlFromSession(HttpRequest request, Guid sessionId, bool useReferrerUrl)
        {
            // The session id is the Guid returned by SetSessionState.
            var session = ConnectionClass.GetOAuthManagement(true).GetOAuthSessionState(sessionId);

            string returnUrl;
            if (useReferrerUrl)
            {
                returnUrl = session.OAuthState.CustomValues["OuterFrameUrl"];
            }
            else
            {
                returnUrl = session.OAuthState.CustomValues["ReturnUrl"];
            }

            // Host checking here needs both ValidateClaimsReplyUrl and
            // ValidateClaimsReplyUrlWithReferrer, while SetSessionState's cookie upkeep needs only
            // the latter.
            if (!string.IsNullOrWhiteSpace(returnUrl) && BasePage.ValidateClaimsReplyUrl && BasePage.ValidateClaimsReplyUrlWithReferrer)
            {
                string cookieValue = request.Cookies[ValidReplyDomainCookieName]?.Value ?? string.Empty;
                string[] domains = HttpUtility.UrlDecode(cookieValue).Split(';');

                // A relative stored URL resolves to the request host and passes the
                // CompareUrlHosts test; otherwise its lowercased host must appear in the cookie
                // that SetSessionState wrote.
                Uri replyUri = new Uri(request.Url, returnUrl);
                if (!Utilities.CompareUrlHosts(request.Url, returnUrl)
                    && !domains.Contains(replyUri.Host.ToLowerInvariant()))
                {
                    throw new InvalidRequestException(string.Format(Resources.ErrorInvalidRedirectUrl, returnUrl));
                }
            }

            return returnUrl;
        }

        /// 
        /// Get sp parameter based on SPMod passed
        /// 
        /// trust value
        /// sp mod value
        /// browserIsIFrameFriendly 
        /// Mapped sp Value
        public static int GetSPIntFromSPMod(string trust, int spMod, bool browserIsIFrameFriendly = true)
        {
            // The pattern is not anchored, so any issuer that contains a match counts.
            Regex oidcK2TrustIssuerRegEx = new Regex(K2TrustIssuerRegEx);

            // Check if current trust issuer is OIDC CALRELIO and requested trust is WindowsIdentityIssuerUrn(OC to Active Directory trust),if so we need to set auth to interstitial(3)
            bool wsFedIssuerUsesOIDCTrust = oidcK2TrustIssuerRegEx.IsMatch(FederatedAuthentication.WSFederationAuthenticationModule.Issuer) && trust.Equals(WindowsIdentityIssuerUrn);

            // Two cases force the interstitial mode: spMod 1 while the module issuer matches the
            // regex and the trust is WindowsIdentityIssuerUrn, or a browser that is not
            // iframe-friendly. Frameset is always left as it is.
            if ((spMod.Equals(1) && wsFedIssuerUsesOIDCTrust) || !browserIsIFrameFriendly)
            {
                // We do not want to allow spMod = 1 to do an inline redirect if the OIDC CALRELIO trust
                // It tries to do an inline redirect which if not completed the session and correct cookies don't arrive before redirecting the browser to 
                // PostProcessWSTrustRequest which try's to validate the cookies but they still havn't arrive and then throws a null referrence exception
                // Similarly we need to force frameset/interstitial redirect if the browser is third party cookie restricted e.g. Safari/OSX/iOS
                if (spMod != (int)SPAuthMod.Frameset)
                {
                    spMod = (int)SPAuthMod.Interstitial; // Set to post (no javascript)
                }
            }

            return spMod;
        }

        /// 
        /// Gets an instance of configured claims
        /// 
        /// Trust
        /// Upn
        /// An initialized instance of the ConfiguredClaims type
        public static ConfiguredClaims GetConfiguredClaims(string trust, string upn)
        {
            // The provider receives the metadata URL template and both trust URNs.
            ConfiguredClaims configuredClaims = ConfiguredClaimProvider.GetConfiguredClaims(trust, upn, MetadataLocation, MicrosoftOnlineFederationURN, WindowsIdentityIssuerUrn);

            // Last fallback is to just initialize configuredClaims
            if (!configuredClaims.IsInitialized)
            {
                // Whatever the provider returns is initialized here if it is not already, so
                // callers always get an initialized instance.
                configuredClaims.Initialize();
            }

            return configuredClaims;
        }

        /// 
        /// Parses UPN part for different Client Type
        /// 
        /// UPN to parse
        /// Parsed UPN string
        public static string ParseUPN(string upn)
        {
            // The whole value is lowercased first, so the result is always lowercase even when no
            // "#ext#" is present.
            upn = upn.ToLower();
            if (upn.Contains("#ext#"))
            {
                // Example: "a_b_c#ext#@t" loses "#ext#" and splits on '@' into ["a_b_c", "t"]; the
                // literal "live.com#" is also removed before the split.
                string[] upnWithExt = upn.Replace("#ext#", "").Replace("live.com#", "").Split(new char[] { '@' });

                if (upnWithExt.Length > 1)
                {
                    string[] emailUser = upnWithExt.GetValue(0).ToString().Split('_');
                    // With three or more underscore parts, the last underscore becomes the '@':
                    // "a_b_c" splits into ["a","b","c"] and rebuilds as "a_b@c".
                    if (emailUser.Length > 2)
                    {
                        StringBuilder usr = new StringBuilder();

                        for (int i = 0; i < emailUser.Length - 1; i++)
                        {
                            usr.Append(emailUser[i]);
                            usr.Append("_");
                        }
                        // Substring drops the trailing underscore added by the loop.
                        upn = usr.ToString().Substring(0, usr.Length - 1) + "@" + emailUser[emailUser.Length - 1];
                    }
                    else
                    {
                        // With at most one underscore every underscore becomes '@', e.g. "a_c"
                        // gives "a@c".
                        upn = upnWithExt.GetValue(0).ToString().Replace("_", "@");
                    }
                }
            }

            return upn;
        }

        /// 
        /// Method to determine whether a user must be logged out to generate the session based on the identity from the claims and upn
        /// 
        /// upn
        /// claimsIdentityName
        /// if true, user must log out, otherwise do not clear session
        private static bool MustClearSessionBasedOnIdentity(string upn, string claimsIdentityName)
        {
            // Starts as true, so an empty or whitespace UPN always asks for the session to be
            // cleared.
            bool mustClearSession = true;
            if (!string.IsNullOrWhiteSpace(upn))
            {
                // Guest form example: upn "a_c#ext#@t" becomes "a@c", and a claims name "p#a@c"
                // splits on '#' to "a@c", so they match and the session is kept.
                if (upn.Contains("#ext#"))
                {
                    string[] upnWithExt = upn.Split(new char[] { '@' });
                    if (upnWithExt.Length > 1)
                    {
                        // Unlike ParseUPN, every underscore becomes '@' here, so "a_b_c" becomes
                        // "a@b@c".
                        string tenantEmail = upnWithExt.GetValue(0).ToString().Replace("#ext#", "").Replace(
                            "_",
                            "@");
                        string[] principalName = claimsIdentityName.Split('#');
                        // The UPN is replaced only when the claims name contains '#'; otherwise
                        // the raw guest UPN is compared and normally fails to match.
                        if (principalName.Length > 1)
                        {
                            claimsIdentityName = principalName.GetValue(1).ToString();
                            upn = tenantEmail;
                        }
                    }
                }

                if (claimsIdentityName.Equals(
                    upn,
                    StringComparison.OrdinalIgnoreCase))
                {
                    mustClearSession = false;
                }
            }
            return mustClearSession;
        }

        /// 
        /// Check if the claims name identity matches the config claim mapping name identity otherwise the session will be cleared
        /// The current scenario where SharePoint is configured against two different SFx farms:
        /// 
        ///   https://login.microsoftonline.com - Azure AD federated
        ///   https://login.extranet.lab.k2.com - ADFS/SAML federated
        /// If a user that is signed into the Azure AD federated site attempts to sign into SharePoint with the same federated credentials managed on the primary identity provider/directory
        /// used when the non-Azure AD federated site was configured, the session will be cleared as the name identity from the claims
        /// do not match the mapped name identity in the configuration.
        /// If the SharePoint web application (zone) was configured for Active Directory, this would also be the scenario when a user was logged out of ClaimsIdentity,
        /// and then the Windows session cache was cleared where the user still had a valid OIDC token session, this would attempt the same protocol flow as above. 
        /// Prompt the user for credentials if appropriate.
        /// 
        /// 
        /// 
        /// 
        private static bool CheckClaimTypeMappingToClearSession(SessionSecurityToken token, string trust)
        {
            // Called only for trusts other than the Microsoft Online URN, and it returns true when
            // no mapping exists for the trust or when the mapped claim came from a different
            // original issuer.
            bool clearSession = false;

            // We need the name issuer mapping
            ClaimTypeMapping claimTypeMapping = GetClaimTypeMapping(trust);

            // Not having the name issuer mapped is probably cause for concern. We will clear the session.
            if (claimTypeMapping == null)
            {
                clearSession = true;
            }
            else
            {
                // The mapping's IdentityProviderClaim entry names the claim type to look for and
                // the original issuer expected for it.
                ClaimTypeMap identityProviderClaimTypeMap = claimTypeMapping.GetClaimTypeMap("IdentityProviderClaim");

                // Compare the nameidentifier in the claims to the one specified in admin
                Claim comparingClaim = token.ClaimsPrincipal.Claims.FirstOrDefault(c => c.Type.Equals(identityProviderClaimTypeMap.ClaimType));

                // A missing claim raises ClaimsException, adding the identity name to the message
                // when one exists.
                if (comparingClaim == null && !trust.Equals(MicrosoftOnlineFederationURN))
                {
                    string upn = token.ClaimsPrincipal.Identity.Name;

                    throw new ClaimsException(string.Format(Resources.ErrorIdentityProviderClaimNotFound, upn == null ? string.Empty : string.Format(" upn: {0}", upn)));
                }

                // Issuers are compared ignoring case; a mismatch means the session was issued
                // through another identity provider and must be cleared.
                if (!comparingClaim.OriginalIssuer.Equals(identityProviderClaimTypeMap.OriginalIssuer, StringComparison.OrdinalIgnoreCase))
                {
                    clearSession = true;
                }
            }

            return clearSession;
        }

        /// 
        /// Gets the claim type mapping for the given name issuer
        /// 
        /// 
        /// 
        private static ClaimTypeMapping GetClaimTypeMapping(string nii)
        {
            // Shared across requests through the ASP.NET cache under this key.
            var claimTypeMappings = HttpContext.Current.Cache["ClaimTypeMappings"] as List<ClaimTypeMapping>;

            // SlidingExpiration is parsed as a TimeSpan, e.g. "00:20:00";
            // AbsoluteExpirationInMinutes "30" sets now plus 30 minutes, and without it the
            // default is now plus 8 hours.
            TimeSpan slidingExpiration = ConfigurationManager.AppSettings["SlidingExpiration"] == null ? TimeSpan.Zero : TimeSpan.Parse(ConfigurationManager.AppSettings["SlidingExpiration"]);
            DateTime absoluteExpiration = ConfigurationManager.AppSettings["AbsoluteExpirationInMinutes"] == null ? DateTime.Now.AddHours(8) : DateTime.Now.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpirationInMinutes"]));

            if (claimTypeMappings == null)
            {
                claimTypeMappings = ConnectionClass.GetClaimsManagement(true).GetClaimTypeMappings();
                // Only one expiration applies: absolute when no sliding value is set, otherwise
                // sliding. Cache.Add leaves an existing entry in place if another request stored
                // one first.
                HttpContext.Current.Cache.Add("ClaimTypeMappings", claimTypeMappings, null, slidingExpiration == TimeSpan.Zero ? absoluteExpiration : Cache.NoAbsoluteExpiration, slidingExpiration, CacheItemPriority.Normal, null);
            }

            // Matching is exact and case-sensitive; SingleOrDefault throws if two mappings share
            // the same issuer.
            ClaimTypeMapping claimTypeMapping = claimTypeMappings.Where(ctm => ctm.NameIdentityIssuer != null).SingleOrDefault(ctm => ctm.NameIdentityIssuer.Equals(nii));

            // On a miss the list is reloaded once from the service, bypassing the cache, so a
            // newly added mapping is found without waiting for expiry.
            if (claimTypeMapping == null)
            {
                // While name issuer remains unchanged, claimTypeMappings can be refreshed to reflect any
                // possible name claim type mapping that has been updated

                claimTypeMappings = ConnectionClass.GetClaimsManagement(true).GetClaimTypeMappings();
                // Storing through the indexer replaces the entry without the expiration settings
                // that Cache.Add applied above.
                HttpContext.Current.Cache["ClaimTypeMappings"] = claimTypeMappings;
                claimTypeMapping = claimTypeMappings.Where(ctm => ctm.NameIdentityIssuer != null).SingleOrDefault(ctm => ctm.NameIdentityIssuer.Equals(nii));
            }

            return claimTypeMapping;
        }

        #region Variables

        /// 
        /// The session param
        /// 
        public const string SessionParam = "session";

        /// 
        /// The return url param
        /// 
        public const string ReturnUrlParam = "returnUrl";

        /// 
        /// The trust param
        /// 
        public const string TrustParam = "trust";

        /// 
        /// the upn param
        /// 
        public const string UpnParam = "upn";

        /// 
        /// The session sign out param
        /// 
        public const string SessionSignOutParam = "silent.signout";

        /// 
        /// The CALRELIO trust issuer regex.
        /// 
        public const string K2TrustIssuerRegEx = @"(https:\/\/trust?(-)*([a-z])\w*.k2.com/)+(oidc|wsfed)";

        /// 
        /// The Webpage name we need to check for
        /// 
        public const string SPAuthorizePageCheck = "spauthorize.aspx";

        /// 
        /// The metadata location
        /// 
        public static string MetadataLocation = (ConfigurationManager.AppSettings["Claims.MetadataLocationBaseUrl"] ?? "https://login.microsoftonline.com") + "/{0}/federationmetadata/2007-06/federationmetadata.xml";

        /// 
        /// The Microsoft Online Federation Urn. 
        /// 
        /// 
        /// Note when using this trust Provider in microsoft public cloud there is no claim mapped to UPN
        /// we must use the request parameter, which is not validated, silly Microsoft.
        /// 
        public const string MicrosoftOnlineFederationURN = "urn:federation:microsoftonline";

        /// 
        /// Identity provider urn from CALRELIO that uses Windows Authentication 
        /// 
        public const string WindowsIdentityIssuerUrn = "urn:office:idp:activedirectory";

        /// 
        /// The ValidReplyDomain cookie name
        /// 
        public const string ValidReplyDomainCookieName = "ValidReplyDomains"; 

        /// 
        /// Cookie Expiry in Minutes
        /// 
        public static int ClaimsValidateReplyUrlCookieExpiry = int.Parse(ConfigurationManager.AppSettings["Claims.ValidateReplyUrlWithCookieExpiry"] ?? "10");

        /// 
        /// The configured claim provider.
        /// 
        private static IConfiguredClaimProvider _configuredClaimProvider;

        #endregion
    }
}
