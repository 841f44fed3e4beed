/*
 * Wraps MachineKey.Protect and Unprotect for strings. Encrypt encodes the text, optionally GZips
 * it, protects it and URL-token encodes the result, and Decrypt reverses those steps in the
 * opposite order. Either call can store its result in a process-wide static dictionary, one per
 * direction, each behind its own lock object and keyed by GetCacheKey. The short overloads always
 * use DefaultEncoding with URL-token coding on; only the full overloads can change these.
 */
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
    /// <summary>
    /// Protects and unprotects text with the server's machine key and the given purposes. Optional
    /// GZip and per-process result caches keyed by the input string, purposes, encoding and flags.
    /// </summary>
    internal sealed class MachineKeyUtility
    {
        /// <summary>
        /// Maps cache keys to plaintext. Nothing in this class removes entries, so each distinct
        /// input stays for the life of the process.
        /// </summary>
        private static Dictionary<string, string> _decryptedCache;
        private static object _decryptedSync;
        /// <summary>
        /// Maps cache keys to protected strings. It is kept apart from the decrypt cache because
        /// the keys are built the same way for both directions.
        /// </summary>
        private static Dictionary<string, string> _encryptedCache;
        private static object _encryptedSync;

        static MachineKeyUtility()
        {
            MachineKeyUtility._decryptedCache = new Dictionary<string, string>();
            MachineKeyUtility._decryptedSync = new object();
            MachineKeyUtility._encryptedCache = new Dictionary<string, string>();
            MachineKeyUtility._encryptedSync = new object();
            MachineKeyUtility.DefaultEncoding = Encoding.UTF8;
        }
        /// <summary>
        /// UTF-8 unless reassigned. The short overloads read it on every call, so a change affects
        /// later results and their cache keys.
        /// </summary>
        public static Encoding DefaultEncoding
        {
            get;
            set;
        }
        /// <summary>
        /// Builds a key such as "utf-8|True|False|3:abc|value". Each purpose is prefixed with its
        /// length, so {"ab","c"} and {"a","bc"} give 2:ab1:c and 1:a2:bc instead of colliding. A
        /// null purpose counts as empty, and a null array adds nothing.
        /// </summary>
        private static string GetCacheKey(string value, Encoding encoding, bool urlToken, bool useCompression, string[] purposes)
        {
            StringBuilder sb = new StringBuilder();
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
            return Decrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, false, purposes);
        }
        internal static string Decrypt(string value, bool useCache, bool useCompression, params string[] purposes)
        {
            return Decrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, useCompression, purposes);
        }
        internal static string Decrypt(string value, Encoding encoding, bool urlTokenDecode, bool useCache, bool useCompression, params string[] purposes)
        {
            string result = null;
            bool found = false;
            string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenDecode, useCompression, purposes) : null;
            if (useCache)
            {
                // Only the lookup is locked; unprotecting runs outside the lock. Two threads
                // missing on the same key may therefore both compute, and the later write wins.
                lock (MachineKeyUtility._decryptedSync)
                {
                    found = MachineKeyUtility._decryptedCache.TryGetValue(cacheKey, out result);
                }
            }
            if (!found)
            {
                // MachineKey.Unprotect throws if the data or purposes don't match, and in that
                // case nothing is cached.
                byte[] array = MachineKey.Unprotect(urlTokenDecode ? HttpServerUtility.UrlTokenDecode(value) : encoding.GetBytes(value), purposes);
                if (useCompression)
                {
                    array = CompressionUtility.GZip(array, CompressionMode.Decompress);
                }
                result = encoding.GetString(array);
                if (useCache)
                {
                    lock (MachineKeyUtility._decryptedSync)
                    {
                        MachineKeyUtility._decryptedCache[cacheKey] = result;
                    }
                }
            }
            return result;
        }
        internal static string Encrypt(string value, bool useCache, params string[] purposes)
        {
            return Encrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, false, purposes);
        }
        internal static string Encrypt(string value, bool useCache, bool useCompression, params string[] purposes)
        {
            return Encrypt(value, MachineKeyUtility.DefaultEncoding, true, useCache, useCompression, purposes);
        }
        internal static string Encrypt(string value, Encoding encoding, bool urlTokenEncode, bool useCache, bool useCompression, params string[] purposes)
        {
            string result = null;
            bool found = false;
            string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenEncode, useCompression, purposes) : null;
            if (useCache)
            {
                lock (MachineKeyUtility._encryptedSync)
                {
                    found = MachineKeyUtility._encryptedCache.TryGetValue(cacheKey, out result);
                }
            }
            if (!found)
            {
                // The order is encode, compress, protect, token-encode, and Decrypt must undo it
                // with the same flags and purposes.
                byte[] array = encoding.GetBytes(value);
                if (useCompression)
                {
                    array = CompressionUtility.GZip(array, CompressionMode.Compress);
                }
                byte[] protectedData = MachineKey.Protect(array, purposes);
                result = (urlTokenEncode ? HttpServerUtility.UrlTokenEncode(protectedData) : encoding.GetString(protectedData));
                if (useCache)
                {
                    lock (MachineKeyUtility._encryptedSync)
                    {
                        // Once cached, repeat calls with the same key return this same protected
                        // string instead of producing a new one.
                        MachineKeyUtility._encryptedCache[cacheKey] = result;
                    }
                }
            }
            return result;
        }
    }
}
