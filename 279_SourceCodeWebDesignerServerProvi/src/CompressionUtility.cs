/*
 * Converts whole byte arrays to and from Deflate or GZip data in memory. Each method wraps the
 * input in a MemoryStream and branches on the mode: compressing writes the input through a
 * compression stream into the output, while decompressing copies a decompression stream over the
 * input into the output in chunks.
 */
using System.IO;
using System.IO.Compression;

namespace SourceCode.WebDesigner.ServerProvider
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
                        // This stream must be disposed before ToArray so its final block reaches
                        // output; disposal also closes output, but MemoryStream.ToArray still
                        // works after closing.
                        using (var stream = new DeflateStream(output, mode))
                        {
                            input.WriteTo(stream);
                        }
                    }
                    else
                    {
                        using (var stream = new DeflateStream(input, mode))
                        {
                            WriteTo(stream, output);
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
                        using (var stream = new GZipStream(output, mode))
                        {
                            input.WriteTo(stream);
                        }
                    }
                    else
                    {
                        using (var stream = new GZipStream(input, mode))
                        {
                            WriteTo(stream, output);
                        }
                    }
                }

                return output.ToArray();
            }
        }

        /// <summary>
        /// Copies until Read returns 0 at end of stream, writing only the bytes each Read returned;
        /// 2500 bytes arrive as 1024, 1024, 452, then 0.
        /// </summary>
        private static void WriteTo(Stream input, Stream output)
        {
            var buffer = new byte[1024];
            var read = 0;
            do
            {
                read = input.Read(buffer, 0, buffer.Length);
                if (read > 0)
                    output.Write(buffer, 0, read);
            }
            while (read > 0);
        }
    }
}
