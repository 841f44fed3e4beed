using System.Security.Principal;
using System.Threading;
using System.Web;

namespace SourceCode.Security.Web
{
    /// <summary>
    /// A user signed in with Basic credentials: the security label, Windows domain, user name and
    /// password that a host server connection is opened with.
    /// </summary>
    public class K2AuthenticationIdentity : IIdentity
    {
        public K2AuthenticationIdentity(string label, string domain, string name, string password)
        {
            Label = label;
            Domain = domain;
            Name = name;
            Password = password;
        }

        public string Label { get; }

        public string Domain { get; }

        public string Name { get; }

        public string Password { get; }

        /// <summary>
        /// The user within its label: DOMAIN\name, or the name alone without a domain.
        /// </summary>
        public string K2UserID => string.IsNullOrEmpty(Domain) ? Name : Domain + "\\" + Name;

        public string AuthenticationType => "BASIC";

        public bool IsAuthenticated => !string.IsNullOrEmpty(Name);

        /// <summary>
        /// The identity of the request's user, or of the thread when there is no request; null when
        /// it was not signed in this way.
        /// </summary>
        public static K2AuthenticationIdentity GetCurrent()
        {
            return (HttpContext.Current?.User ?? Thread.CurrentPrincipal)?.Identity as K2AuthenticationIdentity;
        }

        public static bool TryCast(IPrincipal principal, out K2AuthenticationIdentity identity)
        {
            identity = principal?.Identity as K2AuthenticationIdentity;
            return identity != null;
        }

        /// <summary>
        /// The identity of the request's user; false without a request.
        /// </summary>
        public static bool TryCast(HttpContext context, out K2AuthenticationIdentity identity)
        {
            return TryCast(context?.User, out identity);
        }
    }
}
