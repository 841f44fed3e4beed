/*
 * Encrypts and decrypts strings with ASP.NET MachineKey protection bound to purpose strings,
 * optionally URL-token encoding the protected bytes. Results can be memoized per input and
 * purposes in two static dictionaries, each guarded by its own lock. The short overloads use
 * DefaultEncoding, which is UTF-8 unless changed, and always use URL-token encoding, so text from
 * Encrypt(value, useCache, purposes) round-trips through Decrypt(value, useCache, purposes) when
 * given the same purposes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    internal class MachineKeyUtilCP
    {
        /// <summary>
        /// Purpose value callers can pass, so data protected with it only unprotects when the same
        /// purpose is given again.
        /// </summary>
        internal const string SMARTOBJECT_METHOD_AUTH_PURPOSE = "SMOMethodExecAuth";

        private static Type _machineKeySection;
        private static MethodInfo _machineKeySection_encryptOrDecryptData;

        /// <summary>
        /// The caches are unbounded and never cleared, and they are keyed by input text and
        /// purposes, not by encoding.
        /// </summary>
        private static Dictionary<string, string> _decryptedCache = new Dictionary<string, string>();
        private static object _decryptedSync = new object();

        private static Dictionary<string, string> _encryptedCache = new Dictionary<string, string>();
        private static object _encryptedSync = new object();

        static MachineKeyUtilCP()
        {
            _machineKeySection = typeof(MachineKeySection);

            Type[] paramTypes = new Type[]{
                typeof(bool),typeof(byte[]),typeof(byte[]),typeof(int),typeof(int)};
            _machineKeySection_encryptOrDecryptData = _machineKeySection.GetMethod("EncryptOrDecryptData",
                BindingFlags.NonPublic | BindingFlags.Static, null, paramTypes, null);

            DefaultEncoding = System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// Public and settable, so a change affects every later call to the short overloads across
        /// the process.
        /// </summary>
        public static System.Text.Encoding DefaultEncoding { get; set; }

        internal static string Decrypt(string value, bool useCache, params string[] purposes)
        {
            return Decrypt(value, DefaultEncoding, true, useCache, purposes);
        }

        internal static string Decrypt(string value, System.Text.Encoding encoding, bool urlTokenDecode, bool useCache, params string[] purposes)
        {
            string result = null;
            // The key is built once and reused for both the lookup and the store below.
            string cacheKey = useCache ? GetCacheKey(value, purposes) : null;
            if (useCache)
            {
                lock (_decryptedSync)
                {
                    // Cached entries are found by value and purposes, so a hit only returns a
                    // result produced under the same purposes.
                    _decryptedCache.TryGetValue(cacheKey, out result);
                }
            }

            // Work happens outside the lock, so two threads that miss on the same key may both
            // decrypt, and the later write wins.
            if (!useCache || result == null)
            {
                byte[] toDecrypt = urlTokenDecode ?
                    HttpServerUtility.UrlTokenDecode(value) :
                    encoding.GetBytes(value);

                // MachineKey.Unprotect throws when the data was altered or was protected under
                // different purposes.
                byte[] decryptValue = MachineKey.Unprotect(toDecrypt, purposes);
                result = encoding.GetString(decryptValue);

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

        internal static string Encrypt(string value, bool useCache, params string[] purposes)
        {
            return Encrypt(value, DefaultEncoding, true, useCache, purposes);
        }

        internal static string Encrypt(string value, System.Text.Encoding encoding, bool urlTokenEncode, bool useCache, params string[] purposes)
        {
            string result = null;
            string cacheKey = useCache ? GetCacheKey(value, purposes) : null;
            if (useCache)
            {
                lock (_encryptedSync)
                {
                    _encryptedCache.TryGetValue(cacheKey, out result);
                }
            }

            // With caching on, the first ciphertext produced for a value and its purposes is
            // returned for every later request, so repeated calls give identical text.
            if (!useCache || result == null)
            {
                byte[] toEncrypt = encoding.GetBytes(value);
                byte[] encryptedValue = MachineKey.Protect(toEncrypt, purposes);
                result = urlTokenEncode ?
                    HttpServerUtility.UrlTokenEncode(encryptedValue) :
                    encoding.GetString(encryptedValue);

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

        private static string GetCacheKey(string value, string[] purposes)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (purposes != null)
            {
                foreach (string purpose in purposes)
                {
                    // Each purpose is length-prefixed so lists stay distinct: ["ab"] with value
                    // "x" gives "2:ab|x", while ["a","b"] gives "1:a1:b|x"; a null purpose writes
                    // "-1:", unlike an empty one's "0:".
                    sb.Append(purpose == null ? -1 : purpose.Length).Append(':').Append(purpose);
                }
            }
            // The bar separates the purposes from the value; with no purposes, value "x" gives
            // "|x".
            sb.Append('|').Append(value);
            return sb.ToString();
        }
    }
}
