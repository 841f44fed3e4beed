using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Extensions.Certificate.Interfaces;

/// <summary>
/// Provides access to certificate store.
/// </summary>
public interface IStore
{
    /// <summary>
    /// Find and return certificate matching a subject and issuer.
    /// </summary>
    /// <param name="subject">The subject - typically a unique name.</param>
    /// <param name="issuer">The issuer - typically the authority that issued the certificate.</param>
    /// <param name="storeLocation">The location of the store: <see cref="StoreLocation"/>.</param>
    /// <param name="storeName">The name of the store: <see cref="StoreName"/>.</param>
    /// <param name="allowInvalid">Whether invalid certificates are allowed.</param>
    /// <param name="findBySubjectName">Whether the certificates should be find by subject distinguished name, or just the subject name - the unique name given to an entity.</param>
    /// <returns>The corresponding certificate.</returns>
    X509Certificate2 LoadFromStore(string subject, string issuer, StoreName storeName, StoreLocation storeLocation, bool allowInvalid, bool findBySubjectName = false);

    /// <summary>
    /// Retrieve the certificate found at the specified path with the given password, if any.
    /// </summary>
    /// <param name="path">The absolute path to the certificate: .pfx/.p12 type only.</param>
    /// <param name="password">An optional password for the certificate.</param>
    /// <returns>The certificate found at the given path.</returns>
    X509Certificate2 LoadFromFile(string path, string password);
}

/// <summary>
/// Loads a certificate.
/// </summary>
public interface ICertificateLoader
{
    /// <summary>
    /// Loads the certificate - either directly or from the certificate store.
    /// </summary>
    /// <param name="info">The details about the certificate.</param>
    /// <param name="cancellationToken">Cancels the task.</param>
    /// <returns>A task producing the loaded certificate.</returns>
    public Task<X509Certificate2?> LoadCertificateAsync(CertificateInfo info, CancellationToken cancellationToken);
}
