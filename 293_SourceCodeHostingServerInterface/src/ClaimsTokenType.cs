namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no member.
    /// </summary>
    public enum ClaimsTokenType : ushort
    {
        SAML11 = 1,
        SAML2,
    }
}
