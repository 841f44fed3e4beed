using System.Security.Cryptography.X509Certificates;
using SourceCode.Extensions.Certificate.Interfaces;

namespace SourceCode.Extensions.Certificate;

/// <summary>
/// Loads a certificate named by a <see cref="CertificateInfo"/> from the certificate store.
/// </summary>
public sealed class CertificateLoader : ICertificateLoader
{
    private readonly IStore _store;

    public CertificateLoader(IStore store)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
    }

    /// <inheritdoc />
    public Task<X509Certificate2?> LoadCertificateAsync(CertificateInfo info, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(info);

        // Only store entries are loaded here; a certificate with no subject has nothing to look up.
        if (string.IsNullOrWhiteSpace(info.Subject))
        {
            return Task.FromResult<X509Certificate2?>(null);
        }

        var storeName = Enum.TryParse<StoreName>(info.Store, true, out var name) ? name : StoreName.My;
        var location = Enum.TryParse<StoreLocation>(info.Location, true, out var loc) ? loc : StoreLocation.LocalMachine;
        // A subject without "=" is a simple name rather than a distinguished name.
        var bySimpleName = !info.Subject.Contains('=');

        return Task.FromResult<X509Certificate2?>(_store.LoadFromStore(info.Subject, info.Issuer ?? string.Empty, storeName, location, info.AllowInvalid, bySimpleName));
    }
}
