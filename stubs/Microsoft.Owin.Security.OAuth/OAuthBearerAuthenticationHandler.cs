// Stand-in (see the project file): reads "Authorization: Bearer <token>"; a token the format
// cannot unprotect leaves the request unauthenticated; a 401 gets the bearer challenge.
using System;
using System.Threading.Tasks;
using Microsoft.Owin.Security.Infrastructure;

namespace Microsoft.Owin.Security.OAuth
{
    internal class OAuthBearerAuthenticationHandler : AuthenticationHandler<OAuthBearerAuthenticationOptions>
    {
        private const string Scheme = "Bearer ";

        protected override Task<AuthenticationTicket> AuthenticateCoreAsync()
        {
            string authorization = Request.Headers.Get("Authorization");
            if (String.IsNullOrEmpty(authorization) || !authorization.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
                return Task.FromResult<AuthenticationTicket>(null);

            AuthenticationTicket ticket = null;
            try
            {
                // Expiry and the options' Provider and AccessTokenProvider are not consulted here.
                // Katana rejects expired tickets and lets the provider supply and validate the
                // token.
                ticket = Options.AccessTokenFormat.Unprotect(authorization.Substring(Scheme.Length).Trim());
            }
            catch (Exception)
            {
            }
            return Task.FromResult(ticket);
        }

        protected override Task ApplyResponseChallengeAsync()
        {
            if (Response.StatusCode == 401)
            {
                string challenge = String.IsNullOrEmpty(Options.Challenge)
                    ? (String.IsNullOrEmpty(Options.Realm) ? "Bearer" : "Bearer realm=\"" + Options.Realm + "\"")
                    : Options.Challenge;
                Response.Headers.Append("WWW-Authenticate", challenge);
            }
            return Task.FromResult<object>(null);
        }
    }
}
