// Stand-in (see the project file): validates the token with the handler and the parameters and
// gives its identity as the ticket; it only reads tokens.
using System;
using System.IdentityModel.Tokens;
using System.Security.Claims;

namespace Microsoft.Owin.Security.Jwt
{
    public class JwtFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private readonly TokenValidationParameters _validationParameters;

        public JwtFormat(TokenValidationParameters validationParameters)
        {
            if (validationParameters == null)
                throw new ArgumentNullException("validationParameters");
            _validationParameters = validationParameters;
            TokenHandler = new JwtSecurityTokenHandler();
        }

        public JwtSecurityTokenHandler TokenHandler { get; set; }

        public string Protect(AuthenticationTicket data)
        {
            throw new NotSupportedException();
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            SecurityToken token;
            ClaimsPrincipal principal = TokenHandler.ValidateToken(protectedText, _validationParameters, out token);
            return new AuthenticationTicket((ClaimsIdentity)principal.Identity, new AuthenticationProperties());
        }
    }
}
