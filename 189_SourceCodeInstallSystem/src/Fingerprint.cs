using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.Install.System
{
    /// <summary>
    /// An identifier of this machine that stays the same between runs: a hash of its name and the physical
    /// addresses of its network adapters.
    /// </summary>
    public static class Fingerprint
    {
        public static string Get()
        {
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0)
                .OrderBy(a => a, StringComparer.Ordinal);
            var source = Environment.MachineName + "|" + string.Join("|", addresses);
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                return BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
            }
        }
    }
}
