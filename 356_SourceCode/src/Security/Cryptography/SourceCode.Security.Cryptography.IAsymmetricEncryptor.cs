using System;

namespace SourceCode.Security.Cryptography
{
    /// <summary>
    /// Defines a contract for secure asymmetric encryption.
    /// </summary>
    public interface IAsymmetricEncryptor : IDisposable
    {
        /// <summary>
        /// Encrypts the specified plaintext.
        /// </summary>
        /// <param name="plaintext">The plaintext.</param>
        byte[] Encrypt(byte[] plaintext);
    }
}
