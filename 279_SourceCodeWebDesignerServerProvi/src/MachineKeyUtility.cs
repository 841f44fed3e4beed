using System.IO.Compression;
using System.Web;

namespace SourceCode.WebDesigner.ServerProvider
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using System.Security.Cryptography;
  using System.Text;
  using System.Web.Configuration;
  using System.Web.Security;

  /// <summary>
  /// Encrypts and decrypts strings using the machine key.
  /// </summary>
  internal sealed class MachineKeyUtility
  {
    #region Constants and Fields

    /// <summary>
    /// This is the purpose used to encrypt credentials used for method execution for SmartObjects.
    /// </summary>
    internal const string SMARTOBJECT_METHOD_AUTH_PURPOSE = "SMOMethodExecAuth";

    /// <summary>
    /// This is the purpose used to encrypt request cache info for SmartObjects.
    /// </summary>
    internal const string SMARTOBJECT_CACHE_REQUEST_PURPOSE = "SMOCacheRequestInfo";

    /// <summary>
    /// The machine key section.
    /// </summary>
    private static Type _machineKeySection;

    /// <summary>
    /// The machine key section encrypt or decrypt data.
    /// </summary>
    private static MethodInfo _machineKeySection_encryptOrDecryptData;

    /// <summary>
    /// The decrypted cache.
    /// </summary>
    private static Dictionary<string, string> _decryptedCache;

    /// <summary>
    /// The decrypted sync.
    /// </summary>
    private static object _decryptedSync;

    /// <summary>
    /// The encrypted cache.
    /// </summary>
    private static Dictionary<string, string> _encryptedCache;

    /// <summary>
    /// The encrypted sync.
    /// </summary>
    private static object _encryptedSync;

    static MachineKeyUtility()
    {
      // The method handle is looked up once per process, and Encrypt and Decrypt below go through
      // MachineKey.Protect and Unprotect instead.
      _machineKeySection = typeof(MachineKeySection);
      Type[] parameterTypes = new Type[5]
      {
        typeof(bool),
        typeof(byte[]),
        typeof(byte[]),
        typeof(int),
        typeof(int)
      };
      // GetMethod returns null when no static non-public method matches the five parameter types
      // exactly.
      _machineKeySection_encryptOrDecryptData = _machineKeySection.GetMethod("EncryptOrDecryptData", BindingFlags.Static | BindingFlags.NonPublic, null, parameterTypes, null);
      // The caches are static and unbounded, so every distinct value cached stays in memory for
      // the life of the app domain.
      _decryptedCache = new Dictionary<string, string>();
      _decryptedSync = new object();
      _encryptedCache = new Dictionary<string, string>();
      _encryptedSync = new object();
      // Encryption and decryption must use the same encoding, or the text will not round-trip.
      DefaultEncoding = Encoding.UTF8;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Default encoding to use before encryption and after decryption.
    /// </summary>
    public static Encoding DefaultEncoding { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Decrypts the encrypted string.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="useCache">
    /// True to enable caching, false to disable caching.
    /// </param>
    /// <param name="purposes">
    /// The purposes used when encrypting the data. Decrypting using the wrong purpose is not supported by the MachineKeySection.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    internal static string Decrypt(string value, bool useCache, params string[] purposes)
    {
      // These overloads always URL-token decode and never decompress.
      return MachineKeyUtility.Decrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, false, purposes);
    }

    /// <summary>
    /// Encrypts the specified string.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="useCache">
    /// True to enable caching, false to disable caching.
    /// </param>
    /// <param name="purposes">
    /// The purposes which will be used for encrypting the data.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    internal static string Encrypt(string value, bool useCache, params string[] purposes)
    {
      return MachineKeyUtility.Encrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, false, purposes);
    }

    /// <summary>
    /// Decrypts the encrypted string.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="useCache">
    /// True to use cache, false to force reload. This also stores the result in the cache, this can be useful if no caching took place when initially encrypted.
    /// </param>
    /// <param name="useCompression">
    /// True to use compression, false to disable.
    /// </param>
    /// <param name="purposes">
    /// The purposes used when encrypting the data. Decrypting using the wrong purpose is not supported by the MachineKeySection.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    internal static string Decrypt(string value, bool useCache, bool useCompression, params string[] purposes)
    {
      return MachineKeyUtility.Decrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, useCompression, purposes);
    }

    /// <summary>
    /// Decrypts the encrypted string.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="encoding">
    /// The encoding.
    /// </param>
    /// <param name="useCache">
    /// True to use cache, false to force reload. This also stores the result in the cache, this can be useful if no caching took place when initially encrypted.
    /// </param>
    /// <param name="useCompression">
    /// True to use compression, false to disable.
    /// </param>
    /// <param name="urlTokenDecode">
    /// True to use UrlTokenDecode to decode the value.
    /// </param>
    /// <param name="purposes">
    /// The purposes used when encrypting the data. Decrypting using the wrong purpose is not supported by the MachineKeySection.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    internal static string Decrypt(string value, Encoding encoding, bool urlTokenDecode, bool useCache, bool useCompression, params string[] purposes)
    {
      // The cache is keyed by the encrypted text together with the encoding, flags and purposes,
      // so a value cached under one purpose is not returned for any other purpose.
      string result = null;
      bool hasValue = false;
      string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenDecode, useCompression, purposes) : null;
      if (useCache)
      {
        // The dictionary is not thread-safe, so each read and write takes the lock. The lock is
        // not held while decrypting, so two threads may both decrypt the same value; the last
        // write wins with the same result.
        lock (_decryptedSync)
        {
          hasValue = _decryptedCache.TryGetValue(cacheKey, out result);
        }
      }

      if (!hasValue)
      {
        // The decode must mirror the encode, meaning a token string from UrlTokenEncode or raw
        // text from encoding.GetString.
        byte[] bytesToDecrypt = urlTokenDecode ? HttpServerUtility.UrlTokenDecode(value) : encoding.GetBytes(value);

        // Unprotect throws if the purposes differ from those used in Protect or the data was
        // tampered with, and nothing is cached in that case.
        var decryptedBytes = MachineKey.Unprotect(bytesToDecrypt, purposes);
        if (useCompression)
        {
          // Decompression comes after decryption because Encrypt compresses before protecting.
          decryptedBytes = CompressionUtility.GZip(decryptedBytes, CompressionMode.Decompress);
        }

        result = encoding.GetString(decryptedBytes);

        if (useCache)
        {
          lock (_decryptedSync)
          {
            _decryptedCache[cacheKey] = result;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encrypts the specified string.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="useCache">
    /// True to use cache, false to force reload.
    /// </param>
    /// <param name="useCompression">
    /// True to use compression, false to disable.
    /// </param>
    /// <param name="purposes">
    /// The purposes which will be used for encrypting the data.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    internal static string Encrypt(string value, bool useCache, bool useCompression, params string[] purposes)
    {
      return MachineKeyUtility.Encrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, useCompression, purposes);
    }

    /// <summary>
    /// Encrypts the specified string.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="encoding">
    /// The encoding.
    /// </param>
    /// <param name="useCache">
    /// True to use cache, false to force reload.
    /// </param>
    /// <param name="useCompression">
    /// True to use compression, false to disable.
    /// </param>
    /// <param name="urlTokenEncode">
    /// True to use UrlTokenEncode to encode the result.
    /// </param>
    /// <param name="purposes">
    /// The purposes which will be used for encrypting the data.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    internal static string Encrypt(string value, Encoding encoding, bool urlTokenEncode, bool useCache, bool useCompression, params string[] purposes)
    {
      // The encrypted cache maps plain text to cipher text, keyed by value together with the
      // encoding, flags and purposes, so a cached result matches the settings of the call.
      string result = null;
      bool hasValue = false;
      string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenEncode, useCompression, purposes) : null;
      if (useCache)
      {
        lock (_encryptedSync)
        {
          hasValue = _encryptedCache.TryGetValue(cacheKey, out result);
        }
      }

      if (!hasValue)
      {
        // A null value throws here or in TryGetValue above.
        var bytesToEncrypt = encoding.GetBytes(value);
        if (useCompression)
        {
          bytesToEncrypt = CompressionUtility.GZip(bytesToEncrypt, CompressionMode.Compress);
        }

        // MachineKey.Protect adds random data, so the same input encrypts to different output. The
        // cache makes repeated calls return one stable token.
        var encryptedBytes = MachineKey.Protect(bytesToEncrypt, purposes);

        result = urlTokenEncode ? HttpServerUtility.UrlTokenEncode(encryptedBytes) : encoding.GetString(encryptedBytes);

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

    private static string GetCacheKey(string value, Encoding encoding, bool urlToken, bool useCompression, string[] purposes)
    {
      var key = new StringBuilder();
      key.Append(encoding == null ? string.Empty : encoding.WebName).Append('|').Append(urlToken).Append('|').Append(useCompression).Append('|');
      foreach (string purpose in purposes ?? new string[0])
      {
        key.Append(purpose == null ? -1 : purpose.Length).Append(':').Append(purpose);
      }

      return key.Append('|').Append(value == null ? -1 : value.Length).Append(':').Append(value).ToString();
    }
    #endregion
  }
}
