using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using Prop = SourceCode.SmartObjects.Services.K2Management.Properties;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class Server
  {
    public string IPAddress { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Every address yields a Server. Private addresses get an external-lookup link in place of the
    /// bare address text.
    /// </summary>
    internal static IEnumerable<Server> GetEnumerable(string Host, IEnumerable<IPAddress> values)
    {
      foreach (var value in values.EmptyIfNull())
      {
        // IsPrivateIPv6 throws for non-V6 addresses, so the family check must come first.
        if ((value.AddressFamily == AddressFamily.InterNetwork && AddressIsOnLocalNetwork(value)) ||
          (value.AddressFamily == AddressFamily.InterNetworkV6 && IsPrivateIPv6(value))) // note that public IPv6 addresses don't have a link to an "External IP" website, since they generally don't require a firewall to expose.
        {
          yield return new Server() { Name = Host, IPAddress = GetExternalIPAddressLink(value, Host) };
        }
        else
        {
          yield return new Server() { Name = Host, IPAddress = value.ToString() };
        }
      }
    }

    internal static bool AddressIsOnLocalNetwork(IPAddress address)
    {
      // https://stackoverflow.com/a/27137929
      if (System.Net.IPAddress.IsLoopback(address))
        return true;
      byte[] addressBytes = address.GetAddressBytes();
      // Checks only the IPv4 private ranges and loopback. The result is meaningful only for
      // four-byte addresses.
      switch (addressBytes[0])
      {
        case 10:
          // 10.0.0.0/8
          return true;
            case 172:
          // 172.16.0.0/12
          return addressBytes[1] < 32 && addressBytes[1] >= 16;
            case 192:
          // 192.168.0.0/16
          return addressBytes[1] == 168;
            default:
          return false;
      }
    }

    /// <summary>
    /// Throws ArgumentException for any address that is not IPv6.
    /// </summary>
    public static bool IsPrivateIPv6(IPAddress address)
    {
      if (address.AddressFamily != AddressFamily.InterNetworkV6)
      {
        throw new ArgumentException("IP address is not V6", nameof(address));
      }

      string addressAsString = address.ToString();
      // This is the first group of the text form. For "::1" that is "1".
      string first4chars = addressAsString.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0];

      // Loopback Address
      if (addressAsString == "::1")
      {
        return true;
      }

      // Site Local - https://en.wikipedia.org/wiki/Private_network
      if (address.IsIPv6SiteLocal)
      {
        return true;
      }

      // Unique Local - https://en.wikipedia.org/wiki/Private_network
      // fd is a 2 character hex string, so no point in doing that conversion only to discard the information about whether any given bit 
      // is 1 or zero, and it's certainly faster to do string comparisons.
      // since IpV6 addresses always use 4 characters, "fdff" will always use those first 4 characters anyway...
      if (first4chars.Length >= 4 && first4chars.Substring(0, 2) == "fc")
      {
        return true;
      }

      // Unique Local - https://en.wikipedia.org/wiki/Private_network
      if (first4chars.Length >= 4 && first4chars.Substring(0, 2) == "fd")
      {
        return true;
      }

      // Link Local - https://en.wikipedia.org/wiki/Private_network
      if (first4chars == "fe80")
      {
        return true;
      }

      // This isn't actually part of the RFC, but trust me on this one. 
      // If you get an IPv6 address that starts with 100:, it sure as heck isn't a public address, and .net doesn't classify it properly either.
      // You won't even be able to ping it, so why include it?
      if (first4chars == "100")
      {
        return true;
      }

      // any other IPv6 address are considered global and public.
      return false;
    }

    static string GetExternalIPAddressLink(IPAddress address, string HostName)
    {
      // details on internal vs public IP addresses can be found here: https://en.wikipedia.org/wiki/Private_network
      return string.Format(Prop.Resources.ExternalIPLookupLink,
        address.ToString(),
        address.AddressFamily == AddressFamily.InterNetwork ? " (IPv4) " :
          address.AddressFamily == AddressFamily.InterNetworkV6 ? " (IPv6) " :
          "",
        "EXTERNAL_IP_LOOKUP_URL",
        HostName);
    }
  }
}
