using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.Common.KPZip
{
    /// <summary>
    /// Writes a zip file: a 3 byte super header (compression method, entry count), then one
    /// record per entry: a 30 byte header (dos time, size, compressed size, name length, 16 byte
    /// crc), the name and the compressed data.
    /// </summary>
    internal class KPZipWriter
    {
        #region Fields

        private Stream baseStream;
        private KPZipFile zipFile;
        private byte method;

        #endregion

        #region Constructors

        public KPZipWriter(Stream stream, KPZipFile file)
        {
            baseStream = stream;
            zipFile = file;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The compression method: 0 stores the data, any other value deflates it.
        /// </summary>
        public byte Method
        {
            get { return method; }
            set { method = value; }
        }

        #endregion

        /// <summary>
        /// Encodes an entry name.
        /// </summary>
        public static byte[] ConvertToArray(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Writes the super header at the start of the file.
        /// </summary>
        public void WriteSuperHeader(short count, byte compressionMethod)
        {
            baseStream.Seek(0, SeekOrigin.Begin);
            baseStream.WriteByte(compressionMethod);
            WriteShort(count);
            baseStream.Flush();
        }

        /// <summary>
        /// Writes the entry count into the super header.
        /// </summary>
        public void CloseHeaders(short count)
        {
            baseStream.Seek(1, SeekOrigin.Begin);
            WriteShort(count);
            baseStream.Seek(0, SeekOrigin.End);
            baseStream.Flush();
        }

        /// <summary>
        /// Adds the file the entry names, under its transformed name.
        /// </summary>
        public void Add(KPZipEntry entry)
        {
            string fileName = entry.Name;
            entry.DateTime = File.GetLastWriteTime(fileName);
            if (zipFile != null && zipFile.NameTransform != null)
            {
                entry.Name = zipFile.NameTransform.TransformFile(fileName);
            }

            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                Add(entry, stream);
            }
        }

        /// <summary>
        /// Adds the content of a stream at the end of the file.
        /// </summary>
        public void Add(KPZipEntry entry, Stream stream)
        {
            MemoryStream content = new MemoryStream();
            stream.CopyTo(content);
            byte[] data = content.ToArray();

            byte[] compressed = data;
            if (method != 0)
            {
                using (MemoryStream output = new MemoryStream())
                {
                    using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
                    {
                        deflate.Write(data, 0, data.Length);
                    }
                    compressed = output.ToArray();
                }
            }

            using (MD5 md5 = MD5.Create())
            {
                entry.SetCrc(md5.ComputeHash(data));
            }
            entry.Size = data.Length;
            entry.CompressedSize = compressed.Length;

            byte[] name = ConvertToArray(entry.Name);
            BinaryWriter writer = new BinaryWriter(baseStream);
            baseStream.Seek(0, SeekOrigin.End);
            writer.Write(entry.DosTime);
            writer.Write(entry.Size);
            writer.Write(entry.CompressedSize);
            writer.Write((short)name.Length);
            writer.Write(entry.GetCrc());
            writer.Write(name);
            writer.Write(compressed);
            writer.Flush();
        }

        /// <summary>
        /// Removes the record of an entry that starts at the given offset.
        /// </summary>
        public void Remove(long offset, KPZipEntry entry)
        {
            long length = 30 + entry.NameLength + entry.CompressedSize;
            long rest = baseStream.Length - length - offset;
            byte[] buffer = new byte[rest];

            baseStream.Seek(offset + length, SeekOrigin.Begin);
            int read = 0;
            while (read < rest)
            {
                read += baseStream.Read(buffer, read, (int)rest - read);
            }
            baseStream.Seek(offset, SeekOrigin.Begin);
            baseStream.Write(buffer, 0, (int)rest);
            baseStream.SetLength(baseStream.Length - length);
        }

        private void WriteShort(short value)
        {
            baseStream.WriteByte((byte)(value & 0xFF));
            baseStream.WriteByte((byte)((value >> 8) & 0xFF));
        }
    }
}
