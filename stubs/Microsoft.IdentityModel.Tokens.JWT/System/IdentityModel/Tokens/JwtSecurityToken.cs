// Stand-in for the token of the JSON Web Token library in its later form (namespace
// System.IdentityModel.Tokens; that version is not served): it reads the token, unvalidated,
// through System.IdentityModel.Tokens.Jwt, as a System.IdentityModel token.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Claims;
using Jwt = System.IdentityModel.Tokens.Jwt;

namespace System.IdentityModel.Tokens
{
    public class JwtSecurityToken : SecurityToken
    {
        private readonly Jwt.JwtSecurityToken _token;

        /// <summary>Throws when the text is not a JSON web token.</summary>
        public JwtSecurityToken(string jwtEncodedString)
        {
            _token = new Jwt.JwtSecurityToken(jwtEncodedString);
        }

        public IEnumerable<Claim> Claims { get { return _token.Claims; } }

        /// <summary>The expiry (UTC) of the token's exp claim.</summary>
        public override DateTime ValidTo { get { return _token.ValidTo; } }

        public override DateTime ValidFrom { get { return _token.ValidFrom; } }

        public override string Id { get { return _token.Id; } }

        public override ReadOnlyCollection<SecurityKey> SecurityKeys { get { return new List<SecurityKey>().AsReadOnly(); } }

        /// <summary>The token as it was read.</summary>
        public string RawData { get { return _token.RawData; } }
    }
}
