using Microsoft.Extensions.Options;

namespace SourceCode.Extensions.Certificate.Authentication;

/// <summary>
/// Configures the certificate authentication middleware.
/// </summary>
public sealed class CertificateAuthenticationPostConfigureOptions : IPostConfigureOptions<CertificateAuthenticationSchemeOptions>
{
    /// <inheritdoc />
    public void PostConfigure(string name, CertificateAuthenticationSchemeOptions options)
    { }
}
