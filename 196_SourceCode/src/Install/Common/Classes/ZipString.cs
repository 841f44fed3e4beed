/*
 * Gzip-compresses text encoded as UTF-8 and restores it. ZipFile reads a file, prefixes its
 * content with the file name and a '|' separator, compresses the result with Zip and returns
 * Base64. Unzip reverses only the compression and takes raw bytes. So ZipFile's Base64 output must
 * be decoded to bytes before calling Unzip, and the restored text still begins with the name
 * prefix.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SourceCode.Install.Common.Classes
{
    public class ZipString
    {
        public static string ZipFile(string fileName)
        {
            try
            {
                SC_Trace.Write("Zip: {0}", fileName);
                string data = File.ReadAllText(fileName);
                data = fileName + "|" + data;
                return Convert.ToBase64String(Zip(data));
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not zip file: {0}", ex);
            }
            // An empty string signals failure; the exception itself is only traced.
            return string.Empty;
        }

        private static void CopyTo(Stream src, Stream dest)
        {
            // Copies in 4096-byte chunks until Read returns 0, which marks the end of the source
            // stream.
            var bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        public static byte[] Zip(string str)
        {
            SC_Trace.Write("Start zip string");
            var bytes = Encoding.UTF8.GetBytes(str);
            SC_Trace.Write("Size before zip: {0} bytes", bytes.Length);
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray so its final block and trailer are
                // flushed into mso. ToArray still works after disposal closes the MemoryStream.
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                var bytesAfterZip = mso.ToArray();
                SC_Trace.Write("Size after zip: {0} bytes", bytesAfterZip.Length);
                return bytesAfterZip;
            }
        }

        public static string Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }

                // The bytes are decoded as UTF-8, matching the encoding Zip used.
                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }
    }
}
