/*
 * Provides two separate text ciphers plus helpers. An instance keeps a plain text and encrypted
 * text pair in sync: setting either property runs the matching private Encrypt or Decrypt, which
 * substitutes each character through a map built from one lock-key character, cycling through the
 * key. The static methods run Rijndael in CBC mode with a key derived from a pass phrase and salt,
 * Base64-encode the output, and return an empty string when decryption fails. DecryptAndDecode
 * builds on that empty-string signal, DecryptVariable decrypts a value with a SQL Server query,
 * and GetRandomHexKey formats cryptographic random bytes as hex.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Security
{
    /// <summary>
    /// Instances are stateful: the property set last determines both stored texts, and the lock key
    /// is read at the moment a property is set.
    /// </summary>
    public class Encryption
    {
        [System.ComponentModel.Category("Encryption Class")]
        [System.ComponentModel.Description("Encrypted text")]
        private string _encryptedText; /*!< encryptedText is the string encrypted with the lockKey */

        [System.ComponentModel.Category("Encryption Class")]
        [System.ComponentModel.Description("Decrypted text")]
        private string _decryptedText; /*!< decryptedText is the plain text */

        [System.ComponentModel.Category("Encryption Class")]
        [System.ComponentModel.Description("Encrypted text")]
        private string _lockKey = "_scData_"; /*!< lockKey is used to build the character maps. The standard setting for the key is "_scData_" */

        /*+------------------------------------------------------------------------+*/
        /*
         *   PROPERTIES
         */

        public string LockKey
        {
            // The property is write-only, and the key is only read the next time EncryptedText is
            // set.
            set => _lockKey = value;
        }

        public string EncryptedText
        {
            get => _encryptedText;
            set
            {
                _encryptedText = value;
                // Decrypt uses whichever key is current at this moment, so LockKey must be set
                // before EncryptedText.
                Decrypt();
            }
        }

        public string DecryptedText
        {
            get => _decryptedText;
            set
            {
                _decryptedText = value;
                // Encryption always runs with the default key, whatever LockKey was set to, so a
                // custom key only takes effect on the decryption path.
                _lockKey = "_scData_";
                Encrypt();
            }
        }
        /*
         *   METHODS
         */

        /// <summary>
        /// Generates a random lock key of eight uppercase characters and stores it as the lock key
        /// </summary>
        private string GenerateRandomLockKey() =>
            _lockKey = GenerateRandomLockKey(8);

        /// <summary>
        /// Generates a random string of uppercase characters with variable length
        /// </summary>
        /// <param name="intLenghtOfString">Length of the string</param>
        private string GenerateRandomLockKey(int intLenghtOfString)
        {
            // Each character is 65 plus 26 times a random fraction, rounded by Convert.ToInt32.
            // For example, a fraction of 0.5 gives 65 + 13 = 78, which is 'N'.
            StringBuilder sbTempStringBuilder = new StringBuilder();
            var rand = new System.Random();

            // Generate from n(65) to n + 26
            for (int i = 0; i < intLenghtOfString; i++)
            {
                char c = System.Convert.ToChar(System.Convert.ToInt32(26 * rand.NextDouble()) + 65);
                sbTempStringBuilder.Append(c);
            }
            return sbTempStringBuilder.ToString();
        }

        /// <summary>
        /// Returns the encrypted text
        /// </summary>
        /// <returns>
        /// returns the encrypted text
        /// </returns>
        public string GetEncryptText() => _encryptedText;

        /// <summary>
        /// Get encrypted text of given string
        /// </summary>
        /// <remarks>Sets the decrypted text to the given string and returns its encrypted text.</remarks>
        /// <param name="sText">Text to be encrypted</param>
        public string GetEncryptText(string sText)
        {
            // Setting the property encrypts as a side effect, so the field already holds the
            // result when it is returned.
            DecryptedText = sText;
            return _encryptedText;
        }

        /// <summary>
        /// Returns the decrypted text
        /// </summary>
        /// <returns>
        /// returns the decrypted text
        /// </returns>
        public string GetDecryptText() => _decryptedText;

        /// <summary>
        /// Get decrypted text of given string
        /// </summary>
        /// <remarks>Sets the encrypted text to the given string and returns its decrypted text.</remarks>
        /// <param name="sText">Text to be decrypted</param>
        public string GetDecryptText(string sText)
        {
            EncryptedText = sText;
            return _decryptedText;
        }

        /// <summary>
        /// Builds the substitution table for one key character c, used by its numeric value, over
        /// codes 0 to 126. Control codes 0 to 31 map to themselves. Each printable code i maps to i
        /// + c while that stays below 127, and otherwise to 158 - i. With c = 'A' (65), a space
        /// (32) gives 97, 'a'. 'A' itself would give 130, so it falls back to 158 - 65 = 93, ']'.
        /// Every value in the table is below 127.
        /// </summary>
        private char[] ModCharMap(char c)
        {
            char[] charArray2 = new char[127];

            // 0 - 31: unchanged
            for (int i = 0; i < 32; i++)
                charArray2[i] = (char)i;

            // 32 - 126: modified
            for (int i = 32; i < 127; i++)
                if ((i + c) < 127)
                    charArray2[i] = (char)(i + c);
                else
                    charArray2[i] = (char)(127 - i + 31);

            return charArray2;
        }

        // Encrypt the orignal text with lock key
        private void Encrypt()
        {
            string sLockKey = _lockKey;
            char[][] charArray = new char[sLockKey.Length][];

            for (int i = 0; i < sLockKey.Length; i++)
            {
                charArray[i] = ModCharMap(sLockKey[i]);
            }

            // Encrypt text with lock key
            int intMapIndex = 0;
            StringBuilder sbTempStringBuilder = new StringBuilder();
            string sText = _decryptedText;

            // The text's first character goes through the map for key[0], the second through the
            // map for key[1], and so on. After the last key character, the index wraps back to 0.
            for (int i = 0; i < sText.Length; i++)
            {
                // Codes below 127 index the map directly, while characters at 127 or above are
                // copied unchanged.
                sbTempStringBuilder.Append(sText[i] < 127 ? charArray[intMapIndex][sText[i]] : sText[i]);
                intMapIndex++;
                if (intMapIndex == sLockKey.Length)
                {
                    intMapIndex = 0;
                }
            }
            _encryptedText = sbTempStringBuilder.ToString();
        }

        // Decrypt the encrypted text with lock key
        private void Decrypt()
        {
            string sLockKey = _lockKey;
            char[][] charArray = new char[sLockKey.Length][];

            // Get all maps
            for (int i = 0; i < sLockKey.Length; i++)
            {
                charArray[i] = ModCharMap(sLockKey[i]);
            }

            // Decrypt with lock key
            int intMapIndex = 0;
            StringBuilder sbTempStringBuilder = new StringBuilder();
            string sEncryptedText = _encryptedText;

            // Inverts the substitution with a linear search of this position's map, appending the
            // first code whose image equals the encrypted character. The map index advances in the
            // same cycle as in Encrypt.
            for (int i = 0; i < sEncryptedText.Length; i++)
            {
                // No map holds a value of 127 or more, so such characters are copied through here
                // and the search below finds nothing for them.
                if (sEncryptedText[i] >= 127) sbTempStringBuilder.Append(sEncryptedText[i]);
                for (int c = 0; c < 127; c++)
                {
                    if (charArray[intMapIndex][c] == sEncryptedText[i])
                    {
                        sbTempStringBuilder.Append((char)c);
                        break;
                    }
                }
                intMapIndex++;
                if (intMapIndex == sLockKey.Length)
                {
                    intMapIndex = 0;
                }
            }
            _decryptedText = sbTempStringBuilder.ToString();
        }

        #region STATIC METHODS
        /// <summary>
        /// These use the same fixed pass phrase, hash, iteration count and IV as the parameterless
        /// overloads, but with a caller-chosen salt. Text encrypted with one salt decrypts only
        /// with the same salt. Despite its name, SaltedDecrypt's plainText argument is Base64
        /// cipher text.
        /// </summary>
        public static string SaltedEncrypt(string plainText, string salt = "K2Salt") => Encrypt(plainText, passPhrase: "SourceCode", saltValue: salt, hashAlgorithm: "SHA1", passwordIterations: 2, initVector: "@1B2c3D4e5F6g7H8", keySize: 256);
        public static string SaltedDecrypt(string plainText, string salt = "K2Salt") => Decrypt(plainText, passPhrase: "SourceCode", saltValue: salt, hashAlgorithm: "SHA1", passwordIterations: 2, initVector: "@1B2c3D4e5F6g7H8", keySize: 256);

        /// <summary>Encrypts the given string and returns a base 64 encoded encrypted version.</summary>
        public static string Encrypt(string plainText) => Encrypt(plainText, passPhrase: "SourceCode", saltValue: "CALRELIO", hashAlgorithm: "SHA1", passwordIterations: 2, initVector: "@1B2c3D4e5F6g7H8", keySize: 256);

        /// <summary>
        /// Encodes the IV and salt as ASCII and the text as UTF-8, and derives keySize/8 key bytes
        /// from the pass phrase (32 bytes for 256). It then encrypts in CBC mode with
        /// RijndaelManaged's default block size and padding, and returns Base64. The IV must encode
        /// to the block size, 16 bytes by default; an IV of another length makes CreateEncryptor
        /// throw.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            var initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            var saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            var keyBytes = password.GetBytes(keySize / 8);

            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the padded last block; reading the memory stream before this
            // call would leave that block out.
            cryptoStream.FlushFinalBlock();

            var cipherTextBytes = memoryStream.ToArray();

            memoryStream.Close();
            cryptoStream.Close();

            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>Decrypts the given string and returns the decrypted version.</summary>
        public static string Decrypt(string plainText) => Decrypt(plainText, passPhrase: "SourceCode", saltValue: "CALRELIO", hashAlgorithm: "SHA1", passwordIterations: 2, initVector: "@1B2c3D4e5F6g7H8", keySize: 256);

        /// <summary>
        /// Decrypts with the default parameters and strips a leading PASSWORD marker when more text
        /// follows it: a decryption result of "PASSWORDabc" returns "abc", while exactly "PASSWORD"
        /// is kept. Decrypt returns an empty string on failure, so a non-empty input that yields
        /// nothing is treated as plain text and returned unchanged.
        /// </summary>
        [AvailableAsVariable()]
        public static string DecryptAndDecode(string plainText)
        {
            var decrypt = Decrypt(plainText);
            if (decrypt.StartsWith("PASSWORD")
                && !decrypt.Equals("PASSWORD"))
                decrypt = decrypt.Substring(8);

            if (string.IsNullOrEmpty(decrypt) && !string.IsNullOrEmpty(plainText))
            {
                Log.Write("Input variable could not be decrypted. Assuming the password was not encrypted.");
                decrypt = plainText;
            }

            return decrypt;
        }

        /// <summary>
        /// Mirrors Encrypt with the same key derivation. Any failure, such as input that is not
        /// Base64 or a key that leaves invalid padding, is logged at debug level and yields an
        /// empty string. An encrypted empty string also decrypts to empty, so an empty result alone
        /// does not mean failure.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            try
            {
                var initVectorBytes = Encoding.ASCII.GetBytes(initVector);
                var saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

                var cipherTextBytes = Convert.FromBase64String(cipherText);

                var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
                var keyBytes = password.GetBytes(keySize / 8);

                var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };
                ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

                var memoryStream = new MemoryStream(cipherTextBytes);
                var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                // The buffer is sized to the cipher text, which is at least as long as the padded
                // plain text. Only the count returned by this single Read is decoded as UTF-8.
                var plainTextBytes = new byte[cipherTextBytes.Length];
                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                memoryStream.Close();
                cryptoStream.Close();

                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            }
            catch (Exception exception)
            {
                Log.WriteDebug($"Could not decrypt. Exception: {exception.Message}");
            }

            return string.Empty;
        }

        /// <summary>Decrypts the configuration variable specified by the variableName parameter, using the connection string parameter to connect to SmartBox.</summary>
        public static string DecryptVariable(string variableName, string connectionString)
        {
            // Runs one batch that opens the database symmetric key under its certificate, decrypts
            // VariableValue from the Configuration row whose VariableToken equals the name, and
            // closes the key. Only the first row is read. No row, a NULL value (DBNull.ToString()
            // is empty), or any exception leaves the result empty, and exceptions are logged.
            Log.Write("Decrypt variable: {0}", variableName);
            string ret = string.Empty;

            using (var smartBoxConnection = new SqlConnection(connectionString))
            {
                try
                {
                    smartBoxConnection.Open();

                    var cmd = smartBoxConnection.CreateCommand();
                    cmd.Connection = smartBoxConnection;
                    try
                    {
                        cmd.CommandText = "OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; SELECT CONVERT(NVARCHAR(MAX), DecryptByKey(VariableValue)) AS 'Decrypted' FROM Configuration WHERE [VariableToken]=@variableName CLOSE SYMMETRIC KEY SCSSOKey; ";
                        // The name is passed as a parameter rather than spliced into the SQL. A
                        // null name is sent as DBNull, because a parameter whose value is null
                        // counts as not supplied.
                        cmd.Parameters.AddWithValue("@variableName", (object)variableName ?? DBNull.Value);
                        var result = cmd.ExecuteReader();

                        while (result.Read())
                        {
                            ret = result["Decrypted"].ToString();
                            break;
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Write("Exeception while executing script: {0}", exception.ToString());
                    }
                    finally
                    {
                        cmd.Dispose();
                        smartBoxConnection.Close();
                    }
                }
                catch (Exception exception)
                {
                    Log.Write("Exception while updating database: {0}", exception.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// The length is a byte count, so the result has twice that many hex digits: 16 bytes give
        /// 32 characters.
        /// </summary>
        public static string GetRandomHexKey(int lenght) => WriteKeyAsHexDigits(GetRandom(lenght));

        // Write the key as a string of hex digits, two per byte.
        private static string WriteKeyAsHexDigits(byte[] key)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < key.Length; i++)
                builder.Append(string.Format("{0:X2}", key[i]));

            return builder.ToString();
        }

        private static byte[] GetRandom(int cb)
        {
            byte[] ab = new byte[cb];
            srng.GetBytes(ab);
            return ab;
        }
        /// <summary>
        /// A single shared cryptographic random generator serves every call to GetRandom.
        /// </summary>
        static private RNGCryptoServiceProvider srng = new RNGCryptoServiceProvider();
        #endregion
    }
}
