/*
 * Post-processes identities produced from a validated security token. OnValidateToken takes the
 * first ClaimsIdentity, can swap it for a Windows identity chosen by configured include and
 * exclude claim rules and a UPN claim, adds an expiration claim, and can attach the bootstrap
 * context and open the authentication connection. It also looks up a user's UPN in the directory
 * and rejects SAML tokens older than a configured number of seconds. Two static settings, read
 * once from appSettings, drive this.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.IdentityModel.Configuration;
using System.IdentityModel.Services;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Xml;
using SourceCode.Security.Claims.Web.Properties;
using SourceCode.Security.Claims.Web.Shared;
using SourceCode.Security.Windows;

namespace SourceCode.Security.Claims.Web
{
    public class ClaimsHelper
    {
        #region Static Support

        static ClaimsHelper()
        {
            // XmlConvert.ToBoolean throws on anything but true, false, 1 or 0, and Convert.ToInt32
            // throws on a non-numeric value; either failure happens in the static constructor, so
            // the type fails to initialise.
            SaveBootstrapContextEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["SourceCode.SaveBootstrapContext.Enabled"] ?? "true").ToLowerInvariant());
            // Seconds after the assertion's issue instant during which a SAML token is accepted;
            // 120 when the setting is absent.
            SamlTokenValidity = Convert.ToInt32(ConfigurationManager.AppSettings["Claims.SamlTokenValidity"] ?? "120");
        }


        /// <summary>
        /// Gets or sets whether the bootstrap context is saved on the
        /// validated identity and the authentication connection is opened.
        /// </summary>
        public static bool SaveBootstrapContextEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SAML token validity timout in seconds. (120 second default)
        /// If this is set to 0 or less the check will be skipped.
        /// </summary>
        public static int SamlTokenValidity { get; set; }

        #endregion

        /// <summary>
        /// Only the first identity of the collection is worked on. When standardMapToWindows is
        /// false, MapToWindows may return a new one-element collection holding a Windows identity,
        /// and the claim and context below are then applied to that identity. The returned
        /// collection replaces the one passed in.
        /// </summary>
        internal static ReadOnlyCollection<ClaimsIdentity> OnValidateToken(SecurityTokenHandler tokenHandler, SecurityToken token, ReadOnlyCollection<ClaimsIdentity> claimsIdentityCollection, bool standardMapToWindows)
        {
            var bootstrapContext = new BootstrapContext(token, tokenHandler);
            if (bootstrapContext != null)
            {
                // grab the first ClaimsIdentity (should be the only one...)
                ClaimsIdentity claimsIdentity = claimsIdentityCollection.FirstOrDefault();
                if (claimsIdentity != null)
                {
                    // take the results of the sts call and check for
                    // mappings to windows identity...
                    if (!standardMapToWindows)
                    {
                        // The first identity is read again because mapping may have replaced the
                        // collection; it is never empty here since MapToWindows returns either the
                        // original or a single-item list.
                        claimsIdentityCollection = MapToWindows(claimsIdentityCollection);
                        claimsIdentity = claimsIdentityCollection.FirstOrDefault();
                    }

                    // Runs before SaveBootstrapContext, so the expiration claim is already on the
                    // identity when the principal is made current.
                    AddExpirationClaim(bootstrapContext, claimsIdentity);

                    // SaveBootstrapContext returns at once when SaveBootstrapContextEnabled is
                    // false, so the bootstrap context is only attached when that flag is set,
                    // whatever the handler and federation configuration say.
                    if (SaveBootstrapContextEnabled || (!tokenHandler.Configuration.SaveBootstrapContext && !FederatedAuthentication.FederationConfiguration.IdentityConfiguration.SaveBootstrapContext))
                    {
                        SaveBootstrapContext(bootstrapContext, claimsIdentity);
                    }
                }
            }
            return claimsIdentityCollection;
        }

        /// <summary>
        /// Returns the collection unchanged unless mapping is enabled, the rules select this
        /// identity and a UPN claim has a value. Then a Windows logon token is obtained for that
        /// UPN, the token claims are copied onto the Windows identity, and it is returned alone. A
        /// logon failure is logged and the original collection is kept.
        /// </summary>
        private static ReadOnlyCollection<ClaimsIdentity> MapToWindows(ReadOnlyCollection<ClaimsIdentity> claimsIdentityCollection)
        {
            if (!Configuration.MapToWindows.Enabled)
            {
                return claimsIdentityCollection;
            }

            var adjustedClaimsIdentityCollection = (ReadOnlyCollection<ClaimsIdentity>)claimsIdentityCollection;
            ClaimsIdentity claimsIdentity = claimsIdentityCollection.FirstOrDefault();
            if (claimsIdentity != null)
            {
                Configuration.ClaimCollection upnClaims;
                if (ShouldMapToWindows(claimsIdentity, out upnClaims))
                {
                    string upn = FindUpnClaim(claimsIdentity, upnClaims);
                    if (!string.IsNullOrEmpty(upn))
                    {
                        try
                        {
                            WindowsIdentity winIdentity = GetWindowsIdentity(upn);
                            // hack together the windows identity with the claims identity
                            winIdentity.AddClaims(claimsIdentity.Claims);
                            claimsIdentity = winIdentity;
                            adjustedClaimsIdentityCollection = new List<ClaimsIdentity>(1) { winIdentity }.AsReadOnly();
                        }
                        catch (Exception ex)
                        {
                            Log.Message("SourceCode.Security.Claims.Web", Log.Level.Error, true, "MapToWindows", "Failed to map to windows: {0}", ex.ToString());
                        }
                    }
                    else
                    {
                        Log.Message("SourceCode.Security.Claims.Web", Log.Level.Warning, true, "MapToWindows", "Failed to find UPN");
                    }
                }
            }

            return adjustedClaimsIdentityCollection;
        }

        private static void SaveBootstrapContext(BootstrapContext bootstrapContext, ClaimsIdentity claimsIdentity)
        {
            // The flag is checked again here because callers can reach this method when it is
            // false.
            if (!SaveBootstrapContextEnabled)
            {
                return;
            }

            // save the current user
            IPrincipal currentUser = HttpContext.Current.User;
            // Both the HTTP user and the thread principal are captured so the finally block can
            // put them back whatever happens in between.
            IPrincipal currentPrincipal = Thread.CurrentPrincipal;
            try
            {
                var principal = new ClaimsPrincipal(claimsIdentity);

                // by default we do not save the bootstrap context unless
                // the application has configured it to do it. We will
                // try to set it and if com+ security is enabled this
                // will cause an exception. Currently the only way to get
                // around this is to use non com+ libs to call the STS
                // Temporarily we set the context to the process identity
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The new principal is current while the bootstrap context is set and the
                    // authentication connection is opened; Impersonate(IntPtr.Zero) runs the
                    // assignment as the process identity and reverts when disposed.
                    HttpContext.Current.User = Thread.CurrentPrincipal = principal;
                }

                claimsIdentity.BootstrapContext = bootstrapContext;
                SourceCode.Security.Claims.Web.Shared.ConnectionClass.OpenConnectionForAuthentication();

            }
            finally
            {
                // Restoring also runs as the process identity, so the request leaves this method
                // with the principals it came in with, even if opening the connection throws.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    HttpContext.Current.User = currentUser;
                    Thread.CurrentPrincipal = currentPrincipal;
                }
            }
        }

        private static void AddExpirationClaim(BootstrapContext bootstrapContext, ClaimsIdentity claimsIdentity)
        {
            // add the expiration claim so that if we are using SaveBootstrapContext that
            // we will check for it to see if we need to re-request a new token when it
            // is about to expire
            if (bootstrapContext.SecurityToken != null)
            {
                // An expiration claim already supplied in the token is left as it is. Otherwise
                // the token's ValidTo is written in UTC using the "u" pattern, yyyy-MM-dd
                // HH:mm:ssZ.
                if (!claimsIdentity.HasClaim(c => c.Type == System.Security.Claims.ClaimTypes.Expiration))
                {
                    claimsIdentity.AddClaim(new Claim(System.Security.Claims.ClaimTypes.Expiration, bootstrapContext.SecurityToken.ValidTo.ToUniversalTime().ToString("u")));
                }
            }
        }

        private static bool ShouldMapToWindows(ClaimsIdentity claimsIdentity, out Configuration.ClaimCollection upnClaims)
        {
            // determine if we should be mapping the authenticated
            // identity to a windows impersonation token...
            bool shouldMapToWindows = false;
            Configuration.ClaimRuleElement rule = null;

            if (Configuration.MapToWindows.Enabled)
            {
                // With no include rules every identity counts as included; exclude rules are
                // checked only once included, so an exclusion always wins.
                bool included = true; // if no included rules -> match
                bool excluded = false;

                if (Configuration.MapToWindows.Included.Count > 0)
                {
                    included = TryGetMatch(claimsIdentity, Configuration.MapToWindows.Included, out rule);
                }
                if (included)
                {
                    excluded = HasMatch(claimsIdentity, Configuration.MapToWindows.Excluded);
                }
                shouldMapToWindows = included && !excluded;
            }

            // UPN claims come from the matched include rule when it lists any, otherwise from the
            // global MapToWindows setting. With no include rules, rule stays null and the global
            // list is used.
            if (shouldMapToWindows)
            {
                // the rule may have it's own upn claims collection to check
                if (rule != null && rule.UpnClaims != null && rule.UpnClaims.Count > 0)
                {
                    upnClaims = rule.UpnClaims;
                }
                else
                {
                    upnClaims = Configuration.MapToWindows.UpnClaims;
                }
            }
            else
            {
                upnClaims = null;
            }

            return shouldMapToWindows;
        }

        private static bool HasMatch(ClaimsIdentity claimsIdentity, Configuration.ClaimRuleCollection rules)
        {
            Configuration.ClaimRuleElement match;
            return TryGetMatch(claimsIdentity, rules, out match);
        }

        /// <summary>
        /// Rules are tried in collection order and the first one whose claims are all present wins;
        /// an empty rule collection never matches.
        /// </summary>
        private static bool TryGetMatch(ClaimsIdentity claimsIdentity, Configuration.ClaimRuleCollection rules, out Configuration.ClaimRuleElement match)
        {
            bool foundMatch = false;
            match = null;

            foreach (Configuration.ClaimRuleElement rule in rules)
            {
                if (HasClaims(claimsIdentity, rule))
                {
                    foundMatch = true;
                    match = rule;
                    break;
                }
            }

            return foundMatch;
        }

        private static bool HasClaims(ClaimsIdentity claimsIdentity, Configuration.ClaimRuleElement rule)
        {
            // A rule with no ClaimsToMatch matches any identity, because the loop never clears the
            // flag.
            bool hasClaims = true;
            foreach (Configuration.ClaimElement claim in rule.ClaimsToMatch)
            {
                if (!HasClaim(claimsIdentity, claim))
                {
                    hasClaims = false;
                    break;
                }
            }
            return hasClaims;
        }

        /// <summary>
        /// Each non-empty field of the configured claim must equal the corresponding field of some
        /// single claim; empty fields act as wildcards. For example, a ClaimElement with only
        /// ClaimType set to role matches any role claim. An identity with no claims never matches.
        /// </summary>
        private static bool HasClaim(ClaimsIdentity claimsIdentity, Configuration.ClaimElement claimToMatch)
        {
            bool hasClaim = false;
            foreach (Claim claim in claimsIdentity.Claims)
            {
                if (string.IsNullOrEmpty(claimToMatch.ClaimType) || claimToMatch.ClaimType == claim.Type)
                {
                    if (string.IsNullOrEmpty(claimToMatch.ClaimValue) || claimToMatch.ClaimValue == claim.Value)
                    {
                        if (string.IsNullOrEmpty(claimToMatch.Issuer) || claimToMatch.Issuer == claim.Issuer)
                        {
                            if (string.IsNullOrEmpty(claimToMatch.OriginalIssuer) || claimToMatch.OriginalIssuer == claim.OriginalIssuer)
                            {
                                if (string.IsNullOrEmpty(claimToMatch.Subject) || (claim.Subject != null && claimToMatch.Subject == claim.Subject.Name))
                                {
                                    hasClaim = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return hasClaim;
        }

        /// <summary>
        /// The configured UPN claims are tried in order, so earlier entries take priority; the
        /// first matching claim with a non-empty value is returned. ClaimValue is not compared
        /// here, and null comes back when nothing matches.
        /// </summary>
        private static string FindUpnClaim(ClaimsIdentity claimsIdentity, Configuration.ClaimCollection upnClaims)
        {
            foreach (Configuration.ClaimElement upnClaim in upnClaims)
            {
                foreach (Claim claim in claimsIdentity.Claims)
                {
                    if (string.IsNullOrEmpty(upnClaim.ClaimType) || upnClaim.ClaimType == claim.Type)
                    {
                        if (string.IsNullOrEmpty(upnClaim.Issuer) || upnClaim.Issuer == claim.Issuer)
                        {
                            if (string.IsNullOrEmpty(upnClaim.OriginalIssuer) || upnClaim.OriginalIssuer == claim.OriginalIssuer)
                            {
                                if (string.IsNullOrEmpty(upnClaim.Subject) || (claim.Subject != null && upnClaim.Subject == claim.Subject.Name))
                                {
                                    if (!string.IsNullOrEmpty(claim.Value))
                                    {
                                        return claim.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        private static WindowsIdentity GetWindowsIdentity(string upn)
        {
            // The caller's thread principal is saved and restored in finally, because it is
            // swapped for the process principal during the logon call.
            var currentPrincipal = Thread.CurrentPrincipal;
            try
            {
                // WindowsTokenClient calls a WCF endpoint that requires authorization using NT Authority\Authenticated Users.
                // This will fail if the WCF endpoint uses com+ security as the WCF method will run under the context of the caller (STS).
                // Temporarily we impersonate the process identity to get around this problem.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    using (var token = WindowsTokenClient.UpnLogon(upn))
                    {
                        // The identity is marked authenticated with authentication type
                        // "Federation" and a normal account type.
                        return new WindowsIdentity(token.Token, "Federation", WindowsAccountType.Normal, true);
                    }
                }
            }
            finally
            {
                Thread.CurrentPrincipal = currentPrincipal;
            }
        }

        /// <summary>
        /// Attempts to determine the upn based on the local directory
        /// </summary>
        /// <param name="windowsIdentity"></param>
        /// <returns></returns>
        public static string GetUpn(WindowsIdentity windowsIdentity)
        {
            return GetUpn(windowsIdentity.Name);
        }

        /// <summary>
        /// Attempts to determine the upn based on the local directory
        /// </summary>
        /// <param name="windowsLogonName"></param>
        /// <returns></returns>
        public static string GetUpn(string windowsLogonName)
        {
            string domainName;
            // The current domain is read first and used when the logon name has no domain part.
            using (var currentDomain = Domain.GetCurrentDomain())
            {
                domainName = currentDomain.Name;
            }

            if (windowsLogonName.Contains(@"\"))
            {
                domainName = windowsLogonName.Split('\\')[0];
            }

            using (var principalContext = new PrincipalContext(ContextType.Domain, domainName))
            {
                using (var user = UserPrincipal.FindByIdentity(principalContext, windowsLogonName))
                {
                    // Returns null when no user is found.
                    return user != null ? user.UserPrincipalName : null;
                }
            }
        }

        internal static void ValidateSamlTokenIssueDate(SecurityToken token)
        {
            // A validity of 0 or less turns the check off for every token type.
            if (SamlTokenValidity < 1)
            {
                return;
            }

            var samlToken = token as SamlSecurityToken;
            if (samlToken != null)
            {
                // With validity 120 and an IssueInstant of 10:00:00 UTC, a check at 10:02:01 UTC
                // throws, while one at 10:01:59 passes.
                if (DateTime.UtcNow > samlToken.Assertion.IssueInstant.AddSeconds(SamlTokenValidity))
                {
                    throw new InvalidOperationException(Resources.ErrorSamlTokenExpired);
                }
            }
            else
            {
                var saml2Token = token as Saml2SecurityToken;
                if (saml2Token != null)
                {
                    if (DateTime.UtcNow > saml2Token.Assertion.IssueInstant.AddSeconds(SamlTokenValidity))
                    {
                        throw new InvalidOperationException(Resources.ErrorSamlTokenExpired);
                    }
                }
                else
                {
                    // A token that is neither a SAML 1.1 nor a SAML 2 token is rejected outright,
                    // unless the check is turned off above.
                    throw new InvalidCastException(string.Format(Resources.ErrorInvalidSamlTokenType, token.GetType()));
                }
            }
        }
    }
}
