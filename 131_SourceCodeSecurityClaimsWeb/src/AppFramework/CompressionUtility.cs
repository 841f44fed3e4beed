/*
 * Runs a whole byte array through a GZip or Deflate stream in memory, compressing or decompressing
 * by mode, and returns a new array. Both public methods hand Transform a factory for the wrapping
 * stream.
 */
using System.IO;
using System.IO.Compression;

namespace SourceCode.Security.Claims.Web.AppFramework
{
    /// <summary>
    /// Compresses or decompresses handler content in the encodings a browser accepts.
    /// </summary>
    internal static class CompressionUtility
    {
        internal static byte[] GZip(byte[] value, CompressionMode mode)
        {
            return Transform(value, mode, stream => new GZipStream(stream, mode));
        }

        internal static byte[] Deflate(byte[] value, CompressionMode mode)
        {
            return Transform(value, mode, stream => new DeflateStream(stream, mode));
        }

        private static byte[] Transform(byte[] value, CompressionMode mode, System.Func<Stream, Stream> create)
        {
            using (var output = new MemoryStream())
            {
                if (mode == CompressionMode.Compress)
                {
                    // The wrapper is disposed before ToArray so that it flushes its last block.
                    // Disposing it also closes output, but MemoryStream.ToArray still works after
                    // the stream is closed.
                    using (var zip = create(output))
                        zip.Write(value, 0, value.Length);
                }
                else
                {
                    using (var zip = create(new MemoryStream(value)))
                        zip.CopyTo(output);
                }
                return output.ToArray();
            }
        }
    }
}
