using System.Security.Cryptography;
using System.Text;

namespace SourceCode.JsServiceProvider.Host.Helpers;

internal static class Util
{
    /// <summary>
    /// The SHA-256 hash of a text as lowercase hex, safe to use as a file or folder name.
    /// </summary>
    public static string Hash(string value)
        => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
}
