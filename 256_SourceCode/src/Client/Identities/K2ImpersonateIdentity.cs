using System.Security.Principal;

namespace SourceCode.Client.Identities
{
    /// <summary>
    /// Gets the identity used during an Impersonate operation.
    /// </summary>
    public class K2ImpersonateIdentity : IIdentity
    {
        #region Implementation of IIdentity

        /// <summary>
        /// Gets the authentication type.
        /// </summary>
        public string AuthenticationType
        {
            get { return "Impersonate"; }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool IsAuthenticated
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the name of the current identity. (The username being impersonated).
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        #endregion Implementation of IIdentity

        /// <summary>
        /// Gets the original IPrinciple before impersonation.
        /// </summary>
        public IPrincipal OriginalPrinciple { get; set; }
    }
}
