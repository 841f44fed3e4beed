/*
 * Provides two separate text-protection schemes. An instance holds a lock key plus a paired
 * encrypted and decrypted string. Assigning either text property at once runs the matching
 * substitution routine, which builds one shifted character map per lock-key character and cycles
 * through those maps by text position. The static members instead derive an AES (Rijndael, CBC)
 * key from a passphrase, salt and hash name with PasswordDeriveBytes and exchange Base64 text. The
 * short overloads fix every parameter except the text (and, for the salted pair, the salt), so
 * values round-trip only through matching overloads and salts. Static decryption failures are
 * logged and returned as an empty string, which DecryptAndDecode and IsEncrypted depend on.
 */
using Newtonsoft.Json;
using SourceCode.Install.Logging;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.Install.VariableStore
{
	/// <summary>
	/// Simple class that allows for basic data encryption/decryption.
	/// </summary>
	public class Encryption
	{
		#region Fields

		/// <summary>
		/// Lock key
		/// </summary>
		[Category("Encryption Class"), Description("Encrypted text")]
		private string _lockKey = "LOCK_KEY_PLACEHOLDER";

		/// <summary>
		/// Encrypted text
		/// </summary>
		[Category("Encryption Class"), Description("Encrypted text")]
		private string _encryptedText;

		/// <summary>
		/// Decrypted text
		/// </summary>
		[Category("Encryption Class"), Description("Decrypted text")]
		private string _decryptedText;
		#endregion Fields

		/// <summary>
		/// Set provider lock key
		/// </summary>
		public string LockKey
		{
			// Write-only; the key chooses the character maps for the next substitution, so set it
			// before assigning EncryptedText, since assigning DecryptedText replaces it.
			set
			{
				_lockKey = value;
			}
		}

		/// <summary>
		/// Encrypted text
		/// </summary>
		public string EncryptedText
		{
			get
			{
				return _encryptedText;
			}
			set
			{
				_encryptedText = value;
				// Decryption runs immediately with whatever lock key is current, so DecryptedText
				// reflects this value as soon as the setter returns.
				Decrypt();
			}
		}

		/// <summary>
		/// Decrypted text
		/// </summary>
		public string DecryptedText
		{
			get
			{
				return _decryptedText;
			}
			set
			{
				_decryptedText = value;
				// The key is reset to the fixed default before encrypting, so a key given through
				// LockKey affects only decryption.
				_lockKey = "LOCK_KEY_PLACEHOLDER";
				Encrypt();
			}

		}

		/// <summary>
		/// Generates random lock key
		/// </summary>
		/// <returns>Lock key</returns>
		private string GenerateRandomLockKey()
		{
			// Stores the new eight-letter key in _lockKey as well as returning it, so later
			// substitutions use it.
			_lockKey = GenerateRandomLockKey(8);
			return _lockKey;
		}

		/// <summary>
		/// Generates a random string with the given length
		/// </summary>
		/// <param name="intLengthOfString">String length</param>
		/// <returns>Random string</returns>
		private string GenerateRandomLockKey(int intLengthOfString)
		{
			StringBuilder stringBuilder = new();
			for (int i = 0; i < intLengthOfString; i++)
			{
				// Each random byte is reduced modulo 26 and offset by 65, giving an uppercase
				// letter; e.g. byte 200 gives 200 % 26 = 18, then 83, which is 'S'.
				char ch = Convert.ToChar(GetRandom(1)[0] % 26 + 65);
				stringBuilder.Append(ch);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Gets encrypted text
		/// </summary>
		/// <returns>Encrypted text</returns>
		public string GetEncryptText()
		{
			return _encryptedText;
		}

		/// <summary>
		/// Gets encrypted text for text
		/// </summary>
		/// <param name="sText">Text</param>
		/// <returns>Encrypted text</returns>
		public string GetEncryptText(string sText)
		{
			// Goes through the DecryptedText setter so the key reset and encryption finish before
			// the result is read.
			DecryptedText = sText;
			return _encryptedText;
		}


		/// <summary>
		/// Decrypts text
		/// </summary>
		/// <returns>Decrypted text</returns>
		public string GetDecryptText()
		{
			return _decryptedText;
		}

		/// <summary>
		/// Decrypts text
		/// </summary>
		/// <param name="sText">Text</param>
		/// <returns>Decrypted text</returns>
		public string GetDecryptText(string sText)
		{
			// Goes through the EncryptedText setter, decrypting with the current lock key.
			EncryptedText = sText;
			return _decryptedText;
		}

		/// <summary>
		/// Alters the ASCII map
		/// </summary>
		/// <param name="c">Character</param>
		/// <returns>Character array</returns>
		private char[] ModCharMap(char c)
		{
			const char maxAsciiChar = '\u007F';

			// The table has 127 entries (codes 0 to 126), so callers must check a character code
			// is below its length before indexing.
			char[] chArray = new char[(int)maxAsciiChar];
			// Control characters 0 to 31 map to themselves.
			for (int i = 0; i < 32; i++)
			{
				chArray[i] = (char)i;
			}

			for (int i = 32; i < maxAsciiChar; i++)
			{
				// Shift by the key character while the result stays below 127, otherwise fold down
				// from the top; e.g. with key 'A' (65), ' ' (32) becomes 97 and 'A' (65) becomes
				// (127 − 65) + 31 = 93.
				if (i + c < maxAsciiChar)
				{
					chArray[i] = (char)(i + c);
				}
				else
				{
					chArray[i] = (char)((maxAsciiChar - i) + 31);
				}
			}
			return chArray;
		}

		/// <summary>
		/// Encrypts text
		/// </summary>
		private void Encrypt()
		{
			string sLockWord = _lockKey;

			// One map per key character; an empty key leaves no map, so indexing chArray[0] for
			// non-empty text would throw.
			char[][] chArray = new char[sLockWord.Length][];

			for (int i = 0; i < sLockWord.Length; i++)
			{
				chArray[i] = ModCharMap(sLockWord[i]);
			}
			int num = 0;
			StringBuilder stringBuilder = new();

			string decryptedText = _decryptedText;
			for (int j = 0; j < decryptedText.Length; j++)
			{
				char ch2 = decryptedText[j];
				// Characters at code 127 or above, such as non-ASCII letters, are copied
				// unchanged; all others go through the map of the current key position.
				stringBuilder.Append(ch2 < chArray[num].Length ? chArray[num][ch2] : ch2);
				num++;
				// The key position cycles, so with a three-character key, text positions 0, 1, 2,
				// 3 use maps 0, 1, 2, 0.
				if (num == sLockWord.Length)
				{
					num = 0;
				}
			}

			_encryptedText = stringBuilder.ToString();
		}


		/// <summary>
		/// Decrypts text
		/// </summary>
		private void Decrypt()
		{
			string sLockWord = _lockKey;

			char[][] chArray = new char[sLockWord.Length][];

			for (int i = 0; i < sLockWord.Length; i++)
			{
				chArray[i] = ModCharMap(sLockWord[i]);
			}

			int num = 0;
			StringBuilder stringBuilder = new();

			string encryptedText = _encryptedText;
			const char maxAsciiChar = '\u007F';
			for (int j = 0; j < encryptedText.Length; j++)
			{
				char ch2 = encryptedText[j];
				// No map entry is 127 or higher, so such characters are appended as they are and
				// the scan below finds no match for them.
				if (ch2 >= maxAsciiChar) stringBuilder.Append(ch2);
				// Reverses the substitution by scanning the current map for the first index whose
				// entry equals the encrypted character and appending that index.
				for (int k = 0; k < maxAsciiChar; k++)
				{
					if (chArray[num][k] == ch2)
					{
						stringBuilder.Append((char)k);
						break;
					}
				}
				// The key position advances for every input character, matched or not, staying
				// aligned with Encrypt.
				num++;
				if (num == sLockWord.Length)
				{
					num = 0;
				}
			}
			_decryptedText = stringBuilder.ToString();
		}


		// The hash function to use e.g. SHA1 or MD5
		// Changing the SourceCode passphrase here will cause all existing installation information to be lost.

		static RNGCryptoServiceProvider srng = new();
		/// <summary>
		/// Uses the same fixed passphrase, hash, iteration count, IV and 256-bit key size as
		/// Encrypt(string); only the salt can vary, and SaltedDecrypt must be given the same salt.
		/// </summary>
		public static string SaltedEncrypt(string plainText, string salt = "DEFAULT_SALT_PLACEHOLDER")
		{
			return Encrypt(plainText, "PASSPHRASE_PLACEHOLDER", salt, "SHA1", 2, "IV_PLACEHOLDER16", 256);
		}

		/// <summary>
		/// The parameter holds Base64 ciphertext despite its name; decryption failures come back as
		/// an empty string.
		/// </summary>
		public static string SaltedDecrypt(string plainText, string salt = "DEFAULT_SALT_PLACEHOLDER")
		{
			return Decrypt(plainText, "PASSPHRASE_PLACEHOLDER", salt, "SHA1", 2, "IV_PLACEHOLDER16", 256);
		}

		public static string Encrypt(string plainText)
		{
			return Encrypt(plainText, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
		}

		/// <summary>
		/// Encrypt the given string using AES.  The string can be decrypted using 
		/// Decrypt().  The parameters must match.
		/// </summary>
		/// <param name="plainText">The text to encrypt.</param>
		/// <param name="passPhrase">A shared secret used to encrypt the salt.</param>
		/// <param name="saltValue">Salt value</param>
		/// <param name="hashAlgorithm">Hash algorithm (SHA1, MD5)</param>
		/// <param name="passwordIterations">Password Iterations</param>
		/// <param name="initVector">Initial initialization vector</param>
		/// <param name="keySize">Key Size in Bits</param>
		/// <returns></returns>
		public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// The IV string is used as ASCII bytes, and their count must match the 16-byte default
			// Rijndael block or CreateEncryptor throws.
			byte[] InitialVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] SaltValueBytes = Encoding.ASCII.GetBytes(saltValue);
			// The text is encoded as UTF-8, so Decrypt decodes the result as UTF-8.
			byte[] PlainTextBytes = Encoding.UTF8.GetBytes(plainText);

			// First, we must create a password, from which the key will be derived.
			// This password will be generated from the specified passphrase and 
			// salt value. The password will be created using the specified hash 
			// algorithm. Password creation can be done in several iterations.
			PasswordDeriveBytes password = new(passPhrase, SaltValueBytes, hashAlgorithm, passwordIterations);

			// Use the password to generate pseudo-random bytes for the encryption
			// key. Specify the size of the key in bytes (instead of bits).
			byte[] keyBytes = password.GetBytes(keySize / 8);

			// Create uninitialized Rijndael encryption object.
			RijndaelManaged symmetricKey = new();

			// It is reasonable to set encryption mode to Cipher Block Chaining
			// (CBC). Use default options for other symmetric key parameters.
			symmetricKey.Mode = CipherMode.CBC;

			// Generate encryptor from the existing key bytes and initialization 
			// vector. Key size will be defined based on the number of the key 
			// bytes.
			ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, InitialVectorBytes);

			// Define memory stream which will be used to hold encrypted data.
			MemoryStream memoryStream = new();

			// Define cryptographic stream (always use Write mode for encryption).
			CryptoStream cryptoStream = new(memoryStream, encryptor, CryptoStreamMode.Write);

			// Start encrypting.
			cryptoStream.Write(PlainTextBytes, 0, PlainTextBytes.Length);

			// Finish encrypting.
			cryptoStream.FlushFinalBlock();

			// Read after FlushFinalBlock, this holds the padded ciphertext; a 5-byte input under
			// the default PKCS7 padding becomes one 16-byte block, 24 Base64 characters.
			byte[] CipherTextBytes = memoryStream.ToArray();
			memoryStream.Close();
			cryptoStream.Close();

			// Convert our encrypted data from a memory stream into a base64-encoded string.
			string CipherText = Convert.ToBase64String(CipherTextBytes);
			return CipherText;
		}

		/// <summary>
		/// Counterpart of Encrypt(string) with the same fixed parameters; gives an empty string
		/// when the input is not Base64 or does not decrypt.
		/// </summary>
		public static string Decrypt(string plainText)
		{
			return Decrypt(plainText, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
		}

		[CommonAttribute.AvailableAsVariable]
		public static string DecryptAndDecode(string plainText)
		{
			string decryptedValue = Decrypt(plainText);
			// Removes a leading eight-character "PASSWORD" marker when text follows it, so
			// "PASSWORDabc" becomes "abc" while a bare "PASSWORD" is kept.
			if (decryptedValue.StartsWith("PASSWORD") && !decryptedValue.Equals("PASSWORD"))
			{
				decryptedValue = decryptedValue.Substring(8);
			}

			// An empty result for non-empty input is taken to mean the value was never encrypted,
			// so the input passes through unchanged.
			if (string.IsNullOrEmpty(decryptedValue) && !string.IsNullOrEmpty(plainText))
			{
				Log.Write("Input variable could not be decrypted. Assuming the password was not encrypted.");
				decryptedValue = plainText;
			}

			return decryptedValue;
		}

		public static bool IsEncrypted(string text)
		{
			// Depends on Decrypt returning an empty string on failure, so a value that decrypts to
			// empty text also counts as not encrypted.
			return !string.IsNullOrEmpty(Decrypt(text));
		}

		public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			try
			{
				byte[] InitialVectorBytes = Encoding.ASCII.GetBytes(initVector);
				byte[] SaltValueBytes = Encoding.ASCII.GetBytes(saltValue);
				// Text that is not valid Base64 throws here and ends in the catch below, giving an
				// empty result.
				byte[] CipherTextBytes = Convert.FromBase64String(cipherText);

				// First, we must create a password, from which the key will be 
				// derived. This password will be generated from the specified 
				// passphrase and salt value. The password will be created using
				// the specified hash algorithm. Password creation can be done in
				// several iterations.
				PasswordDeriveBytes password = new(passPhrase, SaltValueBytes, hashAlgorithm, passwordIterations);

				// Use the password to generate pseudo-random bytes for the encryption
				// key. Specify the size of the key in bytes (instead of bits).
				byte[] keyBytes = password.GetBytes(keySize / 8);

				// Create uninitialized Rijndael encryption object.
				RijndaelManaged symmetricKey = new();
				symmetricKey.Mode = CipherMode.CBC;
				ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, InitialVectorBytes);
				MemoryStream memoryStream = new(CipherTextBytes);
				CryptoStream cryptoStream = new(memoryStream, decryptor, CryptoStreamMode.Read);

				// Since at this point we don't know what the size of decrypted data
				// will be, allocate the buffer long enough to hold ciphertext;
				// plaintext is never longer than ciphertext.
				byte[] PlainTextBytes = new byte[CipherTextBytes.Length];

				// Start decrypting.
				int DecryptedByteCount = cryptoStream.Read(PlainTextBytes, 0, PlainTextBytes.Length);
				memoryStream.Close();
				cryptoStream.Close();
				// Only the bytes the stream actually produced are decoded, which leaves out the
				// unused end of the buffer.
				return Encoding.UTF8.GetString(PlainTextBytes, 0, DecryptedByteCount);
			}
			catch (Exception ex)
			{
				// Failures are logged at debug level only; callers see an empty string.
				Log.WriteDebug(string.Format("Could not decrypt. Exception: {0}", ex.Message));
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns a string generated by the cryptography library
		/// </summary>
		/// <param name="length">Length of Random String</param>
		/// <returns></returns>
		public static string GetRandomHexKey(int length)
		{
			// Hex doubles the length, so length 4 gives 4 random bytes and 8 hex characters.
			return WriteKeyAsHexDigits(GetRandom(length));
		}

		/// <summary>
		/// Writes the key as hexadecimal digits
		/// </summary>
		/// <param name="key">Key bytes</param>
		/// <returns></returns>
		private static string WriteKeyAsHexDigits(byte[] key)
		{
			StringBuilder sb = new();
			for (int i = 0; i < key.Length; i++)
			{
				// X2 writes each byte as two uppercase hex digits with a leading zero, e.g. 10
				// becomes "0A" and 255 becomes "FF".
				sb.Append($"{key[i]:X2}");
			}

			return sb.ToString();
		}

		public static byte[] GetRandom(int cb)
		{
			byte[] ba = new byte[cb];
			// Fills the buffer from the shared static generator; a count of zero gives an empty
			// array.
			srng.GetBytes(ba);
			return ba;
		}
	}


}
