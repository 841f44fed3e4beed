using System.Security.Cryptography.X509Certificates;

namespace SourceCode.JsServiceProvider.Host.Config;

/// <summary>
/// The client certificate the configuration service is called with: a store entry, or a certificate in a vault.
/// </summary>
public sealed class CertificateSettings
{
    public StoreName Store { get; set; } = StoreName.My;

    public StoreLocation Location { get; set; } = StoreLocation.LocalMachine;

    public string? Subject { get; set; }

    public string? Issuer { get; set; }

    public bool AllowInvalid { get; set; }

    public string? VaultName { get; set; }

    public string? CertificateName { get; set; }
}
