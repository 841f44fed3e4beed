/*
 * Compresses or decompresses a whole byte array in memory, with Deflate or GZip depending on the
 * method and the direction set by the CompressionMode argument. Each method wraps the input in one
 * MemoryStream, writes the result into another and returns it as an array. Decompression copies
 * through the WriteTo helper.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
namespace SourceCode.Forms.Controls.Web.Utilities
{
    sealed class CompressionUtility
    {
        /// <summary>
        /// Perfrom deflate compression
        /// </summary>
        internal static byte[] Deflate(byte[] value, CompressionMode mode)
        {
            using(MemoryStream outputStream = new MemoryStream())
            {
                using(MemoryStream valueStream = new MemoryStream(value))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        // Disposing the compressor flushes the last compressed block into
                        // outputStream. ToArray below still works after the stream is closed.
                        using (DeflateStream compressor = new DeflateStream(outputStream, mode))
                        {
                            valueStream.WriteTo(compressor);
                        }
                    }
                    else
                    {
                        // The decompressed length isn't known beforehand, so the output is copied
                        // out in chunks.
                        using (DeflateStream decompressor = new DeflateStream(valueStream, mode))
                                WriteTo(decompressor, outputStream);
                    }
                }

                return outputStream.ToArray();
            }
        }

        internal static byte[] GZip(byte[] value, CompressionMode mode)
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                using (MemoryStream valueStream = new MemoryStream(value))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        // Same rule as Deflate: dispose the compressor before ToArray so the GZip
                        // trailer is written.
                        using (GZipStream compressor = new GZipStream(outputStream, mode))
                        {
                            valueStream.WriteTo(compressor);
                        }
                    }
                    else
                    {
                        using (GZipStream decompressor = new GZipStream(valueStream, mode))
                            WriteTo(decompressor, outputStream);
                    }
                }
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Copies in 1024-byte chunks until Read returns 0, which marks the end of the stream. An
        /// empty input writes nothing.
        /// </summary>
        private static void WriteTo(Stream input, Stream output)
        {
            byte[] buffer = new byte[1024];
            int bytesRead = 0;
            do
            {
                bytesRead = input.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                    output.Write(buffer, 0, bytesRead);
            } while (bytesRead > 0);
        }
    }
}
