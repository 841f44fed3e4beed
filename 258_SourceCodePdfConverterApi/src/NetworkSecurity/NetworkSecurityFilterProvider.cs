using Microsoft.Extensions.Configuration;
using SourceCode.NetworkSecurity;
using SourceCode.PdfConverter.Api.Converter;

namespace SourceCode.PdfConverter.Api.NetworkSecurity
{
    /// <summary>
    /// Lets the rendering browser fetch only what stays in the browser (about:, data: and blob: URLs) and http or https
    /// addresses on the public internet; the authorities listed under Configuration:NetworkSecurity:AllowedAuthorities,
    /// and the base URL given to HTML that has none, pass as well. Answers are kept per authority.
    /// </summary>
    public sealed class NetworkSecurityFilterProvider : INetworkSecurityFilterProvider
    {
        private static readonly string[] s_inBrowserSchemes = { "about", "data", "blob" };
        private readonly IRule<Uri> _rule;
        private readonly Dictionary<string, bool> _allowedAuthorities = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public NetworkSecurityFilterProvider(IConfiguration configuration)
        {
            var allowed = (configuration.GetSection("Configuration:NetworkSecurity:AllowedAuthorities").Get<string[]>() ?? Array.Empty<string>())
                .Append(CefPdfConverter.EMPTY_BASEURL)
                .Select(authority => new Uri(authority));
            _rule = new OutboundInternetRule(allowed.ToList());
        }

        public NetworkSecurityFilterResult IsRequestUrlAllowed(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return NetworkSecurityFilterResult.Failure("Url", url);
            }

            if (s_inBrowserSchemes.Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase))
            {
                return NetworkSecurityFilterResult.Success;
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return NetworkSecurityFilterResult.Failure("Scheme", uri.Scheme);
            }

            var authority = uri.GetLeftPart(UriPartial.Authority);
            bool allowed;
            lock (_allowedAuthorities)
            {
                if (!_allowedAuthorities.TryGetValue(authority, out allowed))
                {
                    allowed = _rule.ValidateAsync(uri).GetAwaiter().GetResult();
                    _allowedAuthorities[authority] = allowed;
                }
            }

            return allowed ? NetworkSecurityFilterResult.Success : NetworkSecurityFilterResult.Failure("Host", uri.Host);
        }

        public void Dispose()
        {
            lock (_allowedAuthorities)
            {
                _allowedAuthorities.Clear();
            }
        }
    }
}
