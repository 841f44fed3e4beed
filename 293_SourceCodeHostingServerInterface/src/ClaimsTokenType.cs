namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// None, the default value 0, stands for a token type not yet known.
    /// </summary>
    public enum ClaimsTokenType : ushort
    {
        None = 0,
        SAML11 = 1,
        SAML2,
        JWT,
    }
}
