namespace SourceCode.Security.Cryptography.Certificates
{
    /// <summary>
    /// Contains options for key type.
    /// </summary>
    public enum KeyType
    {
        /// <summary>
        /// Key type for data encryption and decryption.
        /// </summary>
        Exchange = 1,

        /// <summary>
        /// Key type for creating a signing key.
        /// </summary>
        Signature = 2
    }
}
