namespace SourceCode.Extensions.Certificate;

/// <summary>
/// Where a certificate is found: a store entry by subject and issuer, or a named certificate in a vault.
/// </summary>
public sealed class CertificateInfo
{
    /// <summary>
    /// The subject of the certificate, either its distinguished name or its simple name.
    /// </summary>
    public string? Subject { get; set; }

    /// <summary>
    /// The issuer of the certificate.
    /// </summary>
    public string? Issuer { get; set; }

    /// <summary>
    /// The name of the store: a <see cref="System.Security.Cryptography.X509Certificates.StoreName"/> value.
    /// </summary>
    public string? Store { get; set; }

    /// <summary>
    /// The location of the store: a <see cref="System.Security.Cryptography.X509Certificates.StoreLocation"/> value.
    /// </summary>
    public string? Location { get; set; }

    /// <summary>
    /// Whether a certificate that does not validate may be used.
    /// </summary>
    public bool AllowInvalid { get; set; }

    /// <summary>
    /// The name of the vault that holds the certificate, if any.
    /// </summary>
    public string? VaultName { get; set; }

    /// <summary>
    /// The name of the certificate in the vault.
    /// </summary>
    public string? CertificateName { get; set; }
}
