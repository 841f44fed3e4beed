/*
 * Handles WS-Federation passive requests by parsing the request URL into a sign-in or sign-out
 * message. A sign-in is first throttled per user through the ASP.NET cache, then its reply URL is
 * checked against the requested realm's audiences, and then a token is issued through the shared
 * TokenServiceConfig and written to the response. A sign-out is allowed when its reply URL matches
 * an audience of any realm. Reply URL checks share two static values, ValidateReplyUrl and
 * DefaultReplyUrlsRegEx, and the static constructor builds both from app settings before any
 * request is handled.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Services;
using System.IdentityModel.Tokens;
using System.Text.RegularExpressions;
using System.Web;
using System.Security.Claims;
using System.Web.Caching;
using System.Web.Mvc;
using System.Xml;
using SourceCode.Security.Claims.UserManagement;
using SourceCode.Security.Claims.Web.Shared;


namespace SourceCode.Security.Claims.Sts.Controllers
{
    public class WsFedControllerBase : Controller
    {
        /// <summary>
        /// Zero means "not set". The getter turns it into the default window, measured in seconds
        /// because IsMultiLoopback passes it to AddSeconds.
        /// </summary>
        private int _timeOutInterval = 0;

        //Default Url's
        static Regex DefaultReplyUrlsRegEx;

        /// <summary>
        /// The setting defaults to "true" and is lowercased because XmlConvert.ToBoolean accepts
        /// only "true", "false", "1" or "0". Any other value fails when the type is first
        /// initialised.
        /// </summary>
        internal static bool ValidateReplyUrl
            = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["ValidateReplyUrl"] ?? "true").ToLowerInvariant());

        /// <summary>
        /// Runs before the first static member is used, so DefaultReplyUrlsRegEx is never null when
        /// IsValidReplyUrl runs.
        /// </summary>
        static WsFedControllerBase()
        {
            ConfigureDefaultReplyUrlHosts(ConfigurationManager.AppSettings["DefaultReplyUrlHosts"]);
        }

        public int TimeOutInterval
        {
            get
            {
                // Setting zero gives the same 5-second default. Negative values are returned
                // unchanged.
                if (_timeOutInterval == 0)
                {
                    _timeOutInterval = 5;
                }
                return _timeOutInterval;
            }
            set
            {
                _timeOutInterval = value;
            }

        }

        public virtual ActionResult Index()
        {
            // Query strings that are neither sign-in nor sign-out skip both branches and just
            // render the view.
            var requestMessage = WSFederationMessage.CreateFromUri(HttpContext.Request.Url);
            if (requestMessage is SignInRequestMessage)
            {
                // The throttle runs before any realm lookup, so a user caught by it gets the error
                // page without a token being issued.
                if (IsMultiLoopback(TimeOutInterval))
                {
                    return RedirectToAction("Index", "Error", new { errorCode = new StsError(Properties.Resources.error_MultipleAuthenticationAttemptsHeading, Properties.Resources.error_MultipleAuthenticationAttemptsDetail).GetEncryptedError() });
                }

                var signInRequest = (SignInRequestMessage)requestMessage;
                // Only the requested realm is checked. Because the list holds exactly one realm, a
                // realm with no audiences throws inside IsValidReplyUrl instead of returning
                // false.
                if (!IsValidReplyUrl(new List<Realm>() {ConnectionClass.GetClaimsManagement(true).GetRealm(signInRequest.Realm)}, signInRequest.Reply))
                {
                    throw new InvalidRequestException(
                        String.Format(Properties.Resources.error_InvalidReplyUrlForRealm, signInRequest.Reply, signInRequest.Realm));
                }

                var securityTokenService = TokenService.TokenServiceConfig.Current.CreateSecurityTokenService();
                // The WIF pipeline calls TokenService.GetScope and GetOutputClaimsIdentity during
                // this call, using the signed-in User as the caller.
                var responseMessage =
                    FederatedPassiveSecurityTokenServiceOperations.ProcessSignInRequest(signInRequest, 
                        (ClaimsPrincipal) User, securityTokenService);

                // Writes the sign-in response form for the relying party straight into the current
                // HTTP response.
                FederatedPassiveSecurityTokenServiceOperations.ProcessSignInResponse(
                    (SignInResponseMessage) responseMessage, System.Web.HttpContext.Current.Response);
            }

            var signoutMessage = requestMessage as SignOutRequestMessage;
            if (signoutMessage != null)
            {
                // Sign-out has no single realm in the message, so the reply URL may match an
                // audience of any configured realm.
                var realms = ConnectionClass.GetClaimsManagement(true).GetRealms();
                if (IsValidReplyUrl(realms, signoutMessage.Reply))
                {
                    FederatedPassiveSecurityTokenServiceOperations.ProcessSignOutRequest(
                        signoutMessage, (ClaimsPrincipal)User, signoutMessage.Reply, System.Web.HttpContext.Current.Response);
                }
                else
                {
                    throw new InvalidRequestException(String.Format(Properties.Resources.error_InvalidSignoutUrl, signoutMessage.Reply));
                }
            }

            return View();
        }

        /// <summary>
        /// Keeps a cache entry per user name holding "time|count". The first request adds count 1.
        /// Each later request within the window after the stored time raises the count and restamps
        /// the time. With a 5 s window, the request that finds count 6 (the seventh in a row)
        /// returns true. Assignments through the cache indexer store the entry without the Add
        /// expiry, so from then on the time comparison decides when the count resets.
        /// </summary>
        bool IsMultiLoopback(int timeOutInterval)
        {
            string cacheValue = String.Format("{0}|{1}", DateTime.UtcNow.ToLongTimeString(), 1);

            if (HttpContext.Cache[User.Identity.Name] == null)
            {
                HttpContext.Cache.Add(User.Identity.Name, cacheValue, null, DateTime.UtcNow.AddSeconds(timeOutInterval),
                                        Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
            }
            else
            {
                string[] hashtime = HttpContext.Cache[User.Identity.Name].ToString().Split('|');
                var CheckHashTime = hashtime.GetValue(0).ToString();
                var HashCounter = int.Parse(hashtime.GetValue(1).ToString());

                // The stored value is a time of day only, so today's UTC date is attached.
                DateTime cachedTime = DateTime.UtcNow.Date.Add(DateTime.Parse(CheckHashTime).TimeOfDay);
                // A stored time later than now means it was written before UTC midnight, so the
                // entry restarts at count 1.
                if (cachedTime > DateTime.UtcNow)
                {
                    HttpContext.Cache.Remove(User.Identity.Name);
                    HttpContext.Cache[User.Identity.Name] = cacheValue;
                }
                else if (cachedTime.AddSeconds(timeOutInterval) >= DateTime.UtcNow)
                {
                    if (HashCounter > 5)
                    {
                        return true;
                    }
                    else
                    {
                        cacheValue = String.Format("{0}|{1}", DateTime.UtcNow.ToLongTimeString(), (HashCounter + 1));
                    }
                }
                else
                {
                    // The window has passed, so the count restarts at 1.
                    HttpContext.Cache[User.Identity.Name] = cacheValue;
                }
                // Stores whichever value the branch above chose.
                HttpContext.Cache[User.Identity.Name] = cacheValue;
                return false;
            }

            return false;
        }

        public static List<Realm> GetRealms()
        {
            return ConnectionClass.GetClaimsManagement(true).GetRealms();
        }

        /// <summary>
        /// A reply URL is valid when validation is off, the URL is empty, or its host is one of the
        /// default hosts. Otherwise it must match some audience of some non-null realm. The break
        /// only leaves the audience loop, but once the result is true it stays true. With a single
        /// realm that has no audiences the method throws. With several realms, such a realm is
        /// simply skipped.
        /// </summary>
        public static bool IsValidReplyUrl(List<Realm> realms, string replyUrl)
        {
            bool validReplyUrl = !ValidateReplyUrl
                || String.IsNullOrEmpty(replyUrl)
                || DefaultReplyUrlsRegEx.IsMatch(replyUrl);

            if (!validReplyUrl && realms != null)
            {
                foreach (Realm realm in realms)
                {
                    if (realm != null)
                    {
                        List<Audience> realmAudiences = realm.Audiences;
                        if (realmAudiences != null && realmAudiences.Count > 0)
                        {
                            foreach (Audience audience in realmAudiences)
                            {
                                if (IsReplyUrlForAudience(replyUrl, audience.AudienceUri))
                                {
                                    validReplyUrl = true;
                                    break;
                                }
                            }
                        }
                        else if (realms.Count == 1)
                        {
                            Exception ex = new InvalidRequestException(
                                String.Format(Properties.Resources.error_NoAudienceConfiguredForRealm, realm.RealmUri));
                            throw ex;
                        }
                    }
                }
            }
            return validReplyUrl;
        }

        private static bool IsReplyUrlForAudience(string replyUrl, string audienceUri)
        {
            Uri reply;
            Uri audience;
            if (String.IsNullOrEmpty(audienceUri)
                || !Uri.TryCreate(replyUrl, UriKind.Absolute, out reply)
                || !Uri.TryCreate(audienceUri, UriKind.Absolute, out audience))
            {
                return false;
            }

            return String.Equals(reply.Scheme, audience.Scheme, StringComparison.OrdinalIgnoreCase)
                && String.Equals(reply.Host, audience.Host, StringComparison.OrdinalIgnoreCase)
                && reply.Port == audience.Port
                && replyUrl.StartsWith(audienceUri, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hosts may be separated by commas, semicolons or pipes. "a.com, b.com" becomes
        /// ^(?i)http(s)?://(a\.com|b\.com)(:\d+)?(/|$), so only a port, a slash or the end may follow the host.
        /// </summary>
        internal static void ConfigureDefaultReplyUrlHosts(string defaulReplyUrlHosts)
        {
            if (String.IsNullOrEmpty(defaulReplyUrlHosts))
            {
                // When nothing is configured, only loopback replies pass the default check.
                defaulReplyUrlHosts = "localhost|127.0.0.1";
            }
            defaulReplyUrlHosts = String.Join("|", Array.ConvertAll(defaulReplyUrlHosts.Replace(" ", "").Split(',', ';', '|'), Regex.Escape));
            DefaultReplyUrlsRegEx = new Regex(String.Format(@"^(?i)http(s)?://({0})(:\d+)?(/|$)", defaulReplyUrlHosts));
        }
    }
}
