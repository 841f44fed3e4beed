/*
 * Holds a claims token type together with its token XML; either constructor leaves both properties
 * freely settable.
 */
using System;
using System.Globalization;

namespace SourceCode.Hosting.Server.Interfaces
{
    public sealed class ClaimTokenXmlAndType
    {
        public ClaimsTokenType TokenType { get; set; }

        public string TokenXml { get; set; }

        public ClaimTokenXmlAndType() { }

        public ClaimTokenXmlAndType(ClaimsTokenType tokenType, string tokenXml)
        {
            TokenType = tokenType;
            TokenXml = tokenXml;
        }

        public override string ToString()
        {
            // A null TokenXml formats as empty text, giving for example "JWT: ".
            return String.Format(CultureInfo.CurrentCulture, "{0}: {1}", TokenType, TokenXml);
        }
    }
}
