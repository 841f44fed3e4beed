/*
 * Names the configuration section for certificate authentication options.
 */
namespace SourceCode.JsServiceProvider.Host.Constants;

public static class AuthenticationConstants
{
    internal const string CertificateAuthenticationOptionsConfigSection = "CertificateAuthentication";
}
