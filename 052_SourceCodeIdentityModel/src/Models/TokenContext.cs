using System;
using System.IdentityModel.Tokens;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.IdentityModel.Models
{
    /// <summary>
    /// Token context model
    /// </summary>
    public class TokenContext
    {
        /// <summary>
        /// Token type
        /// </summary>
        public ClaimsTokenType TokenType { get; internal set; }
        
        /// <summary>
        /// Token string
        /// </summary>
        public String TokenString { get; internal set; }

        /// <summary>
        /// Token
        /// </summary>
        public SecurityToken Token { get; internal set; }
    }
}
