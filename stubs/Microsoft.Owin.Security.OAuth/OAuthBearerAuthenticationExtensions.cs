// Stand-in (see the project file).
using System;
using Microsoft.Owin.Security.OAuth;

namespace Owin
{
    public static class OAuthBearerAuthenticationExtensions
    {
        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            if (app == null)
                throw new ArgumentNullException("app");
            // No Authenticate stage marker is set here, unlike Katana.
            return app.Use(typeof(OAuthBearerAuthenticationMiddleware), app, options);
        }
    }
}
