namespace SourceCode.Security.Cryptography
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Threading;

    /// <summary>
    ///     Protects symmetric keys by encrypting or verifying them, and holding the encrypted string in memory.
    /// </summary>
    /// <remarks>SymmetricProtector is a thread-safe class.</remarks>
    public sealed class SymmetricProtector : IDisposable
    {
        /// <summary>
        /// The master key is never held as a plain byte array field; only the read-only
        /// SecureString built from it is kept.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly SecureString _masterKey;

        int _disposed;

        /// <summary>Initializes a new instance of the <see cref="SymmetricProtector" /> class.</summary>
        /// <param name="masterKey">Master key.</param>
        public SymmetricProtector(byte[] masterKey)
        {
            // Convert.ToBase64String throws ArgumentNullException for a null key, so a constructed
            // instance always has a non-null _masterKey.
            _masterKey = SecureKey(masterKey);
        }

        /// <summary>
        /// Stores the key as its Base64 characters because SecureString holds chars, not bytes.
        /// Execute reverses this with Convert.FromBase64String, so both sides must keep using
        /// Base64.
        /// </summary>
        static SecureString SecureKey(byte[] masterKey)
        {
            var secure = new SecureString();

            var base64String = Convert.ToBase64String(masterKey, Base64FormattingOptions.None);
            foreach (var ch in base64String)
                secure.AppendChar(ch);

            // Read-only blocks any later AppendChar or Clear; the key can still be read through
            // Marshal.
            secure.MakeReadOnly();

            return secure;
        }

        /// <summary>Create an instance of <see cref="SymmetricProtector" /> based on decrypted master key.</summary>
        /// <param name="encryptedKey">Encrypted master key. When processed through decryptor, allows access to master key.</param>
        /// <param name="decryptor">The decryptor to process <paramref name="encryptedKey" /></param>
        /// <returns>Protection with pre-loaded master key.</returns>
        public static SymmetricProtector Create(byte[] encryptedKey, IAsymmetricDecryptor decryptor)
        {
            using (var plainBuffer = new BufferCleaner<byte>(decryptor.Decrypt(encryptedKey)))
                return new SymmetricProtector(plainBuffer.Buffer);
        }

        /// <summary>Create an instance of <see cref="SymmetricProtector" /> based on key derived from decrypted master key.</summary>
        /// <param name="encryptedKey">Encrypted master key. When processed through decryptor, allows access to master key.</param>
        /// <param name="decryptor">The decryptor to process <paramref name="encryptedKey" /></param>
        /// <param name="context">Optional context to allow further subkey diversification.</param>
        /// <param name="salt">Optional salt value to diversify keys. If null, an empty salt value is used.</param>
        /// <returns>Protection with pre-loaded derived key.</returns>
        public static SymmetricProtector Derive(byte[] encryptedKey, IAsymmetricDecryptor decryptor, byte[] context, byte[] salt = null)
        {
            // The protector over the master key is disposed once the derived key has been copied
            // into the new protector, so the returned instance holds only the derived key.
            using (var masterProtector = Create(encryptedKey, decryptor))
            using (var derivedBuffer = new BufferCleaner<byte>(masterProtector.DeriveKey(context, salt)))
                return new SymmetricProtector(derivedBuffer.Buffer);
        }

        /// <summary>Encrypt the plaintext with 256-bit AES-CTR and 512-bit HMAC for authentication.</summary>
        /// <param name="plaintext">Plaintext to encrypt.</param>
        /// <param name="salt">Salt used in key derivation.</param>
        /// <returns>Binary packet containing AES IV + cipher + full HMAC{IV + cipher}.</returns>
        public byte[] EncryptThenMac(byte[] plaintext, byte[] salt = null)
        {
            // A null input returns null instead of throwing; the same rule applies to
            // DecryptThenMac and GetHMAC, but not to DeriveKey.
            if (plaintext == null)
                return null;

            return Execute(_masterKey, mk => CryptoFactory.EncryptThenMac(mk, plaintext, salt));
        }

        /// <summary>Decrypt the binary cipher produced by EncryptThenMac.</summary>
        /// <param name="cipher">Binary packet of encrypted and MAC'd plaintext.</param>
        /// <param name="salt">Salt used in key derivation.</param>
        /// <returns>Resulting plaintext.</returns>
        public byte[] DecryptThenMac(byte[] cipher, byte[] salt = null)
        {
            if (cipher == null)
                return null;

            return Execute(_masterKey, mk => CryptoFactory.DecryptThenMac(mk, cipher, salt));
        }

        /// <summary>Get 512-bit HMAC for the plaintext.</summary>
        /// <param name="plaintext">Plaintext to MAC.</param>
        /// <param name="auth">Additional data that is authenticated but not part of the plaintext (e.g. AES IV).</param>
        /// <returns>Binary HMAC.</returns>
        public byte[] GetHMAC(byte[] plaintext, byte[] auth = null)
        {
            if (plaintext == null)
                return null;

            // Without auth, the overload that takes no additional data is used, rather than
            // passing null through.
            if (auth == null)
                return Execute(_masterKey, mk => CryptoFactory.GetHMAC(CryptoFactory.HMACSHA512K, mk, plaintext));

            return Execute(_masterKey, mk => CryptoFactory.GetHMAC(CryptoFactory.HMACSHA512K, mk, auth, plaintext));
        }

        /// <summary>Derive a key from this key using a salt and context value.</summary>
        /// <param name="salt">Salt used in key derivation.</param>
        /// <param name="context">Optional context to allow further subkey diversification.</param>
        /// <returns>Derived 256-bit subkey.</returns>
        public byte[] DeriveKey(byte[] context, byte[] salt = null)
        {
            return Execute(_masterKey, ikm => CryptoFactory.DeriveKey(ikm, context, salt));
        }

        /// <summary>
        /// Each call unpacks a fresh copy of the key bytes for fn and does not keep it. A null
        /// SecureString yields null without calling fn.
        /// </summary>
        static byte[] Execute(SecureString secure, Func<byte[], byte[]> fn)
        {
            if (secure == null)
                return null;

            var secureString = IntPtr.Zero;

            try
            {
                secureString = Marshal.SecureStringToGlobalAllocUnicode(secure);

                var base64String = Marshal.PtrToStringUni(secureString);
                using (var keyBuffer = new BufferCleaner<byte>(Convert.FromBase64String(base64String)))
                    return fn(keyBuffer.Buffer);
            }
            finally
            {
                // Runs even if decoding or fn throws, so the unmanaged Unicode copy of the key is
                // zeroed and freed on every path.
                Marshal.ZeroFreeGlobalAllocUnicode(secureString);
            }
        }

        /// <summary>Dispose of unmanaged resources.</summary>
        ~SymmetricProtector()
        {
            Dispose(false);
        }

        /// <summary>Dispose of used resources.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // The finalizer path does nothing; only an explicit Dispose disposes the SecureString.
            // Interlocked.Exchange makes repeated or concurrent Dispose calls run the body at most
            // once.
            if (!disposing || Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            if (_masterKey != null)
                _masterKey.Dispose();
        }
    }
}
