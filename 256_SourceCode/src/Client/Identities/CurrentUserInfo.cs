/*
 * Works out who the current caller is and reports it either as a labelled username or as a typed
 * identity. Username tries the authentication identity first, then the HTTP request's user, then
 * the thread principal, skipping unauthenticated and Anonymous identities. GetUsernameFromIdentity
 * picks a name from claims, and the result gets a configured default label when it has none.
 * WindowsIdentity and ClaimsIdentity share GetIdentity, which checks the thread principal before
 * the HTTP context, the reverse of Username's order.
 */
using System;
using System.Configuration;
using System.Web;
using System.Security.Claims;
using SourceCode.Security.Web;
using System.Security.Principal;
using System.Threading;

namespace SourceCode.Client.Identities
{
    public class CurrentUserInfo : ICurrentUser
    {
        public string Username
        {
            get
            {
                // When an authentication identity exists, its label and user ID form the result
                // directly (label L and ID jdoe give "L:jdoe"), and no label defaulting runs.
                if (K2Identity != null)
                {
                    return K2Identity.Label + ":" + K2Identity.K2UserID;
                }

                string contextUsername = null;

                if (HttpContext.Current != null && HttpContext.Current.User != null && HttpContext.Current.User.Identity != null &&
                    HttpContext.Current.User.Identity.IsAuthenticated && HttpContext.Current.User.Identity.AuthenticationType != "Anonymous")
                {
                    contextUsername = GetUsernameFromIdentity(HttpContext.Current.User.Identity);
                }
                else if (Thread.CurrentPrincipal != null && Thread.CurrentPrincipal.Identity != null &&
                         Thread.CurrentPrincipal.Identity.IsAuthenticated && Thread.CurrentPrincipal.Identity.AuthenticationType != "Anonymous")
                {
                    contextUsername = GetUsernameFromIdentity(Thread.CurrentPrincipal.Identity);
                }
                else
                {
                    // Neither source holds an authenticated, non-anonymous identity, so there is
                    // no current username.
                    return null;
                }

                // although impersonations identities should never exist in the context identities
                // always check just in case.
                int slashMarker = Math.Max(contextUsername.IndexOf('\\'), contextUsername.IndexOf('/'));
                // A colon counts as a label separator only before the later of the first backslash
                // and first slash; "DOMAIN\jdoe" has its slash at 6 and no colon in characters 0
                // to 5, so labelMarker stays -1.
                int labelMarker = -1;
                if (slashMarker == -1)
                {
                    labelMarker = contextUsername.IndexOf(':');
                }
                else
                {
                    labelMarker = contextUsername.IndexOf(':', 0, slashMarker);
                }

                if (labelMarker == -1)
                {
                    // Assume domain name, so add the default label
                    string defaultImpersonationLabel = ConfigurationManager.AppSettings["K2.Workflow.DefaultImpersonationLabel"];
                    // Without the app setting the name is returned unlabelled; with the setting
                    // set to L, "DOMAIN\jdoe" becomes "L:DOMAIN\jdoe".
                    if (!string.IsNullOrEmpty(defaultImpersonationLabel))
                    {
                        contextUsername = defaultImpersonationLabel + ":" + contextUsername;
                    }
                }

                return contextUsername;
            }
        }

        /// <summary>
        /// Prefers a UPN claim, then any claim whose type contains userprincipalname ignoring case,
        /// then identity.Name; a Name containing a backslash overrides a found UPN. The first loop
        /// stops at the first UPN claim, so only identity-provider claims seen before it are
        /// recorded, the last such one winning.
        /// </summary>
        private static string GetUsernameFromIdentity(IIdentity identity)
        {
            string UPNClaim = null;
            string IDPClaim = null;

            ClaimsIdentity cIdentity = identity as ClaimsIdentity;
            if (cIdentity != null)
            {
                foreach (Claim c in cIdentity.Claims)
                {
                    if (c.Type == System.IdentityModel.Claims.ClaimTypes.Upn)
                    {
                        UPNClaim = c.Value;
                        break;
                    }
                    else if (c.Type.EndsWith("identityprovider"))
                    {
                        IDPClaim = c.Value;
                    }
                }

                // If no matching claim, just look for any that contain 'userPrincipalName'
                if (string.IsNullOrEmpty(UPNClaim))
                {
                    foreach (Claim c in cIdentity.Claims)
                    {
                        if (c.Type.IndexOf("userprincipalname", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            UPNClaim = c.Value;
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(UPNClaim))
            {
                UPNClaim = identity.Name;
            }
            else if (identity.Name?.Contains("\\") ?? false)
            {
                // Always favor the Domain username over the UPN username (when they're not the same).
                UPNClaim = identity.Name;
            }

            // Strips the provider prefix: provider p and value "p#jdoe@x" give "jdoe@x".
            if (IDPClaim != null)
            {
                UPNClaim = UPNClaim.Replace(IDPClaim + "#", "");
            }
            return UPNClaim;
        }

        public CurrentUserInfo()
        {
        }

        /// <summary>
        /// Gets the current K2 Authentication identity or null if it does not exist.
        /// </summary>
        public K2AuthenticationIdentity K2Identity
        {
            get { return K2AuthenticationIdentity.GetCurrent(); }
        }

        public WindowsIdentity WindowsIdentity
        {
            get { return GetIdentity<WindowsIdentity>(); }
        }

        public ClaimsIdentity ClaimsIdentity
        {
            get { return GetIdentity<ClaimsIdentity>(); }
        }

        /// <summary>
        /// Returns null when neither principal's identity is of type T; a thread identity of
        /// another type falls through to the HTTP context.
        /// </summary>
        private T GetIdentity<T>() where T : class
        {
            if (Thread.CurrentPrincipal != null)
            {
                T curIdentity = Thread.CurrentPrincipal.Identity as T; // Casting to an interface which doesn't provide it's implementations type.
                if (curIdentity != null)
                {
                    return curIdentity;
                }
            }

            if (HttpContext.Current != null && HttpContext.Current.User != null)
            {
                return HttpContext.Current.User.Identity as T; // Casting to an interface which doesn't provide it's implementations type.
            }

            return default(T);
        }
    }
}
