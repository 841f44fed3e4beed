// Stand-in (see the project file): names the issuer of a token signed by a certificate whose
// thumbprint an authority holds for that issuer, and reads an authority from federation metadata.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace System.IdentityModel.Tokens
{
    public class ValidatingIssuerNameRegistry : IssuerNameRegistry
    {
        private static readonly XNamespace Metadata = "urn:oasis:names:tc:SAML:2.0:metadata";
        private static readonly XNamespace XmlSignature = "http://www.w3.org/2000/09/xmldsig#";

        public ValidatingIssuerNameRegistry()
            : this(new List<IssuingAuthority>())
        {
        }

        public ValidatingIssuerNameRegistry(IEnumerable<IssuingAuthority> issuingAuthorities)
        {
            IssuingAuthorities = issuingAuthorities;
        }

        public IEnumerable<IssuingAuthority> IssuingAuthorities { get; set; }

        public override string GetIssuerName(SecurityToken securityToken)
        {
            return GetIssuerName(securityToken, null);
        }

        /// <summary>
        /// The requested issuer when the token is an X509 token whose thumbprint is valid for it;
        /// otherwise null, which the token handlers take as an untrusted issuer.
        /// </summary>
        public override string GetIssuerName(SecurityToken securityToken, string requestedIssuerName)
        {
            var x509Token = securityToken as X509SecurityToken;
            if (x509Token == null)
                return null;
            return IsThumbprintValid(x509Token.Certificate.Thumbprint, requestedIssuerName) ? requestedIssuerName : null;
        }

        protected virtual bool IsThumbprintValid(string thumbprint, string issuer)
        {
            return IssuingAuthorities.Any(authority =>
                authority.Thumbprints.Contains(thumbprint, StringComparer.OrdinalIgnoreCase) &&
                authority.Issuers.Contains(issuer, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the federation metadata document at the address: the authority and its issuer are
        /// the entity ID, its thumbprints those of the signing certificates of its role descriptors.
        /// </summary>
        public static IssuingAuthority GetIssuingAuthority(string metadataAddress)
        {
            XDocument document = XDocument.Load(metadataAddress);
            string entityId = (string)document.Root.Attribute("entityID");
            var authority = new IssuingAuthority(entityId);
            authority.Issuers.Add(entityId);
            var certificates = document.Root.Descendants(Metadata + "KeyDescriptor")
                .Where(key => (string)key.Attribute("use") != "encryption")
                .SelectMany(key => key.Descendants(XmlSignature + "X509Certificate"));
            foreach (XElement certificate in certificates)
            {
                string thumbprint = new X509Certificate2(Convert.FromBase64String(certificate.Value.Trim())).Thumbprint;
                if (!authority.Thumbprints.Contains(thumbprint))
                    authority.Thumbprints.Add(thumbprint);
            }
            return authority;
        }
    }
}
