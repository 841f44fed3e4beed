namespace SourceCode.Security.Cryptography
{
    /// <summary>
    /// Defines a contract for secure asymmetric decryption.
    /// </summary>
    public interface IAsymmetricDecryptor : IAsymmetricEncryptor
    {
        /// <summary>
        /// Decrypts the specified ciphertext.
        /// </summary>
        /// <param name="plaintext">The plaintext.</param>
        byte[] Decrypt(byte[] plaintext);
    }
}
