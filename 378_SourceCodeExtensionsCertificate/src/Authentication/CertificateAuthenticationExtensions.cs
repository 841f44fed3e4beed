/*
 * Adds certificate authentication as the default scheme, together with the two owner authorization
 * policies. The policies check role claims, and the handler grants those roles from the configured
 * certificate entries.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace SourceCode.Extensions.Certificate.Authentication;

/// <summary>
/// Registers certificate authentication as the default scheme, with the owner policies.
/// </summary>
public static class CertificateAuthenticationExtensions
{
    public static AuthenticationBuilder AddCertificateAuthentication(this IServiceCollection services, Action<CertificateAuthenticationSchemeOptions> configureOptions)
    {
        // TryAddEnumerable adds the post-configure step only once, even when this method is called
        // again.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<CertificateAuthenticationSchemeOptions>, CertificateAuthenticationPostConfigureOptions>());

        // Each policy only requires a role, which the handler adds as a claim from the matched
        // certificate entry.
        services.AddAuthorizationBuilder()
            .AddPolicy(CertificateAuthenticationDefaults.EnvironmentOwnerPolicyName, p => p.RequireRole(CertificateAuthenticationDefaults.EnvironmentOwnerRole))
            .AddPolicy(CertificateAuthenticationDefaults.RegionOwnerPolicyName, p => p.RequireRole(CertificateAuthenticationDefaults.RegionOwnerRole));

        // Making this the default scheme lets authorization use it without naming a scheme.
        return services.AddAuthentication(CertificateAuthenticationDefaults.AuthenticationScheme)
            .AddScheme<CertificateAuthenticationSchemeOptions, CertificateAuthenticationHandler>(CertificateAuthenticationDefaults.AuthenticationScheme, CertificateAuthenticationDefaults.DisplayName, configureOptions);
    }
}
