using System.Net;
using System.Net.Sockets;

namespace SourceCode.SocketService
{
    internal static class IPAddressExtensions
    {
        /// <summary>
        /// Dual mode sockets cannot bind to ipv4 IPAddresses. We have to use ipv6 names to do that.
        /// </summary>
        public static IPAddress TryMapToIPv4(this IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
                return address;

            // Only IPv4-mapped IPv6 addresses are converted; other IPv6 addresses come back
            // unchanged.
            if (!address.IsIPv4MappedToIPv6)
                return address;

            try
            {
                return address.MapToIPv4();
            }
            catch (System.Exception)
            {
                // On failure the original address is returned.
                return address;
            }
        }
    }
}
