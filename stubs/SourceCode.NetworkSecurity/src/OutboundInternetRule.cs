// Stand-in for SourceCode.NetworkSecurity's outbound internet rule.
using System.Net;
using System.Net.Sockets;

namespace SourceCode.NetworkSecurity;

/// <summary>
/// Passes a URI whose host resolves only to public internet addresses, or whose scheme and authority are allowed by name;
/// loopback, private, link-local, shared and multicast addresses are refused.
/// </summary>
public sealed class OutboundInternetRule : IRule<Uri>
{
    private readonly IEnumerable<Uri> _allowedAuthorities;

    public OutboundInternetRule(IEnumerable<Uri>? allowedAuthorities = null)
    {
        _allowedAuthorities = allowedAuthorities ?? [];
    }

    public async Task<bool> ValidateAsync(Uri value, CancellationToken cancellationToken = default)
    {
        if (value is null || !value.IsAbsoluteUri || string.IsNullOrEmpty(value.Host))
        {
            return false;
        }

        if (_allowedAuthorities.Any(a => Uri.Compare(a, value, UriComponents.SchemeAndServer | UriComponents.Port, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0))
        {
            return true;
        }

        IPAddress[] addresses;
        try
        {
            addresses = IPAddress.TryParse(value.DnsSafeHost, out var address)
                ? [address]
                : await Dns.GetHostAddressesAsync(value.DnsSafeHost, cancellationToken).ConfigureAwait(false);
        }
        catch (SocketException)
        {
            return false;
        }

        return addresses.Length > 0 && addresses.All(IsPublic);
    }

    private static bool IsPublic(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
        {
            address = address.MapToIPv4();
        }

        if (IPAddress.IsLoopback(address) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any) || address.Equals(IPAddress.Broadcast))
        {
            return false;
        }

        if (address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            var first = address.GetAddressBytes()[0];
            return !(address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6Multicast || (first & 0xFE) == 0xFC);
        }

        var b = address.GetAddressBytes();
        return !(b[0] == 0 || b[0] == 10 || b[0] == 127 || b[0] >= 224
            || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
            || (b[0] == 192 && b[1] == 168)
            || (b[0] == 169 && b[1] == 254)
            || (b[0] == 100 && b[1] >= 64 && b[1] <= 127));
    }
}
