/*
 * Wraps the Windows data protection API (CryptProtectData and CryptUnprotectData in crypt32) for
 * strings, SecureStrings and byte arrays. String overloads convert text to UTF-8 bytes, and
 * entropy the same way, and return Base64. Byte overloads copy data into unmanaged DataBlob
 * buffers, call the native function and copy the result back. The finally blocks free every
 * buffer. Decryption needs the same entropy bytes that were used for encryption. Null and empty
 * values are treated the same everywhere, so either round-trips. Native and marshalling failures
 * surface as CryptographicException.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.SharePoint.Utilities
{
    public static class DataProtection
    {
        /// <summary>
        /// Encrypts secure string using CurrentUser scope.
        /// </summary>
        /// <param name="secureString">String to encrypt.</param>
        /// <returns>Encrypted data.</returns>
        public static string EncryptUser(SecureString secureString)
        {
            // Works on a copy, which the using block disposes; the caller's SecureString stays
            // intact.
            using (SecureString safePlainText = secureString.Copy())
            {
                IntPtr valuePtr = Marshal.SecureStringToBSTR(safePlainText);
                try
                {
                    return Encrypt(DataProtectionKeyType.User, Marshal.PtrToStringBSTR(valuePtr));
                }
                finally
                {
                    // Zeroes and frees the unmanaged BSTR even if Encrypt throws.
                    Marshal.ZeroFreeBSTR(valuePtr);
                }
            }            
        }

        /// <summary>
        /// Encrypts string using CurrentUser scope.
        /// </summary>
        /// <param name="plainText">String to encrypt.</param>
        /// <returns>Encrypted data.</returns>
        public static string EncryptUser(string plainText)
        {
            return Encrypt(DataProtectionKeyType.User, plainText);
        }

        /// <summary>
        /// Encrypts string using LocalMachine scope.
        /// </summary>
        /// <param name="plainText">String to encrypt.</param>
        /// <returns>Encrypted data.</returns>
        public static string EncryptMachine(string plainText)
        {
            return Encrypt(DataProtectionKeyType.Machine, plainText);
        }

        /// <summary>
        /// Encrypts string 
        /// </summary>
        public static string Encrypt(DataProtectionKeyType keyType, string plainText)
        {
            // Uses empty entropy and an empty description. Decrypt must then be given empty or
            // null entropy.
            return Encrypt(keyType, plainText, string.Empty, string.Empty);
        }

        public static string EncryptUser(string plainText, string entropy)
        {
            return Encrypt(DataProtectionKeyType.User, plainText, entropy);
        }

        public static string EncryptMachine(string plainText, string entropy)
        {
            return Encrypt(DataProtectionKeyType.Machine, plainText, entropy);
        }

        /// <summary>
        /// Encrypts string 
        /// </summary>
        public static string Encrypt(DataProtectionKeyType keyType, string plainText, string entropy)
        {
            return Encrypt(keyType, plainText, entropy, string.Empty);
        }

        public static string EncryptUser(string plainText, string entropy, string description)
        {
            return Encrypt(DataProtectionKeyType.User, plainText, entropy, description);
        }

        public static string EncryptMachine(string plainText, string entropy, string description)
        {
            return Encrypt(DataProtectionKeyType.Machine, plainText, entropy, description);
        }

        /// <summary>
        /// Encrypts string 
        /// </summary>
        public static string Encrypt(DataProtectionKeyType keyType, string plainText, string entropy, string description)
        {
            // Null inputs become empty strings, so a null plaintext encrypts the empty string and
            // decrypts back to "".
            if (plainText == null) plainText = string.Empty;
            if (entropy == null) entropy = string.Empty;

            // Text is encoded to bytes here, and the cipher bytes from the byte overload are
            // returned as Base64.
            return Convert.ToBase64String(Encrypt(keyType, Utf8NoBom.GetBytes(plainText), Utf8NoBom.GetBytes(entropy), description));
        }

        /// <summary>
        /// Encrypts data using CurrentUser scope.
        /// </summary>
        /// <param name="plainTextBytes">Data to encrypt.</param>
        /// <returns>Encrypted data.</returns>
        public static byte[] EncryptUser(byte[] plainTextBytes, byte[] entropyBytes, string description)
        {
            return Encrypt(DataProtectionKeyType.User, plainTextBytes, entropyBytes, description);
        }
        /// <summary>
        /// Encrypts data using LocalMachine scope.
        /// </summary>
        /// <param name="plainTextBytes">Data to encrypt.</param>
        /// <returns>Encrypted data.</returns>
        public static byte[] EncryptMachine(byte[] plainTextBytes, byte[] entropyBytes, string description)
        {
            return Encrypt(DataProtectionKeyType.Machine, plainTextBytes, entropyBytes, description);
        }

        ///<param name="keyType">The scope of <see cref="DataProtectionKeyType"/> being used to encrypt the data</param>
        ///<exception cref="CryptographicException"></exception>
        public static byte[] Encrypt(DataProtectionKeyType keyType, byte[] plainTextBytes, byte[] entropyBytes, string description)
        {
            // Nulls are replaced with empty values so the DataBlob and marshalling code always get
            // real arrays and strings.
            if (plainTextBytes == null) plainTextBytes = new byte[0];
            if (entropyBytes == null) entropyBytes = new byte[0];
            if (description == null) description = string.Empty;

            // Default blobs have a zero DataLocation, so the finally block can tell which buffers
            // were actually allocated if an early step throws.
            DataBlob encryptedData = new DataBlob();
            DataBlob plainText = new DataBlob();
            DataBlob entropy = new DataBlob();

            CryptProtectPrompt cryptPrompt = CryptProtectPrompt.Empty;

            try
            {
                plainText = new DataBlob(plainTextBytes);
                entropy = new DataBlob(entropyBytes);
                // The keyType value is passed straight through as the API's flags argument. The
                // description is stored inside the cipher text and comes back from
                // CryptUnprotectData.
                if (!NativeMethods.CryptProtectData(ref plainText, description, ref entropy, IntPtr.Zero, ref cryptPrompt, (int)keyType, ref encryptedData))
                {
                    // SetLastError on the import makes the native error code available here after
                    // a false return.
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                byte[] cipherTextBytes = new byte[encryptedData.Size];
                // Copies the native output into a managed array before the finally block frees
                // that output.
                Marshal.Copy(encryptedData.DataLocation, cipherTextBytes, 0, encryptedData.Size);
                
                return cipherTextBytes;
            }
            catch (Exception e)
            {
                // Every failure, including the Win32Exception above, is rethrown as
                // CryptographicException with the original kept as the inner exception.
                throw new CryptographicException(string.Format(resources.DataProtection_cannot_encrypt_Error, e.Message), e);
            }
            finally
            {
                // The input blobs were allocated with AllocHGlobal, and the output was allocated
                // by the API. FreeHGlobal releases all three through LocalFree.
                if (plainText.DataLocation != IntPtr.Zero) 
                    Marshal.FreeHGlobal(plainText.DataLocation);
                if (encryptedData.DataLocation != IntPtr.Zero) 
                    Marshal.FreeHGlobal(encryptedData.DataLocation);
                if (entropy.DataLocation != IntPtr.Zero) 
                    Marshal.FreeHGlobal(entropy.DataLocation);
            }
        }

        /// <summary>
        /// Decrypts Base64 cipher text.
        /// </summary>
        /// <param name="cipherText">Encrypted data and description.</param>
        /// <returns>Plain text value.</returns>
        public static string Decrypt(string cipherText)
        {
            string description;
            // Uses empty entropy, which matches only data encrypted with empty or null entropy.
            return Decrypt(cipherText, string.Empty, out description);
        }

        /// <summary>
        /// Decrypts cipher text and extracts the description that was used by encryption.
        /// </summary>
        /// <param name="cipherText">Encrypted data and description.</param>
        /// <param name="description">Description text.</param>
        public static string Decrypt(string cipherText, out string description)
        {
            return Decrypt(cipherText, string.Empty, out description);
        }

        /// <summary>
        /// Decrypts cipher text and extracts the description that was used by encryption.
        /// </summary>
        /// <param name="cipherText">Encrypted data and description.</param>
        /// <param name="description">Description text.</param>
        public static string Decrypt(string cipherText, string entropy, out string description)
        {
            if (entropy == null) entropy = string.Empty;
            // The Base64 decode runs outside the byte overload's try block. A null or malformed
            // cipherText therefore throws ArgumentNullException or FormatException, not
            // CryptographicException.
            return Utf8NoBom.GetString(Decrypt(Convert.FromBase64String(cipherText), Utf8NoBom.GetBytes(entropy), out description));
        }

        ///<summary>
        /// Decrypts provided cipher text using supplied entropy and returns the description
        ///</summary>
        ///<param name="cipherTextBytes">The encrypted data to decipher</param>
        ///<param name="entropyBytes">The entropy supplied to encryption</param>
        ///<param name="description">The description included with the encryption</param>
        ///<exception cref="CryptographicException"></exception>
        public static byte[] Decrypt(byte[] cipherTextBytes, byte[] entropyBytes, out string description)
        {
            // Unlike Encrypt, this overload doesn't pre-check nulls here; DataBlob turns a null
            // array into an empty buffer, which the API then rejects.
            DataBlob plainText = new DataBlob();
            DataBlob cipherText = new DataBlob();
            DataBlob entropy = new DataBlob();

            CryptProtectPrompt cryptPrompt = CryptProtectPrompt.Empty;

            description = string.Empty;

            try
            {
                cipherText = new DataBlob(cipherTextBytes);
                entropy = new DataBlob(entropyBytes);
                // Flag 1 is CRYPTPROTECT_UI_FORBIDDEN, so the call fails instead of showing UI.
                // The scope comes from the cipher text itself, so no key type is passed.
                if (!NativeMethods.CryptUnprotectData(ref cipherText, ref description, ref entropy, IntPtr.Zero, ref cryptPrompt, 1, ref plainText))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                // plainText.DataLocation points to memory the API allocated. It is copied out and
                // freed in finally.
                byte[] plainTextBytes = new byte[plainText.Size];
                Marshal.Copy(plainText.DataLocation, plainTextBytes, 0, plainText.Size);
                return plainTextBytes;
            }
            catch (Exception e)
            {
                throw new CryptographicException(string.Format(resources.DataProtection_cannot_decrypt_Error, e.Message), e);
            }
            finally
            {
                if (plainText.DataLocation != IntPtr.Zero) 
                    Marshal.FreeHGlobal(plainText.DataLocation);
                if (cipherText.DataLocation != IntPtr.Zero) 
                    Marshal.FreeHGlobal(cipherText.DataLocation);
                if (entropy.DataLocation != IntPtr.Zero) 
                    Marshal.FreeHGlobal(entropy.DataLocation);
            }
        }

        /// <summary>
        /// Encryption and decryption share one UTF-8 encoding so the text round-trips. GetBytes
        /// never writes a byte order mark.
        /// </summary>
        private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

        /// <summary>
        /// Matches the native DATA_BLOB layout: a byte count followed by a data pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DataBlob
        {
            public int Size;
            public IntPtr DataLocation;

            /// <summary>
            /// Allocates an unmanaged copy of the array. The caller owns DataLocation and must free
            /// it with FreeHGlobal.
            /// </summary>
            public DataBlob(byte[] data)
            {
                if (data == null) data = new byte[0];
                DataLocation = Marshal.AllocHGlobal(data.Length);
                if (DataLocation == IntPtr.Zero)
                {
                    throw new ExternalException(resources.DataProtection_Memory_Allocation_Error);
                }
                Size = data.Length;
                Marshal.Copy(data, 0, DataLocation, data.Length);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CryptProtectPrompt
        {
            public int Size;
            public int Flags;
            public IntPtr Application;
            public string Prompt;

            /// <summary>
            /// A prompt structure with its Size set to the marshalled size and no prompt text. Both
            /// native calls receive it by reference.
            /// </summary>
            public static CryptProtectPrompt Empty = new CryptProtectPrompt
                                                         {
                                                             Size = Marshal.SizeOf(typeof (CryptProtectPrompt)),
                                                             Flags = 0,
                                                             Application = IntPtr.Zero
                                                         };
        }

        [SuppressUnmanagedCodeSecurity]
        private static class NativeMethods
        {
            /// <summary>
            /// CharSet.Auto marshals the description as UTF-16 on Windows, the form these functions
            /// accept.
            /// </summary>
            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool CryptProtectData(ref DataBlob plainText, string description, ref DataBlob extraEntropy, IntPtr reserved, ref CryptProtectPrompt prompt, int flags, ref DataBlob cipherText);

            [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool CryptUnprotectData(ref DataBlob cipherText, ref string description, ref DataBlob extraEntropy, IntPtr reserved, ref CryptProtectPrompt prompt, int flags, ref DataBlob plainText);
        }


    }
}
