/*
 * Holds the settings for a self-signed certificate: subject name, validity window, key size in
 * bits and whether the private key may be exported. The default constructor starts the window one
 * day before now (UTC) and ends it ten years later.
 */
namespace SourceCode.Security.Cryptography.Certificates
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    sealed class SelfSignedCertificateProperties
    {
        public readonly DateTime ValidFrom;
        public readonly DateTime ValidTo;
        public readonly X500DistinguishedName Name;
        /// <summary>
        /// Set from a ushort parameter, so it stays within 0 to 65535.
        /// </summary>
        public readonly int KeyBitLength;
        public readonly bool IsPrivateKeyExportable;

        public SelfSignedCertificateProperties()
            : this("cn=self", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(10), 4096, false) { }

        public SelfSignedCertificateProperties(string name, DateTime from, DateTime expiry, ushort keyBitLength, bool exportable)
        {
            // The prefix check ignores case, so a name starting with "CN=" is used as given.
            Name = name.StartsWith("cn=", StringComparison.OrdinalIgnoreCase) ? new X500DistinguishedName(name) : new X500DistinguishedName("cn=" + name);
            ValidFrom = from;
            ValidTo = expiry;
            KeyBitLength = keyBitLength;
            IsPrivateKeyExportable = exportable;
        }
    }
}
