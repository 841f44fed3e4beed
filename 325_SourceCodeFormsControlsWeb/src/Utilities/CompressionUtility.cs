/*
 * Compresses or decompresses whole byte arrays in memory. Deflate and GZip are separate methods,
 * and the CompressionMode argument gives the direction. Compression writes the entire input into a
 * compressing stream over the output buffer. Decompression wraps the input in a decompressing
 * stream and copies it out through WriteTo.
 */
using System.IO;
using System.IO.Compression;

namespace SourceCode.Forms.Controls.Web.Utilities
{
    internal sealed class CompressionUtility
    {
        internal static byte[] Deflate(byte[] value, CompressionMode mode)
        {
            using (var output = new MemoryStream())
            {
                using (var input = new MemoryStream(value))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        // The compressor must be disposed before ToArray so its final block is
                        // written; disposing it also closes output, which ToArray can still read
                        // because MemoryStream allows that after closing.
                        using (var dstream = new DeflateStream(output, mode))
                        {
                            input.WriteTo(dstream);
                        }
                    }
                    else
                    {
                        using (var dstream = new DeflateStream(input, mode))
                        {
                            // Reads in chunks until the decompressor reports the end of data.
                            CompressionUtility.WriteTo(dstream, output);
                        }
                    }
                }
                return output.ToArray();
            }
        }

        internal static byte[] GZip(byte[] value, CompressionMode mode)
        {
            using (var output = new MemoryStream())
            {
                using (var input = new MemoryStream(value))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        // As in Deflate, the gzip stream is disposed before output.ToArray so its
                        // trailer is written.
                        using (var gstream = new GZipStream(output, mode))
                        {
                            input.WriteTo(gstream);
                        }
                    }
                    else
                    {
                        using (var gstream = new GZipStream(input, mode))
                        {
                            CompressionUtility.WriteTo(gstream, output);
                        }
                    }
                }
                return output.ToArray();
            }
        }

        // Copies everything from the source to the destination stream.
        private static void WriteTo(Stream input, Stream output)
        {
            // Copies in 1024-byte chunks; a Read returning zero ends the loop, so an empty source
            // writes nothing.
            var buffer = new byte[1024];
            int bytes;

            do
            {
                bytes = input.Read(buffer, 0, buffer.Length);
                if (bytes > 0)
                    output.Write(buffer, 0, bytes);
            } while (bytes > 0);
        }
    }
}
