namespace SourceCode.Security.OAuth.Common
{
    /// <summary>
    /// Message ids the OAuth management server logs under: the start message is the one every
    /// hosted service logs when it is initialized.
    /// </summary>
    public enum OAuthServiceError : long
    {
        InstanceInitialized = 1006,
        AdminWindowError = 1007
    }
}
