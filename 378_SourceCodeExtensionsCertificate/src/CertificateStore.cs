/*
 * Loads a certificate either from a Windows-style X509 store, by subject and optional issuer with
 * the newest expiry winning, or from a PKCS#12 file with its password.
 */
using System.Security.Cryptography.X509Certificates;
using SourceCode.Extensions.Certificate.Interfaces;

namespace SourceCode.Extensions.Certificate;

/// <summary>
/// Reads certificates from the machine's certificate stores and from .pfx/.p12 files.
/// </summary>
public sealed class CertificateStore : IStore
{
    /// <inheritdoc />
    public X509Certificate2 LoadFromStore(string subject, string issuer, StoreName storeName, StoreLocation storeLocation, bool allowInvalid, bool findBySubjectName = false)
    {
        using var store = new X509Store(storeName, storeLocation);
        // OpenExistingOnly makes a missing store throw instead of being created.
        store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);

        var findType = findBySubjectName ? X509FindType.FindBySubjectName : X509FindType.FindBySubjectDistinguishedName;
        // With allowInvalid false, only certificates that validate are returned.
        var found = store.Certificates.Find(findType, subject, !allowInvalid);
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            // An issuer narrows the subject matches by issuer distinguished name.
            found = found.Find(X509FindType.FindByIssuerDistinguishedName, issuer, !allowInvalid);
        }

        // Among the matches, the one expiring last wins. Example: NotAfter dates a year apart give
        // the later one. No match throws.
        return found.OfType<X509Certificate2>().OrderByDescending(c => c.NotAfter).FirstOrDefault()
            ?? throw new InvalidOperationException($"No certificate for subject '{subject}' in {storeLocation}/{storeName}.");
    }

    /// <inheritdoc />
    public X509Certificate2 LoadFromFile(string path, string password)
        => X509CertificateLoader.LoadPkcs12FromFile(path, password);
}
