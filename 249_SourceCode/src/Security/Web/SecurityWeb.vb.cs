/*
 * Turns a forms-authentication ticket into a string and appends it to a redirect URL as a query
 * parameter named after the forms cookie. FormatRedirectUrl takes the current request's forms
 * ticket and protects it with either FormsAuthentication.Encrypt or EncryptTicket. EncryptTicket
 * serializes the ticket natively, appends a hash when the configured protection includes
 * validation, and encrypts when it includes encryption. MachineKeyHelper reads the machineKey
 * configuration on its first hash or encrypt call, derives the hash pads and symmetric algorithms,
 * and keeps reusable crypto transforms in locked stacks. FormsAuthenticationHelper reads the forms
 * authentication section once, in its static constructor.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Web.Security;
using System.Runtime.InteropServices;
using System.Web.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace SourceCode.Security.Web
{
    /// <summary>
    /// Holds only static members; the private constructor means no instance can be created.
    /// </summary>
    public sealed class RedirectWrapper
    {
        /// <summary>
        /// Defaults to true, so FormatRedirectUrl uses EncryptTicket unless a caller changes it;
        /// the value is static and shared by every request in the application domain.
        /// </summary>
        static bool _useCustomEncryption = true;

        private RedirectWrapper()
        {
        }

        /// <summary>
        /// Builds the ticket string in three steps: serialize, optionally append the hash,
        /// optionally encrypt, then encode for a URL. It returns null when native serialization
        /// fails or the hash comes back null, and throws ArgumentNullException for a null ticket.
        /// </summary>
        public static string EncryptTicket(System.Web.Security.FormsAuthenticationTicket ticket)
        {
            if (ticket == null)
                throw new ArgumentNullException("ticket");
            // Protection All turns on both validation and encryption; None turns on neither, and
            // then the serialized blob is only encoded.
            bool useValidation = (Security.Web.RedirectWrapper.FormsAuthenticationHelper.Protection == System.Web.Configuration.FormsProtectionEnum.All || Security.Web.RedirectWrapper.FormsAuthenticationHelper.Protection == System.Web.Configuration.FormsProtectionEnum.Validation);
            bool useEncryption = (Security.Web.RedirectWrapper.FormsAuthenticationHelper.Protection == System.Web.Configuration.FormsProtectionEnum.All || Security.Web.RedirectWrapper.FormsAuthenticationHelper.Protection == System.Web.Configuration.FormsProtectionEnum.Encryption);
            bool useHexEncoding = false;
            byte[] ticketBlob = Security.Web.RedirectWrapper.FormsAuthenticationHelper.MakeTicketIntoBinaryBlob(ticket);
            if (ticketBlob == null)
            {
                return null;
            }
            if (useValidation)
            {
                // The hash covers the whole serialized blob from offset 0, with no modifier bytes.
                byte[] hash = Security.Web.RedirectWrapper.MachineKeyHelper.HashData(ticketBlob, null, 0, (int)ticketBlob.Length);
                if (hash == null)
                {
                    return null;
                }
                // The hash goes after the ticket bytes; a 120-byte blob with a 20-byte hash
                // becomes 140 bytes.
                byte[] signedBlob = new byte[(int)hash.Length + (int)ticketBlob.Length];
                Buffer.BlockCopy(ticketBlob, 0, signedBlob, 0, (int)ticketBlob.Length);
                Buffer.BlockCopy(hash, 0, signedBlob, (int)ticketBlob.Length, (int)hash.Length);
                ticketBlob = signedBlob;
            }
            // Encryption runs after the hash is appended, so the hash ends up inside the
            // ciphertext.
            if (useEncryption)
            {
                ticketBlob = Security.Web.RedirectWrapper.MachineKeyHelper.EncryptOrDecryptData(true, ticketBlob);
            }
            if (useHexEncoding)
            {
                return Security.Web.RedirectWrapper.MachineKeyHelper.ByteArrayToHexString(ticketBlob, 0);
            }
            // UrlTokenEncode yields a base64 variant whose characters can sit in a query string
            // without further escaping.
            return HttpServerUtility.UrlTokenEncode(ticketBlob);
        }

        public static bool UseCustomEncryption
        {
            get { return _useCustomEncryption; }
            set { _useCustomEncryption = value; }
        }

        /// <summary>
        /// Needs an active HttpContext and throws InvalidOperationException without one. Requests
        /// that are not authenticated, or not authenticated by Forms, get the URL back unchanged.
        /// </summary>
        public static string FormatRedirectUrl(string redirectUrl)
        {
            HttpContext cur = HttpContext.Current;
            if (cur == null)
            {
                throw new System.InvalidOperationException(Properties.Resources.ActiveContextRequired);
            }
            if (!cur.User.Identity.IsAuthenticated || !(cur.User.Identity.AuthenticationType == "Forms"))
            {
                return redirectUrl;
            }
            // The cast relies on the AuthenticationType check above, which limits this path to
            // forms identities.
            FormsIdentity identity = (FormsIdentity)cur.User.Identity;
            return FormatRedirectUrl(redirectUrl, identity.Ticket);
        }

        /// <summary>
        /// Protects the given ticket with EncryptTicket or the framework encryption, depending on
        /// UseCustomEncryption, and appends it to the URL.
        /// </summary>
        public static string FormatRedirectUrl(string redirectUrl, FormsAuthenticationTicket ticket)
        {
            string ticketString;
            if (UseCustomEncryption)
            {
                ticketString = EncryptTicket(ticket);
            }
            else
            {
                ticketString = FormsAuthentication.Encrypt(ticket);
            }
            string queryStringDelimiter = null;
            // A '?' after the first character means a query string already exists, so the ticket
            // is added with '&'. A '?' at index 0 doesn't count.
            if (redirectUrl.IndexOf("?") > 0)
            {
                queryStringDelimiter = "&";
            }
            else
            {
                queryStringDelimiter = "?";
            }
            // For example, "page.aspx?a=1" becomes "page.aspx?a=1&" + cookie name + "=" + ticket
            // string. The ticket string is appended as returned, with no further URL encoding.
            return redirectUrl + queryStringDelimiter + FormsAuthentication.FormsCookieName + "=" + ticketString;
        }

        /// <summary>
        /// All state is static and is filled once by Initialize, which HashData and
        /// EncryptOrDecryptData call before doing any work.
        /// </summary>
        class MachineKeyHelper
        {
            /// <summary>
            /// Doubles as the flag that Initialize has already read the configuration.
            /// </summary>
            private static MachineKeySection configSection;

            /// <summary>
            /// 64-byte pads derived from the validation key by SetInnerOuterKeys and passed to the
            /// native HMAC-SHA1 call.
            /// </summary>
            private static byte[] s_inner;

            private static byte[] s_outer;

            /// <summary>
            /// Raw validation key bytes, appended after the data on the MD5 hash path.
            /// </summary>
            private static byte[] s_validationKey;

            /// <summary>
            /// Lazily built 16-entry table that maps a nibble to its hex character.
            /// </summary>
            private static char[] s_acharval;

            /// <summary>
            /// Lazily built table that maps a character code to its hex digit value.
            /// </summary>
            private static byte[] s_ahexval;

            /// <summary>
            /// Pools of reusable transforms, one per direction and algorithm. The validation pools
            /// exist only when a validation algorithm was created.
            /// </summary>
            private static Stack s_oDecryptorStackDecryption;

            private static Stack s_oDecryptorStackValidation;

            private static Stack s_oEncryptorStackDecryption;

            private static Stack s_oEncryptorStackValidation;

            /// <summary>
            /// Algorithm chosen from the Decryption setting; every transform used by
            /// EncryptOrDecryptData comes from it.
            /// </summary>
            private static SymmetricAlgorithm s_oSymAlgoDecryption;

            private static SymmetricAlgorithm s_oSymAlgoValidation;

            /// <summary>
            /// Hex-decodes both configured keys and builds the hash pads. A recognized Decryption
            /// name picks the algorithm. A null or unrecognized name falls back on key length: an
            /// 8-byte key gives DES, and any other length gives Rijndael.
            /// </summary>
            private static void Initialize()
            {
                if (MachineKeyHelper.configSection == null)
                {
                    MachineKeyHelper.configSection = (MachineKeySection)WebConfigurationManager.GetWebApplicationSection("system.web/machineKey");
                    byte[] decryptionKey = MachineKeyHelper.HexStringToByteArray(MachineKeyHelper.configSection.DecryptionKey);
                    MachineKeyHelper.s_validationKey = MachineKeyHelper.HexStringToByteArray(MachineKeyHelper.configSection.ValidationKey);
                    MachineKeyHelper.SetInnerOuterKeys(MachineKeyHelper.s_validationKey);
                    string decryption = MachineKeyHelper.configSection.Decryption;
                    if (decryption != null)
                    {
                        if (decryption == "3DES")
                        {
                            MachineKeyHelper.s_oSymAlgoDecryption = new TripleDESCryptoServiceProvider();
                        }
                        else if (decryption == "DES")
                        {
                            MachineKeyHelper.s_oSymAlgoDecryption = new DESCryptoServiceProvider();
                        }
                        else if (decryption == "AES")
                        {
                            MachineKeyHelper.s_oSymAlgoDecryption = new RijndaelManaged();
                        }
                        else if ((int)decryptionKey.Length == 8)
                        {
                            MachineKeyHelper.s_oSymAlgoDecryption = new DESCryptoServiceProvider();
                        }
                        else
                        {
                            MachineKeyHelper.s_oSymAlgoDecryption = new RijndaelManaged();
                        }
                    }
                    else if ((int)decryptionKey.Length == 8)
                    {
                        MachineKeyHelper.s_oSymAlgoDecryption = new DESCryptoServiceProvider();
                    }
                    else
                    {
                        MachineKeyHelper.s_oSymAlgoDecryption = new RijndaelManaged();
                    }
                    // Only TripleDES and AES validation create a validation algorithm; every other
                    // validation value leaves it null. With an 8-byte decryption key, TripleDES
                    // validation uses DES instead.
                    switch (MachineKeyHelper.configSection.Validation)
                    {
                        case System.Web.Configuration.MachineKeyValidation.TripleDES:
                            {
                                if ((int)decryptionKey.Length == 8)
                                {
                                    MachineKeyHelper.s_oSymAlgoValidation = new DESCryptoServiceProvider();
                                    break;
                                }
                                else
                                {
                                    MachineKeyHelper.s_oSymAlgoValidation = new TripleDESCryptoServiceProvider();
                                    break;
                                }
                            }
                        case System.Web.Configuration.MachineKeyValidation.AES:
                            {
                                MachineKeyHelper.s_oSymAlgoValidation = new RijndaelManaged();
                                break;
                            }
                    }
                    if (MachineKeyHelper.s_oSymAlgoValidation != null)
                    {
                        MachineKeyHelper.SetKeyOnSymAlgorithm(MachineKeyHelper.s_oSymAlgoValidation, decryptionKey);
                        MachineKeyHelper.s_oEncryptorStackValidation = new Stack();
                        MachineKeyHelper.s_oDecryptorStackValidation = new Stack();
                    }
                    // The decryption algorithm is always keyed. The local key array is then
                    // overwritten with zeros, after both algorithms have received the key.
                    MachineKeyHelper.SetKeyOnSymAlgorithm(MachineKeyHelper.s_oSymAlgoDecryption, decryptionKey);
                    MachineKeyHelper.s_oEncryptorStackDecryption = new Stack();
                    MachineKeyHelper.s_oDecryptorStackDecryption = new Stack();
                    MachineKeyHelper.DestroyByteArray(decryptionKey);
                }
            }

            /// <summary>
            /// Overwrites the array with zeros in place; a null or empty array is left alone.
            /// </summary>
            private static void DestroyByteArray(byte[] buf)
            {
                if (buf != null && (int)buf.Length >= 1)
                {
                    for (int i = 0; i < (int)buf.Length; i++)
                    {
                        buf[i] = 0;
                    }
                }
            }

            /// <summary>
            /// A key longer than 64 bytes is first replaced by its 20-byte SHA-1 hash, and a
            /// failing native result is thrown as an exception. Both pads are then filled with
            /// fixed bytes and XORed with the key. A 32-byte key changes the first 32 bytes of each
            /// pad and leaves the last 32 as the fixed values.
            /// </summary>
            private static void SetInnerOuterKeys(byte[] validationKey)
            {
                byte[] hashedKey = null;
                if ((int)validationKey.Length > 64)
                {
                    hashedKey = new byte[20];
                    Marshal.ThrowExceptionForHR(Security.Web.RedirectWrapper.UnsafeNativeMethods.GetSHA1Hash(validationKey, (int)validationKey.Length, hashedKey, (int)hashedKey.Length));
                    validationKey = hashedKey;
                }
                if (MachineKeyHelper.s_inner == null)
                {
                    MachineKeyHelper.s_inner = new byte[64];
                }
                if (MachineKeyHelper.s_outer == null)
                {
                    MachineKeyHelper.s_outer = new byte[64];
                }  
                for (int i = 0; i < 64; i++)
                {
                    MachineKeyHelper.s_inner[i] = 54;
                    MachineKeyHelper.s_outer[i] = 92;
                }
                for (int i = 0; i < (int)validationKey.Length; i++)
                {
                    MachineKeyHelper.s_inner[i] = (byte)(MachineKeyHelper.s_inner[i] ^ validationKey[i]);
                    MachineKeyHelper.s_outer[i] = (byte)(MachineKeyHelper.s_outer[i] ^ validationKey[i]);
                }
            }

            /// <summary>
            /// A 24-byte key given to DES is cut to its first 8 bytes, and the temporary 8-byte
            /// copy is zeroed after assignment. Any failure, such as a key size the algorithm
            /// rejects, is rethrown as ApplicationException with the InvalidMachineKey message.
            /// </summary>
            private static void SetKeyOnSymAlgorithm(SymmetricAlgorithm symAlgo, byte[] dKey)
            {
                try
                {
                    if ((int)dKey.Length != 24 || !(symAlgo is DESCryptoServiceProvider))
                    {
                        symAlgo.Key = dKey;
                    }
                    else
                    {
                        byte[] desKey = new byte[8];
                        Buffer.BlockCopy(dKey, 0, desKey, 0, 8);
                        symAlgo.Key = desKey;
                        MachineKeyHelper.DestroyByteArray(desKey);
                    }
                    // GenerateIV only fixes the IV length. The IV is then replaced by a new array
                    // of that length, so every transform from this algorithm starts from the same
                    // IV.
                    symAlgo.GenerateIV();
                    symAlgo.IV = new byte[(int)symAlgo.IV.Length];
                }
                catch (Exception exception)
                {
                    throw new ApplicationException(Properties.Resources.InvalidMachineKey, exception);
                }
            }

            /// <summary>
            /// Writes two characters per byte, high nibble first. An iLen of 0 means the whole
            /// buffer. The character table is built even when buf is null, in which case the method
            /// returns null.
            /// </summary>
            [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "i")]
            internal unsafe static string ByteArrayToHexString(byte[] buf, int iLen)
            {
                char[] hexChars = MachineKeyHelper.s_acharval;
                if (hexChars == null)
                {
                    hexChars = new char[16];
                    int index = (int)hexChars.Length;
                    while (true)
                    {
                        index--;
                        if (index < 0)
                        {
                            break;
                        }
                        // Entries 10 to 15 become uppercase letters and entries 0 to 9 become
                        // digits. Byte 60 gives 60 & 240 >> 4 = 3 and 60 & 15 = 12, so the output
                        // is "3C".
                        if (index >= 10)
                        {
                            hexChars[index] = (char)(65 + (index - 10));
                        }
                        else
                        {
                            hexChars[index] = (char)(48 + index);
                        }
                    }
                    MachineKeyHelper.s_acharval = hexChars;
                }
                if (buf == null)
                {
                    return null;
                }
                if (iLen == 0)
                {
                    iLen = (int)buf.Length;
                }
                char[] result = new char[iLen * 2];
                fixed (char* resultPointer = result)
                {
                    fixed (char* hexPointer = hexChars)
                    {
                        fixed (byte* bufPointer = buf)
                        {
                            char* output = resultPointer;
                            byte* input = bufPointer;
                            while (true)
                            {
                                // Counts iLen down to -1, so the loop runs exactly iLen times,
                                // once per input byte.
                                int remaining = iLen - 1;
                                iLen = remaining;
                                if (remaining < 0)
                                {
                                    break;
                                }
                                *output = hexPointer[(*input & 240) >> 4];
                                output = output + 1;
                                *output = hexPointer[*input & 15];
                                output = output + 1;
                                input = input + 1;
                            }
                        }
                    }
                }
                return new string(result);
            }

            /// <summary>
            /// Returns null for an odd-length string. An empty string yields an empty array.
            /// </summary>
            internal static Byte[] HexStringToByteArray(String str)
            {
                if ((str.Length & 1) == 1)
                {
                    return null;
                }
                byte[] hexValues = MachineKeyHelper.s_ahexval;
                if (hexValues == null)
                {
                    // The table has 103 entries, indexed by character code, so only codes up to
                    // lowercase 'f' can be looked up. Digits and both letter cases map to 0 to 15.
                    hexValues = new byte[103];
                    int index = (int)hexValues.Length;
                    while (true)
                    {
                        index--;
                        if (index < 0)
                        {
                            break;
                        }
                        if (48 <= index && index <= 57)
                        {
                            hexValues[index] = (byte)(index - 48);
                        }
                        else if (97 <= index && index <= 102)
                        {
                            hexValues[index] = (byte)(index - 97 + 10);
                        }
                        else if (65 <= index && index <= 70)
                        {
                            hexValues[index] = (byte)(index - 65 + 10);
                        }
                    }
                    MachineKeyHelper.s_ahexval = hexValues;
                }
                byte[] result = new byte[str.Length / 2];
                int position = 0;
                int resultIndex = 0;
                int remaining = (int)result.Length;
                while (true)
                {
                    remaining--;
                    if (remaining < 0)
                    {
                        break;
                    }
                    int high;
                    int low;
                    try
                    {
                        // A character whose code is past the end of the table throws
                        // IndexOutOfRangeException, and the method then returns null.
                        high = hexValues[(int)str[position++]];
                        low = hexValues[(int)str[position++]];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        return null;
                    }
                    // Pairs combine as high * 16 + low; "1f" gives 1 * 16 + 15 = 31.
                    result[resultIndex++] = (byte)((high << 4) + low);
                }
                return result;
            }

            /// <summary>
            /// Borrows a pooled transform and streams the buffer through a CryptoStream into
            /// memory. It returns the resulting bytes, then hands the transform back to the pool.
            /// </summary>
            internal static byte[] EncryptOrDecryptData(bool fEncrypt, byte[] buf)
            {
                int offset = 0;
                int count = (int)buf.Length;
                byte[] extraData = null;
                bool useValidationSymAlgo = false;
                MachineKeyHelper.Initialize();
                MemoryStream memoryStream = new MemoryStream();
                ICryptoTransform cryptoTransform = MachineKeyHelper.GetCryptoTransform(fEncrypt, useValidationSymAlgo);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
                cryptoStream.Write(buf, offset, count);
                if (fEncrypt && extraData != null)
                {
                    cryptoStream.Write(extraData, 0, (int)extraData.Length);
                }
                // FlushFinalBlock must run before ToArray. It writes the final padded block when
                // encrypting and removes the padding when decrypting; reading the stream earlier
                // would miss that block.
                cryptoStream.FlushFinalBlock();
                byte[] array = memoryStream.ToArray();
                cryptoStream.Close();
                MachineKeyHelper.ReturnCryptoTransform(fEncrypt, cryptoTransform, useValidationSymAlgo);
                if (!fEncrypt && extraData != null)
                {
                    byte[] trimmed = new byte[(int)array.Length - (int)extraData.Length];
                    Buffer.BlockCopy(array, 0, trimmed, 0, (int)trimmed.Length);
                    array = trimmed;
                }
                return array;
            }

            /// <summary>
            /// Pops a pooled transform under the stack's lock. If the stack is empty, it creates a
            /// new transform while locking the shared algorithm instance, so concurrent
            /// CreateEncryptor and CreateDecryptor calls on it are serialized.
            /// </summary>
            private static ICryptoTransform GetCryptoTransform(bool fEncrypt, bool useValidationSymAlgo)
            {
                Stack stack;
                ICryptoTransform cryptoTransform;
                if (!useValidationSymAlgo)
                {
                    stack = (fEncrypt ? MachineKeyHelper.s_oEncryptorStackDecryption : MachineKeyHelper.s_oDecryptorStackDecryption);
                }
                else
                {
                    stack = (fEncrypt ? MachineKeyHelper.s_oEncryptorStackValidation : MachineKeyHelper.s_oDecryptorStackValidation);
                }
                Stack stackLock = stack;
                Monitor.Enter(stackLock);
                try
                {
                    if (stack.Count > 0)
                    {
                        cryptoTransform = (ICryptoTransform)stack.Pop();                        
                        return cryptoTransform;
                    }
                }
                finally
                {
                    Monitor.Exit(stackLock);
                }
                // The stack lock is already released here, so other threads can keep popping while
                // a new transform is built.
                if (!useValidationSymAlgo)
                {
                    SymmetricAlgorithm s_oSymAlgoDecryption = MachineKeyHelper.s_oSymAlgoDecryption;
                    Monitor.Enter(s_oSymAlgoDecryption);
                    try
                    {
                        cryptoTransform = (!fEncrypt ? MachineKeyHelper.s_oSymAlgoDecryption.CreateDecryptor() : MachineKeyHelper.s_oSymAlgoDecryption.CreateEncryptor());
                    }
                    finally
                    {
                        Monitor.Exit(s_oSymAlgoDecryption);
                    }
                }
                else
                {
                    SymmetricAlgorithm symmetricAlgorithm = MachineKeyHelper.s_oSymAlgoValidation;
                    Monitor.Enter(symmetricAlgorithm);
                    try
                    {
                        cryptoTransform = (!fEncrypt ? MachineKeyHelper.s_oSymAlgoValidation.CreateDecryptor() : MachineKeyHelper.s_oSymAlgoValidation.CreateEncryptor());
                    }
                    finally
                    {
                        Monitor.Exit(symmetricAlgorithm);
                    }
                }            
                return cryptoTransform;
            }

            /// <summary>
            /// Pushes the transform back only while the stack holds 100 or fewer, so a stack can
            /// reach 101 entries. At 101 the returned transform is dropped from the pool.
            /// </summary>
            private static void ReturnCryptoTransform(bool fEncrypt, ICryptoTransform ct, bool useValidationSymAlgo)
            {
                Stack stack;
                if (!useValidationSymAlgo)
                {
                    stack = (fEncrypt ? MachineKeyHelper.s_oEncryptorStackDecryption : MachineKeyHelper.s_oDecryptorStackDecryption);
                }
                else
                {
                    stack = (fEncrypt ? MachineKeyHelper.s_oEncryptorStackValidation : MachineKeyHelper.s_oDecryptorStackValidation);
                }
                Stack stackLock = stack;
                Monitor.Enter(stackLock);
                try
                {
                    if (stack.Count <= 100)
                    {
                        stack.Push(ct);
                    }

                }
                finally
                {
                    Monitor.Exit(stackLock);
                }                
            }

            /// <summary>
            /// MD5 validation hashes data plus modifier plus the raw key; every other validation
            /// setting uses the native HMAC-SHA1 with the pads. A hash shorter than 20 bytes, such
            /// as MD5's 16, is padded with trailing zeros to 20, so callers always get a 20-byte
            /// hash.
            /// </summary>
            internal static byte[] HashData(byte[] buf, byte[] modifier, int start, int length)
            {
                MachineKeyHelper.Initialize();
                byte[] hash = null;
                if (MachineKeyHelper.configSection.Validation == MachineKeyValidation.MD5)
                {
                    hash = MachineKeyHelper.MD5HashForData(buf, modifier, start, length);
                }
                else
                {
                    hash = MachineKeyHelper.GetHMACSHA1Hash(buf, modifier, start, length);
                }
                if ((int)hash.Length < 20)
                {
                    byte[] paddedHash = new byte[20];
                    Buffer.BlockCopy(hash, 0, paddedHash, 0, (int)hash.Length);
                    hash = paddedHash;
                }
                return hash;
            }

            /// <summary>
            /// Requires length between 0 and buf.Length and start between 0 and length - 1. A
            /// zero-length input therefore always throws ArgumentException("start").
            /// </summary>
            private static byte[] GetHMACSHA1Hash(byte[] buf, byte[] modifier, int start, int length)
            {
                if (length < 0 || buf == null || length > (int)buf.Length)
                {
                    throw new ArgumentException("length");
                }
                if (start < 0 || start >= length)
                {
                    throw new ArgumentException("start");
                }
                byte[] hash = new byte[20];
                // The native call returns a result code, and any failure is thrown by
                // ThrowExceptionForHR.
                Marshal.ThrowExceptionForHR(Security.Web.RedirectWrapper.UnsafeNativeMethods.GetHMACSHA1Hash(buf, start, length, modifier, (modifier != null ? (int)modifier.Length : 0), MachineKeyHelper.s_inner, (int)MachineKeyHelper.s_inner.Length, MachineKeyHelper.s_outer, (int)MachineKeyHelper.s_outer.Length, hash, (int)hash.Length));
                return hash;
            }

            /// <summary>
            /// Concatenates buf from start for length bytes, then the modifier if one is given,
            /// then the validation key, and hashes the result. For example, 100 data bytes and a
            /// 64-byte key give 164 bytes hashed.
            /// </summary>
            private static byte[] MD5HashForData(byte[] buf, byte[] modifier, int start, int length)
            {
                MD5 md5 = MD5.Create();
                int totalLength = length + (int)MachineKeyHelper.s_validationKey.Length;
                if (modifier != null)
                {
                    totalLength += (int)modifier.Length;
                }
                byte[] data = new byte[totalLength];
                Buffer.BlockCopy(buf, start, data, 0, length);
                if (modifier != null)
                {
                    Buffer.BlockCopy(modifier, 0, data, length, (int)modifier.Length);
                    length += (int)modifier.Length;
                }
                Buffer.BlockCopy(MachineKeyHelper.s_validationKey, 0, data, length, (int)MachineKeyHelper.s_validationKey.Length);
                return md5.ComputeHash(data);
            }
        }

        /// <summary>
        /// Caches the forms authentication configuration, which the static constructor loads before
        /// any member is used.
        /// </summary>
        class FormsAuthenticationHelper
        {
            static FormsAuthenticationConfiguration _config;

            static FormsAuthenticationHelper()
            {
                Initialize();
            }

            internal static void Initialize()
            {
                if (_config == null)
                {
                    // Reads the Forms sub-configuration of the authentication section only once,
                    // while _config is still null.
                    _config = ((AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication")).Forms;
                }
            }

            internal static FormsProtectionEnum Protection
            {
                get
                {
                    return _config.Protection;
                }
            }

            /// <summary>
            /// Puts 8 random bytes at the start of a 4096-byte scratch buffer, then the native
            /// constructor writes the ticket into that buffer. A negative result returns null;
            /// otherwise the first length bytes are copied out, so a result of 180 gives a 180-byte
            /// blob.
            /// </summary>
            internal static byte[] MakeTicketIntoBinaryBlob(FormsAuthenticationTicket ticket)
            {
                byte[] buffer = new byte[4096];
                byte[] flags = new byte[2];
                long[] dates = new long[2];
                byte[] randomBytes = new byte[8];
                RandomNumberGenerator.Create().GetBytes(randomBytes);
                Buffer.BlockCopy(randomBytes, 0, buffer, 0, (int)randomBytes.Length);
                // The flags carry the version and persistence (1 or 0); the dates are passed as
                // Windows file times.
                flags[0] = (byte)ticket.Version;
                flags[1] = (ticket.IsPersistent ? (byte)1 : (byte)0);
                dates[0] = ticket.IssueDate.ToFileTime();
                dates[1] = ticket.Expiration.ToFileTime();
                int length = Security.Web.RedirectWrapper.UnsafeNativeMethods.CookieAuthConstructTicket(buffer, (int)buffer.Length, ticket.Name, ticket.UserData, ticket.CookiePath, flags, dates);
                if (length < 0)
                {
                    return null;
                }
                byte[] blob = new byte[length];
                Buffer.BlockCopy(buffer, 0, blob, 0, length);
                return blob;
            }
        }

        /// <summary>
        /// Native entry points. CookieAuthConstructTicket returns a byte count, or a negative
        /// number on failure; the hash functions return result codes for ThrowExceptionForHR.
        /// </summary>
        static class UnsafeNativeMethods
        {
            [DllImport("webengine.dll", CharSet = CharSet.Unicode, ExactSpelling = false)]
            internal static extern int CookieAuthConstructTicket(byte[] pData, int iDataLen, string szName, string szData, string szPath, byte[] pBytes, long[] pDates);

            [DllImport("webengine.dll", ExactSpelling = false)]
            internal static extern int GetHMACSHA1Hash(byte[] data1, int dataOffset1, int dataSize1, byte[] data2, int dataSize2, byte[] innerKey, int innerKeySize, byte[] outerKey, int outerKeySize, byte[] hash, int hashSize);

            [DllImport("webengine.dll", ExactSpelling = false)]
            internal static extern int GetSHA1Hash(byte[] data, int dataSize, byte[] hash, int hashSize);
        }
    }
}
