// Stand-in (see the project file): the bearer scheme's settings.
namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthBearerAuthenticationOptions : AuthenticationOptions
    {
        public OAuthBearerAuthenticationOptions()
            : base("Bearer")
        {
        }

        public string Realm { get; set; }

        /// <summary>The WWW-Authenticate value of a 401; "Bearer" with the realm when not set.</summary>
        public string Challenge { get; set; }

        public IOAuthBearerAuthenticationProvider Provider { get; set; }

        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }
    }
}
