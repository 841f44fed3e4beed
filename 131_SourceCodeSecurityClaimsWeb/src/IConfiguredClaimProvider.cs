namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// Finds the claims configuration (realm and trusted issuer) of a trust for the SharePoint
    /// sign-in, and of an issuer for the login page; SPAuth and the login page take it from a
    /// settable provider.
    /// </summary>
    internal interface IConfiguredClaimProvider
    {
        ConfiguredClaims GetConfiguredClaims(string issuerName);

        ConfiguredClaims GetConfiguredClaims(string trust, string upn, string metadataLocation, string microsoftOnlineFederationUrn, string windowsIdentityIssuerUrn);
    }
}
