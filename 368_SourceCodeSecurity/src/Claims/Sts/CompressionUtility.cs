using System.IO;
using System.IO.Compression;

namespace SourceCode.Security.Claims.Sts
{
    /// <summary>
    /// This is the helper class to compress and decompress object.
    /// </summary>
    internal sealed class CompressionUtility
    {
        #region Internal Static Methods
        /// <summary>
        /// This method is to compress or decompress the data stream, 
        /// depending on the compression mode.
        /// </summary>
        /// <param name="value">the buffer used to store all the data</param>
        /// <param name="mode">the mode indicating whether to do the compression or decompression</param>
        /// <returns>the processed data buffer</returns>
        internal static byte[] GZip(byte[] value, CompressionMode mode)
        {
            // Disposing the GZipStream flushes the gzip trailer and also closes dataStream.
            // MemoryStream.ToArray still returns the written bytes after close, so it must stay
            // after the inner usings.
            using (var dataStream = new MemoryStream())
            {
                using (var sourceStream = new MemoryStream(value))
                {
                    if (mode == CompressionMode.Compress)
                    {
                        using (var zipStream = new GZipStream(dataStream, mode))
                        {
                            sourceStream.WriteTo(zipStream);
                        }
                    }
                    else
                    {
                        using (var zipStream = new GZipStream(sourceStream, mode))
                        {
                            CompressionUtility.WriteTo(zipStream, dataStream);
                        }
                    }
                }
                return dataStream.ToArray();
            }
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// This local method is to copy the input data through a temporary buffer.
        /// </summary>
        /// <param name="input">the input data</param>
        /// <param name="output">the output data</param>
        private static void WriteTo(Stream input, Stream output)
        {
            // Copies in 1024-byte chunks until Read returns 0. A short read does not end the loop;
            // only end of stream does.
            var buffer = new byte[1024];
            int bytes;
            do
            {
                bytes = input.Read(buffer, 0, buffer.Length);
                if (bytes > 0)
                {
                    output.Write(buffer, 0, bytes);
                }
            } while (bytes > 0);
        }
        #endregion
    }
}
