/*
 * Reads a simple archive layout: one method byte (0 for stored data, anything else for Deflate), a
 * 16-bit entry count, then for each entry a 30-byte header, its UTF-8 name and its data.
 * GetAllEntries walks the headers and skips over the data to list the entries. ExtractAll walks
 * the same layout by computing where each record starts and hands that offset to Extract. Extract
 * reads the data, inflates it if needed, writes the file and raises the file-extracted event on
 * the owning KPZipFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SourceCode.Common.KPZip
{
    /// <summary>
    /// Reads the zip files <see cref="KPZipWriter"/> writes.
    /// </summary>
    internal class KPZipReader
    {
        #region Fields

        private Stream baseStream;
        private KPZipFile zipFile;

        #endregion

        #region Constructors

        public KPZipReader(Stream stream, KPZipFile file)
        {
            baseStream = stream;
            zipFile = file;
        }

        #endregion

        /// <summary>
        /// Reads the headers of all entries.
        /// </summary>
        public List<KPZipEntry> GetAllEntries()
        {
            List<KPZipEntry> entries = new List<KPZipEntry>();
            // The reader is not disposed, because disposing a BinaryReader also closes baseStream.
            BinaryReader reader = new BinaryReader(baseStream);

            // Byte 0 holds the method, so the count starts at offset 1. The count is signed, so a
            // stored value above 32767 reads as negative and no entries are listed.
            baseStream.Seek(1, SeekOrigin.Begin);
            short count = reader.ReadInt16();

            for (int index = 0; index < count; index++)
            {
                // The header fields total 4+4+4+2+16 = 30 bytes, the constant that Extract and
                // ExtractAll add to each record.
                int dosTime = reader.ReadInt32();
                int size = reader.ReadInt32();
                int compressedSize = reader.ReadInt32();
                short nameLength = reader.ReadInt16();
                byte[] crc = reader.ReadBytes(16);
                string name = Encoding.UTF8.GetString(reader.ReadBytes(nameLength));

                KPZipEntry entry = new KPZipEntry(name);
                entry.DosTime = dosTime;
                entry.Size = size;
                entry.CompressedSize = compressedSize;
                entry.SetCrc(crc);
                entries.Add(entry);

                // Skipping the data leaves the stream on the next header.
                baseStream.Seek(compressedSize, SeekOrigin.Current);
            }

            return entries;
        }

        /// <summary>
        /// Extracts the entry whose record starts at the given offset into the given folder.
        /// </summary>
        public void Extract(KPZipEntry entry, long offset, string path)
        {
            baseStream.Seek(0, SeekOrigin.Begin);
            // The method is read from the archive's first byte on every call and applies to all
            // entries alike.
            int method = baseStream.ReadByte();

            // The data starts after the 30-byte header and the name. offset must be the record
            // start that ExtractAll computes, and NameLength must equal the name's stored byte
            // count, or the read lands in the wrong place.
            baseStream.Seek(offset + 30 + entry.NameLength, SeekOrigin.Begin);
            byte[] compressed = new BinaryReader(baseStream).ReadBytes(entry.CompressedSize);

            string fileName = Path.Combine(path, entry.Name.Replace('/', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // FileMode.Create replaces an existing file of the same name.
            using (FileStream output = new FileStream(fileName, FileMode.Create))
            {
                if (method == 0)
                {
                    output.Write(compressed, 0, compressed.Length);
                }
                else
                {
                    using (DeflateStream inflate = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress))
                    {
                        inflate.CopyTo(output);
                    }
                }
            }
            // Set only after the output stream is closed, so no later write changes the time.
            File.SetLastWriteTime(fileName, entry.DateTime);

            zipFile.RaiseFileExtractedEvent(entry);
        }

        /// <summary>
        /// Extracts all entries into the given folder.
        /// </summary>
        public void ExtractAll(List<KPZipEntry> entries, string path)
        {
            // Records start after the 3-byte prefix (the method byte and the count), and entries
            // must come in archive order as GetAllEntries returns them. Example: a first entry
            // with a 10-byte name and 200 bytes of data starts at 3, and the next at 3 + 30 + 10 +
            // 200 = 243.
            long offset = 3;
            foreach (KPZipEntry entry in entries)
            {
                Extract(entry, offset, path);
                offset += 30 + entry.NameLength + entry.CompressedSize;
            }
        }
    }
}
