namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    /// <summary>
    /// How a SharePoint service instance signs in, as its service configuration's authentication
    /// settings name it.
    /// </summary>
    public enum AuthenticationMode
    {
        Integrated,

        UsernameAndPassword,

        OAuthTrustedApp
    }
}
