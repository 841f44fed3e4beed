// Stand-in (see the project file).
using Microsoft.Owin.Security.Infrastructure;
using Owin;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthBearerAuthenticationMiddleware : AuthenticationMiddleware<OAuthBearerAuthenticationOptions>
    {
        /// <summary>
        /// Unlike Katana, no default AccessTokenFormat is made from app.
        /// </summary>
        public OAuthBearerAuthenticationMiddleware(OwinMiddleware next, IAppBuilder app, OAuthBearerAuthenticationOptions options)
            : base(next, options)
        {
        }

        protected override AuthenticationHandler<OAuthBearerAuthenticationOptions> CreateHandler()
        {
            return new OAuthBearerAuthenticationHandler();
        }
    }
}
