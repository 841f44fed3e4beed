/*
 * Wraps ASP.NET MachineKey protection so a string can be turned into a protected token and back.
 * Encrypt converts text to bytes with the chosen encoding, protects them and, by default,
 * URL-token encodes the result. Decrypt undoes those steps in reverse order. Both keep a
 * process-wide dictionary, each with its own lock, that is read and filled only while UseCache is
 * true. The static constructor sets the caches and defaults (UTF-8, caching on) before any member
 * runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using SourceCode.Security.Claims.Web.Properties;

#endregion

namespace SourceCode.Security.Claims.Web.Shared
{
    /// 
    /// MachineKeyUtility helper
    /// 
    internal sealed class MachineKeyUtility
    {
        #region Private Members

        /// <summary>
        /// Set once by the static constructor; together with the next field it holds the reflection
        /// lookup of a non-public static overload taking (bool, byte[], byte[], int, int), and
        /// GetMethod yields null if no overload has exactly that signature.
        /// </summary>
        private static Type _machineKeySection;
        private static MethodInfo _machineKeySection_encryptOrDecryptData;

        /// <summary>
        /// Maps each token passed to Decrypt to its plaintext; nothing shown ever removes entries,
        /// so it grows by one per distinct token decrypted while caching is on.
        /// </summary>
        private static Dictionary<string, string> _decryptedCache;
        private static readonly object _decryptedSync;
        /// <summary>
        /// Maps each plaintext passed to Encrypt to the token first produced for it; like the
        /// decrypted cache, it only grows.
        /// </summary>
        private static Dictionary<string, string> _encryptedCache;
        private static readonly object _encryptedSync;

        #endregion

        /// 
        /// Static Constructor
        /// 
        static MachineKeyUtility()
        {
            _machineKeySection = typeof (MachineKeySection);
            // GetMethod matches these types in order and exactly, so the lookup depends on this
            // precise parameter list.
            Type[] paramTypes = {
                typeof (bool),
                typeof (byte[]),
                typeof (byte[]),
                typeof (int),
                typeof (int)
            };

            // Gets the .NET Framework's internal MachineKeySection encrypt/decrypt method
            _machineKeySection_encryptOrDecryptData = _machineKeySection.GetMethod(
                "EncryptOrDecryptData", BindingFlags.NonPublic | BindingFlags.Static, null, paramTypes, null);

            _decryptedCache = new Dictionary<string, string>();
            _decryptedSync = new object();
            _encryptedCache = new Dictionary<string, string>();
            _encryptedSync = new object();

            // Defaults used by the one-argument overloads; changing DefaultEncoding affects every
            // later call, cached or not.
            DefaultEncoding = Encoding.UTF8;
            UseCache = true;
        }

        #region Public Properties

        /// 
        /// Gets or Sets the default Encoding
        /// 
        public static Encoding DefaultEncoding { get; set; }

        /// 
        /// Gets or Sets whether to use the cache or not
        /// 
        public static bool UseCache { get; set; }

        #endregion

        #region Internal Methods

        /// 
        /// Decrypts the given value
        /// 
        /// The value to be decrypted
        ///  The decrypted value
        internal static string Decrypt(string value)
        {
            // The short overload always assumes URL-token input, matching what the short Encrypt
            // overload produces.
            return Decrypt(value, DefaultEncoding, true);
        }

        /// 
        /// Decrypts the given value
        /// 
        /// The value to be decrypted
        /// The Encoding to use
        /// The decrypted value
        internal static string Decrypt(string value, Encoding encoding, bool urlTokenDecode)
        {
            string result = null;
            bool gotResult = false;

            if (UseCache)
            {
                lock (_decryptedSync) // sync
                {
                    // Dictionary.TryGetValue throws ArgumentNullException for a null key, so a
                    // null value fails here whenever caching is on.
                    gotResult = _decryptedCache.TryGetValue(value, out result);
                }
            }

            // On a miss the bytes come from UrlTokenDecode or a plain encoding; a null result from
            // decoding is reported with the same error as a failed decryption.
            if (!gotResult)
            {
                // Decode the raw value
                byte[] bytes = urlTokenDecode ? HttpServerUtility.UrlTokenDecode(value) : encoding.GetBytes(value);

                byte[] decoded;
                if (bytes != null)
                {
                    // Unprotect is called with no purpose strings, just like Protect in Encrypt,
                    // so tokens from Encrypt under the same machine key round-trip.
                    decoded = MachineKey.Unprotect(bytes);
                }
                else
                {
                    throw new NullReferenceException(string.Format(Resources.ErrorFailedToDecryptToken));
                }

                // The decoded bytes are then read with the same encoding passed in; using a
                // different encoding than Encrypt used yields different text.
                if (decoded == null)
                {
                    // We couldn't decrypt the token
                    throw new NullReferenceException(string.Format(Resources.ErrorFailedToDecryptToken));
                }

                // The end result
                result = encoding.GetString(decoded);

                // Only successful decryptions reach this point, because failures throw first, so
                // errors are never cached.
                if (UseCache)
                {
                    lock (_decryptedSync) // sync
                    {
                        // The indexer overwrites instead of throwing if another thread stored the
                        // same key after the lookup above.
                        _decryptedCache[value] = result;
                    }
                }
            }

            return result;
        }

        /// 
        /// Encrypts the given value
        /// 
        /// The value to be encrypted
        /// The encrypted value
        internal static string Encrypt(string value)
        {
            return Encrypt(value, DefaultEncoding, true);
        }

        /// 
        /// Encrypts the given value using the given key
        /// 
        /// The value to be encrypted
        /// The Encoding to use
        /// The encrypted value
        internal static string Encrypt(string value, Encoding encoding, bool urlTokenEncode)
        {
            string result = null;
            bool gotResult = false;

            if (UseCache)
            {
                lock (_encryptedSync) // sync
                {
                    gotResult = _encryptedCache.TryGetValue(value, out result);
                }
            }

            if (!gotResult)
            {
                // When caching is on, later calls for the same plaintext return this first token
                // instead of protecting again.
                byte[] bytes = MachineKey.Protect(encoding.GetBytes(value));

                // The end result
                result = urlTokenEncode ? HttpServerUtility.UrlTokenEncode(bytes) : encoding.GetString(bytes);

                // The token is stored either URL-token encoded or passed through
                // encoding.GetString, per the flag, and that exact string is what gets cached.
                if (UseCache)
                {
                    lock (_encryptedSync) // sync
                    {
                        _encryptedCache[value] = result;
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
