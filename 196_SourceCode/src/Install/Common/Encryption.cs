/*
 * Provides two unrelated ways to scramble text, plus helpers for random keys and database-held
 * secrets. The instance members run a position-dependent character substitution keyed by a lock
 * key. Setting EncryptedText decrypts at once with the current key. Setting DecryptedText resets
 * the key to the default and encrypts at once, so both text fields always match the last
 * assignment. The static Encrypt/Decrypt pair runs Rijndael in CBC mode with a key derived from a
 * passphrase and salt, and exchanges Base64 strings. DecryptVariable lets SQL Server decrypt a
 * stored configuration value, and GetRandomHexKey hex-encodes bytes from the shared random
 * generator.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using SourceCode.Install.Licensing;
using SourceCode.Install.Common.Classes;
using System.Data.SqlClient;

namespace SourceCode.Install.Common
{
	public class Encryption
	{
        /// <summary>
        /// One generator shared by the instance lock-key builder and the static GetRandom, so both
        /// draw from the same source.
        /// </summary>
        private static RNGCryptoServiceProvider srng = new RNGCryptoServiceProvider();

        [System.ComponentModel.Category("Encryption Class")]
        [System.ComponentModel.Description("Encrypted text")]
        string _lockKey = "<lock-key>";

        public Encryption()
        {
            // Do nothing
        }

		/// <summary>
		/// Write-only; the key matters for the next EncryptedText assignment, because the
		/// DecryptedText setter overwrites it before encrypting.
		/// </summary>
		public string LockKey
		{
			set { _lockKey = value; }
		}

        [System.ComponentModel.Category("Encryption Class")]
        [System.ComponentModel.Description("Encrypted text")]
		string _encryptedText;
		public string EncryptedText
		{
			get { return this._encryptedText; }
			// Decryption runs inside the setter with whatever key is current, so set LockKey
			// before assigning the encrypted text.
			set
			{
				this._encryptedText = value;
				Decrypt();
			}
		}
        
        [System.ComponentModel.Category("Encryption Class")]
        [System.ComponentModel.Description("Decrypted text")]
		string _decryptedText;
		public string DecryptedText
		{
			get { return this._decryptedText; }
			set
			{
				this._decryptedText = value;
				// Encryption therefore always uses the default key, whatever LockKey was set to
				// earlier.
				this._lockKey = "<lock-key>";
				Encrypt();
			}
		}

		private string GenerateRandomLockKey()
		{
            // Also stores the new key in _lockKey, so later Decrypt calls use it until the
            // DecryptedText setter resets it.
            _lockKey = GenerateRandomLockKey(8);
            return _lockKey;
		}

        private string GenerateRandomLockKey(int intLenghtOfString)
		{
			StringBuilder sbLockKey = new StringBuilder();
			byte[] bRandom = new byte[1];

			char cConversion;
			for (int i = 0; i < intLenghtOfString; i++)
			{
                srng.GetBytes(bRandom);
                // Each random byte is folded to an uppercase letter: byte 200 gives 200 % 26 = 18,
                // and 18 + 65 = 83, which is 'S'.
                cConversion = Convert.ToChar(bRandom[0] % 26 + 65);
				sbLockKey.Append(cConversion);
			}

			return sbLockKey.ToString();
		}

		public string GetEncryptText()
		{
			return _encryptedText;
		}

		/// <summary>
		/// Goes through the DecryptedText setter, so the result is always produced with the default
		/// lock key.
		/// </summary>
		public string GetEncryptText(string sText)
		{
			DecryptedText = sText;
			return _encryptedText;
		}

		public string GetDecryptText()
		{
			return _decryptedText;
		}

		/// <summary>
		/// Goes through the EncryptedText setter, so the result is produced with the current lock
		/// key, not necessarily the default.
		/// </summary>
		public string GetDecryptText(string sText)
		{
			EncryptedText = sText;
			return _decryptedText;
		}

        /// <summary>
        /// Modifies the specified ASCII char in range [32..127 ) according to the specified closed interval
        /// </summary>
        /// <param name="c">The AsciiCharacter</param>
        /// <returns>Returns a Array of chars wit all ASCII chars in the range [32..127) ordered according to that are increasing/decreasing according to the sign in the lockvalue.</returns>
		private char[] ModCharMap( char c )
		{
			//Ascii 127 has no character
			char[] cAsciiMap = new char[127];

			// Control characters 0–31 map to themselves, so tabs and newlines pass through
			// unchanged.
			for( int j = 0; j < 32; j++ )
				cAsciiMap[j] = (char)j;

			// Printable codes shift up by the key character's value; codes that would reach 127 or
			// more fold back to 158 - i instead. With key 'A' (65), a space (32) maps to 97 'a',
			// while '>' (62) would overflow and maps to 96.
			for ( int i = 32; i < 127; i++  )
				if (i + c < 127)
					cAsciiMap[i] = (char)(i + c);
				else
					cAsciiMap[i] = (char)(127 - i + 31);

			return cAsciiMap;
		}

		private void Encrypt()
		{
			string sLockKey = _lockKey;
			int iLockIndex = 0;
			// One 127-entry map is built per key character up front. With an empty key, any
			// non-empty text fails at cAsciiModMap[0], so the key must be non-empty.
			char[][] cAsciiModMap = new char[sLockKey.Length][];
			for (int i = 0; i < sLockKey.Length; i++)
				cAsciiModMap[i] = ModCharMap( sLockKey[i] );

			StringBuilder sbResult = new StringBuilder();

			string sDecryptedText = _decryptedText;

			for (int i = 0; i < sDecryptedText.Length; i++)
			{
				// Characters 127 and above are copied unchanged but still use up a key position,
				// so the key stays aligned with the text positions.
				sbResult.Append(sDecryptedText[i] < 127 ? cAsciiModMap[iLockIndex][(int)sDecryptedText[i]] : sDecryptedText[i]);
				iLockIndex++;
				// The key index wraps, so a key of length n applies its maps in a cycle of n
				// characters.
				if (iLockIndex == sLockKey.Length)
					iLockIndex = 0;
			}

			_encryptedText = sbResult.ToString();
		}

		private void Decrypt()
		{
			string sLockKey = _lockKey;
			int iLockIndex = 0;
			char[][] cAsciiModMap = new char[sLockKey.Length][];
			for (int i = 0; i < sLockKey.Length; i++)
				cAsciiModMap[i] = ModCharMap( sLockKey[i] );

			StringBuilder sbResult = new StringBuilder();

			string sEncryptedText = _encryptedText;

			for (int i = 0; i < sEncryptedText.Length; i++)
			{
				// A character of 127 or more is copied as-is. No map holds a value that high, so
				// the search below finds nothing for it.
				if (sEncryptedText[i] >= 127) sbResult.Append(sEncryptedText[i]);
				// Reverses the substitution by linear search for the first index whose mapped
				// value equals the character. With key 'A', an encrypted 'a' (97) is found at j =
				// 32, giving a space.
				for (int j = 0; j < 127; j++)
				{
					if (cAsciiModMap[iLockIndex][j] == sEncryptedText[i])
					{
						sbResult.Append((char)j);
						break;
					}
				}
				iLockIndex++;
				if (iLockIndex == sLockKey.Length)
					iLockIndex = 0;
			}
			_decryptedText = sbResult.ToString();
		}

        public static string SaltedEncrypt(string plainText, string salt = "")
        {
            if (string.IsNullOrEmpty(salt))
            {
                // An empty or null salt falls back to Licensing.MachineID, so SaltedDecrypt needs
                // the same salt, or the same MachineID value, to recover the text.
                salt = Licensing.Licensing.MachineID;
            }

            // Same passphrase, hash, two iterations, IV and 256-bit key size as SaltedDecrypt;
            // only the salt varies.
            return Encrypt(plainText, "PASSPHRASE_PLACEHOLDER", salt, "SHA1", 2, "IV_PLACEHOLDER16", 256);
        }

        public static string SaltedDecrypt(string plainText, string salt = "")
        {
            if (string.IsNullOrEmpty(salt))
            {
                salt = Licensing.Licensing.MachineID;
            }

            return Decrypt(plainText, "PASSPHRASE_PLACEHOLDER", salt, "SHA1", 2, "IV_PLACEHOLDER16", 256);
        }

        public static string Encrypt(string plainText)
        {
            // Fixed salt variant; its output is readable only through Decrypt(string) or the full
            // overload with identical arguments.
            return Encrypt(plainText, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
        }

        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // The IV string must encode to 16 ASCII bytes to match Rijndael's default 128-bit
            // block.
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            // keySize is in bits, so 256 / 8 = 32 key bytes are drawn from the derived stream.
            byte[] keyBytes = password.GetBytes(keySize / 8);
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.Mode = CipherMode.CBC;
            ICryptoTransform transform = rijndaelManaged.CreateEncryptor(keyBytes, initVectorBytes);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Writes the final padded block; without it, ToArray would miss the last block of
            // ciphertext.
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string plainText)
        {
            return Decrypt(plainText, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
        }

        /// <summary>
        /// Every failure, such as invalid Base64, a wrong key or bad padding, is swallowed and
        /// yields an empty string, the same as an empty plaintext.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            try
            {
                byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
                byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
                byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
                PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
                byte[] keyBytes = password.GetBytes(keySize / 8);
                RijndaelManaged rijndaelManaged = new RijndaelManaged();
                rijndaelManaged.Mode = CipherMode.CBC;
                ICryptoTransform transform = rijndaelManaged.CreateDecryptor(keyBytes, initVectorBytes);
                MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
                // The buffer is sized to the ciphertext, which is never shorter than the padded
                // plaintext.
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                memoryStream.Close();
                cryptoStream.Close();
                // Decodes only the bytes actually produced, so the unused tail of the buffer is
                // ignored.
                string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                return plainText;
            }
            catch (Exception) { }
            return string.Empty;
        }

        /// <summary>
        /// Returns the decrypted value of the Configuration row whose VariableToken matches, or an
        /// empty string when no row matches or any error occurs. Errors are only written to
        /// SC_Trace.
        /// </summary>
        public static string DecryptVariable(string variableName, string connectionString)
        {
            SC_Trace.Write("Decrypt variable: {0}", variableName);
            string decryptedValue = string.Empty;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    command.Connection = connection;
                    try
                    {
                        try
                        {
                            // One batch opens the symmetric key through the certificate, decrypts
                            // in the SELECT and closes the key, so the key is opened and closed
                            // within this command.
                            command.CommandText = "OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; SELECT CONVERT(NVARCHAR(MAX), DecryptByKey(VariableValue)) AS 'Decrypted' FROM Configuration WHERE [VariableToken]=@VariableToken CLOSE SYMMETRIC KEY SCSSOKey; ";
                            // A null name is sent as an empty string parameter rather than DBNull.
                            command.Parameters.AddWithValue("@VariableToken", (object)variableName ?? string.Empty);
                            SqlDataReader reader = command.ExecuteReader();
                            if (reader.Read())
                            {
                                // Only the first row is used; a NULL decrypted value becomes an
                                // empty string through DBNull.ToString.
                                decryptedValue = reader["Decrypted"].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Exeception while executing script: {0}", ex.ToString());
                        }
                    }
                    finally
                    {
                        command.Dispose();
                        connection.Close();
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Exception while updating database: {0}", ex.ToString());
                }
            }
            return decryptedValue;
        }

        public static string GetRandomHexKey(int lenght)
        {
            // Produces two hex characters per byte, so a length of 16 gives a 32-character string.
            return WriteKeyAsHexDigits(GetRandom(lenght));
        }
        private static string WriteKeyAsHexDigits(byte[] key)
        {
            StringBuilder Text = new StringBuilder();
            for (int i = 0; i < key.Length; ++i)
            {
                // X2 writes each byte as two uppercase hex digits, so byte 10 becomes "0A".
                Text.Append(string.Format("{0:X2}", key[i]));
            }
            return (Text.ToString());
        }
        private static byte[] GetRandom(int cb)
        {
            byte[] data = new byte[cb];
            srng.GetBytes(data);
            return data;
        }
	}
}
