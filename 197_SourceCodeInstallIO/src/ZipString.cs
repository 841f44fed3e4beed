/*
 * Packs a text file as "path|contents", GZip-compresses that as UTF-8 and Base64-encodes it, and
 * PutLogFileToDisc reverses these steps to write the contents back to the stored path. Zip and
 * Unzip are the matching byte-level pair that both directions rely on.
 */
using System;
using System.IO;
using System.Text;

using SourceCode.Install.Logging;

namespace SourceCode.Install.IO
{
    public static class ZipString
    {
        public static string ZipFile(string fileName)
        {
            try
            {
                Log.Write("Zip: {0}", fileName);
                string sourceFile = File.ReadAllText(fileName);
                // The path goes first with a '|' separator so PutLogFileToDisc can recover where
                // to write the data.
                sourceFile = fileName + "|" + sourceFile;
                return Convert.ToBase64String(Zip(sourceFile));
            }
            catch (Exception e)
            {
                Log.Write("Could not zip file: {0}", e.ToString());
            }
            // Read and compression failures are logged and turned into an empty string instead of
            // an exception.
            return string.Empty;
        }

        /// <summary>
        /// Some 2GB limitations set in .NET do not allow for a more elegant copy
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        private static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            // Each pass writes only the cnt bytes just read, which can be fewer than the buffer
            // size.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
        public static byte[] Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new System.IO.Compression.GZipStream(mso, System.IO.Compression.CompressionMode.Compress))
                {
                    // The GZipStream must be disposed before mso.ToArray so its final block and
                    // footer reach mso.
                    CopyTo(msi, gs);
                }

                var resultBytes = mso.ToArray();
                Log.Write($"String zipped from {bytes.Length} to {resultBytes.Length} bytes");
                return resultBytes;
            }
        }

        public static string Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new System.IO.Compression.GZipStream(msi, System.IO.Compression.CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }

                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }

        public static void PutLogFileToDisc(string base64LogFileEntryInUpdateHistory)
        {
            var bytes = Convert.FromBase64String(base64LogFileEntryInUpdateHistory);

            // A count of 2 splits only at the first '|', so any '|' inside the contents stays in
            // the data.
            var fileNameAndData = Unzip(bytes).Split(new [] { '|' }, 2);
            var fileName = fileNameAndData[0];
            var fileData = fileNameAndData[1];

            File.WriteAllText(fileName, fileData);
        }
    }
}
