/*
 * Wraps MachineKey.Protect and Unprotect to work on strings. Encrypt turns the text into bytes,
 * can gzip them, protects them and can URL-token encode the result; Decrypt undoes those steps in
 * reverse order. Each direction can keep its results in its own static dictionary, guarded by its
 * own lock. Both directions use DefaultEncoding unless an encoding is passed in.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Web.Security;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
  internal sealed class MachineKeyUtility
  {
    /// <summary>
    /// Keyed by the input string together with the purposes, encoding, token and compression flags,
    /// and entries are never removed.
    /// </summary>
    private static Dictionary<string, string> _decryptedCache = new Dictionary<string, string>();
    private static object _decryptedSync = new object();

    /// <summary>
    /// Same kind of key as the decryption cache. Because results are reused, repeated Encrypt calls
    /// with caching on return the same token for the same input.
    /// </summary>
    private static Dictionary<string, string> _encryptedCache = new Dictionary<string, string>();
    private static object _encryptedSync = new object();


    static MachineKeyUtility()
    {
      // UTF-8 unless a caller changes it. The cache key includes the encoding name, so results
      // made under different encodings never mix.
      DefaultEncoding = Encoding.UTF8;
    }

    public static Encoding DefaultEncoding
    {
      get;
      set;
    }

    private static string GetCacheKey(string value, Encoding encoding, bool urlToken, bool useCompression, string[] purposes)
    {
      StringBuilder sb = new StringBuilder();
      // Example: UTF-8, URL-token on, no compression, purposes ["ab","c"] and value "v" give
      // "utf-8|True|False|2:ab1:c|v". The length prefixes keep ["a","bc"] distinct, but null and
      // empty purpose lists share a key.
      sb.Append(encoding.WebName).Append('|').Append(urlToken).Append('|').Append(useCompression).Append('|');
      if (purposes != null)
      {
        foreach (string p in purposes)
        {
          string s = p ?? string.Empty;
          sb.Append(s.Length).Append(':').Append(s);
        }
      }
      sb.Append('|').Append(value);
      return sb.ToString();
    }

    internal static string Decrypt(string value, bool useCache, params string[] purposes)
    {
      return Decrypt(value, DefaultEncoding, true, useCache, false, purposes);
    }

    internal static string Decrypt(string value, bool useCache, bool useCompression, params string[] purposes)
    {
      return Decrypt(value, DefaultEncoding, true, useCache, useCompression, purposes);
    }

    internal static string Decrypt(string value, Encoding encoding, bool urlTokenDecode, bool useCache, bool useCompression, params string[] purposes)
    {
      string result = null;
      bool found = false;
      // The key is built only when caching is requested, so an uncached call pays nothing for it.
      string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenDecode, useCompression, purposes) : null;
      if (useCache)
      {
        lock (_decryptedSync)
        {
          found = _decryptedCache.TryGetValue(cacheKey, out result);
        }
      }

      if (!found)
      {
        // The order is URL-token decode (or raw encoding bytes), then Unprotect, then optional
        // gunzip, then text decode. A failed Unprotect throws before anything is cached.
        byte[] temp = MachineKey.Unprotect(urlTokenDecode ? HttpServerUtility.UrlTokenDecode(value) : encoding.GetBytes(value), purposes);
        if (useCompression)
        {
          temp = CompressionUtility.GZip(temp, CompressionMode.Decompress);
        }

        result = encoding.GetString(temp);
        if (useCache)
        {
          // The lock covers only the lookup and the store, not the crypto work, so concurrent
          // misses on one key may both compute, and the later store replaces the earlier one.
          lock (_decryptedSync)
          {
            _decryptedCache[cacheKey] = result;
          }
        }
      }
      return result;
    }

    internal static string Encrypt(string value, bool useCache, params string[] purposes)
    {
      return Encrypt(value, DefaultEncoding, true, useCache, false, purposes);
    }

    internal static string Encrypt(string value, bool useCache, bool useCompression, params string[] purposes)
    {
      return Encrypt(value, DefaultEncoding, true, useCache, useCompression, purposes);
    }

    internal static string Encrypt(string value, Encoding encoding, bool urlTokenEncode, bool useCache, bool useCompression, params string[] purposes)
    {
      string result = null;
      bool found = false;
      string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenEncode, useCompression, purposes) : null;
      if (useCache)
      {
        lock (_encryptedSync)
        {
          found = _encryptedCache.TryGetValue(cacheKey, out result);
        }
      }

      if (!found)
      {
        byte[] temp = encoding.GetBytes(value);
        if (useCompression)
        {
          // Compression happens before protection, because ciphertext does not compress.
          temp = CompressionUtility.GZip(temp, CompressionMode.Compress);
        }

        temp = MachineKey.Protect(temp, purposes);
        // With URL-token encoding on, the shorthand overloads produce URL-safe Base64 text.
        result = (urlTokenEncode ? HttpServerUtility.UrlTokenEncode(temp) : encoding.GetString(temp));
        if (useCache)
        {
          lock (_encryptedSync)
          {
            _encryptedCache[cacheKey] = result;
          }
        }
      }

      return result;
    }
  }
}
