/*
 * Serializable holder for one claim's type, value, value type, issuer and original issuer strings,
 * filled by ClaimHelper and written out inside ClaimInfoStore.
 */
using System;

namespace SourceCode.Hosting.Client
{
    [Serializable]
    public class IndivClaim
    {
        private string type;
        private string value;

        private string valueType;

        private string issuer;

        private string originalIssuer;

        public string Type { get { return type; } set { type = value; } }
        /// <summary>
        /// this.value tells the field apart from the setter's implicit value parameter.
        /// </summary>
        public string Value { get { return value; } set { this.value = value; } }

        public string ValueType { get { return valueType; } set { valueType = value; } }

        public string Issuer { get { return issuer; } set { issuer = value; } }

        public string OriginalIssuer { get { return originalIssuer; } set { originalIssuer = value; } }
        

    }
}
