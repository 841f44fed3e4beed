/*
 * Gathers static crypto helpers that share one set of factories and sizes fixed when the type
 * loads. The AES and HMAC-SHA512 factories pick their classes through a constant switch, and one
 * model instance of each sets the IV, key and MAC lengths. EncryptThenMac and DecryptThenMac
 * derive a MAC key and then an encryption key from a master key by HKDF, and both must take the
 * two keys in the same order. Byte arrays are compared by Xor, a loop with no early exit. The
 * password, SecureString and serialization helpers wrap temporary char arrays in BufferCleaner so
 * those arrays are zeroed after use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Security.Cryptography.Certificates;

namespace SourceCode.Security.Cryptography
{
	public static class CryptoFactory
	{
		private const int SALT_SIZE = 16;
		private const string _alphaLower = "abcdefghijklmnopqrstuvwxyz";
		private const string _alphaUpper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const string _numeric = "0123456789";
		public const string DefaultSymbols = "!?+-_#@^.*";

		public static X509Certificate2 CreateSelfSignedCertificate(string name, DateTime to, ushort keyBitLength, bool exportable)
		{
			// Valid-from is set 25 hours before now, so the certificate is already valid even
			// where a clock runs behind.
			var properties = new SelfSignedCertificateProperties(name, DateTime.UtcNow.AddHours(-25d), to, keyBitLength, exportable);

			using (var context = new CryptContext())
			{
				context.Open();
				return context.CreateSelfSignedCertificate(properties);
			}
		}

		public static bool Xor(this byte[] a, byte[] b)
		{
			return Xor(a, 0, a.Length, b, 0, b.Length);
		}

		// Compares in constant time for equal lengths
		[MethodImpl(MethodImplOptions.NoOptimization)]
		public static bool Xor(this byte[] a, int aStart, int aCount, byte[] b, int bStart, int bCount)
		{
			// With an empty b only an empty a matches; this also keeps the modulo below from
			// dividing by zero.
			if (bCount == 0) return aCount == 0;

			// Unequal lengths leave diff nonzero from the start, so the result is false whatever
			// the bytes, yet the loop still visits all of a.
			int diff = aCount ^ bCount;

			for (int i = 0; i < aCount; i++)
			{
				// The modulo binds before the addition, so b is read at bStart + (i % bCount) and
				// a shorter b wraps around; e.g. aCount 3 and bCount 2 read b at offsets 0, 1, 0.
				diff |= a[aStart + i] ^ b[bStart + i % bCount];
			}

			return diff == 0;
		}

		public static byte[] GetHMAC(this Func<byte[], HMAC> hmacFactory, byte[] key, byte[] clear)
		{
			using (var hmac = hmacFactory(key))
			{
				return hmac.ComputeHash(clear);
			}
		}

		public static byte[] GetHMAC(this Func<byte[], HMAC> hmacFactory, byte[] pmk, byte[] auth, byte[] clear)
		{
			// The first HMAC, keyed by pmk over auth, yields the key for the second HMAC over
			// clear.
			var authKey = GetHMAC(hmacFactory, pmk, auth);
			return GetHMAC(hmacFactory, authKey, clear);
		}

		public static int GetHashCodeFNV1a(this byte[] bytes)
		{
			// FNV-1a 32-bit offset basis and prime; the multiplication wraps modulo 2^32 under
			// default unchecked arithmetic.
			uint hash = 2166136261u;

			for (int i = 0; i < bytes.Length; i++)
			{
				hash = (hash ^ bytes[i]) * 16777619u;
			}

			// Extra shift-add and shift-xor rounds mix the bits further after the loop; the cast
			// to int can give a negative value.
			hash += hash << 13;
			hash ^= hash >> 7;
			hash += hash << 3;
			hash ^= hash >> 17;
			hash += hash << 5;

			return (int)hash;
		}

		public static char[] GeneratePasswordChars(int minLength, int maxLength, bool alphaLower, bool alphaUpper, bool numeric, params string[] domains)
		{
			string[] allDomains = null;
			int length;
			var selected = new List<string>();

			if (alphaLower) selected.Add(_alphaLower);
			if (alphaUpper) selected.Add(_alphaUpper);
			if (numeric) selected.Add(_numeric);

			if (domains != null)
			{
				// Null and empty strings are dropped, so they never count as a selected set.
				var extra = domains.Where(n => !string.IsNullOrEmpty(n));
				selected.AddRange(extra);
			}

			// When no set is selected the result is null, not an empty array.
			if (selected.Count == 0) return null;

			allDomains = selected.ToArray();
			length = _rng.Next(minLength, maxLength);

			return _rng.NextChar(length, allDomains);
		}

		public static SecureString GeneratePasswordSecure(int minLength, int maxLength, bool alphaLower, bool alphaUpper, bool numeric, params string[] domains)
		{
			// The generated chars are zeroed when the cleaner is disposed, after ToSecureString
			// has copied them.
			using (var cleaner = new BufferCleaner<char>(GeneratePasswordChars(minLength, maxLength, alphaLower, alphaUpper, numeric, domains)))
			{
				return ToSecureString(cleaner.Buffer);
			}
		}

		[Obsolete("Security: Deprecated. Use GeneratePasswordChars() instead", true)]
		public static string GeneratePassword(int minLength, int maxLength, bool alphaLower, bool alphaUpper, bool numeric, params string[] domains)
		{
			using (var cleaner = new BufferCleaner<char>(GeneratePasswordChars(minLength, maxLength, alphaLower, alphaUpper, numeric, domains)))
			{
				return new string(cleaner.Buffer);
			}
		}

		public static byte[] DeriveKey(byte[] ikm, byte[] context, byte[] salt)
		{
			// context is the HKDF info input, and the output length is the AES key size in bytes.
			using (var hkdf = new HKDF(_hmacFactory, ikm, salt, context))
			{
				return hkdf.GetBytes(_encKeyLength);
			}
		}

		public static SecureString ToSecureString(this char[] chars)
		{
			// Null or empty input gives null rather than an empty SecureString.
			if (chars == null || chars.Length == 0) return null;

			var secure = new SecureString();

			for (int i = 0; i < chars.Length; i++)
			{
				secure.AppendChar(chars[i]);
			}

			// Made read-only so later code cannot append to or change the secret.
			secure.MakeReadOnly();

			return secure;
		}

		public static SecureString ToSecureString(this string value)
		{
			SecureString secure;

			if (!string.IsNullOrEmpty(value))
			{
				using (var cleaner = new BufferCleaner<char>(value.ToCharArray()))
				{
					secure = ToSecureString(cleaner.Buffer);
				}
			}
			else
			{
				return null;
			}

			return secure;
		}

		// Output layout: IV | ciphertext | truncated MAC over IV and ciphertext
		public static byte[] EncryptThenMac(this byte[] masterKey, byte[] plaintext, byte[] salt = null)
		{
			byte[] encKey, macKey;

			// The MAC key is read first and the encryption key second; DecryptThenMac reads them
			// in the same order, so swapping either side breaks every existing ciphertext.
			using (var hkdf = new HKDF(_hmacFactory, masterKey, salt, null))
			{
				macKey = hkdf.GetBytes(_macKeyLength);
				encKey = hkdf.GetBytes(_encKeyLength);
			}

			using (var aes = _aesFactory())
			{
				aes.Key = encKey;
				// Reading IV before setting it returns one the provider generates for this
				// instance, and it is written in clear as the prefix.
				var iv = aes.IV;

				using (var output = new MemoryStream())
				{
					output.Write(iv, 0, iv.Length);

					using (var encryptor = aes.CreateEncryptor())
					using (var cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
					{
						cryptoStream.Write(plaintext, 0, plaintext.Length);
						// FlushFinalBlock writes the padded last block, so output holds the IV and
						// the full ciphertext before the MAC is taken.
						cryptoStream.FlushFinalBlock();

						using (var hmac = _hmacFactory())
						{
							hmac.Key = macKey;
							// GetBuffer returns the backing array, which can be longer than the
							// data, so Length limits the MAC input to the IV plus the ciphertext.
							var mac = hmac.ComputeHash(output.GetBuffer(), 0, (int)output.Length);
							// Only the first _macLength bytes of the hash are appended, e.g.
							// min(128, 512) / 8 = 16 bytes for a 512-bit hash.
							output.Write(mac, 0, _macLength);

							return output.ToArray();
						}
					}
				}
			}
		}

		public static byte[] DecryptThenMac(this byte[] masterKey, byte[] ciphertext, byte[] salt = null)
		{
			// What remains after the IV and the MAC is ciphertext; e.g. a 16-byte IV and a 16-byte
			// MAC leave 32 bytes of a 64-byte input. Any input no longer than IV plus MAC returns
			// an empty array.
			var cipherLength = ciphertext.Length - _minCipherLength;
			if (cipherLength <= 0) return new byte[0];

			var macOffset = _aesIVLength + cipherLength;
			byte[] macKey, encKey;

			using (var hkdf = new HKDF(_hmacFactory, masterKey, salt, null))
			{
				macKey = hkdf.GetBytes(_macKeyLength);
				encKey = hkdf.GetBytes(_encKeyLength);
			}

			using (var aes = _aesFactory())
			{
				aes.Key = encKey;

				using (var hmac = _hmacFactory())
				{
					hmac.Key = macKey;

					// The MAC over the IV and the ciphertext is checked before anything is
					// decrypted; on a mismatch an empty array is returned, as for a too-short
					// input.
					if (!Xor(hmac.ComputeHash(ciphertext, 0, macOffset), 0, _macLength, ciphertext, macOffset, _macLength))
						return new byte[0];

					var iv = new byte[_aesIVLength];
					Buffer.BlockCopy(ciphertext, 0, iv, 0, _aesIVLength);
					aes.IV = iv;

					using (var output = new MemoryStream())
					{
						using (var decryptor = aes.CreateDecryptor())
						using (var cryptoStream = new CryptoStream(output, decryptor, CryptoStreamMode.Write))
						{
							// Leaving the using disposes the CryptoStream, which writes the final
							// block and strips the padding; ToArray still works on the closed
							// MemoryStream.
							cryptoStream.Write(ciphertext, _aesIVLength, cipherLength);
						}

						return output.ToArray();
					}
				}
			}
		}

		[Obsolete("Security: Deprecated. Use DeserializeCharsFromRaw() instead", true)]
		public static string DeserializeFromRaw(this byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0) return null;

			using (var cleaner = new BufferCleaner<char>(DeserializeCharsFromRaw(bytes)))
			{
				return new string(cleaner.Buffer);
			}
		}

		public static char[] DeserializeCharsFromRaw(this byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0) return null;

			using (var stream = new MemoryStream(bytes))
			using (var reader = new SerializingBinaryReader(stream))
			{
				return reader.ReadBinaryChars();
			}
		}

		public static byte[] SerializeToRaw(this string str)
		{
			if (str == null) return null;

			using (var cleaner = new BufferCleaner<char>(str.ToCharArray()))
			{
				return SerializeToRaw(cleaner.Buffer);
			}
		}

		public static byte[] SerializeToRaw(this char[] chars)
		{
			if (chars == null) return null;

			using (var stream = new MemoryStream())
			using (var writer = new SerializingBinaryWriter(stream))
			{
				// The layout is a 7-bit encoded char count followed by two little-endian bytes per
				// char; e.g. "A" becomes 0x01, 0x41, 0x00.
				writer.WriteBinaryChars(chars);
				return stream.ToArray();
			}
		}

		public static readonly Func<HMAC> HMACSHA1 = () => new HMAC2(SHA1);
		public static readonly Func<byte[], HMAC> HMACSHA1K = key => new HMAC2(SHA1, key);

		public static readonly Func<HMAC> HMACSHA256 = () => new HMAC2(SHA256);
		public static readonly Func<byte[], HMAC> HMACSHA256K = key => new HMAC2(SHA256, key);

		public static readonly Func<HMAC> HMACSHA512 = () => new HMAC2(SHA512);
		public static readonly Func<byte[], HMAC> HMACSHA512K = key => new HMAC2(SHA512, key);

		private static readonly Func<HashAlgorithm> _managedSHA1 = () => new SHA1Managed();
		private static readonly Func<HashAlgorithm> _fipsSHA1 = () => new SHA1Cng();
		/// <summary>
		/// Constant switch: with _enforceFIPS true, the Cng classes are chosen.
		/// </summary>
		public static readonly Func<HashAlgorithm> SHA1 = _enforceFIPS ? _fipsSHA1 : _managedSHA1;

		private static readonly Func<HashAlgorithm> _managedSHA256 = () => new SHA256Managed();
		private static readonly Func<HashAlgorithm> _fipsSHA256 = () => new SHA256Cng();
		public static readonly Func<HashAlgorithm> SHA256 = _enforceFIPS ? _fipsSHA256 : _managedSHA256;

		private static readonly Func<HashAlgorithm> _managedSHA512 = () => new SHA512Managed();
		private static readonly Func<HashAlgorithm> _fipsSHA512 = () => new SHA512Cng();
		public static readonly Func<HashAlgorithm> SHA512 = _enforceFIPS ? _fipsSHA512 : _managedSHA512;

		private static readonly CryptoRandom _rng = new CryptoRandom();

		/// <summary>
		/// A constant, so every FIPS switch in this class reads it whatever its text order.
		/// </summary>
		private const bool _enforceFIPS = true;

		private static readonly Func<System.Security.Cryptography.Aes> _managedAes = () => new AesManaged();
		private static readonly Func<System.Security.Cryptography.Aes> _fipsAes = () => new AesCryptoServiceProvider();
		public static readonly Func<System.Security.Cryptography.Aes> Aes = _enforceFIPS ? _fipsAes : _managedAes;

		/// <summary>
		/// Static initializers run in text order, so Aes is already set here, and _modelAES is
		/// created once only to read its block and key sizes.
		/// </summary>
		private static readonly Func<System.Security.Cryptography.Aes> _aesFactory = Aes;
		private static readonly System.Security.Cryptography.Aes _modelAES = _aesFactory();
		private static readonly int _aesIVLength = _modelAES.BlockSize / 8;
		private static readonly int _encKeyLength = _modelAES.KeySize / 8;

		private static readonly Func<HMAC> _hmacFactory = HMACSHA512;
		private static readonly HMAC _modelHMAC = _hmacFactory();
		/// <summary>
		/// Truncated MAC length in bytes, at most 128 bits.
		/// </summary>
		private static readonly int _macLength = Math.Min(128, _modelHMAC.HashSize) / 8;
		/// <summary>
		/// MAC key length: the hash size minus the AES key size, but at least 256 bits; e.g. 512
		/// and 256 give 256 bits, which is 32 bytes.
		/// </summary>
		private static readonly int _macKeyLength = Math.Max(256, _modelHMAC.HashSize - _modelAES.KeySize) / 8;
		/// <summary>
		/// Shortest input DecryptThenMac treats as non-empty, less one byte: IV plus MAC, e.g. 16 +
		/// 16 = 32 bytes.
		/// </summary>
		private static readonly int _minCipherLength = _aesIVLength + _macLength;

		private sealed class SerializingBinaryReader : BinaryReader
		{
			public SerializingBinaryReader(Stream input) : base(input) { }

			public char[] ReadBinaryChars()
			{
				// Reads the count written by WriteBinaryChars, then two bytes per char, low byte
				// first.
				var length = Read7BitEncodedInt();
				var bytes = base.ReadBytes(length * 2);
				var chars = new char[length];

				for (var i = 0; i < length; i++)
				{
					chars[i] = (char)(bytes[i * 2] | bytes[i * 2 + 1] << 8);
				}

				return chars;
			}
		}

		private sealed class SerializingBinaryWriter : BinaryWriter
		{
			public SerializingBinaryWriter(Stream output) : base(output) { }

			public void WriteBinaryChars(char[] chars)
			{
				var length = chars.Length;
				Write7BitEncodedInt(length);

				var bytes = new byte[length * 2];

				for (var i = 0; i < length; i++)
				{
					var c = chars[i];
					bytes[i * 2] = (byte)c;
					bytes[i * 2 + 1] = (byte)(c >> 8);
				}

				base.Write(bytes);
			}
		}
	}
}
