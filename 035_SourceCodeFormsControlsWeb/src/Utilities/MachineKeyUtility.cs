/*
 * Encrypts and decrypts strings with ASP.NET MachineKey protection, optionally GZip-compressing
 * the bytes and URL-token encoding the result. Encrypt and Decrypt mirror each other, so a value
 * only comes back when decrypted with the same encoding, flags and purposes it was encrypted with.
 * Results can be kept in two static per-process caches, each behind its own lock; entries are only
 * added, never removed. A plain data holder for secondary authentication credentials sits
 * alongside.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Web.Security;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.Utilities
{
	/// <summary>
	/// Holds a username, password, provider name and free-form auth data, plus a flag asking for
	/// the credentials to be cached.
	/// </summary>
	public class SecondaryAuthenticationCredentials
	{
		public string Username { get; set; }

		public string Password { get; set; }

		public bool CacheCredentials { get; set; }

		//Any auxiliary data is needed to be passed along with the user credentials for auth purposes.
		//Choice is left to the custom 3rd party implementation to determine the data structure.
		public string AuthData { get; set; }
		public string ProviderName { get; set; }
	}

	internal sealed class MachineKeyUtility
	{

		// Dictionary based caches, guarded by locks
		private static Dictionary<string, string> _decryptedCache = new Dictionary<string, string>();
		private static object _decryptedSync = new object();
		private static Dictionary<string, string> _encryptedCache = new Dictionary<string, string>();
		private static object _encryptedSync = new object();

		static MachineKeyUtility()
		{
			DefaultEncoding = Encoding.UTF8;
		}

		public static Encoding DefaultEncoding { get; set; }

		/// <summary>
		/// Joins the encoding web name, both flags, each purpose with its length prefixed, and the
		/// value, separated by '|'. The prefix keeps purposes ["ab","c"] ("2:ab1:c") apart from
		/// ["a","bc"] ("1:a2:bc"). A null purposes array gives the same key as an empty one, and a
		/// null purpose counts as empty.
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

		/// <summary>
		/// Shorthand overloads use DefaultEncoding and URL-token decoding; this one also turns
		/// compression off.
		/// </summary>
		internal static string Decrypt(string value, bool useCache, params string[] purposes)
		{
			return Decrypt(value, DefaultEncoding, true, useCache, false, purposes);
		}
		internal static string Decrypt(string value, bool useCache, bool useCompression, params string[] purposes)
		{
			return Decrypt(value, DefaultEncoding, true, useCache, useCompression, purposes);
		}
		/// <summary>
		/// Steps run in reverse of Encrypt: decode the text, unprotect with the purposes,
		/// decompress, then read the text. The lookup and insert take the lock separately, so two
		/// callers missing at once both decrypt and write the same result. An exception from
		/// Unprotect leaves the cache untouched.
		/// </summary>
		internal static string Decrypt(string value, Encoding encoding, bool urlTokenDecode, bool useCache, bool useCompression, params string[] purposes)
		{
			string result = null;
			bool hit = false;
			string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenDecode, useCompression, purposes) : null;
			if (useCache)
			{
				// Look for the decrypted value in the cache
				lock (_decryptedSync)
					hit = _decryptedCache.TryGetValue(cacheKey, out result);
			}

			if (!hit)
			{
				// Decrypt the value
				byte[] raw = MachineKey.Unprotect(urlTokenDecode ? HttpServerUtility.UrlTokenDecode(value) : encoding.GetBytes(value), purposes);
				if (useCompression)
					raw = CompressionUtility.GZip(raw, CompressionMode.Decompress);
				result = encoding.GetString(raw);
				if (useCache)
				{
					// Add the decrypted value to the cache
					lock (_decryptedSync)
						_decryptedCache[cacheKey] = result;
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
		/// <summary>
		/// Steps run text to bytes, optional GZip, Protect with the purposes, then optional
		/// URL-token encoding; a cache hit returns the string stored for an earlier call with the
		/// same key.
		/// </summary>
		internal static string Encrypt(string value, Encoding encoding, bool urlTokenEncode, bool useCache, bool useCompression, params string[] purposes)
		{
			string result = null;
			bool hit = false;
			string cacheKey = useCache ? GetCacheKey(value, encoding, urlTokenEncode, useCompression, purposes) : null;
			if (useCache)
			{
				// Look for the encrypted value in the cache
				lock (_encryptedSync)
					hit = _encryptedCache.TryGetValue(cacheKey, out result);
			}

			if (!hit)
			{
				// Encrypt the value
				byte[] raw = encoding.GetBytes(value);
				if (useCompression)
					raw = CompressionUtility.GZip(raw, CompressionMode.Compress);
				byte[] encrypted = MachineKey.Protect(raw, purposes);
				result = urlTokenEncode ? HttpServerUtility.UrlTokenEncode(encrypted) : encoding.GetString(encrypted);
				if (useCache)
				{
					// Add the encrypted value to the cache
					lock (_encryptedSync)
						_encryptedCache[cacheKey] = result;
				}
			}

			return result;
		}
	}
}
