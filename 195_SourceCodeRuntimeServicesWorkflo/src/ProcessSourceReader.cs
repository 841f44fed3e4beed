using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SourceCode.Runtime.Services.Workflow
{
    /// <summary>
    /// Reads the entry headers of a process source archive. From the file's cabOffset the archive
    /// holds a super header (the compression method, DEFLATE or GZIP, and the little-endian entry
    /// count), then each entry: a fixed header of size, compressed size, DOS time, name length and
    /// a 16-byte CRC, the UTF-8 name, and the compressed data.
    /// </summary>
    internal class ProcessSourceReader
    {
        private Stream baseStream;
        private ProcessSourceFile file;
        private byte method;

        public ProcessSourceReader(Stream stream, ProcessSourceFile file)
        {
            this.baseStream = stream;
            this.file = file;
        }

        public bool IsDeflate
        {
            get { return method == ProcessSourceConstants.DEFLATE; }
        }

        public List<ProcessSourceEntry> GetAllEntries()
        {
            baseStream.Seek(file.cabOffset, SeekOrigin.Begin);
            method = ReadBytes(1)[0];
            if (method != ProcessSourceConstants.DEFLATE && method != ProcessSourceConstants.GZIP)
            {
                throw new InvalidDataException();
            }

            short count = BitConverter.ToInt16(ReadBytes(2), 0);
            List<ProcessSourceEntry> entries = new List<ProcessSourceEntry>();
            long offset = file.cabOffset + ProcessSourceConstants.SuperHeaderSize;
            for (int i = 0; i < count; i++)
            {
                baseStream.Seek(offset, SeekOrigin.Begin);
                byte[] header = ReadBytes(ProcessSourceConstants.FixedHeaderSize);
                byte[] crc = new byte[16];
                Array.Copy(header, 14, crc, 0, 16);
                ProcessSourceEntry entry = new ProcessSourceEntry(Encoding.UTF8.GetString(ReadBytes(BitConverter.ToInt16(header, 12))));
                entry.Size = BitConverter.ToInt32(header, 0);
                entry.CompressedSize = BitConverter.ToInt32(header, 4);
                entry.DosTime = BitConverter.ToInt32(header, 8);
                entry.SetCrc(crc);
                entry.Offset = baseStream.Position;
                if (entry.Offset + entry.CompressedSize > baseStream.Length)
                {
                    throw new EndOfStreamException();
                }

                entries.Add(entry);
                offset = entry.Offset + entry.CompressedSize;
            }

            return entries;
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = baseStream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }

                read += n;
            }

            return buffer;
        }
    }
}
