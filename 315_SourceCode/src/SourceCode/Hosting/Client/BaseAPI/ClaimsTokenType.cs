/*
 * Kinds of claims token, SAML11 or SAML2, as distinct ushort values.
 */
namespace SourceCode.Hosting.Client.BaseAPI
{
    public enum ClaimsTokenType : ushort
    {
        SAML11 = 0x0001,
        SAML2 = 0x0002
    }
}
