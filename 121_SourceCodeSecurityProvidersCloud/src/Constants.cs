/*
 * Holds the configuration key names looked up through the host security manager, the claim type
 * names read from a validated token, the expected audience value and the issuer prefix used during
 * token validation.
 */
namespace SourceCode.Security.Providers.CloudElements
{
    internal static class Constants
    {
        public const string SigningCertificateTokenName = "[K2_SIGNING_CERTIFICATE_PRIVATE]";
        public const string SigningPasswordTokenName = "[K2_SIGNING_PASSWORD]";
        public const string ValueToValidateTokenName = "[LICENSEKEY]";
        public const string BearerValue = "CE";
        public const string ValueToEncryptTokenName = "[ENV_ID]";
        public const string AudienceClaimName = "Audience";
        public const string Audience = "urn:idp:k2:cloudelements";
        public const string SiteNameTokenName = "[LBSITENAME]";
        public const string TokenIssuerName = "00000001-0000-CE11-0000-000000000000";
    }
}
