/*
 * Compresses or decompresses a whole byte array in memory, using raw Deflate or GZip framing as
 * chosen by the caller and the direction given by the CompressionMode argument. To compress, it
 * wraps the output buffer in the codec stream and pushes the input into it. To decompress, it
 * wraps the input buffer and pulls the decoded bytes through WriteTo into the output buffer.
 */
using System.IO;
using System.IO.Compression;

namespace SourceCode.Forms.AppFramework
{
    internal sealed class CompressionUtility
    {
        internal static byte[] Deflate(byte[] value, CompressionMode mode)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (MemoryStream inp = new MemoryStream(value))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        using (DeflateStream defstr = new DeflateStream(stream, mode))
                        {
                            inp.WriteTo(defstr);
                        }
                    }
                    else
                    {
                        using (DeflateStream defstr = new DeflateStream(inp, mode))
                        {
                            WriteTo(defstr, stream);
                        }
                    }
                }

                // ToArray runs after the codec stream's using block has disposed it, so the final
                // compressed block is already flushed into stream; MemoryStream.ToArray still
                // works after the stream has been closed.
                return stream.ToArray();
            }
        }

        internal static byte[] GZip(byte[] value, CompressionMode mode)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (MemoryStream inp = new MemoryStream(value))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        using (GZipStream zipper = new GZipStream(stream, mode))
                        {
                            inp.WriteTo(zipper);
                        }
                    }
                    else
                    {
                        using (GZipStream unzipper = new GZipStream(inp, mode))
                        {
                            WriteTo(unzipper, stream);
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads until Read returns 0, which marks the end of input; a short non-zero read just
        /// writes fewer bytes and loops again.
        /// </summary>
        private static void WriteTo(Stream input, Stream output)
        {
            byte[] buffer = new byte[1024];
            int num = 0;
            do
            {
                num = input.Read(buffer, 0, buffer.Length);
                if (num > 0)
                {
                    output.Write(buffer, 0, num);
                }
            }
            while (num > 0);
        }
    }
}
