namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// How the SharePoint sign-in reaches the identity provider (the _spmod and _spint values):
    /// up to Inline the browser goes to the provider directly, above it through this site's reply.
    /// </summary>
    public enum SPAuthMod
    {
        None = 0,
        Inline = 1,
        Frameset = 2,
        Interstitial = 3
    }
}
