using Force.Crc32;

namespace SourceCode.Logging
{
    /// <summary>
    /// CRC-32 checksum as a HashAlgorithm, the default for file and row hashes; the Crc32.NET
    /// package does the computing.
    /// </summary>
    public class CRC32 : Crc32Algorithm
    {
    }
}
