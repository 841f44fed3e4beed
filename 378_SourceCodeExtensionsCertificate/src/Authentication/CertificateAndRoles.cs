namespace SourceCode.Extensions.Certificate.Authentication;

/// <summary>
/// The subject and issuer used for authentication, on a per-certificate basis.
/// </summary>
public sealed class CertificateAndRoles
{
    /// <summary>
    /// Gets or sets the subject of the certificate - the unique name.
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// Gets or sets the issuer of the certificate - the authority that issued the certificate.
    /// </summary>
    public string? Issuer { get; set; }

    /// <summary>
    /// Gets or sets a list of roles which this certificate should be assigned during, or after, authentication.
    /// This information is subsequently stored in the security principal associated with the current user.
    /// </summary>
    public IReadOnlyList<string>? Roles { get; set; }
}
