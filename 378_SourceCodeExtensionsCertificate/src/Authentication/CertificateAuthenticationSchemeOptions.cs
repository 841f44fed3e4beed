using Microsoft.AspNetCore.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Extensions.Certificate.Authentication;

/// <summary>
/// Configuration options for <see cref="CertificateAuthenticationMiddleware"/>.
/// </summary>
public sealed class CertificateAuthenticationSchemeOptions : AuthenticationSchemeOptions
{
    /// <summary>
    /// Constant string representing the challenge associated with this authentication method.
    /// </summary>
    public string Challenge => CertificateAuthenticationDefaults.AuthenticationScheme;

    /// <summary>
    /// List of certificates and their corresponding roles allowed to access K2.
    /// </summary>
    public IReadOnlyList<CertificateAndRoles>? CertificatesAndRoles { get; set; }

    /// <summary>
    /// The root certificate used in the certificate authority (CA) chain, if any.
    /// </summary>
    public CertificateInfo? RootCertificate { get; set; }

    /// <summary>
    /// Indicates whether revocation should be checked. If no revocation modal is set, revocation will not be checked.
    /// </summary>
    public X509RevocationMode RevocationMode { get; set; } = X509RevocationMode.NoCheck;
}
