using Microsoft.AspNetCore.Server.Kestrel.Https;

namespace SourceCode.Extensions.Certificate.Kestrel;

/// <summary>
/// Options used to configure the HTTPS/SSL certificate using Kestrel and the extension manager.
/// </summary>
public sealed class SslCertificateOptions
{
    /// <summary>
    /// The configuration key responsible for configuring this option model.
    /// </summary>
    public const string SslCertificateKey = "SslCertificate";

    /// <summary>
    /// The certificate used when establishing a connection.
    /// </summary>
    public CertificateInfo? Certificate { get; set; }

    /// <summary>
    /// Gets or sets the client certificate requirement for a Kestrel connection.
    /// </summary>
    /// <value>
    /// The default value is <see cref="ClientCertificateMode.AllowCertificate"/>.
    /// </value>
    public ClientCertificateMode ClientCertificateMode { get; set; } = ClientCertificateMode.AllowCertificate;
}
