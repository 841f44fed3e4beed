/*
 * Turns the connection's client certificate into a principal. A missing certificate gives no
 * result. When a root certificate is configured, the certificate must chain to it. The certificate
 * must then match an allowed entry by subject and, if one is given, by issuer. The match yields a
 * name claim plus the entry's roles.
 */
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace SourceCode.Extensions.Certificate.Authentication;

/// <summary>
/// Authenticates a request by the client certificate of its connection: the certificate must match the subject and
/// issuer of one of <see cref="CertificateAuthenticationSchemeOptions.CertificatesAndRoles"/>, whose roles it is given.
/// </summary>
public sealed class CertificateAuthenticationHandler : AuthenticationHandler<CertificateAuthenticationSchemeOptions>
{
    public CertificateAuthenticationHandler(IOptionsMonitor<CertificateAuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    { }

    /// <inheritdoc />
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var certificate = await Context.Connection.GetClientCertificateAsync(Context.RequestAborted).ConfigureAwait(false);
        if (certificate == null)
        {
            // NoResult leaves the request anonymous rather than failed, so only endpoints that
            // require authorization refuse it.
            return AuthenticateResult.NoResult();
        }

        // The chain check runs only when a root certificate is configured.
        if (Options.RootCertificate != null && !IsChainedToRoot(certificate))
        {
            return AuthenticateResult.Fail("The client certificate does not chain to the root certificate.");
        }

        // The first matching entry wins. An entry with no issuer matches any issuer, and a null
        // list fails every certificate.
        var match = Options.CertificatesAndRoles?.FirstOrDefault(c => NameMatches(certificate.SubjectName, c.Subject) && (string.IsNullOrWhiteSpace(c.Issuer) || NameMatches(certificate.IssuerName, c.Issuer)));
        if (match == null)
        {
            return AuthenticateResult.Fail("The client certificate is not allowed.");
        }

        // The name claim holds the certificate's simple name.
        var claims = new List<Claim> { new(ClaimTypes.Name, certificate.GetNameInfo(X509NameType.SimpleName, false)) };
        // An entry with null roles still authenticates, but with the name claim only.
        claims.AddRange((match.Roles ?? []).Select(role => new Claim(ClaimTypes.Role, role)));
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name));

        return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }

    /// <summary>
    /// A configured name matches the certificate's distinguished name or its common name.
    /// </summary>
    private static bool NameMatches(X500DistinguishedName name, string? configured)
        => !string.IsNullOrWhiteSpace(configured)
        && (string.Equals(name.Name, configured, StringComparison.OrdinalIgnoreCase)
            || name.EnumerateRelativeDistinguishedNames().Any(rdn => !rdn.HasMultipleElements && rdn.GetSingleElementType().Value == "2.5.4.3" && string.Equals(rdn.GetSingleElementValue(), configured, StringComparison.OrdinalIgnoreCase)));

    private bool IsChainedToRoot(X509Certificate2 certificate)
    {
        // The root is loaded through an ICertificateLoader from the request's services; without
        // one registered, root stays null and the check fails. The load is waited on
        // synchronously.
        var root = Context.RequestServices.GetService(typeof(Interfaces.ICertificateLoader)) is Interfaces.ICertificateLoader loader
            ? loader.LoadCertificateAsync(Options.RootCertificate!, Context.RequestAborted).GetAwaiter().GetResult()
            : null;
        if (root == null)
        {
            return false;
        }

        using var chain = new X509Chain();
        chain.ChainPolicy.RevocationMode = Options.RevocationMode;
        // Custom root trust makes the loaded root the only trust anchor, instead of the machine's
        // trusted roots.
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(root);
        // Build returns false on any chain problem, including revocation as checked under the
        // configured RevocationMode.
        return chain.Build(certificate);
    }
}
