/*
 * Codes for authentication failures, numbered explicitly from 0 through 10 with no gaps, so each
 * name maps to a fixed integer.
 */
namespace SourceCode.Hosting.Exceptions
{
    public enum AuthExceptionCode
    {
        ProviderNotHosted = 0,
        AuthenticationRequired = 1,
        PrimaryNotAuthenticated = 2,
        CredentialsNotCached = 3,
        AuthenticationFailed = 4,
        OAuthAuthorizationRequired = 5,
        OAuthException = 6,
        AccessDenied = 7,
        Unauthorized = 8,
        SSOCredentialsNotFound = 9,
        OAuthScopeValidationFailed = 10
    }
}
