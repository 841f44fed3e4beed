using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SourceCode.Extensions.Certificate.Interfaces;

namespace SourceCode.Extensions.Certificate.Kestrel;

/// <summary>
/// Applies the <see cref="SslCertificateOptions"/> of the configuration to Kestrel's HTTPS endpoints.
/// </summary>
public static class SslCertificateExtensions
{
    public static IWebHostBuilder ConfigureSslCertificate(this IWebHostBuilder builder)
    {
        builder.ConfigureServices(services =>
        {
            services.TryAddSingleton<IStore, CertificateStore>();
            services.TryAddSingleton<ICertificateLoader, CertificateLoader>();
        });

        return builder.ConfigureKestrel((context, kestrel) =>
        {
            var options = context.Configuration.GetSection(SslCertificateOptions.SslCertificateKey).Get<SslCertificateOptions>() ?? new SslCertificateOptions();
            var loader = kestrel.ApplicationServices.GetRequiredService<ICertificateLoader>();

            kestrel.ConfigureHttpsDefaults(https =>
            {
                https.ClientCertificateMode = options.ClientCertificateMode;
                // The authentication handler decides which client certificates pass, against the configured subjects
                // and root, so the handshake lets privately issued ones through to it.
                https.AllowAnyClientCertificate();
                if (options.Certificate != null)
                {
                    https.ServerCertificate = loader.LoadCertificateAsync(options.Certificate, CancellationToken.None).GetAwaiter().GetResult();
                }
            });
        });
    }
}
