/*
 * Drives a two-leg sign-in round trip. On the first leg, with no session parameter, an existing
 * session token cookie is checked for remaining lifetime and for a match with the requested trust.
 * A valid token redirects straight to ReturnUrl; otherwise the local session is signed out, and
 * DoRedirect stores the return URL in session state and sends the browser to the realm's sign-in
 * URL with a reply to spauthorize.aspx. On the second leg, the session id is turned back into the
 * stored return URL. Claim-type mappings are cached in the ASP.NET cache.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Services;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Web;
using SourceCode.Security.Claims.Web.AppFramework;
using SourceCode.Security.Claims.Web.Properties;

#pragma warning disable S6862

namespace SourceCode.Security.Claims.Web.Handlers
{
    /// <summary>
    /// Internal class used by SPAuthorizeHandler
    /// </summary>
    public class SPAuthorizeInternal
    {
        #region Members

        /// <summary>
        /// GetRealmConfig formats this with the domain part of the upn to fetch the tenant's
        /// federation metadata.
        /// </summary>
        private const string MetadataLocation = "https://login.windows.net/{0}/federationmetadata/2007-06/federationmetadata.xml";
        private readonly HttpRequest _request;
        private readonly HttpResponse _response;
        private readonly HttpContext _context;

        #endregion

        /// <summary>
        /// SPAuthorizeInternal Constructor
        /// </summary>
        /// <param name="context"></param>
        public SPAuthorizeInternal(HttpContext context)
        {
            _request = context.Request;
            _response = context.Response;
            _context = context;
        }

        /// <summary>
        /// Authorize the user
        /// </summary>
        public void Authorize()
        {
            // The request indexer searches the query string, form, cookies and server variables
            // without regard to case, so "Session" and "session" find the same value.
            if (string.IsNullOrEmpty(_request["Session"]))
            {
                DoSessionTokenCheckAndHandleRedirect();
            }
            else
            {
                // This is the second leg. An invalid GUID makes Guid.Parse throw FormatException,
                // and _spmod=3 in the raw URL marks the cookie-unfriendly path set up by
                // DoRedirect.
                var u = SourceCode.Security.Claims.Web.Shared.SPAuth.GetReturnUrlFromSession(_request,
                    Guid.Parse(_request["session"]),_request.RawUrl.Contains("_spmod=3"));
                _response.Redirect(u);
            }
        }

        private void DoSessionTokenCheckAndHandleRedirect()
        {
            SessionSecurityToken token;
            var clearSession = false;
            if (FederatedAuthentication.SessionAuthenticationModule.ContainsSessionTokenCookie(_request.Cookies) &&
                FederatedAuthentication.SessionAuthenticationModule.TryReadSessionTokenFromCookie(out token))
            {
                // Minimum remaining token lifetime in seconds. A TokenExpiry setting that does not
                // parse as an integer falls back to 1800.
                var defaultExpiry = 1800;
                var tokenExpirySetting = ConfigurationManager.AppSettings["TokenExpiry"];
                if (!string.IsNullOrEmpty(tokenExpirySetting))
                {
                    defaultExpiry = int.TryParse(tokenExpirySetting, out defaultExpiry) ? defaultExpiry : 1800;
                }

                // Example: with 1800, a token valid for another 20 minutes (1200 s) fails this
                // test and the session is cleared, while one valid for 45 minutes (2700 s) is
                // kept.
                if (token.ValidTo.Subtract(DateTime.UtcNow).TotalSeconds >= defaultExpiry)
                {
                    var trust = _request["Trust"];
                    // For the online federation trust, the token's name must equal the requested
                    // upn, ignoring case. Other trusts are matched by their claim-type mapping.
                    if (trust.Equals("urn:federation:microsoftonline", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!token.ClaimsPrincipal.Identity.Name.Equals(_request["upn"], StringComparison.OrdinalIgnoreCase))
                            clearSession = true;
                    }
                    else
                        clearSession = CheckClaimTypeMappingToClearSession(token, trust);

                    if (!clearSession)
                    {
                        var replyUrl = _request["ReturnUrl"];
                        // When referrer validation is on and ReturnUrl names a different host from
                        // this request, the referrer's host must equal the ReturnUrl host or
                        // InvalidRequestException is thrown.
                        if (BasePage.ValidateClaimsReplyUrlWithReferrer && !string.IsNullOrWhiteSpace(replyUrl) && !Utilities.CompareUrlHosts(_request.Url, replyUrl))
                        {
                            if (_request.UrlReferrer == null || !Utilities.CompareUrlHosts(_request.UrlReferrer, replyUrl))
                                throw new InvalidRequestException(string.Format(Resources.ErrorInvalidRedirectUrl, replyUrl));
                        }

                        // Redirect without an endResponse argument ends the response by aborting
                        // the thread, so the sign-out calls and DoRedirect below do not run on
                        // this path.
                        _response.Redirect(replyUrl);
                    }
                }
                else
                    clearSession = true;

                if (clearSession)
                {
                    FederatedAuthentication.SessionAuthenticationModule.SignOut();
                    FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
                }

                FederatedAuthentication.SessionAuthenticationModule.SignOut();
                FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
            }

            DoRedirect();
        }

        /// <summary>
        /// Returns true, which means sign out, when the trust has no mapping or the token lacks the
        /// mapping's identity-provider claim from the expected original issuer.
        /// </summary>
        private static bool CheckClaimTypeMappingToClearSession(SessionSecurityToken token, string trust)
        {
            var clearSession = false;
            var map = getClaimTypeMapping(trust);

            if (map == null)
            {
                clearSession = true;
            }
            else
            {
                var signinClaimTypeMap = map.GetClaimTypeMap("IdentityProviderClaim");
                var signinClaim = token.ClaimsPrincipal.Claims.FirstOrDefault(c => c.Type.Equals(signinClaimTypeMap.ClaimType, StringComparison.OrdinalIgnoreCase));
                if (signinClaim == null || !signinClaim.OriginalIssuer.Equals(signinClaimTypeMap.OriginalIssuer, StringComparison.OrdinalIgnoreCase))
                {
                    clearSession = true;
                }
            }

            return clearSession;
        }

        private static ClaimTypeMapping getClaimTypeMapping(string nii)
        {
            //get map from cache or ClaimsManagement. At this stage we need to determine the trust, cannot do a claims authorization check as the trust (and potentially
            //user mapping with the request are different
            var claimTypeMap = HttpContext.Current.Cache["ClaimTypeMappings"] as List<ClaimTypeMapping>;
            // With no SlidingExpiration setting, the cached list expires absolutely after
            // AbsoluteExpirationInMinutes, or after 8 hours if that is unset. With the setting,
            // the list slides with no absolute expiry. Malformed values make TimeSpan.Parse or
            // int.Parse throw.
            var slidingExpiration = ConfigurationManager.AppSettings["SlidingExpiration"] == null
                ? TimeSpan.Zero
                : TimeSpan.Parse(ConfigurationManager.AppSettings["SlidingExpiration"]);
            var absoluteExpiration = ConfigurationManager.AppSettings["AbsoluteExpirationInMinutes"] == null
                ? DateTime.Now.AddHours(8)
                : DateTime.Now.AddMinutes(int.Parse(ConfigurationManager.AppSettings["AbsoluteExpirationInMinutes"]));
            if (claimTypeMap == null)
            {
                claimTypeMap = Shared.ConnectionClass.GetClaimsManagement(true).GetClaimTypeMappings();
                HttpContext.Current.Cache.Add("ClaimTypeMappings", claimTypeMap, null, slidingExpiration == TimeSpan.Zero ? absoluteExpiration : System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration, System.Web.Caching.CacheItemPriority.Default, null);
            }

            // SingleOrDefault throws InvalidOperationException when two mappings share this
            // issuer, compared ignoring case.
            var map = claimTypeMap.Where(ctm => ctm.NameIdentityIssuer != null).SingleOrDefault(ctm => ctm.NameIdentityIssuer.Equals(nii, StringComparison.OrdinalIgnoreCase));
            if (map == null)
            {
                // On a miss, the list is reloaded once and the cache entry is overwritten through
                // the indexer, which sets no expiration.
                claimTypeMap = Shared.ConnectionClass.GetClaimsManagement(true).GetClaimTypeMappings();
                HttpContext.Current.Cache["ClaimTypeMappings"] = claimTypeMap;
                foreach (var ctm in claimTypeMap)
                {
                    if (ctm.NameIdentityIssuer != null && ctm.NameIdentityIssuer.Equals(nii, StringComparison.OrdinalIgnoreCase))
                    {
                        map = ctm;
                        break;
                    }
                }
            }

            return map;
        }

        private void DoRedirect()
        {
            // Redirect with endResponse true raises ThreadAbortException, and the first catch
            // absorbs it so it is not handled as a failure.
            try
            {
                var trust = _request["trust"];
                var upn = _request["upn"];
                var realm = FederatedAuthentication.WSFederationAuthenticationModule.Realm;

                //specified trust is empty
                if (string.IsNullOrWhiteSpace(trust))
                {
                    // When no trust is supplied, an error text is written instead of redirecting.
                    _response.Write(Resources.ErrorNoTrustSpecified);
                    return;
                }

                trust = GetProvider(trust);
                var rc = GetRealmConfig(trust, upn, realm);
                // For the online trust, a missing tenant realm falls back to the realm for the
                // directory identity issuer and then to the FormsSTS realm. Any other trust
                // without a realm throws.
                if (rc == null)
                {
                    if (trust.Equals("urn:federation:microsoftonline", StringComparison.OrdinalIgnoreCase))
                    {
                        rc = Shared.ConnectionClass.GetClaimsManagement(true).GetRealmForNii(realm, "urn:office:idp:activedirectory");
                        if (rc == null)
                        {
                            rc = Shared.ConnectionClass.GetClaimsManagement(true).GetRealm(realm, "FormsSTS");
                        }
                    }
                    else
                    {
                        throw new NullReferenceException(Resources.ErrorRealmConfigNullReference);
                    }
                }

                Guid sessionId;
                // Cookie-friendly browsers get one session entry that holds ReturnUrl. Other
                // browsers first get a bounce entry, then a forward entry whose URL is ReturnUrl
                // plus &session=bounceId. Example: ReturnUrl "/page?a=1" with bounce id B gives
                // "/page?a=1&session=B".
                if (_request.Browser.IsIFrameCookieFriendly())
                {
                    sessionId = Shared.SPAuth.SetSessionState(_context, _request["ReturnUrl"], false, null);
                }
                else
                {
                    var bounceStateId = Shared.SPAuth.SetSessionState(_context, null, false, null);
                    //Forward State
                    var forwardUrl = _request["ReturnUrl"] + "&session=";
                    forwardUrl = forwardUrl + bounceStateId;
                    sessionId = Shared.SPAuth.SetSessionState(_context, forwardUrl, false, "&session=" + bounceStateId + "&_spmod=0");
                }

                // The reply sends the identity provider back to spauthorize.aspx with the session
                // id, which Authorize resolves on the second leg.
                var reply = FederatedAuthentication.WSFederationAuthenticationModule.Reply + "spauthorize.aspx?session=" + sessionId;
                var claims = new ConfiguredClaims(rc, true);

                if (_request.Browser.IsIFrameCookieFriendly())
                {
                    _response.Redirect(claims.GetSignInMessage(reply), true);
                }
                else
                {
                    // Authorize checks for this _spmod=3 flag to choose the cookie-unfriendly
                    // return path.
                    _response.Redirect(claims.GetSignInMessage(reply + "&_spmod=3"), true);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        string GetProvider(string provider)
        {
            var decodedProvider = provider;

            return decodedProvider;
        }

        private static Realm GetRealmConfig(string provider, string upn, string realm)
        {
            Realm rc;

            // The upn must contain an '@', and the part after it names the tenant domain. A upn
            // with no '@' makes GetValue(1) throw IndexOutOfRangeException.
            if (provider.Equals("urn:federation:microsoftonline", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(upn))
            {
                var splitUpn = upn.Split('@');

                var issuingAuthority = ValidatingIssuerNameRegistry.GetIssuingAuthority(string.Format(MetadataLocation, splitUpn.GetValue(1)));
                // The tenant id is the issuer name with its STS prefix and all slashes removed,
                // and the lookup key becomes trust@tenantId.
                var tenantId = issuingAuthority.Name.Replace("https://sts.windows.net/", "").Replace("/", "");
                var nii = string.Format("{0}@{1}", provider, tenantId);

                rc = Shared.ConnectionClass.GetClaimsManagement(true).GetRealmForNii(realm, nii);
            }
            else
            {
                rc = Shared.ConnectionClass.GetClaimsManagement(true).GetRealmForNii(realm, provider);
            }

            return rc;
        }
    }
}
