using System;
using System.Security.Principal;

namespace SourceCode.Viewflow.HTML5Viewer.Web.Identity
{
    public static class IdentityHelper
    {
        /// <summary>
        /// Determines whether the identity is a federated claims identity.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns></returns>
        internal static bool IsClaimsIdentity(IIdentity identity)
        {
            // A null identity throws rather than counting as non-claims.
            if (identity == null)
                throw new ArgumentNullException("identity");

            // Both conditions must hold: the authentication type is Federation, ignoring case, and
            // the object is not a WindowsIdentity. This check is duplicated in WSViewFlow.
            return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) && !(identity is WindowsIdentity);
        }
    }
}
